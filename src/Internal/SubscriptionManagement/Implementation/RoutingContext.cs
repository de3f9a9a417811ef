/*
 * Reference-counted state shared by the results of one routing request: the identity, the user
 * options, the connection, the operation type, the service, the pending items and the endpoint
 * selector handles. When every reference is exhausted, OnAllReferencesExhausted releases the
 * handles. Handles should therefore not be used by any holder after that point.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class RoutingContext<TPendingItems> : ManualReferenceCounter
    {
        /// <summary>
        /// Chains to the constructor below for the common fields, then records the pending request
        /// id. A context built directly with the other constructor leaves PendingRequestId null.
        /// </summary>
        public RoutingContext(
            AbstractIdentity identity,
            IList<MessageOption> userOptionsList,
            ConnectionContext connection,
            OpType opType,
            ServiceImpl service,
            RequestId pendingRequestId,
            TPendingItems pendingItems,
            EndpointSelectorHandles handles,
            IReadOnlyList<string> connectivity)
            : this(identity, userOptionsList, connection, opType, service, pendingItems, handles, connectivity)
        {
            this.PendingRequestId = pendingRequestId;
        }

        public RoutingContext(
            AbstractIdentity identity,
            IList<MessageOption> userOptionsList,
            ConnectionContext connection,
            OpType opType,
            ServiceImpl service,
            TPendingItems pendingItems,
            EndpointSelectorHandles handles,
            IReadOnlyList<string> connectivity)
        {
            this.Identity = identity;
            this.UserOptionsList = userOptionsList;
            this.Connection = connection;
            this.OpType = opType;
            this.ServiceImpl = service;
            this.PendingItems = pendingItems;
            this.Handles = handles;
            this.Connectivity = connectivity;
        }

        public AbstractIdentity Identity { get; }

        public IList<MessageOption> UserOptionsList { get; }

        public ConnectionContext Connection { get; }

        public OpType OpType { get; }

        public ServiceImpl ServiceImpl { get; }

        /// <summary>
        /// Nullable, so a context built without a request id can be told apart from one that has an
        /// id.
        /// </summary>
        public RequestId? PendingRequestId { get; }

        public TPendingItems PendingItems { get; }

        public EndpointSelectorHandles Handles { get; }

        public IReadOnlyList<string> Connectivity { get; }

        protected override void OnAllReferencesExhausted()
        {
            // The null-conditional call means a context built with null handles has nothing to
            // release.
            this.Handles?.ReleaseHandles();
        }
    }
}
