using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    /// <summary>
    /// Represents a set of categorized results after a subscriptions
    /// have been opened and processed as an input.
    /// </summary>
    internal class CategorizedOpenResults
    {
        public CategorizedOpenResults()
        {
            // Null means there is nothing to reroute. Readers must check for null before use.
            SharedContext = null;
            DataSetsToRoute = new Dictionary<IdentityUserOptionPair, IList<DataSetContext>>();
            DataSetsToClose = new List<DataSetInfo>();
            DataSetsToActivate = new Dictionary<SubscriptionInfo, List<DataSetInfo>>();
            DataSetsToDeactivate = new Dictionary<SubscriptionInfo, List<DataSetInfo>>();
            FailedSubscriptions = new HashSet<SubscriptionInfo>();
        }

        /// <summary>
        /// Associations between subscription infos to activate and their data set infos.
        /// To extract subscription and data from an association pair, in the activation loop the
        /// subscription info object has to be created contextually from its data set info object
        /// using 'subscription()' method.
        /// </summary>
        public IDictionary<SubscriptionInfo, List<DataSetInfo>> DataSetsToActivate { get; }

        /// <summary>
        /// Associations between subscription infos to deactivate and their data set infos.
        /// To extract subscription and data from an association pair, in the deactivation loop
        /// the subscription info object has to be created contextually from its data set info
        /// object using 'subscription()' method.
        /// </summary>
        public IDictionary<SubscriptionInfo, List<DataSetInfo>> DataSetsToDeactivate { get; }

        /// <summary>
        /// Data sets that should be routed.
        /// Association is between user requests and data set contexts.
        /// Changes in requests already stored in the stream manager.
        /// </summary>
        public IDictionary<IdentityUserOptionPair, IList<DataSetContext>> DataSetsToRoute { get; }

        /// <summary>
        /// Failed results to send out.
        /// </summary>
        public ISet<SubscriptionInfo> FailedSubscriptions { get; }

        /// <summary>
        /// Data set context to close.
        /// </summary>
        public IList<DataSetInfo> DataSetsToClose { get; }

        /// <summary>
        /// Updated shared part of a pending open context.
        /// Null if nothing to reroute.
        /// </summary>
        public SharedOpenContext SharedContext { get; set; }

        /// <summary>
        /// Connection context to eliminate.
        /// Null if nothing to eliminate from the routing context.
        /// </summary>
        public ConnectionContext ConnectionContextToEliminate { get; set; }
    }
}
