/*
 * A group that takes content of six request kinds, each under a long result id. It exposes one
 * result event per kind, matching the events on IBundler. Include returns nothing. Add is declared
 * only for resolve-and-route and route content, and it returns an EncodedRequestWithHandler.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Bundling.Components;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    internal interface IContentManagerGroup
    {
        event EventHandler<ResultEventArgs<SubscriptionResult>> OnSubscriptionResult;

        event EventHandler<ResultEventArgs<ResubscriptionResult>> OnResubscriptionResult;

        event EventHandler<ResultEventArgs<UnsubscriptionResult>> OnUnsubscriptionResult;

        event EventHandler<ResultEventArgs<ResolveAndRouteResult>> OnResolveAndRouteResult;

        event EventHandler<ResultEventArgs<RouteResult>> OnRouteResult;

        event EventHandler<ResultEventArgs<OpenResult>> OnOpenResult;

        /// <summary>
        /// Unlike the Include overloads on IBundler, these take a long result id instead of
        /// identity, connection and options, and they return nothing.
        /// </summary>
        void Include(SubscriptionRequestContent content, long resultId);

        void Include(ResubscriptionRequestContent content, long resultId);

        void Include(UnsubscriptionRequestContent content, long resultId);

        void Include(ResolveAndRouteRequestContent content, long resultId);

        void Include(RouteRequestContent content, long resultId);

        void Include(OpenRequestContent content, long resultId);

        EncodedRequestWithHandler Add(ResolveAndRouteRequestContent content, long resultId);

        EncodedRequestWithHandler Add(RouteRequestContent content, long resultId);

        IReadOnlyCollection<EncodedRequestWithHandler> EncodeAndClear();

        /// <summary>
        /// EncodeRequests has the same signature as IContentManager.EncodeRequests, though this
        /// interface does not extend IContentManager.
        /// </summary>
        IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests();
    }
}
