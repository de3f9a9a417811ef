/*
 * Routes each kind of request content to its own typed content manager and relays each manager's
 * results back out as a matching typed event, so callers deal with one object instead of six.
 * Content goes in through the Include or Add overload picked by its type, and encoding pulls
 * pending requests back out of the managers. Results flow the other way: each manager's OnResult
 * is caught by a private handler that raises this group's own event. The handlers are attached in
 * the constructor and detached in Dispose. Static helpers take single result ids out of id maps
 * and build an order-independent connectivity key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Talrotrolp.Bravelor.Internal.Bundling.Components;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using static Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;
namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    internal class ContentManagerGroup : IContentManagerGroup, IDisposable
    {
        private readonly IContentManager<SubscriptionRequestContent, SubscriptionResult>
            subscriptionRequestContentManager;

        private readonly IContentManager<UnsubscriptionRequestContent, UnsubscriptionResult>
            unsubscriptionRequestContentManager;

        private readonly IContentManager<ResubscriptionRequestContent, ResubscriptionResult>
            resubscriptionRequestContentManager;

        private readonly IRoutableContentManager<ResolveAndRouteRequestContent, ResolveAndRouteResult>
            resolveAndRouteRequestContentManager;

        private readonly IRoutableContentManager<RouteRequestContent, RouteResult> routeRequestContentManager;

        private readonly IContentManager<OpenRequestContent, OpenResult> openRequestContentManager;

        /// <summary>
        /// Holds all six managers in a fixed order: subscription, unsubscription, resubscription,
        /// resolve-and-route, route, open. EncodeRequests concatenates their output in this order.
        /// </summary>
        private readonly List<IContentManager> encoders;

        public ContentManagerGroup(
            IContentManager<SubscriptionRequestContent, SubscriptionResult> subscriptionRequestContentManager,
            IContentManager<UnsubscriptionRequestContent, UnsubscriptionResult> unsubscriptionRequestContentManager,
            IContentManager<ResubscriptionRequestContent, ResubscriptionResult> resubscriptionRequestContentManager,
            IRoutableContentManager<ResolveAndRouteRequestContent, ResolveAndRouteResult>
                resolveAndRouteRequestContentManager,
            IRoutableContentManager<RouteRequestContent, RouteResult> routeRequestContentManager,
            IContentManager<OpenRequestContent, OpenResult> openRequestContentManager)
        {
            this.subscriptionRequestContentManager = subscriptionRequestContentManager;
            this.unsubscriptionRequestContentManager = unsubscriptionRequestContentManager;
            this.resubscriptionRequestContentManager = resubscriptionRequestContentManager;
            this.resolveAndRouteRequestContentManager = resolveAndRouteRequestContentManager;
            this.routeRequestContentManager = routeRequestContentManager;
            this.openRequestContentManager = openRequestContentManager;

            encoders = new List<IContentManager>
            {
                subscriptionRequestContentManager,
                unsubscriptionRequestContentManager,
                resubscriptionRequestContentManager,
                resolveAndRouteRequestContentManager,
                routeRequestContentManager,
                openRequestContentManager
            };

            // Each manager's result is relayed only while these handlers stay attached, from
            // construction until Dispose.
            this.subscriptionRequestContentManager.OnResult += OnSubscriptionResultHandler;
            this.unsubscriptionRequestContentManager.OnResult += OnUnsubscriptionResultHandler;
            this.resubscriptionRequestContentManager.OnResult += OnResubscriptionResultHandler;
            this.resolveAndRouteRequestContentManager.OnResult += OnResolveAndRouteResultHandler;
            this.routeRequestContentManager.OnResult += OnRouteResultHandler;
            this.openRequestContentManager.OnResult += OnOpenResultHandler;
        }

        public event EventHandler<ResultEventArgs<SubscriptionResult>> OnSubscriptionResult;
        public event EventHandler<ResultEventArgs<ResubscriptionResult>> OnResubscriptionResult;
        public event EventHandler<ResultEventArgs<UnsubscriptionResult>> OnUnsubscriptionResult;
        public event EventHandler<ResultEventArgs<ResolveAndRouteResult>> OnResolveAndRouteResult;
        public event EventHandler<ResultEventArgs<RouteResult>> OnRouteResult;
        public event EventHandler<ResultEventArgs<OpenResult>> OnOpenResult;

        /// <summary>
        /// Only detaches the relay handlers; the managers are not disposed and stay usable by
        /// whoever else holds them. After this, manager results no longer reach this group's
        /// events, but handlers already attached to those events stay attached.
        /// </summary>
        public void Dispose()
        {
            subscriptionRequestContentManager.OnResult -= OnSubscriptionResultHandler;
            unsubscriptionRequestContentManager.OnResult -= OnUnsubscriptionResultHandler;
            resubscriptionRequestContentManager.OnResult -= OnResubscriptionResultHandler;
            resolveAndRouteRequestContentManager.OnResult -= OnResolveAndRouteResultHandler;
            routeRequestContentManager.OnResult -= OnRouteResultHandler;
            openRequestContentManager.OnResult -= OnOpenResultHandler;
        }

        /// <summary>
        /// The Include overloads only forward to the manager for that content type and return
        /// nothing; no encoded request is produced until one of the encode methods runs.
        /// </summary>
        public void Include(SubscriptionRequestContent content, long resultId)
        {
            subscriptionRequestContentManager.Include(content, resultId);
        }

        public void Include(ResubscriptionRequestContent content, long resultId)
        {
            resubscriptionRequestContentManager.Include(content, resultId);
        }

        public void Include(UnsubscriptionRequestContent content, long resultId)
        {
            unsubscriptionRequestContentManager.Include(content, resultId);
        }

        public void Include(ResolveAndRouteRequestContent content, long resultId)
        {
            resolveAndRouteRequestContentManager.Include(content, resultId);
        }

        public void Include(RouteRequestContent content, long resultId)
        {
            routeRequestContentManager.Include(content, resultId);
        }

        public void Include(OpenRequestContent content, long resultId)
        {
            openRequestContentManager.Include(content, resultId);
        }

        /// <summary>
        /// Only the two routable managers offer Add, which hands the caller that manager's encoded
        /// request with its handler right away instead of waiting for an encode pass.
        /// </summary>
        public EncodedRequestWithHandler Add(ResolveAndRouteRequestContent content, long resultId)
        {
            return resolveAndRouteRequestContentManager.Add(content, resultId);
        }

        public EncodedRequestWithHandler Add(RouteRequestContent content, long resultId)
        {
            return routeRequestContentManager.Add(content, resultId);
        }

        /// <summary>
        /// Draws only from the resolve-and-route and route managers; a null from either is skipped.
        /// The list therefore holds zero, one or two items, with resolve-and-route first. For
        /// example, if only the route manager has pending content, the list is just its one
        /// request.
        /// </summary>
        public IReadOnlyCollection<EncodedRequestWithHandler> EncodeAndClear()
        {
            var encodedRequestWithHandlerCollection = new List<EncodedRequestWithHandler>();

            var resolveAndRouteRequestWithHandler = resolveAndRouteRequestContentManager.EncodeAndClear();
            if (resolveAndRouteRequestWithHandler != null)
            {
                encodedRequestWithHandlerCollection.Add(resolveAndRouteRequestWithHandler);
            }

            var routeRequestWithHandler = routeRequestContentManager.EncodeAndClear();
            if (routeRequestWithHandler != null)
            {
                encodedRequestWithHandlerCollection.Add(routeRequestWithHandler);
            }

            return encodedRequestWithHandlerCollection;
        }

        /// <summary>
        /// Calls EncodeRequests on all six managers in list order and flattens the results. ToList
        /// forces every manager's call to run here, not later when the caller enumerates.
        /// </summary>
        public IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests()
        {
            return encoders.SelectMany(x => x.EncodeRequests()).ToList();
        }

        /// <summary>
        /// The Raise methods use a null-conditional invoke, so nothing happens when the event has
        /// no subscribers. The sender passed on is this group, not the manager that produced the
        /// result, and the request guid may be null.
        /// </summary>
        private void RaiseOnSubscriptionResultEvent(RequestResult status,
            IReadOnlySet<ResultIdAndResult<SubscriptionResult>> results, [CanBeNull] RequestGuid guid)
        {
            OnSubscriptionResult?.Invoke(this,
                new ResultEventArgs<SubscriptionResult>(status, results, guid));
        }

        private void RaiseOnResubscriptionResultEvent(RequestResult status,
            IReadOnlySet<ResultIdAndResult<ResubscriptionResult>> results, [CanBeNull] RequestGuid guid)
        {
            OnResubscriptionResult?.Invoke(this,
                new ResultEventArgs<ResubscriptionResult>(status, results, guid));
        }

        private void RaiseOnUnsubscriptionResultEvent(RequestResult status,
            IReadOnlySet<ResultIdAndResult<UnsubscriptionResult>> results, [CanBeNull] RequestGuid guid)
        {
            OnUnsubscriptionResult?.Invoke(this,
                new ResultEventArgs<UnsubscriptionResult>(status, results, guid));
        }

        private void RaiseOnResolveAndRouteResultEvent(RequestResult status,
            IReadOnlySet<ResultIdAndResult<ResolveAndRouteResult>> results, [CanBeNull] RequestGuid guid)
        {
            OnResolveAndRouteResult?.Invoke(this,
                new ResultEventArgs<ResolveAndRouteResult>(status, results, guid));
        }

        private void RaiseOnRouteResultEvent(RequestResult status,
            IReadOnlySet<ResultIdAndResult<RouteResult>> results, [CanBeNull] RequestGuid guid)
        {
            OnRouteResult?.Invoke(this,
                new ResultEventArgs<RouteResult>(status, results, guid));
        }

        private void RaiseOnOpenResultEvent(RequestResult status,
            IReadOnlySet<ResultIdAndResult<OpenResult>> results, [CanBeNull] RequestGuid guid)
        {
            OnOpenResult?.Invoke(this,
                new ResultEventArgs<OpenResult>(status, results, guid));
        }

        /// <summary>
        /// Each handler ignores the manager sender and wraps the same status, results and request
        /// guid in new event args raised by the group.
        /// </summary>
        private void OnSubscriptionResultHandler(object sender, ResultEventArgs<SubscriptionResult> eventArgs)
        {
            RaiseOnSubscriptionResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }

        private void OnUnsubscriptionResultHandler(object sender, ResultEventArgs<UnsubscriptionResult> eventArgs)
        {
            RaiseOnUnsubscriptionResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }

        private void OnResubscriptionResultHandler(object sender, ResultEventArgs<ResubscriptionResult> eventArgs)
        {
            RaiseOnResubscriptionResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }

        private void OnResolveAndRouteResultHandler(object sender, ResultEventArgs<ResolveAndRouteResult> eventArgs)
        {
            RaiseOnResolveAndRouteResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }

        private void OnRouteResultHandler(object sender, ResultEventArgs<RouteResult> eventArgs)
        {
            RaiseOnRouteResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }

        private void OnOpenResultHandler(object sender, ResultEventArgs<OpenResult> eventArgs)
        {
            RaiseOnOpenResultEvent(eventArgs.Status, eventArgs.Results, eventArgs.RequestGuid);
        }
    }

    /// <summary>
    /// Helpers shared by content managers that track which result ids are waiting on a given key.
    /// </summary>
    internal static class ContentManagerUtil
    {
        /// <summary>
        /// Takes the id stored under the key and removes the mapping, so a second call with the
        /// same key returns false. On a miss, TryGetValue leaves resultId at its default of 0.
        /// </summary>
        public static bool GetResultIdAndRemoveMapping<TKey>(out long resultId, TKey key,
            IDictionary<TKey, long> resultIdMap)
        {
            if (!resultIdMap.TryGetValue(key, out resultId))
            {
                return false;
            }

            resultIdMap.Remove(key);
            return true;
        }

        /// <summary>
        /// Handles keys that map to several result ids. Each call takes one id, and the key is
        /// dropped once its set is empty. For example, with key → {5, 9}, the first call returns
        /// true with one of the two, and HashSet gives no order for which one. The second call
        /// returns the other and removes the key. A third call returns false with resultId 0. An
        /// empty set stored under the key by other code would make First throw
        /// InvalidOperationException, but this method never leaves one behind.
        /// </summary>
        public static bool GetResultIdAndRemoveMapping<TKey>(out long resultId, TKey key,
            IDictionary<TKey, HashSet<long>> resultIdMap)
        {
            HashSet<long> resultIds;
            if (!resultIdMap.TryGetValue(key, out resultIds))
            {
                resultId = 0;
                return false;
            }

            resultId = resultIds.First();
            resultIds.Remove(resultId);
            if (resultIds.Count < 1)
            {
                resultIdMap.Remove(key);
            }

            return true;
        }

        /// <summary>
        /// Builds a key that does not depend on input order by sorting a copy, so the caller's
        /// sequence is not changed, and joining with '|'. For example, {"b", "a", "c"} gives
        /// "a|b|c", and any ordering of those three gives the same string. Duplicates are kept
        /// ({"a", "a"} gives "a|a"), and empty input gives "". The sort uses the default string
        /// comparer, which depends on the current culture.
        /// </summary>
        public static string NormalizedConnectivity(IEnumerable<string> input)
        {
            var connectivities = new List<string>(input);
            connectivities.Sort();
            var ret = new StringBuilder();
            // Despite its name, this flag becomes true once an element has been written, so the
            // '|' separator goes before every element except the first and there is no leading or
            // trailing separator.
            var firstElement = false;
            foreach (var connectivity in connectivities)
            {
                if (firstElement)
                {
                    ret.Append('|');
                }

                firstElement = true;
                ret.Append(connectivity);
            }

            return ret.ToString();
        }
    }
}
