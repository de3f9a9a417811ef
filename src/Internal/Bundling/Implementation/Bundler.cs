/*
 * Collects request contents into batches and sends each batch as encoded requests through the
 * request provider. There are two paths. Include groups content by connection, identity and user
 * options. Add groups content by endpoint selector handle, identity and user options, and moves to
 * a new endpoint whenever a group seals a message. Both paths take result ids from one shared
 * counter, and both queue work until Send, which encodes every group, hands the requests to the
 * request provider and empties the lookups. Result events from every group are re-raised as this
 * object's own events. All shared state is touched only under a single lock.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Bundling.Components;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.DependencyInjection;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Routing;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation
{
    internal class Bundler : DisposableBase, IBundler
    {
        /// <summary>
        /// The counter starts at FirstResultId and only ever increments, so Include and Add never
        /// hand out this value.
        /// </summary>
        public const Int64 InvalidResultId = 0L;
        public const Int64 FirstResultId = InvalidResultId + 1L;

        /// <summary>
        /// Supplies a fresh content manager group for each new key and takes groups back in
        /// ReleaseGroup.
        /// </summary>
        private readonly ITypedFactory<IContentManagerGroup> contentManagerGroupFactory;
        /// <summary>
        /// Receives every encoded request, on both the Include path and the Add path.
        /// </summary>
        private readonly IRequestProvider requestProvider;

        /// <summary>
        /// Include path: requests whose keys compare equal go into the same group, so they are
        /// encoded together on the key's fixed connection.
        /// </summary>
        private readonly Dictionary<Components.ContentManagerGroupKey, IContentManagerGroup> contentManagerGroupLookup =
            new Dictionary<Components.ContentManagerGroupKey, IContentManagerGroup>();

        /// <summary>
        /// Add path: one group per handle, identity and options combination, each paired with the
        /// connection it is currently filling.
        /// </summary>
        private readonly Dictionary<AddContentManagerGroupKey, AddGroup> addGroupLookup =
            new Dictionary<AddContentManagerGroupKey, AddGroup>();

        /// <summary>
        /// Holds messages sealed during Add until the next Send. SendAddedRequests also appends the
        /// remaining encoded requests here before sending them all in order.
        /// </summary>
        private readonly List<PendingSend> pendingSends = new List<PendingSend>();

        /// <summary>
        /// Guards both lookups, pendingSends and nextResultId, so Include, Add, Send and Dispose
        /// never interleave.
        /// </summary>
        private readonly Object @lock = new Object();

        /// <summary>
        /// Shared by Include and Add, so a result id is unique across both paths.
        /// </summary>
        private Int64 nextResultId = FirstResultId;

        public Bundler(IRequestProvider requestProvider,
            ITypedFactory<IContentManagerGroup> contentManagerGroupFactory,
            IAsyncDispatcher asyncDispatcher)
        {
            this.requestProvider = requestProvider;
            this.contentManagerGroupFactory = contentManagerGroupFactory;
            // Only the dispatcher is null-checked. When the two-argument constructor gets a
            // factory that is not a ContentManagerGroupFactory, the value here is null and
            // construction throws.
            this.AsyncDispatcher = asyncDispatcher ?? throw new ArgumentNullException(nameof(asyncDispatcher));
        }

        /// <summary>
        /// Send failures are reported on the dispatcher that the group factory gives its content
        /// managers.
        /// </summary>
        public Bundler(IRequestProvider requestProvider,
            ITypedFactory<IContentManagerGroup> contentManagerGroupFactory)
            : this(requestProvider, contentManagerGroupFactory,
                (contentManagerGroupFactory as ContentManagerGroupFactory)?.AsyncDispatcher)
        {
        }

        /// <summary>
        /// Each event is raised with this Bundler as sender, carrying the status, results and
        /// request guid reported by whichever group produced them.
        /// </summary>
        public event EventHandler<ResultEventArgs<SubscriptionResult>> OnSubscriptionResult;
        public event EventHandler<ResultEventArgs<ResubscriptionResult>> OnResubscriptionResult;
        public event EventHandler<ResultEventArgs<UnsubscriptionResult>> OnUnsubscriptionResult;
        public event EventHandler<ResultEventArgs<ResolveAndRouteResult>> OnResolveAndRouteResult;
        public event EventHandler<ResultEventArgs<RouteResult>> OnRouteResult;
        public event EventHandler<ResultEventArgs<OpenResult>> OnOpenResult;

        /// <summary>
        /// Used only to report SEND_FAILURE to handlers whose Add group had no connection.
        /// </summary>
        private IAsyncDispatcher AsyncDispatcher { get; }

        /// <summary>
        /// Flushes everything queued. The Include groups are sent first, then the Add groups and
        /// the sealed messages, all under the lock so no new content can slip in between encoding
        /// and clearing.
        /// </summary>
        public void Send()
        {
            lock (this.@lock)
            {
                this.DisposeGuard();

                foreach (KeyValuePair<Components.ContentManagerGroupKey, IContentManagerGroup> kvpContentGroup in
                    this.contentManagerGroupLookup)
                {
                    Components.ContentManagerGroupKey groupKey = kvpContentGroup.Key;
                    ConnectionContext connection = groupKey.Connection;
                    AbstractIdentity identity = groupKey.Identity;
                    IList<MessageOption> userOptionsList = groupKey.UserOptionsList;

                    IContentManagerGroup contentManagerGroup = kvpContentGroup.Value;
                    foreach (EncodedRequestWithHandler encodedRequestWithHandler in contentManagerGroup
                        .EncodeRequests())
                    {
                        // Each request goes out on the connection stored in its group key, with
                        // request registration and no failover. The null and zero arguments are
                        // optional values this path does not use.
                        this.requestProvider.SendForceRequest(encodedRequestWithHandler.Handler, identity,
                            encodedRequestWithHandler.Payload, null, encodedRequestWithHandler.MessageType, 0,
                            userOptionsList, null,
                            null, null, null, RequestRegistrationOptions.REGISTER_REQUEST,
                            RequestFailoverOptions.NoFailoverNeeded, connection);
                    }
                }

                // After clearing, the next Include for the same key resolves a new group from the
                // factory, rather than reusing an encoded one.
                this.contentManagerGroupLookup.Clear();

                // Must run inside the lock taken above, because it reads and clears addGroupLookup
                // and pendingSends.
                this.SendAddedRequests();
            }
        }

        // ------------
        // --- Include

        public Int64 Include(SubscriptionRequestContent content, AbstractIdentity identity,
            ConnectionContext connectionContext, IList<MessageOption> userOptionsList)
        {
            return this.Include<SubscriptionRequestContent>(content, identity, connectionContext, userOptionsList);
        }

        public Int64 Include(ResubscriptionRequestContent content, AbstractIdentity identity,
            ConnectionContext connectionContext, IList<MessageOption> userOptionsList)
        {
            return this.Include<ResubscriptionRequestContent>(content, identity, connectionContext, userOptionsList);
        }

        public Int64 Include(UnsubscriptionRequestContent content, AbstractIdentity identity,
            ConnectionContext connectionContext, IList<MessageOption> userOptionsList)
        {
            return this.Include<UnsubscriptionRequestContent>(content, identity, connectionContext, userOptionsList);
        }

        public Int64 Include(ResolveAndRouteRequestContent content, AbstractIdentity identity,
            ConnectionContext connectionContext, IList<MessageOption> userOptionsList)
        {
            return this.Include<ResolveAndRouteRequestContent>(content, identity, connectionContext, userOptionsList);
        }

        public Int64 Include(RouteRequestContent content, AbstractIdentity identity,
            ConnectionContext connectionContext, IList<MessageOption> userOptionsList)
        {
            return this.Include<RouteRequestContent>(content, identity, connectionContext, userOptionsList);
        }

        public Int64 Include(OpenRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext,
            IList<MessageOption> userOptionsList)
        {
            return this.Include<OpenRequestContent>(content, identity, connectionContext, userOptionsList);
        }

        /// <summary>
        /// Close content is accepted but ignored: nothing is queued and no result id is assigned.
        /// </summary>
        public void Include(CloseContent content, ConnectionContext connectionContext)
        {
        }

        public BundlerAddResult Add(ResolveAndRouteRequestContent content,
            AbstractIdentity identity,
            IEndpointSelectorHandle handle,
            IList<MessageOption> userOptionsList)
        {
            // Only resolve-and-route and route content can take the Add path; the other content
            // types go through Include.
            return this.Add<ResolveAndRouteRequestContent>(content, identity, handle, userOptionsList);
        }

        public BundlerAddResult Add(RouteRequestContent content,
            AbstractIdentity identity,
            IEndpointSelectorHandle handle,
            IList<MessageOption> userOptionsList)
        {
            return this.Add<RouteRequestContent>(content, identity, handle, userOptionsList);
        }

        /// <summary>
        /// Unhooks and returns every group still held in either lookup to the factory, so no group
        /// keeps raising events into a disposed Bundler.
        /// </summary>
        protected override void Dispose(Boolean isDisposing)
        {
            lock (this.@lock)
            {
                if (isDisposing)
                {
                    foreach (IContentManagerGroup group in this.contentManagerGroupLookup.Values)
                    {
                        this.ReleaseGroup(group);
                    }

                    foreach (AddGroup group in this.addGroupLookup.Values)
                    {
                        this.ReleaseGroup(group.Group);
                    }

                    this.contentManagerGroupLookup.Clear();
                    this.addGroupLookup.Clear();
                }
            }
            // Called after the lock is released. The base class handles the remaining dispose
            // state.
            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Asks the handle for its next endpoint. Only the TryThis status yields a connection; any
        /// other status gives null, which later makes SendAddedRequests report a send failure
        /// instead of sending.
        /// </summary>
        private static ConnectionContext NextConnection(IEndpointSelectorHandle handle)
        {
            return handle.GetEndpoint(out ConnectionContext connection) != EndpointSelectorStatus.TryThis
                ? null
                : connection;
        }

        /// <summary>
        /// Shared body of the six public Include overloads. TContent is used only in the error
        /// message; dispatch is on the runtime type of content.
        /// </summary>
        private Int64 Include<TContent>(TContent content,
            AbstractIdentity identity,
            ConnectionContext connectionContext,
            IList<MessageOption> userOptionsList)
        {
            lock (this.@lock)
            {
                this.DisposeGuard();

                // Post-increment: the first call after construction returns 1 and leaves the
                // counter at 2, and the next call returns 2.
                Int64 resultId = this.nextResultId++;

                Components.ContentManagerGroupKey key =
                    new Components.ContentManagerGroupKey(connectionContext, identity, userOptionsList);
                // The group is created lazily on the first Include for a key and then reused until
                // Send or Dispose clears the lookup.
                if (!this.contentManagerGroupLookup.TryGetValue(key, out IContentManagerGroup group))
                {
                    group = this.ResolveGroup();
                    this.contentManagerGroupLookup.Add(key, group);
                }

                // The public overloads pass only these six types, so the default branch is reached
                // only if another type is supplied through the generic method. When that happens,
                // a result id has already been consumed.
                switch (content)
                {
                    case SubscriptionRequestContent subscriptionRequestContent:
                        group.Include(subscriptionRequestContent, resultId);
                        break;
                    case ResubscriptionRequestContent resubscriptionRequestContent:
                        group.Include(resubscriptionRequestContent, resultId);
                        break;
                    case UnsubscriptionRequestContent unsubscriptionRequestContent:
                        group.Include(unsubscriptionRequestContent, resultId);
                        break;
                    case ResolveAndRouteRequestContent resolveAndRouteRequestContent:
                        group.Include(resolveAndRouteRequestContent, resultId);
                        break;
                    case RouteRequestContent routeRequestContent:
                        group.Include(routeRequestContent, resultId);
                        break;
                    case OpenRequestContent openRequestContent:
                        group.Include(openRequestContent, resultId);
                        break;
                    default:
                        // Throws with the lock held; the lock statement releases it on the way
                        // out.
                        throw new NotSupportedException(
                            $"The specified content type '{typeof(TContent)}' is not supported.");
                }

                return resultId;
            }
        }

        /// <summary>
        /// Hooks all six result events. ReleaseGroup must unhook the same six so that released
        /// groups stop forwarding.
        /// </summary>
        private IContentManagerGroup ResolveGroup()
        {
            IContentManagerGroup contentManagerGroup = this.contentManagerGroupFactory.Resolve();
            contentManagerGroup.OnSubscriptionResult += this.OnSubscriptionResultHandler;
            contentManagerGroup.OnUnsubscriptionResult += this.OnUnsubscriptionResultHandler;
            contentManagerGroup.OnResubscriptionResult += this.OnResubscriptionResultHandler;
            contentManagerGroup.OnResolveAndRouteResult += this.OnResolveAndRouteResultHandler;
            contentManagerGroup.OnRouteResult += this.OnRouteResultHandler;
            contentManagerGroup.OnOpenResult += this.OnOpenResultHandler;

            return contentManagerGroup;
        }

        /// <summary>
        /// Shared body of the two Add overloads. It returns the connection the group is currently
        /// filling together with the new result id.
        /// </summary>
        private BundlerAddResult Add<TContent>(TContent content,
            AbstractIdentity identity,
            IEndpointSelectorHandle handle,
            IList<MessageOption> userOptionsList)
        {
            lock (this.@lock)
            {
                this.DisposeGuard();

                Int64 resultId = this.nextResultId++;

                // Finds or creates the group for this handle, identity and options; a new group
                // also picks its first connection from the handle.
                AddGroup addGroup = this.FindAddGroup(handle, identity, userOptionsList);

                EncodedRequestWithHandler @sealed;
                switch (content)
                {
                    case RouteRequestContent routeRequestContent:
                        @sealed = addGroup.Group.Add(routeRequestContent, resultId);
                        break;
                    case ResolveAndRouteRequestContent resolveAndRouteRequestContent:
                        @sealed = addGroup.Group.Add(resolveAndRouteRequestContent, resultId);
                        break;
                    default:
                        throw new NotSupportedException(
                            $"The specified content type '{typeof(TContent)}' is not supported.");
                }

                // A non-null result means the group sealed a message during this Add. The message
                // is queued and the group moves to the next endpoint.
                if (@sealed != null)
                    this.OnMessageSealed(addGroup, @sealed, handle, identity, userOptionsList);

                // The connection is read after any seal. If sealing moved the group on, the caller
                // sees the new connection, which may be null.
                return new BundlerAddResult(addGroup.CurrentConnection, resultId);
            }
        }

        /// <summary>
        /// Runs only from Send, with the lock held. Sealed messages already sit in pendingSends, so
        /// they are sent before the remainders appended here. For example, if group G sealed a
        /// message on connection X and then moved to Y, the sealed message goes to X and G's
        /// leftover content goes to Y.
        /// </summary>
        private void SendAddedRequests()
        {
            foreach (KeyValuePair<AddContentManagerGroupKey, AddGroup> kvpContentGroup in this.addGroupLookup)
            {
                AddContentManagerGroupKey groupKey = kvpContentGroup.Key;
                AddGroup group = kvpContentGroup.Value;
                foreach (EncodedRequestWithHandler encodedRequestWithHandler in group.Group
                    .EncodeAndClear())
                {
                    // Each remainder is tagged with its group's current connection, not the
                    // connection that was current when its content was added.
                    this.pendingSends.Add(new PendingSend(encodedRequestWithHandler, group.CurrentConnection,
                        groupKey.Identity, groupKey.UserOptionsList));
                }
            }

            // Every Add group is dropped after encoding, so the next Add for the same key starts a
            // new group with a freshly chosen connection.
            this.addGroupLookup.Clear();

            foreach (PendingSend pendingSend in this.pendingSends)
            {
                // A null connection means the handle offered no endpoint. The handler gets a
                // SEND_FAILURE result instead of a request being sent.
                if (pendingSend.Connection == null)
                {
                    // Dispatch error
                    this.DispatchError(pendingSend.Request.Handler);
                }
                else
                {
                    this.requestProvider.SendForceRequest(pendingSend.Request.Handler,
                        pendingSend.Identity, pendingSend.Request.Payload, null,
                        pendingSend.Request.MessageType, 0, pendingSend.UserOptionsList, null,
                        null, null, null, RequestRegistrationOptions.REGISTER_REQUEST,
                        RequestFailoverOptions.NoFailoverNeeded, pendingSend.Connection);
                }
            }

            // Emptied only after every entry has been sent or failed, so nothing sealed before
            // this Send carries over.
            this.pendingSends.Clear();
        }

        /// <summary>
        /// The handler runs on the dispatcher rather than inline, so it is never invoked while this
        /// Bundler's lock is held.
        /// </summary>
        private void DispatchError(IResponseHandler handler)
        {
            this.AsyncDispatcher.Dispatch(() =>
                handler.OnResponse(PlatformProxy.RequestResult.SEND_FAILURE, null, null, null));
        }

        /// <summary>
        /// The sealed message keeps the connection that was current when it was filled; only later
        /// content moves to the next endpoint.
        /// </summary>
        private void OnMessageSealed(AddGroup addGroup, EncodedRequestWithHandler @sealed, IEndpointSelectorHandle handle,
            AbstractIdentity identity, IList<MessageOption> userOptionsList)
        {
            this.pendingSends.Add(new PendingSend(@sealed, addGroup.CurrentConnection, identity, userOptionsList));
            // A null result here makes every later message from this group fail at Send, until the
            // group is cleared.
            ConnectionContext connection = NextConnection(handle);
            addGroup.CurrentConnection = connection;
        }

        /// <summary>
        /// The handle is asked for a connection only when a group is created; an existing group
        /// keeps whatever connection it currently has.
        /// </summary>
        private AddGroup FindAddGroup(IEndpointSelectorHandle handle, AbstractIdentity identity,
            IList<MessageOption> userOptionsList)
        {
            AddContentManagerGroupKey key = new AddContentManagerGroupKey(handle, identity, userOptionsList);
            if (this.addGroupLookup.TryGetValue(key, out AddGroup addGroup))
                return addGroup;

            ConnectionContext connection = NextConnection(handle);

            addGroup = new AddGroup(this.ResolveGroup(), connection);
            this.addGroupLookup.Add(key, addGroup);
            return addGroup;
        }

        /// <summary>
        /// Unhooks the six handlers attached in ResolveGroup before returning the group to the
        /// factory.
        /// </summary>
        private void ReleaseGroup(IContentManagerGroup group)
        {
            group.OnSubscriptionResult -= this.OnSubscriptionResultHandler;
            group.OnUnsubscriptionResult -= this.OnUnsubscriptionResultHandler;
            group.OnResubscriptionResult -= this.OnResubscriptionResultHandler;
            group.OnResolveAndRouteResult -= this.OnResolveAndRouteResultHandler;
            group.OnRouteResult -= this.OnRouteResultHandler;
            group.OnOpenResult -= this.OnOpenResultHandler;

            this.contentManagerGroupFactory.Release(group);
        }

        private void RaiseOnSubscriptionResultEvent(PlatformProxy.RequestResult status,
            Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<SubscriptionResult>> results, [CanBeNull] RequestGuid guid)
        {
            // The null-conditional call makes a result with no subscribers a no-op.
            this.OnSubscriptionResult?.Invoke(this, new ResultEventArgs<SubscriptionResult>(status, results, guid));
        }

        private void RaiseOnResubscriptionResultEvent(PlatformProxy.RequestResult status,
            Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<ResubscriptionResult>> results, [CanBeNull] RequestGuid guid)
        {
            this.OnResubscriptionResult?.Invoke(this, new ResultEventArgs<ResubscriptionResult>(status, results, guid));
        }

        private void RaiseOnUnsubscriptionResultEvent(PlatformProxy.RequestResult status,
            Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<UnsubscriptionResult>> results, [CanBeNull] RequestGuid guid)
        {
            this.OnUnsubscriptionResult?.Invoke(this,
                new ResultEventArgs<UnsubscriptionResult>(status, results, guid));
        }

        private void RaiseOnResolveAndRouteResultEvent(PlatformProxy.RequestResult status,
            Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<ResolveAndRouteResult>> results, [CanBeNull] RequestGuid guid)
        {
            this.OnResolveAndRouteResult?.Invoke(this,
                new ResultEventArgs<ResolveAndRouteResult>(status, results, guid));
        }

        private void RaiseOnRouteResultEvent(PlatformProxy.RequestResult status,
            Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<RouteResult>> results, [CanBeNull] RequestGuid guid)
        {
            this.OnRouteResult?.Invoke(this, new ResultEventArgs<RouteResult>(status, results, guid));
        }

        private void RaiseOnOpenResultEvent(PlatformProxy.RequestResult status,
            Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<OpenResult>> results, [CanBeNull] RequestGuid guid)
        {
            this.OnOpenResult?.Invoke(this, new ResultEventArgs<OpenResult>(status, results, guid));
        }

        /// <summary>
        /// Forwards the group's status, results and request guid unchanged; the group that sent it
        /// is not passed on.
        /// </summary>
        private void OnSubscriptionResultHandler(object sender, ResultEventArgs<SubscriptionResult> eventArgs)
        {
            this.RaiseOnSubscriptionResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }

        private void OnUnsubscriptionResultHandler(object sender, ResultEventArgs<UnsubscriptionResult> eventArgs)
        {
            this.RaiseOnUnsubscriptionResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }

        private void OnResubscriptionResultHandler(object sender, ResultEventArgs<ResubscriptionResult> eventArgs)
        {
            this.RaiseOnResubscriptionResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }

        private void OnResolveAndRouteResultHandler(object sender, ResultEventArgs<ResolveAndRouteResult> eventArgs)
        {
            this.RaiseOnResolveAndRouteResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }

        private void OnRouteResultHandler(object sender, ResultEventArgs<RouteResult> eventArgs)
        {
            this.RaiseOnRouteResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }

        private void OnOpenResultHandler(object sender, ResultEventArgs<OpenResult> eventArgs)
        {
            this.RaiseOnOpenResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }
    }

    /// <summary>
    /// Pairs an Add-path content manager group with the connection it is filling. The connection
    /// changes each time the group seals a message.
    /// </summary>
    internal sealed class AddGroup
    {
        private readonly IContentManagerGroup group;

        public AddGroup(IContentManagerGroup group, ConnectionContext currentConnection)
        {
            this.group = group;
            this.CurrentConnection = currentConnection;
        }

        public IContentManagerGroup Group => this.group;

        /// <summary>
        /// Set only by OnMessageSealed, under the Bundler lock; null means no endpoint was
        /// available.
        /// </summary>
        public ConnectionContext CurrentConnection { get; set; }
    }
}
