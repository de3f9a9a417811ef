using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    /// <summary>
    /// Represents a set of categorized resolve and route results after the subscriptions
    /// has been resolved and routed.
    /// </summary>
    internal class CategorizedResolveAndRouteResults
    {
        public CategorizedResolveAndRouteResults()
        {
            // Stays null unless routing changed. Null means nothing to reroute.
            RoutingContext = null;
            SubscriptionsToFail = new Dictionary<SubscriptionInfo, ResultCode>();
            SubscriptionsToReresolveWithElimination = new List<SubscriptionInfo>();
            SubscriptionsToReresolveWithSendElimination = new List<SubscriptionInfo>();
            DataSetsToRerouteWithDomainElimination = new List<DataSetContext>();
            DataSetsToRerouteWithoutElimination = new List<DataSetContext>();
            DataSetsToOpen = new DataSetsToOpenPerService();
            ResubscriptionNoServiceMap = new ResubscriptionNoServiceMap();
            ResubscriptionMap = new ResubscriptionMap();
        }

        /// <summary>
        /// Subscriptions that failed.
        /// </summary>
        public IDictionary<SubscriptionInfo, ResultCode> SubscriptionsToFail { get; }

        /// <summary>
        /// Subscriptions that should be re-resolved with eliminating open streams.
        /// </summary>
        public IList<SubscriptionInfo> SubscriptionsToReresolveWithElimination { get; }

        /// <summary>
        /// Subscriptions that should be re-resolved with eliminating pending &amp; queued
        /// open &amp; send streams.
        /// </summary>
        public IList<SubscriptionInfo> SubscriptionsToReresolveWithSendElimination { get; }

        /// <summary>
        /// Data sets that should be re-routed with eliminating its domain from a routing result.
        /// </summary>
        public IList<DataSetContext> DataSetsToRerouteWithDomainElimination { get; }

        /// <summary>
        /// Data sets that should be re-routed without eliminating connection.
        /// </summary>
        public IList<DataSetContext> DataSetsToRerouteWithoutElimination { get; }

        /// <summary>
        /// Data sets to open.
        /// </summary>
        public DataSetsToOpenPerService DataSetsToOpen { get; }

        /// <summary>
        /// Resubscription to make without the original service.
        /// </summary>
        public ResubscriptionNoServiceMap ResubscriptionNoServiceMap { get; }

        /// <summary>
        /// Resubscription to make with the original service.
        /// </summary>
        public ResubscriptionMap ResubscriptionMap { get; }

        /// <summary>
        /// Updated routing context.
        /// Null if nothing to reroute.
        /// </summary>
        public ResolveAndRouteRoutingContext RoutingContext { get; set; }
    }
}
