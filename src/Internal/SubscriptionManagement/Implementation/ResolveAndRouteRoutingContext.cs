/*
 * Specializes the routing context so that its pending items are subscription infos keyed by int,
 * the same shape as PendingRequest.ResolveAndRouteRequest. Its constructor forwards every argument
 * to the base constructor that also records the pending request id. Reference counting, and
 * releasing the handles after the last reference, come entirely from the base class.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class ResolveAndRouteRoutingContext : RoutingContext<Dictionary<int, SubscriptionInfo>>
    {
        public ResolveAndRouteRoutingContext(
            AbstractIdentity identity,
            IList<MessageOption> userOptionsList,
            ConnectionContext connection,
            OpType opType,
            ServiceImpl service,
            RequestId pendingRequestId,
            Dictionary<int, SubscriptionInfo> pendingItems,
            EndpointSelectorHandles handles,
            IReadOnlyList<string> connectivity)
            : base(
                identity,
                userOptionsList,
                connection,
                opType,
                service,
                pendingRequestId,
                pendingItems,
                handles,
                connectivity)
        {
        }
    }
}
