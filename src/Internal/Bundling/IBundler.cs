/*
 * Collects subscription, resubscription, unsubscription, resolve-and-route, route and open
 * requests, plus close content, so that Send can dispatch them. Each request Include takes the
 * content, an AbstractIdentity, a ConnectionContext and optional message options, and returns a
 * long. Results come back through one event per request kind, and each event carries
 * ResultEventArgs of the matching result type.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Bundling.Components;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;

namespace Talrotrolp.Bravelor.Internal.Bundling
{
    internal interface IBundler
    {
        event EventHandler<ResultEventArgs<SubscriptionResult>> OnSubscriptionResult;

        event EventHandler<ResultEventArgs<ResubscriptionResult>> OnResubscriptionResult;

        event EventHandler<ResultEventArgs<UnsubscriptionResult>> OnUnsubscriptionResult;

        event EventHandler<ResultEventArgs<ResolveAndRouteResult>> OnResolveAndRouteResult;

        event EventHandler<ResultEventArgs<RouteResult>> OnRouteResult;

        event EventHandler<ResultEventArgs<OpenResult>> OnOpenResult;

        /// <summary>
        /// Send takes no arguments and returns nothing, so its outcomes surface through the events
        /// above.
        /// </summary>
        void Send();

        /// <summary>
        /// userOptionsList defaults to null when the caller passes no extra message options.
        /// </summary>
        long Include(SubscriptionRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList = null);

        long Include(ResubscriptionRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList = null);

        long Include(UnsubscriptionRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList = null);

        long Include(ResolveAndRouteRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList = null);

        long Include(RouteRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList = null);

        long Include(OpenRequestContent content, AbstractIdentity identity, ConnectionContext connectionContext, IList<MessageOption> userOptionsList = null);

        /// <summary>
        /// Close content takes no identity or options and returns no id, unlike the request kinds.
        /// </summary>
        void Include(CloseContent content, ConnectionContext connectionContext);
    }
}
