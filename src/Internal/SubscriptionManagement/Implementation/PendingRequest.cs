/*
 * Holds one subscription request, with the identity, user options, operation type and service it
 * goes with, in one of two shapes: correlation ids mapped to data set contexts for a plain route,
 * or to subscription infos for resolve-and-route. The constructor that is used fixes
 * RequestSelection and sets the other dictionary to null, so callers check IsRouteRequest or
 * IsResolveAndRouteRequest before reading a map. RemoveSubscription prunes the selected map, and
 * IsEmpty reports when nothing is left in it.
 */
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class PendingRequest
    {
        /// <summary>
        /// Route form. The given dictionary instance itself is stored, so removals made here also
        /// change the caller's map.
        /// </summary>
        public PendingRequest(
            Dictionary<int, DataSetContext> request,
            AbstractIdentity identity,
            IList<MessageOption> userOptions,
            OpType opType,
            ServiceImpl service)
        {
            this.Identity = identity;
            this.UserOptions = userOptions;
            this.OpType = opType;
            this.RouteRequest = request;
            this.RequestSelection = RequestSelection.Route;
            this.ResolveAndRouteRequest = null;
            this.Service = service;
        }

        /// <summary>
        /// Resolve-and-route form, mirroring the route form but leaving RouteRequest null.
        /// </summary>
        public PendingRequest(
            Dictionary<int, SubscriptionInfo> request,
            AbstractIdentity identity,
            IList<MessageOption> userOptions,
            OpType opType,
            ServiceImpl service)
        {
            this.Identity = identity;
            this.UserOptions = userOptions;
            this.OpType = opType;
            this.ResolveAndRouteRequest = request;
            this.RequestSelection = RequestSelection.ResolveAndRoute;
            this.RouteRequest = null;
            this.Service = service;
        }

        public Dictionary<int, DataSetContext> RouteRequest { get; }

        public Dictionary<int, SubscriptionInfo> ResolveAndRouteRequest { get; }

        public AbstractIdentity Identity { get; }

        public IList<MessageOption> UserOptions { get; }

        public OpType OpType { get; }

        public RequestSelection RequestSelection { get; }

        public ServiceImpl Service { get; }

        public bool IsResolveAndRouteRequest => this.RequestSelection == RequestSelection.ResolveAndRoute;

        public bool IsRouteRequest => this.RequestSelection == RequestSelection.Route;

        /// <summary>
        /// Removes every entry whose subscription matches subInfo.Equals. Keys are first collected
        /// into a list because removing from a Dictionary while enumerating it would throw.
        /// </summary>
        public void RemoveSubscription(SubscriptionInfo subInfo)
        {
            Precondition.ParameterNotNull(subInfo, "subInfo");
            switch (this.RequestSelection)
            {
                case RequestSelection.Route:
                    {
                        // Route entries are matched on each data set context's SubscriptionInfo,
                        // so two correlation ids that point at contexts for the same subscription
                        // are both removed.
                        var toBeRemoved = RouteRequest.Where(pair => subInfo.Equals(pair.Value.SubscriptionInfo))
                                             .Select(pair => pair.Key)
                                             .ToList();
                        foreach (var correlationId in toBeRemoved)
                        {
                            this.RouteRequest.Remove(correlationId);
                        }

                        break;
                    }

                case RequestSelection.ResolveAndRoute:
                    {
                        var toBeRemoved = ResolveAndRouteRequest.Where(pair => subInfo.Equals(pair.Value))
                                             .Select(pair => pair.Key)
                                             .ToList();
                        foreach (var correlationId in toBeRemoved)
                        {
                            this.ResolveAndRouteRequest.Remove(correlationId);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// A null map counts as empty. Because each constructor sets the other map to null, this in
        /// effect tests only the selected map.
        /// </summary>
        public bool IsEmpty() => (this.ResolveAndRouteRequest == null || this.ResolveAndRouteRequest.Count == 0)
                                 && (this.RouteRequest == null || this.RouteRequest.Count == 0);
    }
}
