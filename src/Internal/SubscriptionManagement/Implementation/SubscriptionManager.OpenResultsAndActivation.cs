/*
 * Handles the results of route and open requests for subscription data sets, and moves data sets
 * between the activated and deactivated stream states. ProcessSuccessRouteResult and
 * ProcessErrorRouteResult sort each route outcome into buckets: open, reroute, or fail.
 * OnOpenResult then works under @lock. It reroutes leftovers, deactivates and activates data sets
 * per subscription, closes stream handles, and publishes all collected admin events once.
 * Activation and deactivation each pair a registry step with a state transition that may produce
 * an admin message. The session registry is updated at once, and the user registry through
 * returned access callbacks. Pending requests queued per connection are resent, and subscriptions
 * flagged to terminate on failover are terminated with a status message or snapshot error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Bundling.Components;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Components;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Handlers;
using Talrotrolp.Bravelor.Internal.TickDelivery;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal partial class SubscriptionManager : ISubscriptionManager
    {
        /// <summary>
        /// Sorts one route result into categorizedRouteResults. A non-route choice goes to the
        /// domain-elimination reroute list. If no connection is found for the routed stream, the
        /// data set goes to the connection-elimination list when the stream was routed to a
        /// different connection, otherwise to the domain-elimination list. During a Reroute, a
        /// result that lands on the connection the data set already used is dropped. Otherwise the
        /// data set is queued for opening under its subscription, remembers what it replaces and
        /// takes the new connection.
        /// </summary>
        private void ProcessSuccessRouteResult(RouteResult result,
                                               CategorizedRouteResults categorizedRouteResults,
                                               DataSetContext dataSetContext,
                                               SubscriptionInfo subscriptionInfo,
                                               RoutingContext<Dictionary<int, DataSetContext>> sharedContext,
                                               [CanBeNull] RequestGuid guid)
        {
            Precondition.ParameterNotNull(result, nameof(result));
            Precondition.ParameterNotNull(categorizedRouteResults, nameof(categorizedRouteResults));
            Precondition.ParameterNotNull(dataSetContext, nameof(dataSetContext));
            Precondition.ParameterNotNull(sharedContext, nameof(sharedContext));
            Precondition.ParameterNotNull(sharedContext.Handles, nameof(sharedContext.Handles));

            // A choice that is not a route result carries no route to open on, so the data set is
            // retried after domain elimination.
            if (!result.choice().isRouteResult())
            {
                categorizedRouteResults.DataSetsToRerouteAfterDomainElimination.Add(dataSetContext);
                return;
            }

            RouteSuccess routeSuccess = result.choice().routeResult();
            DataSetInfo dataSetInfo = dataSetContext.DataSet;
            String uts = dataSetInfo.Uts;
            // The connection comes back through the out parameter. The returned flag matters only
            // when that connection is NullConnection, where it picks between the two reroute
            // lists.
            bool isRoutedToDifferentConnection = GetConnectionFromRoutedStream(out ConnectionContext connectionCtx,
                                                                               subscriptionInfo,
                                                                               uts,
                                                                               routeSuccess,
                                                                               sharedContext.Connectivity,
                                                                               sharedContext.Handles,
                                                                               guid);
            // The static Equals also handles a null connectionCtx, returning false for it rather
            // than throwing.
            if (Equals(connectionCtx, ConnectionContext.NullConnection))
            {
                if (isRoutedToDifferentConnection)
                {
                    categorizedRouteResults.DataSetsToRerouteWithOptionalConnectionElimination.Add(dataSetContext);
                    return;
                }
                categorizedRouteResults.DataSetsToRerouteAfterDomainElimination.Add(dataSetContext);
                return;
            }

            // In a Reroute, DataSetsToReplace must hold at least one entry, since First() on an
            // empty sequence throws InvalidOperationException. Only the first entry's connection
            // is compared.
            if (sharedContext.OpType == OpType.Reroute && 
                Equals(connectionCtx, dataSetContext.DataSetsToReplace.First().Connection))
            {
                logger.Debug("Ignoring Reroute response with requestId {0} for dataset which has " +
                             "already been rerouted on {1}.", guid, connectionCtx);
                return;
            }

            // The same subscription or data set key reuses its list. For example, two data sets of
            // subscription S routed in one batch end up as one entry S -> [ds1, ds2].
            categorizedRouteResults.DataSetsToOpenPerSubInfo.GetValueOrStoreNew(subscriptionInfo).Add(dataSetInfo);
            categorizedRouteResults.DataSetsToReplacePerDataSets.GetValueOrStoreNew(dataSetInfo)
                .AddRange(dataSetContext.DataSetsToReplace);

            // The connection is assigned only on this path, so data sets sent to any reroute list
            // keep their previous connection.
            dataSetInfo.Connection = connectionCtx;
        }

        /// <summary>
        /// Unrecoverable statuses fail the data set through ProcessRouteFailure, with a result code
        /// holding the status and error text. Recoverable statuses add the data set to
        /// reroutableDataSets and set eliminateConnectionContext so the caller drops that
        /// connection. A status in neither set changes nothing, and the flag stays false.
        /// </summary>
        private void ProcessErrorRouteResult(string errorString,
                                             PlatformProxy.RequestResult errorStatus,
                                             DataSetContext routeContext,
                                             OpType opType,
                                             IList<DataSetContext> reroutableDataSets,
                                             StatusEventHolder eventHolder,
                                             [CanBeNull] RequestGuid guid,
                                             out bool eliminateConnectionContext)
        {
            // The out parameter must be set on every path, and false covers both the unrecoverable
            // and the unclassified case.
            eliminateConnectionContext = false;

            if (IsUnrecoverableError(errorStatus))
            {
                // The text reads "Route request failed with <status>: <errorString>", with the
                // status formatted through its ToString.
                ResultCode resultCode =
                    CreateResultCode(string.Format("Route request failed with {0}: {1}", errorStatus, errorString));
                ProcessRouteFailure(routeContext, resultCode, opType, eventHolder, guid);
                return;
            }

            if (IsRecoverableError(errorStatus))
            {
                reroutableDataSets.Add(routeContext);
                eliminateConnectionContext = true;
            }
        }

        private void OnOpenResult(object sender, ResultEventArgs<OpenResult> eventArgs)
        {
            RequestGuid guid = eventArgs.RequestGuid;
            try
            {
                lock (@lock)
                {
                    // Results arriving after Stop are only logged; no state changes and nothing is
                    // published.
                    if (IsStopped)
                    {
                        logger.Info("{0} called after {1}.", nameof(OnOpenResult), nameof(Stop));
                        return;
                    }

                    // Messages and access callbacks from every step gather here so they are
                    // published together at the end, after all state for this event has been
                    // updated.
                    StatusEventHolder eventHolder = new StatusEventHolder();
                    CategorizedOpenResults results = CategorizeOpenResults(eventArgs.Results,
                                                                           eventArgs.Status,
                                                                           eventHolder,
                                                                           guid);

                    // With no shared context there is no handle to reroute with and no count to
                    // decrement. The event ends here, and nothing in eventHolder is published.
                    if (results.SharedContext == null)
                    {
                        return;
                    }

                    if (results.DataSetsToRoute.Count > 0)
                    {
                        // Endpoint elimination is applied to the handle returned by Clone, not to
                        // the shared context's own ServiceHandle. That one handle is then shared
                        // by every group routed below.
                        IEndpointSelectorHandle serviceHandle = results.SharedContext.ServiceHandle.Clone();
                        if (results.ConnectionContextToEliminate != null)
                        {
                            serviceHandle.EliminateEndpoint(results.ConnectionContextToEliminate);
                        }

                        // Data sets are grouped by identity and user option, so each group is
                        // routed with its own identity and options. Each group gets a fresh
                        // SharedOpenContext carrying the same op type and service.
                        foreach (KeyValuePair<IdentityUserOptionPair, IList<DataSetContext>> kvp in
                            results.DataSetsToRoute)
                        {
                            SharedOpenContext sharedContext =
                                new SharedOpenContext(serviceHandle,
                                    results.SharedContext.OpType,
                                    results.SharedContext.Service);
                            // The cast requires the stored IList to also implement IReadOnlyList,
                            // as List<T> does. Any other implementation throws
                            // InvalidCastException, which ends in the catch block.
                            RouteImpl((IReadOnlyList<DataSetContext>)kvp.Value, kvp.Key.Identity, OptionsHelper.getOptions(kvp.Key.UserOption), sharedContext);
                        }
                    }

                    // Deactivations run before activations, so their messages and callbacks go
                    // into eventHolder first.
                    foreach (KeyValuePair<SubscriptionInfo, List<DataSetInfo>> kvp in results.DataSetsToDeactivate)
                    {
                        // Subscriptions that categorization marked as failed get no stream status
                        // change in either loop.
                        if (results.FailedSubscriptions.Contains(kvp.Key)) continue;

                        // The reason depends only on the operation type, so every subscription in
                        // this event gets the same reason text.
                        string reason = GetStreamStatusChangeReason(results.SharedContext.OpType);
                        List<AccessCallback> streamCallbacks;
                        // Deactivate unregisters the data sets, then returns the status message
                        // from the transition; the registry callbacks come back through
                        // streamCallbacks.
                        MessageImpl streamMessage = Deactivate(kvp.Key, kvp.Value, reason, guid, out streamCallbacks);
                        eventHolder.AppendMessage(streamMessage, kvp.Key.IsSnapshotSubscription());
                        eventHolder.AppendAccessCallbacks(streamCallbacks);
                    }

                    foreach (KeyValuePair<SubscriptionInfo, List<DataSetInfo>> kvp in results.DataSetsToActivate)
                    {
                        // Same failed-subscription filter as the deactivation loop.
                        if (results.FailedSubscriptions.Contains(kvp.Key)) continue;

                        string reason = GetStreamStatusChangeReason(results.SharedContext.OpType);
                        List<AccessCallback> streamCallbacks;
                        // Activate requires a non-null guid. A null RequestGuid on the event fails
                        // that precondition and ends in the catch block, skipping handle closing
                        // and publishing.
                        MessageImpl streamMessage = Activate(kvp.Key, kvp.Value, reason, guid, out streamCallbacks);
                        eventHolder.AppendMessage(streamMessage, kvp.Key.IsSnapshotSubscription());
                        eventHolder.AppendAccessCallbacks(streamCallbacks);
                    }

                    // Handles are closed only after the registries and stream states have been
                    // updated for this event.
                    CloseStreamHandles(results.DataSetsToClose);

                    // Runs once per event, after all routing, activation and closing have been
                    // queued.
                    results.SharedContext.DecrementReferenceCountByQueuedAmount();
                    eventHolder.Publish(adminPublisher);
                }
            }
            catch (Exception ex)
            {
                LogResultException(eventArgs, ex, "Open");
            }
        }

        /// <summary>
        /// If the update suggests a router, its streams move to that router's connection through
        /// ProcessUpdateRouteForOpen. This happens only when the router is in connectivity, has an
        /// active connection, and that connection differs from ctx; otherwise the update is logged
        /// and ignored. Without a router id, the streams are looked up on ctx and rerouted as
        /// OpType.Reroute, and the resulting events are published.
        /// </summary>
        private void ProcessUpdateRoute(UpdateRoute updateRoute,
                                        Dictionary<string, bool> connectivity,
                                        ConnectionContext ctx)
        {
            List<Int64> streamIds = updateRoute.streamIdList();
            // The null checks short-circuit from left to right, so route() is reached only when
            // newRoute() is not null.
            if (updateRoute.newRoute() != null && updateRoute.newRoute().route() != null
                    && !string.IsNullOrEmpty(updateRoute.newRoute().route().routerId()))
            {
                string routerId = updateRoute.newRoute().route().routerId();
                // Only the presence of the key is checked, not its bool value. For example,
                // connectivity {"R1": false} still lets a suggestion of R1 through.
                if (!connectivity.ContainsKey(routerId))
                {
                    logger.Warning("Suggested route in UpdateRoute is not in connectivity", null);
                    return;
                }

                // A router in connectivity can still lack an active connection in
                // activePointOfPresenceCtxMap, and such a suggestion is skipped.
                ConnectionContext newCtx =
                    activePointOfPresenceCtxMap.getConnection(new PointOfPresenceId(routerId));
                if (newCtx == null)
                {
                    logger.Warning("No connection found for the suggested route in UpdateRoute", null);
                    return;
                }

                // The streams already sit on the suggested connection, so nothing needs to move.
                if (newCtx.Equals(ctx))
                {
                    logger.Info("Suggested route in UpdateRoute has not changed", null);
                    return;
                }

                ProcessUpdateRouteForOpen(ctx, streamIds, newCtx);
            }
            else
            {
                // This holder is separate from any caller's holder and is published right after
                // the reroute.
                StatusEventHolder eventHolder = new StatusEventHolder();
                Dictionary<SubscriptionInfo, List<DataSetInfo>> dataSets = GetDataSetsByStreamIds(ctx, streamIds);
                Reroute(eventHolder, dataSets, OpType.Reroute, false);
                eventHolder.Publish(adminPublisher);
            }
        }

        /// <summary>
        /// With no new resolution, or one with no routed streams, the stream handles on ctx are
        /// resolved again. Otherwise the new routed streams are routed and opened, checked against
        /// connectivity.
        /// </summary>
        private void ProcessUpdateResolution(UpdateResolution updateResolution,
                                             Dictionary<String, bool> connectivity,
                                             ConnectionContext ctx)
        {
            List<Int64> streamHandles = updateResolution.streamHandleList();

            if (updateResolution.newResolution() == null ||
                updateResolution.newResolution().routedStreamList().Count == 0)
            {
                ProcessUpdateResolutionForResolve(ctx, streamHandles);
            }
            else
            {
                List<RoutedStream> newRoutedStreams = updateResolution.newResolution().routedStreamList();
                ProcessUpdateResolutionForRouteAndOpen(ctx, streamHandles, newRoutedStreams, connectivity);
            }
        }

        /// <summary>
        /// Replays one pending request. For ResolveAndRoute, every subscription not flagged
        /// TerminateOnFailover is resent in one ResolveAndRoute call. For Route, flagged contexts
        /// are removed from the request, and the rest are grouped by identity and request label and
        /// sent through Route. Flagged subscriptions from either branch are terminated with
        /// "Connection Down" after the switch, and their events are published once.
        /// </summary>
        private void ResendPendingRequest(PendingRequest pendingRequest)
        {
            List<SubscriptionInfo> failoverSubscriptions = new List<SubscriptionInfo>();
            switch (pendingRequest.RequestSelection)
            {
                case RequestSelection.ResolveAndRoute:
                {
                    logger.Verbose("Resending {0}", nameof(ResolveAndRouteRequest));
                    IList<SubscriptionInfo> pendingRequestSubInfos = new List<SubscriptionInfo>();
                    foreach (KeyValuePair<int, SubscriptionInfo> pair in pendingRequest.ResolveAndRouteRequest)
                    {
                        SubscriptionInfo subInfo = pair.Value;
                        if (subInfo.TerminateOnFailover)
                        {
                            logger.Verbose("Subscription terminated on failover (CID): {0} " +
                                           "on ctx: {1} request type: ResolveAndRoutePendingRequest",
                                           subInfo.CorrelationID, subInfo.Connection);
                            failoverSubscriptions.Add(subInfo);
                            continue;
                        }
                        pendingRequestSubInfos.Add(subInfo);
                    }

                    // If every subscription was flagged, nothing is resent.
                    if (pendingRequestSubInfos.Count > 0)
                    {
                        ResolveAndRoute(pendingRequestSubInfos, pendingRequest.Identity,
                                        pendingRequest.UserOptions, pendingRequest.OpType);
                    }
                }
                    break;
                case RequestSelection.Route:
                {
                    logger.Verbose("Resending {0}", nameof(RouteRequest));
                    Dictionary<int, DataSetContext> routeRequests = pendingRequest.RouteRequest;
                    Dictionary<IdentityUserOptionPair, Dictionary<int, DataSetContext>> routableDataSets =
                        new Dictionary<IdentityUserOptionPair, Dictionary<int, DataSetContext>>();

                    // The counter is not reset per group, so ids are unique across the whole call.
                    // For example, contexts A1, B1, A2 in that order get ids 0 and 2 in group A
                    // and 1 in group B.
                    int routeRequestId = 0;
                    // Loops over a copy of the keys because entries are removed from routeRequests
                    // inside the loop. Removing while enumerating the dictionary itself would
                    // throw InvalidOperationException.
                    foreach (int requestId in new List<int>(routeRequests.Keys))
                    {
                        DataSetContext context = routeRequests[requestId];
                        SubscriptionInfo subInfo = context.SubscriptionInfo;
                        if (subInfo.TerminateOnFailover)
                        {
                            logger.Verbose("Subscription terminated on failover (CID): {0} " +
                                           "streamId: {1} streamHandle: {2} on ctx: {3} " +
                                           "request type: RoutePendingRequest",
                                           subInfo.CorrelationID, context.DataSet.StreamId,
                                           context.DataSet.StreamHandle, subInfo.Connection);
                            failoverSubscriptions.Add(subInfo);
                            // This changes pendingRequest.RouteRequest itself, so its count
                            // afterwards covers only the contexts still to be routed.
                            routeRequests.Remove(requestId);
                            continue;
                        }

                        // The grouping key pairs the subscription's identity with its request
                        // label, which is the user-option half of the pair.
                        IdentityUserOptionPair key = new IdentityUserOptionPair(subInfo.Identity, subInfo.RequestLabel);
                        Dictionary<int, DataSetContext> reroutes = routableDataSets.GetValueOrStoreNew(key);
                        reroutes.Add(routeRequestId++, context);
                    }

                    // If every context was terminated, routeRequests is now empty and Route is
                    // skipped.
                    if (routeRequests.Count > 0)
                    {
                        Route(routableDataSets, pendingRequest.OpType);
                    }
                }
                    break;

                default:
                    // Any other selection resends nothing, and no failover terminations are
                    // collected for it.
                    JaltetraAssert.Fail();
                    break;
            }

            // Terminations from either branch run after the resend, and their events share one
            // holder and one publish.
            if (failoverSubscriptions.Count > 0)
            {
                StatusEventHolder eventHolder = new StatusEventHolder();
                foreach (SubscriptionInfo subInfo in failoverSubscriptions)
                {
                    TerminateSubscriptionAndPublishMessage(eventHolder, subInfo, "Connection Down", null);
                }
                eventHolder.Publish(adminPublisher);
            }
        }

        /// <summary>
        /// A snapshot subscription gets an ErrorInfo passed to OnSnapshotSubscriptionTerminated.
        /// Other subscriptions get a SubscriptionTerminated status message added to eventHolder,
        /// which the caller must publish. Both paths then drop the correlation and invoke the
        /// failure callback.
        /// </summary>
        private void TerminateSubscriptionAndPublishMessage(StatusEventHolder eventHolder,
                                                            SubscriptionInfo subInfo,
                                                            string messageText,
                                                            [CanBeNull] RequestGuid guid)
        {
            if (subInfo.IsSnapshotSubscription())
            {
                // These fields match the values given to CreateSubscriptionStatusMsg in the other
                // branch: source, code 0, category IO_ERROR, the message text and an empty
                // subcategory. Both kinds of subscription therefore report the same error details.
                ErrorInfo errorInfo = new ErrorInfo();
                errorInfo.setSource("SubscriptionManager");
                errorInfo.setCode(0);
                errorInfo.setCategory("IO_ERROR");
                errorInfo.setMessage(messageText);
                errorInfo.setSubcategory(string.Empty);
                OnSnapshotSubscriptionTerminated(subInfo, errorInfo, guid);
            }
            else
            {
                MessageImpl terminatedMessage =
                    AdminEventsUtil.CreateSubscriptionStatusMsg(adminSchema,
                                                                Names.SubscriptionTerminated,
                                                                "SubscriptionManager",
                                                                0,
                                                                "IO_ERROR",
                                                                messageText,
                                                                string.Empty,
                                                                subInfo.CorrelationID,
                                                                subInfo.TopicString,
                                                                guid);
                logger.Debug("Publishing message {0}", terminatedMessage);
                // False is passed because this branch only handles non-snapshot subscriptions.
                eventHolder.AppendMessage(terminatedMessage, false);
            }

            // Runs on both branches, after the snapshot callback or the status message has used
            // subInfo.
            TerminateSubscription(subInfo);
        }

        /// <summary>
        /// After the correlation is removed, RequestRecapWhileLocked for that correlation id only
        /// logs a warning.
        /// </summary>
        private void TerminateSubscription(SubscriptionInfo subInfo)
        {
            subscriptionCorrelation.Remove(subInfo.CorrelationID);
            subscriptionFailureCb(subInfo.CorrelationID);
        }

        /// <summary>
        /// The queued requests for ctx are removed from pendingRequests before the loop. The loop
        /// therefore walks a dictionary that pendingRequests no longer holds, and a connection with
        /// nothing queued is a no-op.
        /// </summary>
        private void SendPendingRequestsOnConnection(ConnectionContext ctx)
        {
            if (!pendingRequests.TryGetValue(ctx, out Dictionary<RequestId, PendingRequest> requestsToResend))
            {
                return;
            }

            pendingRequests.Remove(ctx);
            foreach (KeyValuePair<RequestId, PendingRequest> pair in requestsToResend)
            {
                PendingRequest pendingRequest = pair.Value;
                ResendPendingRequest(pendingRequest);
            }
        }

        /// <summary>
        /// A connection counts as active when activePointOfPresenceCtxMap returns a
        /// point-of-presence id for it.
        /// </summary>
        private bool IsActiveSubscriptionManagementConnection(ConnectionContext ctx)
        {
            return activePointOfPresenceCtxMap.getPointOfPresenceId(ctx) != null;
        }

        /// <summary>
        /// True while activePointOfPresenceCtxMap holds at least one entry.
        /// </summary>
        private bool SubscriptionManagementEndpointsAvailable()
        {
            return activePointOfPresenceCtxMap.Count > 0;
        }

        /// <summary>
        /// This check reads the connection's session feature, not activePointOfPresenceCtxMap. A
        /// connection can therefore pass this check while IsActiveSubscriptionManagementConnection
        /// returns false. Missing session info counts as not an endpoint.
        /// </summary>
        private bool IsSubscriptionManagementEndpoint(ConnectionContext ctx)
        {
            SessionInfo sessionInfo = platformProxy.GetConnectionSessionInfo(ctx);
            if (sessionInfo == null)
            {
                logger.Warning("SessionInfo is null for connection {0}", ctx);
                return false;
            }

            return sessionInfo.GetSingleFeature(SessionInfo.ConnectionProperty.e_POINT_OF_PRESENCE_ID) != null;
        }

        /// <summary>
        /// Sends one recap request per data set of the subscription. An unknown correlation id
        /// sends nothing and logs a warning.
        /// </summary>
        private void RequestRecapWhileLocked([NotNull] CorrelationID correlationId)
        {
            Precondition.ParameterNotNull(correlationId, nameof(correlationId));

            logger.Verbose("{0}: {1}", nameof(RequestRecapWhileLocked), correlationId);

            if (!subscriptionCorrelation.TryGetValue(correlationId, out SubscriptionInfo subscriptionInfo))
            {
                logger.Warning("Failed to send recap request. Cannot find "
                               + "subscription associated with correlation id: {0}", correlationId);
                return;
            }

            foreach (DataSetInfo dataSet in subscriptionInfo.GetDataSetInfos())
            {
                RequestRecapWhileLocked(dataSet);
            }
        }

        /// <summary>
        /// Builds a RecapRequest with one entry whose TopicId is the data set's stream handle, and
        /// sends it as a forced RECAP_REQUEST on the data set's connection. A subscription with
        /// three data sets therefore produces three separate requests.
        /// </summary>
        private void RequestRecapWhileLocked(DataSetInfo dataSet)
        {
            long handle = dataSet.StreamHandle;
            ConnectionContext ctx = dataSet.Connection;

            RecapRequestEntry entry = new RecapRequestEntry();
            entry.TopicId = handle;

            RecapRequest recapRequest = new RecapRequest();
            recapRequest.RecapList.Add(entry);

            // The request is encoded to plain text only when verbose logging is on.
            if (Logger.IsLoggable(System.Diagnostics.TraceLevel.Verbose))
            {
                logger.Verbose("Encoding and sending RecapRequest: {0} to context: {1}",
                               PlainTextEncoderUtil.encodeToString(recapRequest), ctx);
            }

            // The lambda captures recapRequest, so RecapRequestCb can log the exact request that
            // got an error response.
            requestProvider.SendForceRequest(
                new DelegateResponseHandler((result, prolog, payload, guid) =>
                                            {
                                                RecapRequestCb(result,
                                                               prolog,
                                                               payload,
                                                               recapRequest,
                                                               guid);
                                            }),
                null,
                recapRequest,
                null,
                MessageType.RECAP_REQUEST,
                0,
                null,
                null,
                null,
                ctx);
        }

        /// <summary>
        /// For non-snapshot subscriptions, each data set's stream id is set in subscriptionRegistry
        /// at once, and a matching update for userSubscriptionRegistry is queued as an access
        /// callback. Every data set, snapshot or not, is added to dataSetRegistry. A snapshot
        /// subscription returns an empty callback list.
        /// </summary>
        private void RegisterDataSets(SubscriptionInfo subscriptionInfo,
                                      IList<DataSetInfo> dataSets,
                                      [NotNull] RequestGuid guid,
                                      out List<AccessCallback> accessCallbacks)
        {
            Precondition.ParameterNotNull(subscriptionInfo, nameof(subscriptionInfo));
            Precondition.ParameterNotNull(dataSets, nameof(dataSets));
            Precondition.ParameterNotNull(guid, nameof(guid));

            accessCallbacks = new List<AccessCallback>();

            bool isSnapshot = subscriptionInfo.IsSnapshotSubscription();

            foreach (DataSetInfo ds in dataSets)
            {
                if (!isSnapshot)
                {
                    // this needs to be done for both the session thread subscriptionRegistry and the user thread
                    // userSubscriptionregistry. The session thread registry is stateful and needs to be updated
                    // immediately, where as the user thread registry is stateless and represents
                    // the state of things when the user thread is processing the accessCallbacks
                    // added to the spout.
                    List<SubscriptionStreamId> streamIds = new List<SubscriptionStreamId>()
                        {new SubscriptionStreamId(ds.StreamId, ds.Connection)};

                    TickDeliveryInfo tickInfo = ds.TickDeliveryInfo;
                    subscriptionRegistry.SetStreamIds(tickInfo, streamIds, guid);

                    // tickInfo and streamIds are fresh locals in each iteration, so each callback
                    // applies its own data set's values when it runs later.
                    accessCallbacks.Add(() => userSubscriptionRegistry.SetStreamIds(tickInfo, streamIds, guid));
                }

                dataSetRegistry.AddDataSet(ds, subscriptionInfo);
            }
        }

        /// <summary>
        /// A snapshot proceeds only when TryTransitionToCachedState returns Pending. It then builds
        /// a request-template-available message and sends a recap for each data set. Otherwise null
        /// is returned. For other subscriptions, only data sets whose LastStreamStatus is
        /// Deactivated flip to Activated and appear in the message. For example, statuses
        /// Activated, Deactivated, Deactivated give a two-stream message, and all Activated give
        /// null.
        /// </summary>
        private MessageImpl TransitionToActivatedState(SubscriptionInfo subscriptionInfo,
                                                       IList<DataSetInfo> dataSets,
                                                       string reason,
                                                       [CanBeNull] RequestGuid guid)
        {
            if (subscriptionInfo.IsSnapshotSubscription())
            {
                ISnapshotContext snapshotContext = subscriptionInfo.SnapshotContext;
                if (snapshotContext.TryTransitionToCachedState() != SnapshotContextState.Pending)
                {
                    return null;
                }

                // dataSets must not be empty here, since First() throws on an empty sequence. Only
                // the first data set's connection supplies the server address.
                ConnectionContext ctx = dataSets.First().Connection;
                string uuid = platformProxy.GetServerAddress(ctx).ToEndpointString();
                MessageImpl message =
                    AdminEventsUtil.CreateRequestTemplateAvailableMessage(adminSchema,
                                                                          subscriptionInfo.CorrelationID,
                                                                          uuid,
                                                                          guid);
                // request recap because we never sent one when the snapshot was initially opened
                foreach (DataSetInfo dataSet in dataSets)
                {
                    // Recaps go out only when the snapshot transition succeeds, once per data set.
                    RequestRecapWhileLocked(dataSet);
                }

                logger.Verbose("{0}", message);
                return message;
            }
            else
            {
                List<DataSetInfo> dataSetsActivated = new List<DataSetInfo>();
                foreach (DataSetInfo dataSet in dataSets)
                {
                    if (dataSet.LastStreamStatus == StreamStatus.Deactivated)
                    {
                        dataSetsActivated.Add(dataSet);
                        dataSet.LastStreamStatus = StreamStatus.Activated;
                    }
                }

                // Returning null means nothing changed state, so the caller receives no message
                // for this subscription.
                if (dataSetsActivated.Count == 0)
                {
                    return null;
                }

                IEnumerable<StreamInfo> streamInfos = GetStreamInfos(dataSetsActivated);
                MessageImpl message =
                    AdminEventsUtil.CreateSubscriptionStreamMsg(Names.SubscriptionStreamsActivated,
                                                                adminSchema,
                                                                subscriptionInfo.CorrelationID,
                                                                streamInfos,
                                                                guid,
                                                                subscriptionInfo.TopicString,
                                                                reason);
                logger.Verbose("{0}", message);
                return message;
            }
        }

        /// <summary>
        /// Registration always runs before the state transition, and the guid must be non-null.
        /// </summary>
        private MessageImpl Activate(SubscriptionInfo subscriptionInfo,
                                     IList<DataSetInfo> dataSets,
                                     string reason,
                                     [NotNull] RequestGuid guid,
                                     out List<AccessCallback> accessCallbacks)
        {
            Precondition.ParameterNotNull(guid, nameof(guid));
            RegisterDataSets(subscriptionInfo, dataSets, guid, out accessCallbacks);
            return TransitionToActivatedState(subscriptionInfo, dataSets, reason, guid);
        }

        /// <summary>
        /// Mirrors RegisterDataSets. Non-snapshot data sets are removed from subscriptionRegistry,
        /// and a user-registry removal is queued only when that removal found an entry. Every data
        /// set is removed from dataSetRegistry.
        /// </summary>
        private void UnregisterDataSets(SubscriptionInfo subscriptionInfo,
                                        IList<DataSetInfo> dataSets,
                                        out List<AccessCallback> accessCallbacks)
        {
            Precondition.ParameterNotNull(subscriptionInfo, nameof(subscriptionInfo));
            Precondition.ParameterNotNull(dataSets, nameof(dataSets));

            accessCallbacks = new List<AccessCallback>();

            bool isSnapshot = subscriptionInfo.IsSnapshotSubscription();

            foreach (DataSetInfo dataSet in dataSets)
            {
                // this needs to be done for both the session thread subscriptionRegistry and the user thread
                // userSubscriptionRegistry. The session thread registry is stateful and needs to be updated
                // immediately, where as the user thread registry is stateless and represents
                // the state of things when the user thread is processing the accessCallbacks
                // added to the spout.
                if (!isSnapshot)
                {
                    TickDeliveryInfo tickInfo = dataSet.TickDeliveryInfo;
                    bool removedEntry = subscriptionRegistry.Remove(tickInfo);
                    // These events can happen Out of order (Event A created on SessionE0 is closed on SessionE1.
                    // SessionE1 might handle this message before SessionE0 if the context is not properly
                    // rejoined or left in the proper state.

                    // We only add to the callback if we were able to remove a value from the stream registry.
                    // If there was no value to remove then we do not care about the user registry's state.
                    if (removedEntry)
                    {
                        // The callback reads dataSet.TickDeliveryInfo when it runs. The foreach
                        // variable is a new variable per iteration, so the callback refers to this
                        // data set.
                        accessCallbacks.Add(() => userSubscriptionRegistry.Remove(dataSet.TickDeliveryInfo));
                    }
                }
                // Runs for snapshot and non-snapshot data sets alike, whether or not a registry
                // entry was removed.
                dataSetRegistry.RemoveDataSet(dataSet, subscriptionInfo);
            }
        }

        /// <summary>
        /// A snapshot proceeds only when TryTransitionToPendingState returns Cached, and its
        /// pending message uses the context's StatusCid rather than the subscription's
        /// CorrelationID. For other subscriptions, only Activated data sets flip to Deactivated and
        /// are reported. For example, statuses Deactivated, Activated give a one-stream message,
        /// and none Activated gives null.
        /// </summary>
        private MessageImpl TransitionToDeactivatedState(SubscriptionInfo subscriptionInfo,
                                                         IList<DataSetInfo> dataSets,
                                                         string reason,
                                                         [CanBeNull] RequestGuid guid)
        {
            if (subscriptionInfo.IsSnapshotSubscription())
            {
                ISnapshotContext snapshotContext = subscriptionInfo.SnapshotContext;
                if (snapshotContext.TryTransitionToPendingState() != SnapshotContextState.Cached)
                {
                    return null;
                }

                MessageImpl message =
                    AdminEventsUtil.CreateRequestTemplatePendingMessage(adminSchema, snapshotContext.StatusCid(), guid);
                logger.Verbose("Request template goes into pending state due to failover. StatusCid: " +
                               "{0} RequestId: '{1}'.", snapshotContext.StatusCid(), guid);
                logger.Verbose("{0}", message);
                return message;
            }
            else
            {
                List<DataSetInfo> dataSetsDeactivated = new List<DataSetInfo>();
                foreach (DataSetInfo dataSet in dataSets)
                {
                    if (dataSet.LastStreamStatus == StreamStatus.Activated)
                    {
                        dataSetsDeactivated.Add(dataSet);
                        dataSet.LastStreamStatus = StreamStatus.Deactivated;
                    }
                }

                // With nothing flipped, null is returned, so repeated deactivation adds no
                // message.
                if (dataSetsDeactivated.Count == 0)
                {
                    return null;
                }

                IEnumerable<StreamInfo> streamInfos = GetStreamInfos(dataSetsDeactivated);
                MessageImpl message =
                    AdminEventsUtil.CreateSubscriptionStreamMsg(Names.SubscriptionStreamsDeactivated,
                                                                adminSchema,
                                                                subscriptionInfo.CorrelationID,
                                                                streamInfos,
                                                                guid,
                                                                subscriptionInfo.TopicString,
                                                                reason);
                logger.Verbose("{0}", message);
                return message;
            }
        }

        /// <summary>
        /// Unlike Activate, this checks no guid precondition, so guid may be null. Unregistering
        /// runs before the transition.
        /// </summary>
        private MessageImpl Deactivate(SubscriptionInfo subscriptionInfo,
                                       IList<DataSetInfo> dataSets,
                                       string reason,
                                       [CanBeNull] RequestGuid guid,
                                       out List<AccessCallback> accessCallbacks)
        {
            UnregisterDataSets(subscriptionInfo, dataSets, out accessCallbacks);
            return TransitionToDeactivatedState(subscriptionInfo, dataSets, reason, guid);
        }

        private void RecapRequestCb(PlatformProxy.RequestResult result,
                                    MessageProlog prolog,
                                    ByteBuffer payload,
                                    RecapRequest recapRequest,
                                    RequestGuid guid)
        {
            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Info("{0} invoked after {1} was called.", nameof(RecapRequestCb), nameof(Stop));
                }

                // Loggability is checked before the request is encoded to text, so the encoding
                // happens only when a warning will actually be written.
                if (result != PlatformProxy.RequestResult.SUCCESS
                    && result != PlatformProxy.RequestResult.PARTIAL_RESPONSE
                    && Logger.IsLoggable(System.Diagnostics.TraceLevel.Warning))
                {
                    logger.Warning("Recap request error response for request: {0}, requestId: {1}",
                        PlainTextEncoderUtil.encodeToString(recapRequest), guid);
                }
            }
        }
    }
}
