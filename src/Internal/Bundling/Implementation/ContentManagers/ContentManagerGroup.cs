/*
 * Fans six typed request-content managers into one facade. Each Include overload hands content and
 * its result id to the manager for that request kind, while Add and EncodeAndClear reach only the
 * two routable managers. EncodeRequests gathers encoded output from all six in a fixed order. The
 * constructor subscribes to each manager's OnResult and re-raises it as the matching typed event
 * with this group as sender, so listeners attach to the group instead of to each manager. Dispose
 * detaches those handlers, after which manager results no longer reach the group's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// <summary>
    /// Holds no queued content itself; everything included or added stays in the wrapped managers,
    /// which the constructor receives rather than creates.
    /// </summary>
    internal class ContentManagerGroup : IContentManagerGroup, IDisposable
    {
        /// <summary>
        /// Each manager field backs one Include overload and one result event; the two
        /// IRoutableContentManager fields also back Add and EncodeAndClear.
        /// </summary>
        private readonly IContentManager<SubscriptionRequestContent, SubscriptionResult> _subscriptionRequestContentManager;
        private readonly IContentManager<UnsubscriptionRequestContent, UnsubscriptionResult> _unsubscriptionRequestContentManager;
        private readonly IContentManager<ResubscriptionRequestContent, ResubscriptionResult> _resubscriptionRequestContentManager;
        private readonly IRoutableContentManager<ResolveAndRouteRequestContent, ResolveAndRouteResult> _resolveAndRouteRequestContentManager;
        private readonly IRoutableContentManager<RouteRequestContent, RouteResult> _routeRequestContentManager;
        private readonly IContentManager<OpenRequestContent, OpenResult> _openRequestContentManager;

        /// <summary>
        /// The same six managers, seen through the non-generic IContentManager so EncodeRequests
        /// can loop over them; the list order sets the order of that method's output.
        /// </summary>
        private readonly List<IContentManager> _encoders;

        public ContentManagerGroup(IContentManager<SubscriptionRequestContent, SubscriptionResult> subscriptionRequestContentManager, IContentManager<UnsubscriptionRequestContent, UnsubscriptionResult> unsubscriptionRequestContentManager, IContentManager<ResubscriptionRequestContent, ResubscriptionResult> resubscriptionRequestContentManager, IRoutableContentManager<ResolveAndRouteRequestContent, ResolveAndRouteResult> resolveAndRouteRequestContentManager, IRoutableContentManager<RouteRequestContent, RouteResult> routeRequestContentManager, IContentManager<OpenRequestContent, OpenResult> openRequestContentManager)
        {
            _subscriptionRequestContentManager = subscriptionRequestContentManager;
            _unsubscriptionRequestContentManager = unsubscriptionRequestContentManager;
            _resubscriptionRequestContentManager = resubscriptionRequestContentManager;
            _resolveAndRouteRequestContentManager = resolveAndRouteRequestContentManager;
            _routeRequestContentManager = routeRequestContentManager;
            _openRequestContentManager = openRequestContentManager;

            // Order is subscription, unsubscription, resubscription, resolve-and-route, route,
            // open. A manager left out of this list still gets Include calls but its requests
            // never appear in EncodeRequests.
            _encoders = new List<IContentManager> { _subscriptionRequestContentManager, _unsubscriptionRequestContentManager, _resubscriptionRequestContentManager, _resolveAndRouteRequestContentManager, _routeRequestContentManager, _openRequestContentManager };

            // Every += here has a matching -= in Dispose; if one is dropped there, that manager
            // keeps a reference to this group and keeps forwarding results after disposal.
            _subscriptionRequestContentManager.OnResult += OnSubscriptionResultHandler;
            _unsubscriptionRequestContentManager.OnResult += OnUnsubscriptionResultHandler;
            _resubscriptionRequestContentManager.OnResult += OnResubscriptionResultHandler;
            _resolveAndRouteRequestContentManager.OnResult += OnResolveAndRouteResultHandler;
            _routeRequestContentManager.OnResult += OnRouteResultHandler;
            _openRequestContentManager.OnResult += OnOpenResultHandler;
        }

        /// <summary>
        /// Raised synchronously from inside the manager's own OnResult; with no handler attached,
        /// the null-conditional invoke skips it and the result is not delivered anywhere.
        /// </summary>
        public event EventHandler<ResultEventArgs<SubscriptionResult>> OnSubscriptionResult;
        public event EventHandler<ResultEventArgs<ResubscriptionResult>> OnResubscriptionResult;
        public event EventHandler<ResultEventArgs<UnsubscriptionResult>> OnUnsubscriptionResult;
        public event EventHandler<ResultEventArgs<ResolveAndRouteResult>> OnResolveAndRouteResult;
        public event EventHandler<ResultEventArgs<RouteResult>> OnRouteResult;
        public event EventHandler<ResultEventArgs<OpenResult>> OnOpenResult;

        /// <summary>
        /// Only unhooks from the managers; it does not dispose them, since the group did not create
        /// them.
        /// </summary>
        public void Dispose()
        {
            _subscriptionRequestContentManager.OnResult -= OnSubscriptionResultHandler;
            _unsubscriptionRequestContentManager.OnResult -= OnUnsubscriptionResultHandler;
            _resubscriptionRequestContentManager.OnResult -= OnResubscriptionResultHandler;
            _resolveAndRouteRequestContentManager.OnResult -= OnResolveAndRouteResultHandler;
            _routeRequestContentManager.OnResult -= OnRouteResultHandler;
            _openRequestContentManager.OnResult -= OnOpenResultHandler;
        }

        /// <summary>
        /// Plain pass-through. Which overload runs is chosen at compile time from the static type
        /// of the content argument.
        /// </summary>
        public void Include(SubscriptionRequestContent content, Int64 resultId)
        {
            _subscriptionRequestContentManager.Include(content, resultId);
        }

        public void Include(ResubscriptionRequestContent content, Int64 resultId)
        {
            _resubscriptionRequestContentManager.Include(content, resultId);
        }

        public void Include(UnsubscriptionRequestContent content, Int64 resultId)
        {
            _unsubscriptionRequestContentManager.Include(content, resultId);
        }

        public void Include(ResolveAndRouteRequestContent content, Int64 resultId)
        {
            _resolveAndRouteRequestContentManager.Include(content, resultId);
        }

        public void Include(RouteRequestContent content, Int64 resultId)
        {
            _routeRequestContentManager.Include(content, resultId);
        }

        public void Include(OpenRequestContent content, Int64 resultId)
        {
            _openRequestContentManager.Include(content, resultId);
        }

        /// <summary>
        /// Only the routable managers offer Add, which returns a sealed encoded request when the
        /// content no longer fits the open one, else null.
        /// </summary>
        public EncodedRequestWithHandler Add(ResolveAndRouteRequestContent content, Int64 resultId)
        {
            return _resolveAndRouteRequestContentManager.Add(content, resultId);
        }

        public EncodedRequestWithHandler Add(RouteRequestContent content, Int64 resultId)
        {
            return _routeRequestContentManager.Add(content, resultId);
        }

        /// <summary>
        /// Seals what the two routable managers hold open, resolve-and-route before route. A null
        /// from a manager means it had nothing to encode.
        /// </summary>
        public IReadOnlyCollection<EncodedRequestWithHandler> EncodeAndClear()
        {
            // A fresh list each call, so the caller owns it; if both managers return null the
            // collection is empty, never null.
            var encodedRequestWithHandlerCollection = new List<EncodedRequestWithHandler>();

            // Resolve-and-route is sealed first, so its request comes before the route request in
            // the returned collection.
            var resolveAndRouteRequestWithHandler = _resolveAndRouteRequestContentManager.EncodeAndClear();
            if (resolveAndRouteRequestWithHandler != null)
            {
                encodedRequestWithHandlerCollection.Add(resolveAndRouteRequestWithHandler);
            }

            var routeRequestWithHandler = _routeRequestContentManager.EncodeAndClear();
            if (routeRequestWithHandler != null)
            {
                encodedRequestWithHandlerCollection.Add(routeRequestWithHandler);
            }

            return encodedRequestWithHandlerCollection;
        }

        /// <summary>
        /// Unlike EncodeAndClear, this asks all six managers and flattens their collections in
        /// _encoders order. ToList materializes at once, so each manager's EncodeRequests runs
        /// here, exactly once, rather than whenever the caller enumerates.
        /// </summary>
        public IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests()
        {
            return _encoders
                .SelectMany(x => x.EncodeRequests())
                .ToList();
        }

        /// <summary>
        /// The raise helpers build new event args from the status, results set and guid instead of
        /// passing the manager's instance on; guid may be null and is forwarded as is.
        /// </summary>
        private void RaiseOnSubscriptionResultEvent(RequestResult status, Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<SubscriptionResult>> results, [CanBeNull] RequestGuid guid)
        {
            // The ?. reads the delegate once, so a handler removed on another thread between the
            // check and the call cannot cause a null dereference.
            OnSubscriptionResult?.Invoke(this, new ResultEventArgs<SubscriptionResult>(status, results, guid));
        }

        private void RaiseOnResubscriptionResultEvent(RequestResult status, Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<ResubscriptionResult>> results, [CanBeNull] RequestGuid guid)
        {
            OnResubscriptionResult?.Invoke(this, new ResultEventArgs<ResubscriptionResult>(status, results, guid));
        }

        private void RaiseOnUnsubscriptionResultEvent(RequestResult status, Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<UnsubscriptionResult>> results, [CanBeNull] RequestGuid guid)
        {
            OnUnsubscriptionResult?.Invoke(this, new ResultEventArgs<UnsubscriptionResult>(status, results, guid));
        }

        private void RaiseOnResolveAndRouteResultEvent(RequestResult status, Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<ResolveAndRouteResult>> results, [CanBeNull] RequestGuid guid)
        {
            OnResolveAndRouteResult?.Invoke(this, new ResultEventArgs<ResolveAndRouteResult>(status, results, guid));
        }

        private void RaiseOnRouteResultEvent(RequestResult status, Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<RouteResult>> results, [CanBeNull] RequestGuid guid)
        {
            OnRouteResult?.Invoke(this, new ResultEventArgs<RouteResult>(status, results, guid));
        }

        private void RaiseOnOpenResultEvent(RequestResult status, Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<OpenResult>> results, [CanBeNull] RequestGuid guid)
        {
            OnOpenResult?.Invoke(this, new ResultEventArgs<OpenResult>(status, results, guid));
        }

        /// <summary>
        /// The manager passed as sender is discarded; listeners see this group as sender, so they
        /// cannot tell which manager instance reported.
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
}
