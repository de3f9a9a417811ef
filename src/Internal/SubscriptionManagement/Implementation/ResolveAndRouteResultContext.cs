/*
 * Carries what a resolve-and-route result needs for one subscription: its info, its topic string,
 * the service, and the routing context that holds the pending subscriptions of the whole request.
 */
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class ResolveAndRouteResultContext
    {
        public ResolveAndRouteResultContext(
            SubscriptionInfo subscriptionInfo,
            ResolveAndRouteRoutingContext sharedContext,
            ServiceImpl service,
            string topicString)
        {
            this.SubscriptionInfo = subscriptionInfo;
            this.SharedContext = sharedContext;
            this.Service = service;
            this.TopicString = topicString;
        }

        public SubscriptionInfo SubscriptionInfo { get; }

        public ResolveAndRouteRoutingContext SharedContext { get; }

        public ServiceImpl Service { get; }

        public string TopicString { get; }
    }
}
