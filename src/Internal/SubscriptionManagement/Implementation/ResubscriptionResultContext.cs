/*
 * Immutable bundle of the service, connection and subscription that a resubscription result refers
 * to. It does nothing beyond exposing the three values it was built with.
 */
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class ResubscriptionResultContext
    {
        public ResubscriptionResultContext(
            ServiceImpl service,
            ConnectionContext connectionContext,
            SubscriptionInfo subscriptionInfo)
        {
            this.Service = service;
            this.ConnectionContext = connectionContext;
            this.SubscriptionInfo = subscriptionInfo;
        }

        public ServiceImpl Service { get; }

        public ConnectionContext ConnectionContext { get; }

        public SubscriptionInfo SubscriptionInfo { get; }
    }
}
