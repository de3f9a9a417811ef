/*
 * Turns update-route and update-resolution input for existing subscription data sets into new
 * open, route and resolve-and-route requests, and reports failures when those requests cannot be
 * made. The three ProcessUpdate methods look up the affected data sets on the received connection,
 * end subscriptions flagged to terminate on failover, and group the rest by identity and request
 * label. Grouped work goes to Open and Route, which build one SharedOpenContext per service and
 * pass it to OpenImpl or RouteImpl. Resolve work goes through ResolveAndRoute and BundleRequest,
 * which store each bundled request id in a result map and bump the shared context's reference
 * count. Status events are collected in a StatusEventHolder and published once at the end of each
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Bundling;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Components;
using JetBrains.Annotations;


namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    partial class SubscriptionManager : ISubscriptionManager
    {

        /// <summary>
        /// Moves the data sets behind the given stream ids onto newCtx by opening them there again
        /// under OpType.Reroute. Each accepted data set gets a replacement DataSetInfo bound to
        /// newCtx and recorded as its ongoing update; the replacements are batched by
        /// identity/label, then service, then connection, and opened in one call.
        /// </summary>
        private void ProcessUpdateRouteForOpen(ConnectionContext receivedCtx, List<long> streamIds, ConnectionContext newCtx)
        {
            this.logger.Verbose("Process UpdateRoute for open");

            Precondition.ParameterNotNull(receivedCtx, "receivedCtx");
            Precondition.ParameterNotNull(streamIds, "streamIds");
            Precondition.ParameterNotNull(newCtx, "newCtx");

            StatusEventHolder eventHolder = new StatusEventHolder();
            DataSetsToOpen dataSetsToOpen = new DataSetsToOpen();

            // The result maps each subscription to the data sets found for these stream ids on the
            // received connection.
            var subscriptionInfoMap = GetDataSetsByStreamIds(receivedCtx, streamIds);

            LogDataSets(subscriptionInfoMap, "Open and route data sets for update resolution");

            foreach (var kvp in subscriptionInfoMap)
            {
                var sub = kvp.Key;
                // Terminated subscriptions add their status event to eventHolder and are never
                // grouped or opened.
                if (sub.TerminateOnFailover)
                {
                    TerminateClusterServiceSubscription("Reroute", sub, eventHolder);
                    continue;
                }

                IdentityUserOptionPair pair = new IdentityUserOptionPair(sub.Identity, sub.RequestLabel);

                // Reuses the per-service batch when another subscription has the same identity and
                // request label, so they share one Open pass.
                DataSetsToOpenPerService dataSetsByServiceType = dataSetsToOpen.GetValueOrStoreNew(pair);
                var dataSetList = kvp.Value;
                foreach (var dataSetInfo in dataSetList)
                {
                    var ongoingUpdateOperation = dataSetInfo.OngoingUpdateOperation;
                    // An ongoing operation that a reroute may not replace leaves this data set
                    // untouched: no state change and no open request.
                    if (!OngoingUpdate.ShouldReplaceOngoingUpdate(ongoingUpdateOperation, OperationType.Reroute))
                    {
                        this.logger.Verbose(
                            "Ignore UpdateRoute for DataSet (UTS: {0}). Current ongoing operation: {1}.",
                            dataSetInfo.Uts,
                            ongoingUpdateOperation);
                        continue;
                    }

                    // The state is set before the ongoing update is recorded and before Open
                    // bundles requests, so the data set already shows a reroute in progress when
                    // results arrive.
                    dataSetInfo.UpdateState = UpdateStateType.UpdateRouteInProgress;

                    var ongoingUpdate = DataSetInfo.CreateDataSetInfo(sub, dataSetInfo, newCtx);
                    dataSetInfo.SetOngoingUpdate(OperationType.Reroute, ongoingUpdate);

                    var serviceImpl = ongoingUpdate.Service;
                    // Every replacement in this method is filed under newCtx, so each per-service
                    // batch holds a single connection entry.
                    dataSetsByServiceType.GetValueOrStoreNew(serviceImpl).AddToList(
                        newCtx,
                        new DataSetContext(ongoingUpdate, sub, dataSetInfo));
                }
            }

            // Events are published after Open so that terminations and any failures recorded
            // during the pass go out together.
            this.Open(dataSetsToOpen, OpType.Reroute);
            eventHolder.Publish(this.adminPublisher);
        }

        /// <summary>
        /// Replaces the data sets behind the given stream handles with the data sets listed in
        /// routedStreams. Each new data set that already has a connection is opened on it; one
        /// whose connection is NullConnection still needs a route and is sent through Route. Both
        /// use OpType.Reresolve.
        /// </summary>
        private void ProcessUpdateResolutionForRouteAndOpen(
            ConnectionContext receivedCtx,
            List<long> streamHandles,
            List<RoutedStream> routedStreams,
            Dictionary<string, bool> connectivity)
        {
            this.logger.Verbose("ProcessUpdateResolutionForRouteAndOpen");

            // An empty routedStreams list returns before any lookup, so no data set state changes
            // and no events are published.
            if (routedStreams.Count == 0)
            {
                return;
            }

            var subscriptionInfoMap = GetDataSetsByStreamHandles(receivedCtx, streamHandles);
            DataSetsToOpen dataSetsToOpen = new DataSetsToOpen();
            Dictionary<IdentityUserOptionPair, Dictionary<int, DataSetContext>> dataSetsToRoute =
                new Dictionary<IdentityUserOptionPair, Dictionary<int, DataSetContext>>();
            StatusEventHolder eventHolder = new StatusEventHolder();

            // One counter serves every subscription, so route keys stay unique in this call; two
            // new data sets without a connection, under different subscriptions, get keys 0 and 1.
            int routeContextId = 0;
            foreach (var kvp in subscriptionInfoMap)
            {
                var sub = kvp.Key;
                if (sub.TerminateOnFailover)
                {
                    TerminateClusterServiceSubscription("Reresolve", sub, eventHolder);
                    continue;
                }
                IdentityUserOptionPair pair = new IdentityUserOptionPair(sub.Identity, sub.RequestLabel);
                // Both groups are created before any data set is checked, so a subscription that
                // replaces nothing can leave an empty group; Open and Route then find nothing to
                // send for it.
                var dataSetContextsToRoute = dataSetsToRoute.GetValueOrStoreNew(pair);
                DataSetsToOpenPerService dataSetsByServiceType = dataSetsToOpen.GetValueOrStoreNew(pair);

                var newDataSets = new List<DataSetInfo>();

                // Every routed stream produces a new data set for every subscription in the map,
                // not only for the subscription that owns the stream handle.
                foreach (var routedStream in routedStreams)
                {
                    var dataSet = routedStream.dataSet();
                    string uts = dataSet.uts();

                    ConnectionContext dataSetConnection;
                    // The connection is chosen from the route result and the names in the
                    // connectivity map; only the keys are used, and the bool values are ignored
                    // here.
                    GetConnectionFromRoutedStream(
                        out dataSetConnection,
                        sub,
                        uts,
                        routedStream.routeResult(),
                        connectivity.Keys.ToList(),
                        null,
                        null);
                    var service = TopicString.Util.getServiceName(new TopicString.Resolved(uts));

                    var derivedServiceImpl = this.serviceManager.GetServiceOrClone(service, out bool hasConnectionChanged);
                    // A changed connection updates the service connection view before the new data
                    // set is created with the derived service.
                    if (hasConnectionChanged)
                    {
                        this.serviceConnectionView.UpdateSubConnection(dataSetConnection, derivedServiceImpl);
                    }

                    // When GetServiceOrClone yields null, the subscription's own service is used
                    // for the new data set.
                    DataSetInfo newDataSet =
                        DataSetInfo.CreateDataSetInfo(
                            sub,
                            derivedServiceImpl ?? sub.Service,
                            dataSet.permissionsList(),
                            dataSet.eventFilter(),
                            dataSet.contentTransform(),
                            uts,
                            dataSetConnection);

                    newDataSets.Add(newDataSet);
                }

                List<DataSetInfo> dataSetsToReplace = new List<DataSetInfo>();
                var existingDataSets = kvp.Value;
                foreach (var existingDataSet in existingDataSets)
                {
                    var dataSetOngoingUpdate = existingDataSet.OngoingUpdateOperation;
                    if (!OngoingUpdate.ShouldReplaceOngoingUpdate(dataSetOngoingUpdate, OperationType.ReresolveWithUts))
                    {
                        this.logger.Verbose(
                            "Ignoring UpdateResolutionWithUTS for DataSet: UTS: '{0}'. Current ongoing operation: '{1}'.",
                            existingDataSet.Uts,
                            dataSetOngoingUpdate);
                        continue;
                    }

                    existingDataSet.UpdateState = UpdateStateType.UpdateResolveInProgress;
                    // Each accepted existing data set records the whole newDataSets list as its
                    // replacement, so one existing data set can be replaced by several new ones.
                    existingDataSet.SetOngoingUpdate(OperationType.ReresolveWithUts, newDataSets);
                    dataSetsToReplace.Add(existingDataSet);
                }

                // No existing data set accepted the re-resolution, so the new data sets for this
                // subscription are dropped and nothing is opened or routed.
                if (dataSetsToReplace.Count == 0)
                {
                    continue;
                }

                foreach (var newDataSet in newDataSets)
                {
                    var conn = newDataSet.Connection;
                    // The context holds every data set being replaced, so a later failure report
                    // can see the full set.
                    var routeContext = new DataSetContext(newDataSet, sub, dataSetsToReplace);

                    // NullConnection means the route result gave no usable connection yet, so the
                    // data set must be routed before it can be opened.
                    if (conn.Equals(ConnectionContext.NullConnection))
                    {
                        dataSetContextsToRoute.Add(routeContextId++, routeContext);
                    }
                    else
                    {
                        var newDataSetService = newDataSet.Service;
                        dataSetsByServiceType.GetValueOrStoreNew(
                            newDataSetService).AddToList(conn, routeContext);
                    }
                }
            }

            // Open runs before Route, and both run before events are published, so failures
            // reported by either call land in eventHolder before Publish.
            this.Open(dataSetsToOpen, OpType.Reresolve);
            this.Route(dataSetsToRoute, OpType.Reresolve);
            eventHolder.Publish(this.adminPublisher);
        }

        /// <summary>
        /// Re-resolves from scratch the subscriptions that own the given stream handles, using
        /// ResolveAndRoute with no fixed connection. Handles that are not found in the registry are
        /// skipped.
        /// </summary>
        private void ProcessUpdateResolutionForResolve(ConnectionContext receivedCtx, List<long> streamHandles)
        {
            this.logger.Verbose("ProcessUpdateResolutionForResolve");

            Dictionary<IdentityUserOptionPair, List<SubscriptionInfo>> subscriptionInfos =
                new Dictionary<IdentityUserOptionPair, List<SubscriptionInfo>>();
            // A set is used because several stream handles can belong to one subscription; each
            // subscription is re-resolved once.
            HashSet<SubscriptionInfo> subscriptionInfosToReresolve = new HashSet<SubscriptionInfo>();

            foreach (var streamHandle in streamHandles)
            {
                var pair = this.dataSetRegistry.GetDataSet(receivedCtx, streamHandle);
                if (pair == null)
                {
                    continue;
                }
                var subInfo = pair.Second;
                // The state is marked for every data set found, including those whose subscription
                // is then terminated below.
                pair.First.UpdateState = UpdateStateType.UpdateResolveInProgress;

                subscriptionInfosToReresolve.Add(subInfo);
            }

            var eventHolder = new StatusEventHolder();
            foreach (var subInfo in subscriptionInfosToReresolve)
            {
                if (subInfo.TerminateOnFailover)
                {
                    TerminateClusterServiceSubscription("Reresolve", subInfo, eventHolder);
                    continue;
                }

                var pair = new IdentityUserOptionPair(subInfo.Identity, subInfo.RequestLabel);

                subscriptionInfos.AddToList(pair, subInfo);
            }

            foreach (var kvp in subscriptionInfos)
            {
                var pair = kvp.Key;

                // Passing no connection makes ResolveAndRoute split the subscriptions by service
                // and pick endpoints through the endpoint selector.
                this.ResolveAndRoute(subscriptionInfos[pair], pair.Identity, OptionsHelper.getOptions(pair.UserOption), OpType.Reresolve, null);
            }

            eventHolder.Publish(this.adminPublisher);
        }


        /// <summary>
        /// For each identity/label group and each service, builds a SharedOpenContext from a new
        /// endpoint handle for that identity and service id, and opens every data set in the group
        /// on its connection.
        /// </summary>
        private void Open(DataSetsToOpen dataSetsToOpen, OpType opType)
        {
            // Open shared across all data sets on a given connection for a given
            // service
            foreach (var kvp in dataSetsToOpen)
            {
                var identity = kvp.Key.Identity;
                foreach (var dataSetsByConnectionKvp in kvp.Value)
                {
                    var serviceImpl = dataSetsByConnectionKvp.Key;
                    DataSetsToOpenPerConnection dataSetInfos = dataSetsByConnectionKvp.Value;
                    var endpoint = this.endpointSelector.CreateHandle(identity, serviceImpl.GetServiceId());
                    var shared = new SharedOpenContext(
                        endpoint,
                        opType,
                        serviceImpl);

                    // The user options come from the group key's label, so every open request in
                    // the group carries the same options.
                    var userOptionsList = OptionsHelper.getOptions(kvp.Key.UserOption);

                    this.OpenImpl(dataSetInfos, kvp.Key.Identity, userOptionsList, shared);
                }
            }
        }

        /// <summary>
        /// Sends route requests for data sets that have no connection yet. The int keys are not
        /// used; contexts are regrouped by the service of their new data set, and each service gets
        /// its own endpoint handle and SharedOpenContext.
        /// </summary>
        private void Route(Dictionary<IdentityUserOptionPair, Dictionary<int, DataSetContext>> dataSetsToRoute, OpType opType)
        {
            foreach (var kvp in dataSetsToRoute)
            {
                var identity = kvp.Key.Identity;
                var dataSetContexts = kvp.Value;

                Dictionary<ServiceImpl, List<DataSetContext>> dataSetsWithSameServices =
                    new Dictionary<ServiceImpl, List<DataSetContext>>();

                foreach (var dataSetContext in dataSetContexts)
                {
                    DataSetContext context = dataSetContext.Value;
                    var serviceImpl = context.DataSet.Service;

                    // Contexts from different subscriptions under one identity and label are
                    // merged when their data sets have the same service.
                    dataSetsWithSameServices.GetValueOrStoreNew(serviceImpl).Add(context);
                }

                foreach (var dataSetsByConnectionKvp in dataSetsWithSameServices)
                {
                    var serviceImpl = dataSetsByConnectionKvp.Key;
                    var endpoint = this.endpointSelector.CreateHandle(identity, serviceImpl.GetServiceId());
                    var shared = new SharedOpenContext(
                        endpoint,
                        opType,
                        serviceImpl);

                    var userOptionsList = OptionsHelper.getOptions(kvp.Key.UserOption);

                    this.RouteImpl(dataSetsByConnectionKvp.Value, kvp.Key.Identity, userOptionsList, shared);
                }
            }
        }

        /// <summary>
        /// Reports a failed resolve-and-route for one subscription; a cancelled subscription is
        /// ignored. Subscribe and Reresolve fail the subscription, Resubscribe fails the
        /// resubscription and merges any pending resubscriptions into the two maps, and any other
        /// op type triggers an assertion failure.
        /// </summary>
        private void ProcessResolveAndRouteFailure(
            ResubscriptionMap hasServiceResubMap,
            Dictionary<string, Dictionary<IdentityUserOptionPair, List<SubscriptionInfo>>> noServiceResubMap,
            StatusEventHolder eventHolder,
            SubscriptionInfo subInfo,
            ResultCode resultCode,
            OpType opType,
            [CanBeNull] RequestGuid guid)
        {
            if (subInfo.SubscriptionStatus() != SubscriptionStatus.Cancelled)
            {
                if (opType == OpType.Subscribe || opType == OpType.Reresolve)
                {
                    this.ProcessSubscriptionFailure(
                        resultCode,
                        subInfo,
                        eventHolder,
                        guid);
                }
                else if (opType == OpType.Resubscribe)
                {
                    this.ProcessResubscriptionFailure(
                        resultCode,
                        subInfo,
                        eventHolder,
                        guid);

                    // Pending resubscriptions for this subscription go into the caller's maps,
                    // which the caller uses for ResubscribePending after publishing events.
                    MergeResubscriptionsIfPending(
                        subInfo,
                        hasServiceResubMap,
                        noServiceResubMap);
                }
                else
                {
                    JaltetraAssert.Fail();
                }
            }
        }

        /// <summary>
        /// Reports a failed route request. A subscription that is not cancelled is failed for
        /// Subscribe, Resubscribe, Failover and Reresolve; for Reroute only when
        /// ReRouteIsSubscriptionLost judges the data sets being replaced. Any other op type reports
        /// nothing.
        /// </summary>
        private void ProcessRouteFailure(
            DataSetContext routeContext,
            ResultCode resultCode,
            OpType opType,
            StatusEventHolder eventHolder,
            [CanBeNull] RequestGuid guid)
        {
            var subInfo = routeContext.SubscriptionInfo;
            if (subInfo.SubscriptionStatus() != SubscriptionStatus.Cancelled)
            {
                if (                  
                       opType == OpType.Subscribe
                    || opType == OpType.Resubscribe
                    || opType == OpType.Failover
                    || opType == OpType.Reresolve
                    || (opType == OpType.Reroute && ReRouteIsSubscriptionLost(routeContext.DataSetsToReplace)))
                {
                    this.ProcessSubscriptionFailure(resultCode, subInfo, eventHolder, guid);
                }
            }
        }

        /// <summary>
        /// Same rules as ProcessRouteFailure, applied to a failed open request; a Reroute failure
        /// is only reported when ReRouteIsSubscriptionLost judges the data sets being replaced.
        /// </summary>
        private void ProcessOpenFailure(
            DataSetContext openContext,
            ResultCode resultCode,
            OpType opType,
            StatusEventHolder eventHolder,
            [CanBeNull] RequestGuid guid)
        {
            var subInfo = openContext.SubscriptionInfo;
            if (subInfo.SubscriptionStatus() != SubscriptionStatus.Cancelled)
            {
                if (
                       opType == OpType.Subscribe
                    || opType == OpType.Resubscribe
                    || opType == OpType.Failover
                    || opType == OpType.Reresolve
                    || (opType == OpType.Reroute && ReRouteIsSubscriptionLost(openContext.DataSetsToReplace)))
                {
                    this.ProcessSubscriptionFailure(resultCode, subInfo, eventHolder, guid);
                }
            }
        }

        /// <summary>
        /// Stores a deferred request under its connection and returns a fresh id for it. The inner
        /// map for a connection is created the first time that connection is used.
        /// </summary>
        private RequestId AddPendingRequest(PendingRequest pendingRequest, ConnectionContext ctx)
        {
            if (!this.pendingRequests.TryGetValue(ctx, out Dictionary<RequestId, PendingRequest> dataSetsMap))
            {
                dataSetsMap = new Dictionary<RequestId, PendingRequest>();
                this.pendingRequests.Add(ctx, dataSetsMap);
            }

            var requestId = RequestId.GetNextRequestId();
            // Dictionary.Add throws if the same id is already present under this connection.
            dataSetsMap.Add(requestId, pendingRequest);
            return requestId;
        }

        /// <summary>
        /// Fails every listed subscription with the same result code and publishes all their events
        /// in one batch.
        /// </summary>
        private void ProcessSubscribeFailure(
            IList<SubscriptionInfo> subscriptionList,
            ResultCode resultCode,
            [CanBeNull] RequestGuid guid)
        {
            var eventHolder = new StatusEventHolder();
            foreach (var subscription in subscriptionList)
            {
                this.ProcessSubscriptionFailure(resultCode, subscription, eventHolder, guid);
            }

            eventHolder.Publish(this.adminPublisher);
        }

        /// <summary>
        /// Reports a route failure for each context with no request guid, then publishes the
        /// collected events once.
        /// </summary>
        private void ProcessFailureToRoute(IReadOnlyList<DataSetContext> dataSetsToRoute, OpType opType, ResultCode resultCode)
        {
            var eventHolder = new StatusEventHolder();
            foreach (var d in dataSetsToRoute)
            {
                this.ProcessRouteFailure(d, resultCode, opType, eventHolder, null);
            }

            eventHolder.Publish(this.adminPublisher);
        }

        /// <summary>
        /// Fails each subscription when there is no connection for a resolve-and-route request.
        /// Resubscriptions still pending are gathered into two maps while failing.
        /// </summary>
        private void ProcessResolveAndRouteNoConnectionFailure(
            IList<SubscriptionInfo> subscriptionList,
            OpType opType,
            ResultCode resultCode)
        {
            var eventHolder = new StatusEventHolder();
            var hasServiceResubMap = new ResubscriptionMap();
            var noServiceResubMap = new ResubscriptionNoServiceMap();
            foreach (var subInfo in subscriptionList)
            {
                this.ProcessResolveAndRouteFailure(
                    hasServiceResubMap,
                    noServiceResubMap,
                    eventHolder,
                    subInfo,
                    resultCode,
                    opType,
                    null);
            }
            // Events are published before pending resubscriptions are retried, so the failures are
            // announced before any new request goes out.
            eventHolder.Publish(this.adminPublisher);
            this.ResubscribePending(hasServiceResubMap, noServiceResubMap);
        }

        /// <summary>
        /// An empty list returns after the null checks, so no handle wrapper is built and no
        /// request is sent.
        /// </summary>
        private void RouteImpl(IReadOnlyList<DataSetContext> dataSetsToRoute, AbstractIdentity identity, IList<MessageOption> userOptionsList, SharedOpenContext sharedContext)
        {
            Precondition.ParameterNotNull(sharedContext, nameof(sharedContext));
            Precondition.ParameterNotNull(sharedContext.ServiceHandle, nameof(sharedContext.ServiceHandle));
            if (dataSetsToRoute.Count == 0)
            {
                return;
            }

            // Only the service handle is wrapped here, unlike ResolveAndRoute, which passes
            // separate resolve and connectivity handles.
            var handles = new EndpointSelectorHandles(sharedContext.ServiceHandle);
            this.SendRouteRequestIfPossible(
                dataSetsToRoute,
                identity,
                userOptionsList,
                sharedContext.OpType,
                sharedContext.Service,
                handles);
        }

        /// <summary>
        /// Bundles one open request per data set on each connection and sends the bundle once at
        /// the end. Each request id is mapped to an OpenResultContext, and the shared context's
        /// reference count rises once per request, so three data sets add three.
        /// </summary>
        private void OpenImpl(DataSetsToOpenPerConnection dataSetsOnConnection, AbstractIdentity identity, IList<MessageOption> userOptionsList, SharedOpenContext sharedContext)
        {
            bool sendRequests = false;
            foreach (var dataSetsPerConnection in dataSetsOnConnection)
            {
                var conn = dataSetsPerConnection.Key;
                var dataSetInfoList = dataSetsPerConnection.Value;
                foreach (var dataSetInfo in dataSetInfoList)
                {
                    // The request carries the new data set's UTS and whether the subscription is a
                    // snapshot subscription.
                    var openReqContent = new OpenRequestContent(
                        dataSetInfo.DataSet.Uts,
                        dataSetInfo.SubscriptionInfo.IsSnapshotSubscription());

                    this.logger.Verbose("Including OpenRequest on Connection: {0}", conn);
                    long opId = this.bundler.Include(openReqContent, identity, conn, userOptionsList);

                    sendRequests = true;
                    var openResultContext =
                        new OpenResultContext(conn, sharedContext, dataSetInfo);
                    // Dictionary.Add throws if the bundler returns an id already in
                    // openResultIdMap.
                    this.openResultIdMap.Add(opId, openResultContext);
                    sharedContext.IncrementReferenceCount();
                }
            }

            // Send is skipped when no data set was included, which avoids sending an empty bundle.
            if (sendRequests)
            {
                this.bundler.Send();
            }
        }

        /// <summary>
        /// Starts resolve-and-route requests for the subscriptions. With a connection, it sends at
        /// once on that connection, using its point of presence as the only connectivity entry.
        /// Without one, it splits the subscriptions by service and lets the endpoint selector pick
        /// the endpoint.
        /// </summary>
        private void ResolveAndRoute(
            IList<SubscriptionInfo> subscriptionList,
            AbstractIdentity identity,
            IList<MessageOption> userOptionsList,
            OpType opType,
            ConnectionContext connection = null)
        {
            // retrieve connectivity handles

            if (connection != null)
            {
                // A connection with no known point of presence cannot be used, so every listed
                // subscription fails instead.
                var pointOfPresenceId = this.activePointOfPresenceCtxMap.getPointOfPresenceId(connection);
                if (pointOfPresenceId != null)
                {
                    var connectivity = new List<string>();
                    connectivity.Add(pointOfPresenceId.PointOfPresenceIdentifier);

                    // Since subscriptions of different service are not requested by the same subscription call,
                    // the collection subscriptionList contains subscription Infos of the same service.
                    var subscriptionInfo = subscriptionList.First();
                    // First throws on an empty list; this branch needs at least one subscription.
                    var service = this.GetServiceForSubscriptionInfo(subscriptionInfo);

                    // No selector handles are passed on this branch because the endpoint is
                    // already fixed.
                    this.SendResolveAndRouteRequest(subscriptionList, identity, userOptionsList, opType, service, connection, connectivity, null);
                }
                else
                {
                    var resCode = CreateResultCode(
                            CreateError("No connection to send subscription request"));

                    this.ProcessSubscribeFailure(subscriptionList, resCode,
                        null);
                }
            }
            else
            {
                var serviceToSubscriptions =
                    new Dictionary<ServiceImpl, List<SubscriptionInfo>>();

                // Partition the subscription infos by their service
                // Since subscribe can be used to request subscriptions from different services, and the resolver request
                // needs to be sent to the service of the subscription.
                foreach (var subscriptionInfo in subscriptionList)
                {
                    // The service comes from the topic chosen for this opType, which can differ
                    // from the qualified subscription string used in the branch above.
                    var service = this.GetServiceFromSubscriptionInfo(subscriptionInfo, opType);
                    serviceToSubscriptions.AddToList(
                        service,
                        subscriptionInfo);
                }

                foreach (var kvp in serviceToSubscriptions)
                {
                    var service = kvp.Key;
                    var endpoint = this.endpointSelector.CreateHandle(identity, service.GetServiceId());

                    IEndpointSelectorHandle
                        subResolutionHandle;
                    // A service without its own subscriber resolution service id resolves through
                    // its main endpoint, so both handle slots hold the same handle.
                    if (!service.SubscriberResolutionServiceId
                        .HasValue)
                    {
                        subResolutionHandle = endpoint;
                    }
                    else
                    {
                        subResolutionHandle =
                            this.endpointSelector.CreateHandle(identity, service.SubscriberResolutionServiceId
                                .Value);
                    }

                    var handles =
                        new EndpointSelectorHandles(
                            subResolutionHandle,
                            endpoint);

                    // The resolve handle is used to find the endpoint to send to, and the service
                    // endpoint handle supplies connectivity.
                    this.SendResolveAndRouteRequestIfPossible(kvp.Value, identity, userOptionsList, opType, service, handles);
                }
            }
        }

        /// <summary>
        /// Looks up the service by the name taken from the subscription's qualified subscription
        /// string.
        /// </summary>
        private ServiceImpl GetServiceForSubscriptionInfo(SubscriptionInfo subscriptionInfo)
        {
            var topic = subscriptionInfo.QualifiedSubscriptionString;
            return this.GetServiceFromTopic(topic);
        }

        /// <summary>
        /// Looks up the service by the name taken from the topic chosen for this opType.
        /// </summary>
        private ServiceImpl GetServiceFromSubscriptionInfo(
            SubscriptionInfo subscriptionInfo,
            OpType opType)
        {
            var topic = GetTopicFromSubscriptionInfo(subscriptionInfo, opType);
            return this.GetServiceFromTopic(topic);
        }

        private ServiceImpl GetServiceFromTopic(TopicString.FromUser topic)
        {
            var serviceName = TopicString.Util.getServiceName(topic);
            return this.serviceManager.GetService(serviceName);
        }

        /// <summary>
        /// Adds one resolve-and-route request for a subscription to the bundler without sending it.
        /// Returns the bundler's id, which is mapped to a result context and counted in the shared
        /// context.
        /// </summary>
        private int BundleRequest(
            SubscriptionInfo subscriptionInfo,
            AbstractIdentity identity,
            IList<MessageOption> userOptionsList,
            OpType opType,
            ResolveAndRouteRoutingContext sharedContext,
            IReadOnlyList<string> connectivity,
            ConnectionContext sendContext)
        {
            var topic = GetTopicFromSubscriptionInfo(subscriptionInfo, opType);
            var service = this.GetServiceFromTopic(topic);

            // Only a first subscribe sets the status to Subscribing; the other op types keep the
            // current status.
            if (opType == OpType.Subscribe) 
            {
                subscriptionInfo.SetSubscriptionStatus(SubscriptionStatus.Subscribing);
            }

            subscriptionInfo.SubscriptionProtocol = SubscriptionInfo.Protocol.SubscriptionManagement;
            // The subscription is bound to the connection the request goes out on, before the
            // request is bundled.
            subscriptionInfo.Connection = sendContext;

            var resolveContent = new ResolveAndRouteRequestContent(
                topic.ToString(),
                connectivity);

            // The bundler's id is narrowed to int to key the result map.
            var resolveId = (int) this.bundler.Include(
                resolveContent,
                identity,
                sendContext,
                userOptionsList);

            // The indexer overwrites any context stored under the same id instead of throwing.
            this.resolveAndRouteResultIdMap[resolveId] =
                new ResolveAndRouteResultContext(
                    subscriptionInfo,
                    sharedContext,
                    service,
                    topic.ToString());
            sharedContext.IncrementReferenceCount();

            return resolveId;
        }


        /// <summary>
        /// Adds one route request for a data set's UTS and records a RouteResultContext under the
        /// returned id.
        /// </summary>
        private int BundleRequest(
            DataSetContext dataSetContext,
            AbstractIdentity identity,
            IList<MessageOption> userOptionsList,
            OpType opType,
            RoutingContext<Dictionary<int, DataSetContext>> sharedContext,
            IReadOnlyList<string> connectivity,
            ConnectionContext sendContext)
        {
            var dataSetInfo = dataSetContext.DataSet;
            var subInfo = dataSetContext.SubscriptionInfo;
            var routeContent = new RouteRequestContent(
                dataSetInfo.Uts,
                connectivity);

            var routeId = (int) this.bundler.Include(
                routeContent,
                identity,
                sendContext,
                userOptionsList);
            // The context stores the subscription's service, not the service of the new data set.
            this.routeResultIdMap[routeId] =
                new RouteResultContext(dataSetContext, sharedContext, subInfo.Service);
            sharedContext.IncrementReferenceCount();

            return routeId;
        }

        /// <summary>
        /// Sends resolve-and-route requests now if both the endpoint and connectivity are
        /// available, fails them all if either is hopeless, and otherwise stores them as a pending
        /// request under NullConnection until the endpoint or connectivity becomes available.
        /// </summary>
        private void SendResolveAndRouteRequestIfPossible(
            IList<SubscriptionInfo> requestItems,
            AbstractIdentity identity,
            IList<MessageOption> userOptionsList,
            OpType opType,
            ServiceImpl service,
            EndpointSelectorHandles handles)
        {
            Precondition.ParameterNotNull(handles, nameof(handles));
            // retrieve endpoint handles. endpoint may not be available immediately
            var endpointStatus = handles.ResolveHandle.GetEndpoint(out ConnectionContext currentEndpoint);

            var connectivityStatus = handles.ConnectivityHandle.GetConnectivity(out IReadOnlySetList<string> connectivity);

            if ((EndpointSelectorStatus.TryThis == endpointStatus) &&
                (EndpointSelectorStatus.TryThis == connectivityStatus))
            {
                // if we have endpoint and connectivity available, then send the request immediately
                this.SendResolveAndRouteRequest(requestItems, identity, userOptionsList, opType, service, currentEndpoint, connectivity, handles);
                return;
            }
            else if ((EndpointSelectorStatus.Hopeless == endpointStatus) ||
                (EndpointSelectorStatus.Hopeless == connectivityStatus))
            {
                var error = CreateResultCode("No connection to send routable request");
                this.ProcessResolveAndRouteNoConnectionFailure(requestItems, opType, error);
            }
            else
            {
                // delay processing of the request until we get a notification about the endpoint or connectivity availability
                var requests = new Dictionary<int, SubscriptionInfo>();
                // Pending entries are numbered from 1 in list order, so three subscriptions get
                // keys 1, 2 and 3.
                var resolveRequestId = 0;
                foreach (var subscription in requestItems)
                {
                     resolveRequestId++;
                     requests[resolveRequestId] = subscription;
                }

                var pendingRequest =
                    new PendingRequest(requests, identity, userOptionsList, opType, service);

                // Pending work is filed under NullConnection because no endpoint is known yet; the
                // returned id is not used here.
                this.AddPendingRequest(pendingRequest, ConnectionContext.NullConnection);
            }

            // Reached on the hopeless and pending paths, after failures have been reported or the
            // request has been stored.
            handles.ReleaseHandles();
        }
    }
}
