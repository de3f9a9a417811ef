/*
 * Decides whether routing requests can go out now, sends them as one bundle through a shared
 * routing context, and sorts the resolve-and-route and open responses into bucket objects that the
 * caller acts on. SendRouteRequestIfPossible reads both endpoint selector handles and then sends,
 * fails or queues the items. The two send methods bundle one request per item and call
 * bundler.Send once. Responses are matched through resolveAndRouteResultIdMap or openResultIdMap,
 * and each matched entry is removed and its shared context's reference count decremented. A
 * successful route flows through RouteTopicsFromResponse, then CategorizeRoutedStreams, then
 * StartSubscriptionAfterSuccesfulResolveAndRoute.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Bundling;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Components;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    /// <summary>
    /// Provides APIs for use by the SubscriptionManagement subsystem.
    /// </summary>
    internal partial class SubscriptionManager : ISubscriptionManager
    {
        /// <summary>
        /// Has three outcomes. If both handles report TryThis, the items are sent on the returned
        /// connection. If either reports Hopeless, every item is failed. Any other mix queues the
        /// items as a PendingRequest. Only the last two paths reach ReleaseHandles at the end.
        /// </summary>
        private void SendRouteRequestIfPossible(
            IReadOnlyList<DataSetContext> requestItems, AbstractIdentity identity, IList<MessageOption> userOptionsList,
            OpType opType, ServiceImpl service, EndpointSelectorHandles handles)
        {
            Precondition.ParameterNotNull(handles, "handles");
            // The connection and connectivity out values are used only on the TryThis path; on the
            // other paths they are ignored.
            var resolveEndpointStatus = handles.ResolveHandle.GetEndpoint(out var connection);
            var connectivityStatus = handles.ConnectivityHandle.GetConnectivity(out var connectivity);

            // Both statuses must be TryThis. One TryThis paired with a non-Hopeless status falls
            // through to queueing, not sending.
            if (resolveEndpointStatus == EndpointSelectorStatus.TryThis &&
                connectivityStatus == EndpointSelectorStatus.TryThis)
            {
                // There is a connection. Try it and don't release the handle yet.
                SendRouteRequest(requestItems, identity, userOptionsList, opType, service, connection, connectivity,
                                 handles);
                // Returning here skips ReleaseHandles, because the handles are passed into
                // SendRouteRequest and stored in its routing context for later use.
                return;
            }

            // A Hopeless status on either handle wins over queueing, so a request that cannot be
            // routed is never parked.
            if (resolveEndpointStatus == EndpointSelectorStatus.Hopeless ||
                connectivityStatus == EndpointSelectorStatus.Hopeless)
            {
                const string message = "No connection to send routable request";
                ResultCode result = CreateResultCode(message);

                // Every item fails with the same result code built from the fixed message.
                ProcessFailureToRoute(requestItems, opType, result);
            }
            else
            {
                // There is no connection. Let's queue the request for when a connection comes up.

                var requestItemsMap = new Dictionary<int, DataSetContext>();
                // Keys start at 1 because count is incremented before use. For example, three
                // contexts are stored under keys 1, 2 and 3. An empty list still queues a
                // PendingRequest with an empty map.
                int count = 0;
                foreach (var context in requestItems)
                {
                    count++;
                    requestItemsMap[count] = context;
                }
                var pendingRequest = new PendingRequest(requestItemsMap, identity, userOptionsList, opType, service);
                // NullConnection is used because no connection exists yet to tie the pending
                // request to.
                AddPendingRequest(pendingRequest, ConnectionContext.NullConnection);
            }

            // Release both handles: There is no connection; We are done with them.
            handles.ReleaseHandles();
        }

        /// <summary>
        /// Registers a PendingRequest before bundling so that its RequestId can go into the shared
        /// ResolveAndRouteRoutingContext. A non-null empty list is rejected. A null list passes the
        /// guard and is handled by EmptyIfNull, so a pending request is still added and
        /// bundler.Send is still called.
        /// </summary>
        private void SendResolveAndRouteRequest(
            IList<SubscriptionInfo> requestItems, AbstractIdentity identity, IList<MessageOption> userOptionsList,
            OpType opType, ServiceImpl service, ConnectionContext sendContext, IReadOnlyList<string> connectivity, EndpointSelectorHandles handles)
        {
            if (requestItems != null && requestItems.Count < 1)
            {
                logger.Warning("Empty routable request is not sent.");
                return;
            }

            // The map is still empty when it is passed into the PendingRequest and the shared
            // context. The loop below fills it only after both of those calls.
            var requestItemsMap =
                new Dictionary<int, SubscriptionInfo>();
            PendingRequest pendingRequest = new PendingRequest(
                requestItemsMap, identity, userOptionsList, opType, service);
            // The id returned here is the one the shared context carries, so this call must come
            // before the context is built.
            RequestId routableRequestId = AddPendingRequest(pendingRequest, sendContext);

            var sharedContext = new ResolveAndRouteRoutingContext(
                identity, userOptionsList, sendContext, opType, service, routableRequestId, requestItemsMap, handles, connectivity);

            foreach (var requestItem in requestItems.EmptyIfNull())
            {
                // BundleRequest returns an int id for the bundled item. That id becomes the map
                // key, which links a later response back to its SubscriptionInfo.
                var id = BundleRequest(requestItem, identity, userOptionsList, opType,
                                       sharedContext, connectivity, sendContext);
                requestItemsMap[id] = requestItem;
            }

            logger.Info("Send routable request to {0}", sendContext);
            // Sent only once, after every item has been bundled, so all items leave together on
            // sendContext.
            bundler.Send();
        }

        /// <summary>
        /// Bundles one request per DataSetContext on a connection that is already chosen. Unlike
        /// SendResolveAndRouteRequest, it registers no PendingRequest and discards the ids that
        /// BundleRequest returns. The same empty-list and null-list rules apply.
        /// </summary>
        private void SendRouteRequest(
            IReadOnlyList<DataSetContext> requestItems, AbstractIdentity identity, IList<MessageOption> userOptionsList,
            OpType opType, ServiceImpl service, ConnectionContext sendContext, IReadOnlyList<string> connectivity, EndpointSelectorHandles handles)
        {
            if (requestItems != null && requestItems.Count < 1)
            {
                logger.Warning("Empty routable request is not sent.");
                return;
            }

            // The handles and connectivity go into the shared context, so their ownership passes
            // to that context instead of being released here.
            var sharedContext = new RoutingContext<Dictionary<int, DataSetContext>>(
                identity, userOptionsList, sendContext, opType, service, null, handles, connectivity);

            foreach (var requestItem in requestItems.EmptyIfNull())
            {
                BundleRequest(requestItem, identity, userOptionsList, opType, sharedContext, connectivity,
                              sendContext);
            }
            logger.Info("Send routable request to {0}", sendContext);
            // A single send covers every item bundled in the loop above.
            bundler.Send();
        }

        /// <summary>
        /// Returns true when a response no longer applies. That happens when the subscription is
        /// cancelled, when its current connection differs from the one the request was sent on, or
        /// when a Reresolve response carries a topic other than the one now computed for the
        /// subscription. For example, a response from connection A for a subscription already moved
        /// to B is ignored.
        /// </summary>
        private bool ShouldIgnoreResolveAndRouteResponse(
            [NotNull] ResolveAndRouteResultContext context)
        {
            Precondition.ParameterNotNull(context, nameof(context));

            var subscriptionInfo = context.SubscriptionInfo;
            var sharedContext = context.SharedContext;
            var connectionContext = sharedContext.Connection;
            var opType = sharedContext.OpType;

            // The current topic is derived from the live subscription and opType, so it can differ
            // from the topic that was recorded when the request was sent.
            var updateTopic = GetTopicFromSubscriptionInfo(subscriptionInfo, opType).ToString();

            var cancelled = subscriptionInfo.SubscriptionStatus() ==
                            Components.SubscriptionStatus.Cancelled;
            var alreadyRerouted = !ObjectEx.Equals(subscriptionInfo.Connection, connectionContext);
            // This test applies only to Reresolve. For other op types a differing topic string
            // never causes the response to be ignored.
            var resubscribedDuringUpdate = context.TopicString != updateTopic &&
                                           opType == OpType.Reresolve;

            bool ignore = cancelled || alreadyRerouted || resubscribedDuringUpdate;

            // The reason text is built only when verbose logging is enabled, so the StringBuilder
            // work is skipped otherwise.
            if (ignore && Logger.IsLoggable(System.Diagnostics.TraceLevel.Verbose))
            {
                StringBuilder msg =
                    new StringBuilder("Ignoring ResolveAndRoute response because ");
                // The reasons are independent, so more than one can be appended to the same
                // message.
                if (cancelled)
                    msg.Append("the subscription is cancelled.");
                if (alreadyRerouted)
                {
                    msg.Append("the subscription has already been rerouted.");
                    msg.Append(string.Format("Response received from {0} ", connectionContext));
                    msg.Append(string.Format("but subscription is on {0}.",
                                             subscriptionInfo.Connection));
                }
                if (resubscribedDuringUpdate)
                    msg.Append(
                        "the subscription was resubscribed while UpdateStreams was in progress.");

                logger.Verbose(msg.ToString());
            }
            return ignore;
        }

        /// <summary>
        /// Sorts ResolveAndRouteResults into buckets via classification by which operations should be performed as a result of the response.
        /// Buckets are organized in a CategorizedResolveAndRouteResults object helper.
        /// </summary>
        /// <param name="results">An enumerable of ResolvedAndRouteResults to be categorized.</param>
        /// <param name="status">The status of the routine that returned the results.</param>
        /// <param name="eventHolder">The object that currently holds multiple events destined for applications.</param>
        /// <param name="guid">The unique request ID associated with the results.</param>
        /// <returns>A CategorizedResolveAndRouteResults object containing the categorized results.</returns>
        private CategorizedResolveAndRouteResults CategorizeResolveAndRouteResults(
            Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<ResolveAndRouteResult>> results, PlatformProxy.RequestResult status, StatusEventHolder eventHolder, [CanBeNull] Requests.RequestGuid guid)
        {
            // Both collections are read in the loop, so a null value for either is rejected before
            // any result is processed.
            Precondition.ParameterNotNull(results, nameof(results));
            Precondition.ParameterNotNull(eventHolder, nameof(eventHolder));

            CategorizedResolveAndRouteResults buckets = new CategorizedResolveAndRouteResults();

            // An id missing from the map is logged and skipped, for example when its response was
            // already handled and its entry removed.
            foreach (var resultAndId in results)
            {
                ResolveAndRouteResultContext context;
                if (!resolveAndRouteResultIdMap.TryGetValue(resultAndId.ResultId, out context))
                {
                    logger.Verbose("Received resolve and route response for unknown ID: '{0}' with requestId: '{1}'",
                                   resultAndId.ResultId, guid);

                    continue;
                }

                // The first matched result sets the routing context. Every later result in this
                // batch is then counted and routed against that same context object.
                if (buckets.RoutingContext == null)
                    buckets.RoutingContext = context.SharedContext;

                // The map entry, the reference count and the pending item are all released before
                // the ignore check. A stale response therefore still frees its bookkeeping instead
                // of leaving it behind.
                resolveAndRouteResultIdMap.Remove(resultAndId.ResultId);
                buckets.RoutingContext.QueueReferenceDecrement();
                var opType = buckets.RoutingContext.OpType;

                // PendingItems is keyed by int, so the result id is cast down to int for the
                // lookup.
                buckets.RoutingContext.PendingItems.Remove((int)resultAndId.ResultId);

                if (ShouldIgnoreResolveAndRouteResponse(context))
                    continue;

                SubscriptionInfo subscriptionInfo = context.SubscriptionInfo;

                Union<ResolveAndRouteResult, string> resultUnion = resultAndId.Result;

                // Item2 holds error text in place of a ResolveAndRouteResult. That case goes to
                // ProcessErrorResolveAndRouteResult with the overall request status.
                if (resultUnion.HasItem2)
                {
                    ProcessErrorResolveAndRouteResult(subscriptionInfo, status, resultUnion.Item2, buckets, guid);

                    continue;
                }

                ResolveAndRouteResult result = resultUnion.Item1;

                // Any choice other than topic routing counts as a resolution failure. The
                // subscription is queued to fail with a result code built from the error choice.
                if (!result.choice().isTopicRouting())
                {
                    logger.Warning("Resolution failed. Topic: '{0}' RequestId: '{1}'.",
                                   subscriptionInfo.TopicString, guid);
                    var resultCode = CreateResultCode(result.choice().error());
                    buckets.SubscriptionsToFail.Add(subscriptionInfo, resultCode);
                    continue;
                }

                // Only successful topic routings reach this point, and they may add data sets to
                // open, reroute or fail.
                RouteTopicsFromResponse(context, result.choice().topicRouting(), buckets, eventHolder, guid);
            }

            return buckets;
        }

        /// <summary>
        /// Handles each matched open result in a fixed order. Stale or cancelled results are
        /// closed. Error text is handled according to the request status. An error choice fails the
        /// subscription. An opened stream either triggers a reroute because its service is down, or
        /// is passed to ProcessOpenSuccess.
        /// </summary>
        private CategorizedOpenResults CategorizeOpenResults(
            Infrastructure.Collections.IReadOnlySet<ResultIdAndResult<OpenResult>> results, PlatformProxy.RequestResult status, StatusEventHolder eventHolder, [CanBeNull] Requests.RequestGuid guid)
        {
            Precondition.ParameterNotNull(results, nameof(results));
            Precondition.ParameterNotNull(eventHolder, nameof(eventHolder));

            CategorizedOpenResults buckets = new CategorizedOpenResults();

            foreach (var resultAndId in results)
            {
                OpenResultContext openResultContext;
                if (!openResultIdMap.TryGetValue(resultAndId.ResultId, out openResultContext))
                {
                    logger.Verbose("Received open result for unknown result ID '{0}' with requestId '{1}'.", resultAndId.ResultId, guid);

                    continue;
                }

                // Every result in the batch is checked against the first result's shared context,
                // and the outcome is logged through ReleaseLogAndContinue.
                if (buckets.SharedContext != null)
                {
                    Precondition.ReleaseLogAndContinue(
                         buckets.SharedContext == openResultContext.SharedContext,
                         "All OpenResults must share a context.");
                }
                else
                {
                    buckets.SharedContext = openResultContext.SharedContext;
                }

                openResultIdMap.Remove(resultAndId.ResultId);
                buckets.SharedContext.QueueReferenceDecrement();

                //Unpack common variables
                var dataSetContext = openResultContext.DataSetContext;
                var dataSetInfo = dataSetContext.DataSet;
                var subscriptionInfo = dataSetContext.SubscriptionInfo;
                var dataSetsToReplace = dataSetContext.DataSetsToReplace;

                // ShouldProcessDataSet compares the data set with the subscription and the list of
                // data sets it was meant to replace.
                var processDataSet = ShouldProcessDataSet(dataSetInfo, subscriptionInfo, dataSetsToReplace);
                if (!processDataSet)
                {
                    logger.Debug(
                        "Ignoring OpenResponse with requestId {0} as it's no longer relevant to subscription '{1}.'",
                        guid,
                        subscriptionInfo);
                }

                // A result is ignored when its subscription is cancelled or its data set is no
                // longer relevant.
                var ignoreResult = subscriptionInfo.SubscriptionStatus() == Components.SubscriptionStatus.Cancelled || !processDataSet;

                var unionResult = resultAndId.Result;
                var exceptionOrErrorCode = unionResult.HasItem2;

                var openResultError = !exceptionOrErrorCode && unionResult.Item1.choice().isError();
                var openResultOpened = !exceptionOrErrorCode && unionResult.Item1.choice().isOpened();

                //Unpack Opened & Error Macro Variables
                OpenResult openResult;
                // The stream handle and id are stored before the ignore check, so a data set sent
                // to DataSetsToClose still carries the stream that was actually opened.
                if (openResultOpened)
                {
                    var opened = unionResult.Item1.choice().opened();
                    dataSetInfo.StreamHandle = opened.streamHandle();
                    dataSetInfo.StreamId = opened.streamId();
                }

                // An ignored result is closed whatever its outcome, including error text or an
                // error choice.
                if (ignoreResult)
                {
                    buckets.DataSetsToClose.Add(dataSetInfo);
                    continue;
                }

                if (exceptionOrErrorCode)
                {
                    string errorMessage = unionResult.Item2;

                    // The status of the whole request decides what happens. The first five
                    // statuses are treated as unrecoverable and the next two as recoverable. Any
                    // other status matches no case, so the loop continues with nothing recorded
                    // for this result.
                    switch (status)
                    {
                        case PlatformProxy.RequestResult.FINAL_RESPONSE:
                        case PlatformProxy.RequestResult.PARTIAL_RESPONSE:
                        case PlatformProxy.RequestResult.ERROR_COMM:
                        case PlatformProxy.RequestResult.AUTH_FAILURE:
                        case PlatformProxy.RequestResult.SEND_FAILURE:
                            string msg =
                                string.Format("Unrecoverable error '{0}' encountered for OpenRequest: {1}{2}",
                                              status, errorMessage, Environment.NewLine)
                                + "    Topic: " + subscriptionInfo.TopicString + Environment.NewLine
                                + "    UTS: " + dataSetInfo.Uts;
                            logger.Warning("{0}{1} RequestId: {2}", msg, Environment.NewLine, guid);

                            // Failure processing runs only if the data set is still on the
                            // connection the open was sent to. The subscription is added to
                            // FailedSubscriptions either way.
                            if (dataSetInfo.Connection.Equals(openResultContext.ConnectionContext))
                                ProcessOpenFailure(dataSetContext, CreateResultCode(msg), openResultContext.OpType, eventHolder, guid);

                            buckets.FailedSubscriptions.Add(subscriptionInfo);

                            break;
                        case PlatformProxy.RequestResult.TIMEOUT:
                        case PlatformProxy.RequestResult.IO_ERROR:
                            logger.Verbose(
                                         "Recoverable error '{0}' encountered for Open.{4}    Topic: {1}{4}    UTS: {2}{4}    RequestId: {3}",
                                         status, subscriptionInfo.TopicString, dataSetInfo.Uts, guid,
                                         Environment.NewLine);

                            // A TerminateOnFailover subscription turns this recoverable error into
                            // a failure instead of a reroute.
                            if (subscriptionInfo.TerminateOnFailover)
                            {
                                string openError = string.Format("Received '{0}' for terminateOnFailover subscription.", status);
                                logger.Verbose("{0} RequestId: {1}", openError, guid);

                                var resultCode = CreateResultCode(openError);
                                ProcessOpenFailure(dataSetContext, resultCode, openResultContext.OpType, eventHolder, guid);
                                buckets.FailedSubscriptions.Add(subscriptionInfo);

                                break;
                            }

                            // Otherwise the data set becomes a reroute candidate, and the
                            // connection that timed out is marked for elimination. If several
                            // results set it, the last one in the batch wins.
                            AddDataSetToRouteCandidatesMap(subscriptionInfo, buckets.DataSetsToRoute, dataSetInfo, dataSetsToReplace);

                            buckets.ConnectionContextToEliminate = openResultContext.ConnectionContext;
                            break;
                    }
                    continue;
                }

                // Only results without error text reach this point, so Item1 exists.
                openResult = unionResult.Item1;

                if (openResultError)
                {
                    ProcessOpenFailure(openResultContext.DataSetContext, CreateResultCode(openResult.choice().error()), openResultContext.OpType, eventHolder, guid);

                    buckets.FailedSubscriptions.Add(openResultContext.DataSetContext.SubscriptionInfo);
                    continue;
                }

                if (openResultOpened)
                {
                    // Clears the update state now that the stream is open.
                    dataSetInfo.UpdateState = UpdateStateType.None;

                    var dataSetService = dataSetInfo.Service;
                    // Precondition.Release checks that the data set has a service before
                    // GetServiceId is called on it.
                    Precondition.Release(dataSetService != null, string.Format("Unknown service from topic '{0}' ", subscriptionInfo.QualifiedSubscriptionString) +
                                                                 string.Format("on Open response with requestId '{0}'.", guid));
                    var serviceId = dataSetService.GetServiceId();

                    // The stream opened, but the service is recorded as down on the connection it
                    // was opened on, so it is not activated.
                    if (serviceAvailabilityMap.IsServiceDownOnConnection(openResultContext.ConnectionContext, serviceId))
                    {
                        if (subscriptionInfo.TerminateOnFailover)
                        {
                            const string message = "ROUTE_DOWN before OpenRequest for terminateOnFailover subscription.";
                            logger.Verbose("{0} RequestId: {1}", message, guid);

                            var resultCode = CreateResultCode(message);

                            ProcessOpenFailure(dataSetContext, resultCode, openResultContext.OpType, eventHolder, guid);

                            buckets.FailedSubscriptions.Add(subscriptionInfo);

                            continue;
                        }

                        // The data set is both rerouted and closed, so the newly opened stream is
                        // dropped and a new route is looked for.
                        AddDataSetToRouteCandidatesMap(subscriptionInfo, buckets.DataSetsToRoute, dataSetInfo, dataSetsToReplace);
                        buckets.DataSetsToClose.Add(dataSetInfo);
                        continue;
                    }

                    // ProcessOpenSuccess sorts the context into the close, activate or deactivate
                    // lists.
                    ProcessOpenSuccess(buckets.DataSetsToClose, buckets.DataSetsToActivate, buckets.DataSetsToDeactivate, openResultContext.DataSetContext);
                }
            }
            // A result that has no error text and is neither an error nor opened adds nothing to
            // any bucket.
            return buckets;
        }

        /// <summary>
        /// Collects the subscription's data sets whose ongoing operation this op type may replace,
        /// then categorizes the routed streams. Unless the subscription was failed along the way,
        /// it marks those data sets with the new streams, starts the subscription, and merges
        /// pending resubscriptions except on Reresolve.
        /// </summary>
        private void RouteTopicsFromResponse(
            ResolveAndRouteResultContext context, TopicRouting topicRouting,
            CategorizedResolveAndRouteResults buckets, StatusEventHolder eventHolder, [NotNull] RequestGuid guid)
        {
            Precondition.ParameterNotNull(topicRouting, nameof(topicRouting));
            Precondition.ParameterNotNull(buckets, nameof(buckets));
            Precondition.ParameterNotNull(eventHolder, nameof(eventHolder));
            Precondition.ParameterNotNull(guid, nameof(guid));

            var subscriptionInfo = context.SubscriptionInfo;
            var opType = context.SharedContext.OpType;

            var dataSetsBeingReplaced = new List<DataSetInfo>();
            // For example, with two data sets where only one has a replaceable ongoing operation,
            // only that one is replaced; the other is logged and left alone.
            foreach (var dataSet in subscriptionInfo.GetDataSetInfos())
            {
                if (OngoingUpdate.ShouldReplaceOngoingUpdate(dataSet.OngoingUpdateOperation,
                                                             OpTypeToOngoingOperationType(opType)))
                {
                    dataSetsBeingReplaced.Add(dataSet);
                }
                else
                {
                    logger.Verbose(
                                 "Ignoring ResolveAndRoute response for: DataSet (UTS: '{0}'). Ongoing operation: '{1}'" +
                                 "RequestId: '{2}'.", dataSet.Uts, dataSet.OngoingUpdateOperation, guid);
                }
            }

            // Subscribe goes on even with no data sets to replace, because a new subscription has none
            // yet.
            if (dataSetsBeingReplaced.Count == 0 && opType != OpType.Subscribe)
                return;

            // routedStreamList is turned into resolved data sets and bucket entries by
            // CategorizeRoutedStreams.
            var routedStreamList = topicRouting.routedStreamList();
            var resolvedStreams = CategorizeRoutedStreams(
                routedStreamList, dataSetsBeingReplaced, context, buckets, guid);

            // It's possible that dataset categorization can cancel subscription if response
            // notes that it couldn't get stream with TerminateOnFailover
            if (buckets.SubscriptionsToFail.ContainsKey(subscriptionInfo))
                return;

            // The ongoing update is set only after categorization, so a failed subscription never
            // gets its data sets marked.
            foreach (var dataSet in dataSetsBeingReplaced)
            {
                dataSet.SetOngoingUpdate(OpTypeToOngoingOperationType(opType), resolvedStreams);
            }

            // Runs for every op type that gets this far. That includes a Subscribe with no data
            // sets to replace, where the resolved data sets are added to the subscription.
            StartSubscriptionAfterSuccesfulResolveAndRoute(context, resolvedStreams, topicRouting, eventHolder, guid);

            // A Reresolve skips the resubscription merge and only refreshes routes.
            if (opType != OpType.Reresolve)
            {
                MergeResubscriptionsIfPending(subscriptionInfo, buckets.ResubscriptionMap,
                                              buckets.ResubscriptionNoServiceMap);
            }
        }

        /// <summary>
        /// opType sets the reason and the side effect. Resubscribe pops the front resubscription
        /// and converts to it, Subscribe adds the resolved data sets, Reresolve only sets the
        /// reason, and any other op type leaves the reason null. A snapshot is marked Subscribed
        /// with no message. Otherwise a started message is emitted for a Resubscribe or a
        /// not-yet-subscribed subscription, and the status ends as Subscribed.
        /// </summary>
        private void StartSubscriptionAfterSuccesfulResolveAndRoute(
            ResolveAndRouteResultContext context, List<DataSetInfo> resolvedDataSets, TopicRouting topicRouting, StatusEventHolder eventHolder, [CanBeNull] Requests.RequestGuid guid)
        {
            Precondition.ParameterNotNull(context, nameof(context));
            Precondition.ParameterNotNull(resolvedDataSets, nameof(resolvedDataSets));
            Precondition.ParameterNotNull(topicRouting, nameof(topicRouting));

            var subscriptionInfo = context.SubscriptionInfo;
            var opType = context.SharedContext.OpType;
            var connectionContext = context.SharedContext.Connection;

            int? resubId = null;
            string subStatus = null;

            // Determine the status reason from the operation type
            if (opType == OpType.Resubscribe)
            {
                // The id is read from the front resubscription before RemoveFrontResubscription
                // removes it.
                resubId = subscriptionInfo.FrontResubscription.ResubId;
                var resubscription = subscriptionInfo.RemoveFrontResubscription();
                subscriptionInfo.ConvertToSubscription(resubscription);

                subStatus = ReasonResubscription;
            }
            else if (opType == OpType.Subscribe)
            {
                subscriptionInfo.AddDataSetInfos(resolvedDataSets);
                subStatus = ReasonSubscription;
            }
            else if (opType == OpType.Reresolve)
            {
                subStatus = ReasonReresolution;
            }

            // Snapshots don't produce a status message.
            if (subscriptionInfo.IsSnapshotSubscription())
            {
                // The snapshot is marked Subscribed here because the return below skips the status
                // update at the end.
                subscriptionInfo.SetSubscriptionStatus(Components.SubscriptionStatus.Subscribed);
                return;
            }

            // Only resubscribes and subscriptions not yet subscribed produce a status message.
            if (opType == OpType.Resubscribe ||
                subscriptionInfo.SubscriptionStatus() != Components.SubscriptionStatus.Subscribed)
            {
                // The server address in the message is the one for the connection the request was
                // sent on.
                var serverAddress = platformProxy.GetServerAddress(connectionContext).ToEndpointString();
                var resolutionNoteList = topicRouting.resolutionNoteList();
                var subscriptionStatus = AdminEventsUtil.CreateSubscriptionStartedMsg(
                        adminSchema, resolutionNoteList, subscriptionInfo.CorrelationID,
                        subscriptionInfo.TopicString, resubId, resolvedDataSets,
                        serverAddress, subStatus, guid);

                logger.Debug("{0}", subscriptionStatus);
                // The second argument is always false here, because snapshot subscriptions
                // returned earlier.
                eventHolder.AppendMessage(subscriptionStatus, subscriptionInfo.IsSnapshotSubscription());
            }
            // Reached whether or not a message was produced. For example, a Reresolve of an
            // already subscribed subscription stays Subscribed and emits nothing.
            subscriptionInfo.SetSubscriptionStatus(Components.SubscriptionStatus.Subscribed);
        }

        /// <summary>
        /// Turns each routed stream into a DataSetInfo and files it in a bucket. A stream with a
        /// connection goes to DataSetsToOpen, grouped by service and then by connection. A stream
        /// with an empty route fails a TerminateOnFailover subscription, or else is queued for
        /// reroute with or without domain elimination. Every created data set is returned,
        /// whichever bucket it went to.
        /// </summary>
        private List<DataSetInfo> CategorizeRoutedStreams(
            IList<RoutedStream> routedStreams, List<DataSetInfo> replacedDataSets, ResolveAndRouteResultContext context,
            CategorizedResolveAndRouteResults buckets, [NotNull] RequestGuid guid)
        {
            Precondition.ParameterNotNull(routedStreams, nameof(routedStreams));
            Precondition.ParameterNotNull(replacedDataSets, nameof(replacedDataSets));
            Precondition.ParameterNotNull(context, nameof(context));
            Precondition.ParameterNotNull(buckets, nameof(buckets));
            Precondition.ParameterNotNull(guid, nameof(guid));

            var subscriptionInfo = context.SubscriptionInfo;
            var resolvedDataSets = new List<DataSetInfo>();

            foreach (RoutedStream stream in routedStreams)
            {
                string uts = stream.dataSet().uts();

                // Sets requestConnection and returns whether the routing kept the preferred
                // domain. That flag chooses the reroute bucket below.
                bool hasPreferredDomain = GetConnectionFromRoutedStream(out var requestConnection, subscriptionInfo, uts, stream.routeResult(),
                    buckets.RoutingContext.Connectivity, buckets.RoutingContext.Handles, guid);

                // The service name is taken from the stream's resolved UTS, not from the
                // subscription.
                string serviceName = TopicString.Util.getServiceName(
                    new TopicString.Resolved(uts));

                ServiceImpl service = serviceManager
                    .GetServiceOrClone(serviceName, out var didClone);

                // A cloned service has its sub connection updated to point at the chosen
                // connection.
                if (didClone)
                    serviceConnectionView.UpdateSubConnection(requestConnection, service);

                // If the service manager returns no service, the service from the original request
                // context is used.
                DataSetInfo dataSet = DataSetInfo.CreateDataSetInfo(
                        subscriptionInfo, service ?? context.Service, stream.dataSet());

                // A NullConnection result means the route was empty for this stream.
                if (!requestConnection.Equals(ConnectionContext.NullConnection))
                {
                    dataSet.Connection = requestConnection;
                    var dsContext = new DataSetContext(dataSet, subscriptionInfo, replacedDataSets);

                    // Contexts are grouped by the data set's service and then by the request
                    // connection, so one open request can be built per service and connection
                    // pair.
                    buckets.DataSetsToOpen
                        .GetValueOrStoreNew(dataSet.Service)
                        .AddToList(requestConnection, dsContext);
                }
                else if (subscriptionInfo.TerminateOnFailover)
                {
                    const string msg = "ResolveAndRoute result contains an empty route.";
                    var resultCode = CreateResultCode(msg);
                    buckets.SubscriptionsToFail.Add(subscriptionInfo, resultCode);
                }
                else
                {
                    var dsContext = new DataSetContext(dataSet, subscriptionInfo, replacedDataSets);

                    // The preferred-domain flag decides whether the next routing attempt may retry
                    // the same domain or must leave it out.
                    if (hasPreferredDomain)
                    {
                        // Stream routed to the same domain, try that domain again later.
                        buckets.DataSetsToRerouteWithoutElimination.Add(dsContext);
                    }
                    else
                    {
                        // Stream routed to another domain, try that domain later.
                        buckets.DataSetsToRerouteWithDomainElimination.Add(dsContext);
                    }
                }
                // Added in every branch, so the list has one entry per routed stream. For example,
                // three streams where one has an empty route still yield three data sets.
                resolvedDataSets.Add(dataSet);
            }

            return resolvedDataSets;
        }
    }
}
