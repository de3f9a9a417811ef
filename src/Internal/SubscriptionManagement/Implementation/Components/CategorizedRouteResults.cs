/*
 * Holds the result of sorting routing outcomes into buckets. There is one connection to eliminate,
 * two lists of data sets to reroute, a map of data sets to open for each subscription, and a map
 * from a data set to a list of other data sets. Callers fill these collections in place.
 */
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.SessionImplementation;
using Talrotrolp.Bravelor.Internal.TickDelivery;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Components
{
    internal class CategorizedRouteResults
    {
        /// <summary>
        /// Every collection starts empty and has only a getter, so the same instances live for the
        /// object's lifetime. ConnectionToEliminate stays null until something sets it.
        /// </summary>
        public CategorizedRouteResults()
        {
            this.DataSetsToRerouteWithOptionalConnectionElimination =
                new List<DataSetContext>();
            this.DataSetsToRerouteAfterDomainElimination = new List<DataSetContext>();
            this.DataSetsToOpenPerSubInfo = new Dictionary<SubscriptionInfo, List<DataSetInfo>>();
            this.DataSetsToReplacePerDataSets =
                new Dictionary<DataSetInfo, List<DataSetInfo>>();
        }

        public ConnectionContext ConnectionToEliminate { get; set; }

        public List<DataSetContext> DataSetsToRerouteWithOptionalConnectionElimination { get; }

        public List<DataSetContext> DataSetsToRerouteAfterDomainElimination { get; }

        public Dictionary<SubscriptionInfo, List<DataSetInfo>> DataSetsToOpenPerSubInfo { get; }

        public Dictionary<DataSetInfo, List<DataSetInfo>> DataSetsToReplacePerDataSets { get; }
    }
}
