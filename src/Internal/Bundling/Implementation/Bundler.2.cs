/*
 * Collects subscription-related request contents into groups and sends them in bulk later. Each
 * Include call tags the content with a new result id and hands it to the content manager group for
 * its connection, identity and option list. The first Include for a key creates that group from
 * the factory and wires it up. Send asks every group to encode its pending requests, passes each
 * one to the request provider, and empties the lookup. Result events raised by groups are
 * re-raised through the Bundler's own events, so callers can match outcomes to the ids Include
 * returned. One lock guards the group lookup and the id counter across Include, Send and Dispose.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Bundling.Components;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.DependencyInjection;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;

using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation
{
    internal class Bundler : DisposableBase, IBundler
    {
        /// <summary>
        /// Ids count up from FirstResultId, so the first Include on a new Bundler returns 1 and the
        /// second returns 2.
        /// </summary>
        public const long InvalidResultId = 0;
        public const long FirstResultId = 1;

        /// <summary>
        /// Each event fires when any group created by this Bundler reports results of that kind.
        /// The sender is the Bundler rather than the group, and the status, result set and request
        /// guid are passed on as received.
        /// </summary>
        public event System.EventHandler<ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionResult>> OnSubscriptionResult;
        public event System.EventHandler<ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ResubscriptionResult>> OnResubscriptionResult;
        public event System.EventHandler<ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.UnsubscriptionResult>> OnUnsubscriptionResult;
        public event System.EventHandler<ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.ResolveAndRouteResult>> OnResolveAndRouteResult;
        public event System.EventHandler<ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.RouteResult>> OnRouteResult;
        public event System.EventHandler<ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.OpenResult>> OnOpenResult;

        /// <summary>
        /// No groups are created here; the factory is asked for one only when Include first sees a
        /// key.
        /// </summary>
        public Bundler(IRequestProvider requestProvider, ITypedFactory<IContentManagerGroup> contentManagerGroupFactory)
        {
            this.requestProvider = requestProvider;
            this.contentManagerGroupFactory = contentManagerGroupFactory;
        }

        /// <summary>
        /// Encodes each group in the lookup and sends every resulting request with that group's key
        /// values, then empties the lookup so the next Include starts a new group. The whole flush
        /// runs under the lock, so Include calls on other threads wait until every request has been
        /// handed to the provider.
        /// </summary>
        public void Send()
        {
            lock (@lock)
            {
                DisposeGuard();

                // The key fields become the send parameters, so contents included with equal keys
                // travel with one identity, connection and option list.
                foreach (KeyValuePair<ContentManagerGroupKey, IContentManagerGroup> pair in contentManagerGroupLookup)
                {
                    ContentManagerGroupKey key = pair.Key;
                    IContentManagerGroup contentManager = pair.Value;
                    ConnectionContext connectionContext = key.Connection;
                    AbstractIdentity identity = key.Identity;
                    IList<MessageOption> userOptionsList = key.UserOptionsList;

                    // A group may yield any number of encoded requests, including none. Each
                    // request carries the response handler and message type the group produced for
                    // it.
                    foreach (EncodedRequestWithHandler item in contentManager.EncodeRequests())
                    {
                        requestProvider.SendForceRequest(
                            item.Handler,
                            identity,
                            item.Payload,
                            null,
                            item.MessageType,
                            0U,
                            userOptionsList,
                            null,
                            null,
                            null,
                            null,
                            RequestRegistrationOptions.REGISTER_REQUEST,
                            RequestFailoverOptions.NoFailoverNeeded,
                            connectionContext);
                    }
                }

                // Groups are dropped here without ReleaseGroup, so their event subscriptions stay
                // in place and results they report later still reach this Bundler's events.
                contentManagerGroupLookup.Clear();
            }
        }

        /// <summary>
        /// Each typed overload funnels into the generic Include, which returns the result id that
        /// later appears in the matching result event.
        /// </summary>
        public long Include(SubscriptionRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList) =>
            Include<SubscriptionRequestContent>(content, identity, connectionContext, userOptionsList);

        public long Include(ResubscriptionRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList) =>
            Include<ResubscriptionRequestContent>(content, identity, connectionContext, userOptionsList);

        public long Include(UnsubscriptionRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList) =>
            Include<UnsubscriptionRequestContent>(content, identity, connectionContext, userOptionsList);

        public long Include(ResolveAndRouteRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList) =>
            Include<ResolveAndRouteRequestContent>(content, identity, connectionContext, userOptionsList);

        public long Include(RouteRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList) =>
            Include<RouteRequestContent>(content, identity, connectionContext, userOptionsList);

        public long Include(OpenRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList) =>
            Include<OpenRequestContent>(content, identity, connectionContext, userOptionsList);

        public void Include(CloseContent content, ConnectionContext connectionContext)
        {
        }

        /// <summary>
        /// Allocates a result id, finds or creates the group for the key, and passes the content
        /// and id to that group's overload for the content's runtime type. Example: two
        /// subscription contents with equal keys get ids 5 and 6 and land in one group, while a
        /// third with a different identity gets id 7 and a new group.
        /// </summary>
        private long Include<TContent>(TContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList)
        {
            long resultId;
            ContentManagerGroupKey key;

            lock (@lock)
            {
                DisposeGuard();

                // The id is taken before the type switch, so content that reaches the default case
                // still uses up an id and may leave a newly created, empty group in the lookup.
                resultId = nextResultId++;

                key = new ContentManagerGroupKey(connectionContext, identity, userOptionsList);

                // Whether two calls share a group depends on how ContentManagerGroupKey compares
                // its connection, identity and option list.
                if (!contentManagerGroupLookup.TryGetValue(key, out IContentManagerGroup contentGroup))
                {
                    // The new group is wired to this Bundler's handlers before it is stored, so
                    // none of its results bypass the forwarding events.
                    contentGroup = ResolveGroup();

                    contentManagerGroupLookup.Add(key, contentGroup);
                }

                // Pattern matching on the runtime value picks the group's typed Include overload.
                switch (content)
                {
                    case SubscriptionRequestContent subscriptionContent:
                        contentGroup.Include(subscriptionContent, resultId);
                        break;

                    case ResubscriptionRequestContent resubscriptionContent:
                        contentGroup.Include(resubscriptionContent, resultId);
                        break;

                    case UnsubscriptionRequestContent unsubscriptionContent:
                        contentGroup.Include(unsubscriptionContent, resultId);
                        break;

                    case ResolveAndRouteRequestContent resolveAndRouteContent:
                        contentGroup.Include(resolveAndRouteContent, resultId);
                        break;

                    case RouteRequestContent routeContent:
                        contentGroup.Include(routeContent, resultId);
                        break;

                    case OpenRequestContent openContent:
                        contentGroup.Include(openContent, resultId);
                        break;

                    // A null content also lands here, because type patterns never match null. The
                    // message names TContent, the static type, not the runtime type.
                    default:
                        throw new System.NotSupportedException($"The specified content type '{typeof(TContent)}' is not supported.");
                }
            }

            // Nothing has been sent yet; the content goes out on the next Send.
            return resultId;
        }

        /// <summary>
        /// Subscribes six forwarding handlers on a fresh group from the factory. ReleaseGroup
        /// removes the same six, so the two lists must be changed together.
        /// </summary>
        private IContentManagerGroup ResolveGroup()
        {
            IContentManagerGroup group = contentManagerGroupFactory.Resolve();

            group.OnSubscriptionResult += OnSubscriptionResultHandler;
            group.OnUnsubscriptionResult += OnUnsubscriptionResultHandler;
            group.OnResubscriptionResult += OnResubscriptionResultHandler;
            group.OnResolveAndRouteResult += OnResolveAndRouteResultHandler;
            group.OnRouteResult += OnRouteResultHandler;
            group.OnOpenResult += OnOpenResultHandler;

            return group;
        }

        /// <summary>
        /// Unsubscribes before returning the group to the factory, so a group the factory reuses or
        /// tears down no longer calls into this Bundler.
        /// </summary>
        private void ReleaseGroup(IContentManagerGroup group)
        {
            group.OnSubscriptionResult -= OnSubscriptionResultHandler;
            group.OnUnsubscriptionResult -= OnUnsubscriptionResultHandler;
            group.OnResubscriptionResult -= OnResubscriptionResultHandler;
            group.OnResolveAndRouteResult -= OnResolveAndRouteResultHandler;
            group.OnRouteResult -= OnRouteResultHandler;
            group.OnOpenResult -= OnOpenResultHandler;

            contentManagerGroupFactory.Release(group);
        }

        /// <summary>
        /// The null-conditional invoke makes raising a no-op when nothing is subscribed. A new args
        /// object is built from the group's values.
        /// </summary>
        private void RaiseOnSubscriptionResultEvent(PlatformProxy.RequestResult status, IReadOnlySet<ResultIdAndResult<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionResult>> results, [CanBeNull] RequestGuid guid) =>
            OnSubscriptionResult?.Invoke(this, new ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionResult>(status, results, guid));

        private void RaiseOnResubscriptionResultEvent(PlatformProxy.RequestResult status, IReadOnlySet<ResultIdAndResult<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ResubscriptionResult>> results, [CanBeNull] RequestGuid guid) =>
            OnResubscriptionResult?.Invoke(this, new ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ResubscriptionResult>(status, results, guid));

        private void RaiseOnUnsubscriptionResultEvent(PlatformProxy.RequestResult status, IReadOnlySet<ResultIdAndResult<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.UnsubscriptionResult>> results, [CanBeNull] RequestGuid guid) =>
            OnUnsubscriptionResult?.Invoke(this, new ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.UnsubscriptionResult>(status, results, guid));

        private void RaiseOnResolveAndRouteResultEvent(PlatformProxy.RequestResult status, IReadOnlySet<ResultIdAndResult<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.ResolveAndRouteResult>> results, [CanBeNull] RequestGuid guid) =>
            OnResolveAndRouteResult?.Invoke(this, new ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.ResolveAndRouteResult>(status, results, guid));

        private void RaiseOnRouteResultEvent(PlatformProxy.RequestResult status, IReadOnlySet<ResultIdAndResult<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.RouteResult>> results, [CanBeNull] RequestGuid guid) =>
            OnRouteResult?.Invoke(this, new ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.RouteResult>(status, results, guid));

        private void RaiseOnOpenResultEvent(PlatformProxy.RequestResult status, IReadOnlySet<ResultIdAndResult<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.OpenResult>> results, [CanBeNull] RequestGuid guid) =>
            OnOpenResult?.Invoke(this, new ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.OpenResult>(status, results, guid));

        /// <summary>
        /// Each handler drops the group as sender and re-raises the same status, results and guid
        /// through the matching Raise method.
        /// </summary>
        private void OnSubscriptionResultHandler(object sender, ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionResult> eventArgs) =>
            RaiseOnSubscriptionResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);

        private void OnUnsubscriptionResultHandler(object sender, ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.UnsubscriptionResult> eventArgs) =>
            RaiseOnUnsubscriptionResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);

        private void OnResubscriptionResultHandler(object sender, ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ResubscriptionResult> eventArgs) =>
            RaiseOnResubscriptionResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);

        private void OnResolveAndRouteResultHandler(object sender, ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.ResolveAndRouteResult> eventArgs) =>
            RaiseOnResolveAndRouteResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);

        private void OnRouteResultHandler(object sender, ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.RouteResult> eventArgs) =>
            RaiseOnRouteResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);

        private void OnOpenResultHandler(object sender, ResultEventArgs<Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.OpenResult> eventArgs) =>
            RaiseOnOpenResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);

        /// <summary>
        /// Under the lock, every group still in the lookup is unhooked and returned to the factory.
        /// Groups already cleared by Send are no longer in the lookup and are not released here.
        /// Base disposal runs after the lock is released.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            lock (@lock)
            {
                // When isDisposing is false, the groups are left untouched, as in the standard
                // dispose pattern.
                if (isDisposing)
                {
                    foreach (IContentManagerGroup group in contentManagerGroupLookup.Values)
                    {
                        ReleaseGroup(group);
                    }

                    contentManagerGroupLookup.Clear();
                }
            }

            base.Dispose(isDisposing);
        }

        private readonly ITypedFactory<IContentManagerGroup> contentManagerGroupFactory;
        /// <summary>
        /// Maps each distinct key to its group. Include fills it, and Send and Dispose empty it.
        /// </summary>
        private readonly Dictionary<ContentManagerGroupKey, IContentManagerGroup> contentManagerGroupLookup = new Dictionary<ContentManagerGroupKey, IContentManagerGroup>();
        /// <summary>
        /// Include, Send and Dispose take this lock before touching the lookup or the id counter.
        /// </summary>
        private readonly object @lock = new object();

        /// <summary>
        /// Post-incremented under the lock in Include, so each call gets a distinct value within
        /// this instance.
        /// </summary>
        private long nextResultId = FirstResultId;

        private readonly IRequestProvider requestProvider;
    }
}
