/*
 * Ties one data set context to the routing context of its request, plus the service. The shared
 * context's pending items use the same int-keyed data set map as PendingRequest.RouteRequest.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class RouteResultContext
    {
        public RouteResultContext(
            DataSetContext dataSetContext,
            RoutingContext<Dictionary<int, DataSetContext>> sharedContext,
            ServiceImpl service)
        {
            this.DataSetContext = dataSetContext;
            this.SharedContext = sharedContext;
            this.Service = service;
        }

        public DataSetContext DataSetContext { get; }

        public RoutingContext<Dictionary<int, DataSetContext>> SharedContext { get; }

        public ServiceImpl Service { get; }
    }
}
