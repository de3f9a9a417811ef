/*
 * Handles the failure, resubscription-failure and failover paths of the subscription manager. A
 * failed subscription is taken out of subscriptionCorrelation and reported as a snapshot
 * termination or as an admin failure or terminated message, after which the failure callback runs
 * and its data sets and stream handles are closed. A failed resubscription pops the front
 * resubscription, reports it, and sorts the subscription's next queued resubscription into maps
 * keyed by service. ResubscribePending then routes those groups, or opens the service
 * asynchronously first when it is not yet known. On failover, pending resolve-and-route requests
 * are discarded and reissued, data sets are grouped per subscription for Reroute, and stream
 * handles are closed with batched CLOSE messages on connections that are still up.
 */
namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Authorization;
    using AdminEvents;
    using Infrastructure.Codec.Encodable;
    using Infrastructure.Io;
    using Infrastructure.Messages;
    using Infrastructure.Messages.Options;
    using Infrastructure.Messages.SubscriptionManagement;
    using Infrastructure.Utilities;
    using Interfaces;
    using JetBrains.Annotations;
    using Components;
    using Handlers;
    using Infrastructure.ExtensionMethods;
    using Logging;
    using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
    using Requests;
    using ServiceImplementation;
    using ServiceManagement;
    using ServiceManagement.Delegates;
    using TickDelivery;
    using Platform.Interfaces;

    internal partial class SubscriptionManager : ISubscriptionManager
    {
        /// <summary>
        /// Runs when the service a subscription needs could not be opened. Cancelled entries are
        /// skipped entirely, so they stay in subscriptionCorrelation and never reach the failure
        /// callback. Snapshot subscriptions are ended through OnSnapshotSubscriptionTerminated,
        /// using an ErrorInfo built from the same fields; streaming ones get a failure message
        /// appended to one shared status event. PublishEvent is called once at the end, however
        /// many messages were appended.
        /// </summary>
        private void HandleSubscriptionOpenServiceFailure(string source, int errorCode, string category,
            string errorMessage, string subcategory, IList<SubscriptionInfo> subscriptionList)
        {
            var eventHolder = new SimpleEventImpl(Event.EventType.SUBSCRIPTION_STATUS);
            // Removals are collected so the failure callback runs only after every entry has been
            // removed from subscriptionCorrelation.
            var subscriptionListForRemoval = new List<SubscriptionInfo>(subscriptionList.Count);
            foreach (var subInfo in subscriptionList)
            {
                if (subInfo.SubscriptionStatus() != SubscriptionStatus.Cancelled)
                {
                    if (subInfo.IsSnapshotSubscription())
                    {
                        var errorInfo = new ErrorInfo();
                        errorInfo.setSource(source);
                        errorInfo.setCode(errorCode);
                        errorInfo.setCategory(category);
                        errorInfo.setMessage(errorMessage);
                        errorInfo.setSubcategory(subcategory);
                        OnSnapshotSubscriptionTerminated(subInfo, errorInfo, default(RequestGuid));
                    }
                    else
                    {
                        MessageImpl subscriptionStatus = AdminEventsUtil.CreateSubscriptionFailureMsg(
                            adminSchema, source, errorCode, category, errorMessage, subcategory, default(List<SubscriptionException>),
                            subInfo.CorrelationID, subInfo.TopicString, default(int?), default(RequestGuid));

                        // A null message is only logged; the subscription is still removed and
                        // reported to the failure callback below.
                        if (subscriptionStatus != null)
                        {
                            eventHolder.appendMessage(subscriptionStatus);
                            logger.Info("{0}", subscriptionStatus);
                        }
                        else
                        {
                            logger.Warning("Failed to create SubscriptionFailure message");
                        }
                    }
                    // Removal applies to snapshot and streaming subscriptions alike.
                    subscriptionCorrelation.Remove(subInfo.CorrelationID);
                    subscriptionListForRemoval.Add(subInfo);
                }
            }
            foreach (var subInfo in subscriptionListForRemoval)
            {
                subscriptionFailureCb.Invoke(subInfo.CorrelationID);
            }
            PublishEvent(adminPublisher, eventHolder);
        }

        /// <summary>
        /// For each non-cancelled subscription, pops the resubscription that just failed and
        /// reports it with the DetailedResult fields and its ResubId. If more resubscriptions
        /// remain queued, MergeResubscriptionsIfPending groups the subscription for the next
        /// attempt. Unlike the plain subscription path, the subscription stays in
        /// subscriptionCorrelation and the failure callback is not invoked.
        /// </summary>
        private void HandleResubscriptionOpenServiceFailure(DetailedResult result, string errorMessage,
            IList<SubscriptionInfo> subscriptionList)
        {
            var eventHolder = new SimpleEventImpl(Event.EventType.SUBSCRIPTION_STATUS);
            var resubscriptionMap = new ResubscriptionMap();
            var resubscriptionNoServiceMap = new ResubscriptionNoServiceMap();

            foreach (var subInfo in subscriptionList)
            {
                if (subInfo.SubscriptionStatus() != SubscriptionStatus.Cancelled)
                {
                    // The popped entry is the failed attempt; its ResubId ties the failure message
                    // to that specific resubscription request.
                    var resubInfo = subInfo.RemoveFrontResubscription();
                    MessageImpl subscriptionStatus = AdminEventsUtil.CreateSubscriptionFailureMsg(
                        adminSchema, result.source(), result.resultCode(), result.category(), errorMessage,
                        result.subcategory(), default(List<SubscriptionException>), subInfo.CorrelationID,
                        subInfo.TopicString, resubInfo.ResubId, default(RequestGuid));
                    
                    // A null message is dropped without a warning, but the subscription is still
                    // considered for the next queued resubscription.
                    if (subscriptionStatus != null)
                    {
                        eventHolder.appendMessage(subscriptionStatus);
                        logger.Info("{0}", subscriptionStatus);
                    }
                    
                    MergeResubscriptionsIfPending(subInfo, resubscriptionMap, resubscriptionNoServiceMap);
                }
            }
            // Status is published before ResubscribePending, so the failure of the popped attempt
            // is delivered ahead of any new attempt.
            PublishEvent(adminPublisher, eventHolder);
            ResubscribePending(resubscriptionMap, resubscriptionNoServiceMap);
        }

        /// <summary>
        /// Groups whose service is already known are sent immediately. They go through
        /// ResolveAndRoute with OpType.Resubscribe when subscription management endpoints are
        /// available, and through ImmediateResubscribe otherwise. For each service name without a
        /// known service, one asynchronous OpenService call is made, and that name's groups are
        /// resubscribed from the completion callback.
        /// </summary>
        private void ResubscribePending(ResubscriptionMap hasServiceResubMap,
            IDictionary<string, Dictionary<IdentityUserOptionPair, List<SubscriptionInfo>>> noServiceResubMap)
        {
            foreach (var pair in hasServiceResubMap)
            {
                foreach (var entry in pair.Value)
                {
                    // Groups are keyed by identity and request label, so the first subscription's
                    // label and identity stand for the whole group.
                    var optionsList = OptionsHelper.getOptions(entry.Value[0].RequestLabel);
                    if (SubscriptionManagementEndpointsAvailable())
                    {
                        ResolveAndRoute(entry.Value, entry.Value[0].Identity, optionsList, OpType.Resubscribe);
                    }
                    else
                    {
                        ImmediateResubscribe(entry.Value, entry.Key, entry.Value[0].Identity, optionsList);
                    }
                }
            }
            
            foreach (var entry in noServiceResubMap)
            {
                // These locals are captured by the lambda, so the callback receives this service's
                // name and group map.
                var serviceName = entry.Key;
                var resubscriptionMap = entry.Value;
                serviceManager.OpenService(entry.Key, new CorrelationID(), (result, service) =>
                {
                    OnOpenServiceCompleteResubscriptionCallback(result, service, serviceName, resubscriptionMap);
                });
            }
        }
        
        private void OnOpenServiceCompleteResubscriptionCallback<TKey>(DetailedResult result,
            ServiceImpl service, string serviceName,
            Dictionary<TKey, List<SubscriptionInfo>> resubscriptionMap)
        {
            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Info("{0} service '{1}' called after {2}", nameof(OnOpenServiceCompleteResubscriptionCallback),
                        service.ServiceName, nameof(Stop));
                    return;
                }
                foreach (var entry in resubscriptionMap.Values)
                {
                    // The first subscription of a group supplies the identity and options for the
                    // whole group, as in ResubscribePending.
                    var identity = entry[0].Identity;
                    var options = OptionsHelper.getOptions(entry[0].RequestLabel);
                    if (!result.isFailure())
                    { // On success resubscribe
                        ResubscribeOnOpenedService(entry, service, identity, options);
                    }
                    else
                    { // On failure drop the all the subscriptions of the request
                        HandleResubscriptionOpenServiceFailure(result,
                            "Failed to auto-open corresponding service ("+serviceName+")", entry);
                    }
                }
            }
        }
        
        /// <summary>
        /// Acts only when the correlation id is still registered, so a second call for the same
        /// subscription does nothing. The registered SubscriptionInfo is cancelled and later has
        /// its data sets closed, while the snapshot check and topic string come from the passed
        /// subInfo. The status returned by SetSubscriptionStatus chooses the message: Subscribed
        /// yields a terminated message, and any other value yields a failure message.
        /// </summary>
        private void ProcessSubscriptionFailure(ResultCode resultCode, SubscriptionInfo subInfo,
            StatusEventHolder eventHolder, [CanBeNull] RequestGuid guid)
        {
            CorrelationID cid = subInfo.CorrelationID;

            SubscriptionInfo existingSubInfo;
            // When the id is absent, TryGetValue leaves existingSubInfo null, and the null check
            // below relies on that.
            if (subscriptionCorrelation.TryGetValue(cid, out existingSubInfo))
            {
                subscriptionCorrelation.Remove(cid);
            }

            if (existingSubInfo != null)
            {
                SubscriptionStatus status = existingSubInfo.SetSubscriptionStatus(SubscriptionStatus.Cancelled);
                if (subInfo.IsSnapshotSubscription())
                {
                    var errorInfo = new ErrorInfo();
                    errorInfo.setSource(resultCode.sourceId());
                    // The explicit result code wins when present; otherwise the integer value of
                    // the result enum is used.
                    errorInfo.setCode(resultCode.resultCode() ?? resultCode.result().toInt());
                    errorInfo.setCategory(resultCode.category());
                    errorInfo.setMessage(resultCode.resultText());
                    errorInfo.setSubcategory(resultCode.subcategory());
                    OnSnapshotSubscriptionTerminated(subInfo, errorInfo, guid);
                }
                else
                {
                    MessageImpl subscriptionStatus;
                    if (status == SubscriptionStatus.Subscribed)
                    {
                        subscriptionStatus = AdminEventsUtil.CreateSubscriptionTerminatedMsg(adminSchema,
                            resultCode, cid, subInfo.TopicString, guid);
                    }
                    else
                    {
                        // Missing source and category are defaulted before a failure message is
                        // built; these setters modify the caller's ResultCode object.
                        if (resultCode.sourceId() == null)
                        {
                            resultCode.setSourceId("SubscriptionManager");
                        }
                        if (resultCode.category() == null)
                        {
                            resultCode.setCategory(DefaultCategory);
                        }
                        subscriptionStatus = AdminEventsUtil.CreateSubscriptionFailureMsg(adminSchema,
                                resultCode, cid, subInfo.TopicString, guid);
                    }
                    logger.Debug("{0}", subscriptionStatus);
                    // The message is queued on the caller's event holder rather than published
                    // here.
                    eventHolder.AppendMessage(subscriptionStatus, false);
                }
                // The failure callback runs before the data sets are closed, for snapshot and
                // streaming subscriptions alike.
                subscriptionFailureCb.Invoke(cid);
                CloseAndClearDataSets(existingSubInfo, eventHolder, guid);
            }
        }
        
        /// <summary>
        /// Does nothing when no resubscription is queued, and it reads the front resubscription
        /// without removing it. A missing Service is resolved from the qualified subscription
        /// string's service name, and the lookup result is stored on resubInfo. When Service is
        /// still null, the subscription is grouped under that service name for opening; otherwise
        /// it is grouped under the resolved service. Both maps group by identity and request label.
        /// </summary>
        private void MergeResubscriptionsIfPending(SubscriptionInfo subInfo, ResubscriptionMap hasServiceResubMap,
            Dictionary<string, Dictionary<IdentityUserOptionPair, List<SubscriptionInfo>>> noServiceResubMap)
        {
            if (!subInfo.HasResubscriptions())
            {
                return;
            }
            var resubInfo = subInfo.FrontResubscription;
            string serviceName = null;
            if (resubInfo.Service == null)
            {
                serviceName = TopicString.Util.getServiceName(resubInfo.QualifiedSubscriptionString);
                resubInfo.Service = serviceManager.GetService(serviceName);
            }
            IList<SubscriptionInfo> subInfoList;
            // serviceName is set only when Service was initially null, which is the only case
            // where this branch can need it.
            if (resubInfo.Service == null)
            {
                subInfoList = GetPerAuthTokenResubInfoList(noServiceResubMap, serviceName,
                    new IdentityUserOptionPair(subInfo.Identity, subInfo.RequestLabel));
            }
            else
            {
                subInfoList = GetPerAuthTokenResubInfoList(hasServiceResubMap,
                    new IdentityUserOptionPair(subInfo.Identity, subInfo.RequestLabel),resubInfo.Service);
            }
            subInfoList.Add(subInfo);
        }
        
        /// <summary>
        /// Pops the front resubscription and reports a failure with that resubscription's own topic
        /// string and ResubId. The subscription itself is neither cancelled nor removed, and
        /// nothing is reported when the queue is empty. The snapshot flag is passed to
        /// AppendMessage, whereas ProcessSubscriptionFailure passes false.
        /// </summary>
        private void ProcessResubscriptionFailure(ResultCode resultCode, SubscriptionInfo subInfo,
            StatusEventHolder eventHolder, [CanBeNull] RequestGuid guid)
        {
            var resubInfo = subInfo.RemoveFrontResubscription();
            if (resubInfo != null)
            {
                MessageImpl subscriptionStatus = AdminEventsUtil.CreateSubscriptionFailureMsg(adminSchema,
                    resultCode, subInfo.CorrelationID, resubInfo.TopicString, guid, resubInfo.ResubId);

                logger.Debug("{0}", subscriptionStatus);
                eventHolder.AppendMessage(subscriptionStatus, subInfo.IsSnapshotSubscription());
            }
        }
        
        /// <summary>
        /// Acts only when serviceCode is the subscriber resolution service id of the service it
        /// identifies. Within this connection's pending table, it takes every ResolveAndRoute
        /// request whose service uses that id and drops the outstanding result contexts of its
        /// subscriptions. Each subscription is then either terminated with "Connection Down" or
        /// reissued alone. Example: a request holding three subscriptions, one of them
        /// TerminateOnFailover, becomes two single-subscription ResolveAndRoute calls plus one
        /// termination.
        /// </summary>
        private void ResolveAndRouteServiceFailover(ConnectionContext connection, uint serviceCode,
            StatusEventHolder eventHolder)
        {
            var service = serviceManager.GetService(serviceCode);
            if (service == null)
            {
                logger.Warning("Attempt to resend ResolveAndRoute request for unknown service code {0}", serviceCode);
                return;
            }
            
            if (service.SubscriberResolutionServiceId != serviceCode)
            {
                return;
            }

            Dictionary<RequestId, PendingRequest> resubscriptionMap;
            if (!pendingRequests.TryGetValue(connection, out resubscriptionMap))
            {
                logger.Verbose("No pending {0} for service {1}", nameof(ResolveAndRouteRequest), serviceCode);
                return;
            }
            
            List<RequestId> reqIdsToRemove = new List<RequestId>();
            var failoverRequests = new List<ServiceFailoverRequest>();
            List<SubscriptionInfo> terminateOnFailoverSubInfos = new List<SubscriptionInfo>();
            foreach (var pair in resubscriptionMap)
            {
                var request = pair.Value;
                
                var opType = request.OpType;
                // Other request kinds in the same table are left untouched.
                if (request.RequestSelection != RequestSelection.ResolveAndRoute)
                {
                    continue;
                }

                var subInfoMap = request.ResolveAndRouteRequest;
                // Only the first entry is checked, so every subscription in one request is treated
                // as sharing that request's service.
                var firstSubInfo = subInfoMap.First().Value;
                if (GetServiceFromSubscriptionInfo(firstSubInfo, opType).SubscriberResolutionServiceId != serviceCode)
                {
                    continue;
                }
                    
                reqIdsToRemove.Add(pair.Key);
                
                // Discard all pending requests for which the ResolveAndRouteResult has not been received yet
                foreach (var subEntry in subInfoMap)
                {
                    var subInfo = subEntry.Value;
            
                    var id = subEntry.Key;
                    ResolveAndRouteResultContext context;
                    // The shared context is reference-counted, so each discarded id gives up its
                    // reference.
                    if (resolveAndRouteResultIdMap.Remove(id, out context))
                    {
                        context.SharedContext.DecrementReferenceCount();
                    }
                    
                    if (subInfo.TerminateOnFailover)
                    {
                        logger.Verbose("Subscription terminated on failover. CID: '{0}' on connection: '{1}' with pending ResolveAndRoute request.", subInfo.CorrelationID, connection);
                        terminateOnFailoverSubInfos.Add(subInfo);
                        continue;
                    }
                        
                    var failoverRequest = new ServiceFailoverRequest(new List<SubscriptionInfo> {subInfo},
                        request.Identity,
                        opType,
                        request.UserOptions);
                    failoverRequests.Add(failoverRequest);
                }
            }

            // Reissuing, removal and termination run after the scan, so resubscriptionMap is not
            // modified while it is being enumerated.
            foreach (var failoverRequest in failoverRequests)
            {
                ResolveAndRoute(failoverRequest.SubscriptionInfos, failoverRequest.UserHandle,
                    failoverRequest.UserOptionsList, failoverRequest.OpType);
            }

            foreach (var id in reqIdsToRemove)
            {
                resubscriptionMap.Remove(id);
            }

            if (terminateOnFailoverSubInfos.Any())
            {
                foreach (var subInfo in terminateOnFailoverSubInfos)
                {
                    TerminateSubscriptionAndPublishMessage(eventHolder, subInfo, "Connection Down", null);
                }
            }
        }

        /// <summary>
        /// Handles only subscription service codes. Requests parked under NullConnection are those
        /// not yet tied to a connection. GetRequestToSend picks the ones for this service, and the
        /// table is checked for emptiness only after that call. An empty table is removed before
        /// the resends, so pendingRequests keeps no empty per-connection entries.
        /// </summary>
        private void SendPendingRequests(uint serviceCode)
        {
            var service = serviceManager.GetService(serviceCode);
            if (service == null)
            {
                logger.Warning("Attempt to resend pending request for an unknown service with service code {0}",
                    serviceCode);
                return;
            }
            if (!service.IsSubscriptionServiceCode(serviceCode))
            {
                return;
            }
            ConnectionContext ctx = ConnectionContext.NullConnection;
            Dictionary<RequestId, PendingRequest> pendingTable;
            if (!pendingRequests.TryGetValue(ctx, out pendingTable))
            {
                return;
            }
            List<PendingRequest> requests = GetRequestToSend(pendingTable, service);
            if (pendingTable.Count == 0)
            {
                pendingRequests.Remove(ctx);
            }
            foreach (var request in requests)
            {
                ResendPendingRequest(request);
            }
        }

        /// <summary>
        /// Every data set has StreamId and StreamHandle reset to -1, while handles other than -1
        /// are grouped by connection first. CLOSE is sent only on connections that are up; handles
        /// on a down connection are simply forgotten. Example: handles 7 and 9 on connection A and
        /// -1 on B produce one CLOSE call for A with 7 and 9, and none for B.
        /// </summary>
        private void CloseStreamHandles(IList<DataSetInfo> dataSetsToClose)
        {
            logger.Verbose("Closing stream handles for {0} datasets.", dataSetsToClose.Count);
            if (dataSetsToClose.Count == 0) { return; }
            
            var handlesPerConnection = new Dictionary<ConnectionContext, List<long>>();
            foreach (DataSetInfo dataSetInfo in dataSetsToClose)
            {
                if (dataSetInfo.StreamHandle != -1)
                {
                    handlesPerConnection.AddToList(dataSetInfo.Connection, dataSetInfo.StreamHandle);
                }
                dataSetInfo.StreamId = -1;
                dataSetInfo.StreamHandle = -1;
            }
            
            foreach (var entry in handlesPerConnection)
            {
                ConnectionContext ctx = entry.Key;
                if (platformProxy.IsConnectionUp(ctx))
                {
                    SendCloseRequests(entry.Value, ctx);
                }
            }
        }
        
        /// <summary>
        /// A null id is a no-op. As in SendPendingRequests, a table that becomes empty is removed
        /// from pendingRequests.
        /// </summary>
        private void RemovePendingRequestOnConnection(RequestId? requestId, ConnectionContext ctx)
        {
            if (requestId == null)
            {
                return;
            }
            Dictionary<RequestId, PendingRequest> pendingTable;
            if (!pendingRequests.TryGetValue(ctx, out pendingTable))
            {
                return;
            }
            pendingTable.Remove(requestId.Value);
            if (pendingTable.Count == 0)
            {
                pendingRequests.Remove(ctx);
            }
        }
        
        /// <summary>
        /// Adds handles to one Close message and sends it when the splitter asks for a split or the
        /// last handle has been added, then clears the list for the next batch. bytesNeeded is the
        /// encoded size of the empty message and gives the splitter its base size. An encoding
        /// error returns -1 and sends nothing further; an IOException while sending is logged and
        /// the loop continues. An empty list sends nothing and returns 0.
        /// </summary>
        private int SendCloseRequests(IList<long> streamHandles, ConnectionContext ctx)
        {
            var closeMessage = new Close();
            
            var requestSplitter = new RequestSplitter();
            int bytesNeeded = CalculatePayloadBytes(closeMessage);
            
            for (var i = 0; i < streamHandles.Count; i++)
            {
                var streamHandle = streamHandles[i];
                closeMessage.streamHandleList().Add(streamHandle);
                bool isLastSubInfo = i == streamHandles.Count - 1;
                // Example: with handles [a, b, c] and no split requested, the message is sent
                // once, at c, carrying all three handles.
                if (!isLastSubInfo && !requestSplitter.ShouldSplit<Close>(bytesNeeded, closeMessage.streamHandleList().Count))
                {
                    continue;
                }
                if (Logger.IsLoggable(TraceLevel.Verbose))
                {
                    logger.Verbose("Sending CLOSE request: {0}", PlainTextEncoderUtil.encodeToString(closeMessage));
                }
                var outputStream = new ByteBufferOutputStream();
                try
                {
                    BerEncoderUtil.Encode(outputStream, closeMessage);
                }
                catch (Exception ex)
                {
                    logger.Error("Error encoding request {0} [msgType: {1}]", closeMessage, MessageType.CLOSE, ex);
                    return -1;
                }
                // Size is read before Reset, because the prolog needs the payload length of the
                // buffers that Reset hands back.
                int payloadSize = outputStream.Size;
                var buffers = outputStream.Reset();
                var proto = new MessageProlog(1, 5, MessageType.CLOSE, 0);
                proto.PayloadNumBytes = payloadSize;
                proto.PayloadEncoding = Infrastructure.Messages.Encoding.BER;
                try
                {
                    platformProxy.SendMessage(proto, buffers, ctx);
                }
                catch (IOException ex)
                {
                    logger.Error("Exception in sending CLOSE request: ", ex);
                }
                catch (IoErrorException)
                {
                }
                // Clearing after each send starts the next batch empty, while the same Close
                // object is reused.
                closeMessage.streamHandleList().Clear();
            }

            return 0;
        }
        
        /// <summary>
        /// Data sets with a registered stream are selected, and the ToList materializes them before
        /// Deactivate runs. The subscription's data set list is then cleared, and only the selected
        /// data sets have their handles closed. Access callbacks from deactivation are queued on
        /// the caller's event holder.
        /// </summary>
        private void CloseAndClearDataSets(SubscriptionInfo subInfo, StatusEventHolder eventHolder, [CanBeNull] RequestGuid guid)
        {
            var dataSetInfosToClose = subInfo.GetDataSetInfos();
            var dataSetsWithStreamHandles = dataSetInfosToClose.Where(x => subscriptionRegistry.HasStream(x.TickDeliveryInfo)).ToList();
            List<AccessCallback> closingCallbacks;
            Deactivate(subInfo, dataSetInfosToClose, ReasonTerminated, guid, out closingCallbacks);
            eventHolder.AppendAccessCallbacks(closingCallbacks);
            subInfo.ClearDataSetInfos();
            CloseStreamHandles(dataSetsWithStreamHandles);
        }
        
        /// <summary>
        /// A stream id can map to several data sets. All of them are collected and grouped by
        /// owning subscription, so one subscription can appear with data sets from several ids.
        /// </summary>
        private Dictionary<SubscriptionInfo, List<DataSetInfo>> GetDataSetsByStreamIds(ConnectionContext ctx, List<long> streamIds)
        {
            var dataSetsPerSubInfo = new Dictionary<SubscriptionInfo, List<DataSetInfo>>();
            foreach (var streamId in streamIds)
            {
                var dataSetsWithSubInfo = dataSetRegistry.GetDataSets(ctx, streamId);
                foreach (var pair in dataSetsWithSubInfo)
                {
                    var dataSetInfo = pair.First;
                    var subInfo = pair.Second;
                    dataSetsPerSubInfo.AddToList(subInfo, dataSetInfo);
                }
            }
            return dataSetsPerSubInfo;
        }
        
        /// <summary>
        /// Each handle maps to at most one data set; handles the registry does not know are
        /// skipped.
        /// </summary>
        private Dictionary<SubscriptionInfo, List<DataSetInfo>> GetDataSetsByStreamHandles(ConnectionContext ctx,
            List<long> streamHandles)
        {
            var dataSetsPerSubInfo = new Dictionary<SubscriptionInfo, List<DataSetInfo>>();
            foreach (var streamHandle in streamHandles)
            {
                var dataSetsWithSubInfo = dataSetRegistry.GetDataSet(ctx, streamHandle);

                if (dataSetsWithSubInfo == null)
                {
                    continue;
                }
                var dataSetInfo = dataSetsWithSubInfo.First;
                var subInfo = dataSetsWithSubInfo.Second;
                dataSetsPerSubInfo.AddToList(subInfo, dataSetInfo);
            }
            return dataSetsPerSubInfo;
        }
        
        /// <summary>
        /// Passes a null predicate to the registry's filtered lookup.
        /// </summary>
        private Dictionary<SubscriptionInfo, List<DataSetInfo>> GetDataSets(ConnectionContext connectionContext)
        {
            return GetFilteredDataSets(connectionContext, null);
        }

        private Dictionary<SubscriptionInfo, List<DataSetInfo>> GetFilteredDataSets(ConnectionContext connectionContext,
            Predicate<DataSetInfo> filterPredicate)
        {
            var dataSetsPerSubInfo = new Dictionary<SubscriptionInfo, List<DataSetInfo>>();
            var dataSetsWithSubInfo = dataSetRegistry.GetFilteredDataSets(connectionContext, filterPredicate);
            foreach (var pair in dataSetsWithSubInfo)
            {
                var dataSetInfo = pair.First;
                var subInfo = pair.Second;
                dataSetsPerSubInfo.AddToList(subInfo, dataSetInfo);
            }
            return dataSetsPerSubInfo;
        }
        
        /// <summary>
        /// Subscriptions not under subscription management are skipped. TerminateOnFailover ones
        /// are ended with "Connection down" for failover and "Reroute" otherwise. The rest are
        /// grouped by identity and request label. Each data set whose ongoing update may be
        /// replaced gets a new DataSetInfo on NullConnection, is marked UpdateRouteInProgress and
        /// becomes one continuation. Route then sends all groups with the given operation.
        /// </summary>
        private void Reroute(StatusEventHolder eventHolder, Dictionary<SubscriptionInfo, List<DataSetInfo>> dataSetPerSubInfo,
            OpType operation, bool deactivateDataSet)
        {
            Precondition.ParameterNotNull(eventHolder, "eventHolder");
            Precondition.ParameterNotNull(dataSetPerSubInfo, "dataSetPerSubInfo");

            logger.Verbose("Pre-process reroute. Operation type: {0}", operation);
            
            // The counter runs across all groups, so keys are unique within one call. Example: two
            // subscriptions sharing identity and label, with two and one eligible data sets, give
            // one group keyed 0, 1 and 2.
            int requestId = 0;
            var outgoingRequests = new Dictionary<IdentityUserOptionPair, Dictionary<int, DataSetContext>>();
            foreach (var entry in dataSetPerSubInfo)
            {
                var subInfo = entry.Key;
                if (!subInfo.IsSubscriptionManagementSubscription)
                {
                    continue;
                }
                if (subInfo.TerminateOnFailover)
                {
                    var msg = operation == OpType.Failover ? "Connection down" : "Reroute";
                    TerminateClusterServiceSubscription(msg, subInfo, eventHolder);
                    continue;
                }
                var key = new IdentityUserOptionPair(subInfo.Identity, subInfo.RequestLabel);
                Dictionary<int, DataSetContext> context;
                if (!outgoingRequests.TryGetValue(key, out context))
                {
                    context = new Dictionary<int, DataSetContext>();
                    outgoingRequests.Add(key, context);
                }
                var dataSets = entry.Value;
                var newOngingUpdateOperation = OpTypeToOngoingOperationType(operation);
                foreach (var dataSetInfo in dataSets)
                {
                    var previousOperation = dataSetInfo.OngoingUpdateOperation;
                    if (OngoingUpdate.ShouldReplaceOngoingUpdate(previousOperation, newOngingUpdateOperation))
                    {
                        dataSetInfo.UpdateState = UpdateStateType.UpdateRouteInProgress;
                        // As part of rerouting, we will send a subscribe request. Therefore, we create a new DataSetInfo here.
                        var ongoingDataSetInfo = DataSetInfo.CreateDataSetInfo(subInfo, dataSetInfo,
                            ConnectionContext.NullConnection);
                        // Upon a subscribe response, we will update the StreamHandle in ongoingDataSetInfo, and
                        // move the trackers. This would allow the failover/reroute to distinguish between the
                        // 'in progress' update from its overriding operation.
                        dataSetInfo.SetOngoingUpdate(newOngingUpdateOperation, ongoingDataSetInfo);
                        var continuation = new DataSetContext(ongoingDataSetInfo, subInfo, dataSetInfo);
                        context.Add(requestId++, continuation);
                    }
                    else
                    {
                        // Such a data set keeps its current ongoing operation and gets no
                        // continuation in this call.
                        logger.Verbose("Ignore {0} for DataSet (UTS: {1} ). Current ongoing operation: {2}",
                            newOngingUpdateOperation, dataSetInfo.Uts, previousOperation);
                    }
                    
                    // Clearing applies to every data set of the subscription, including ones whose
                    // update was not replaced.
                    if (deactivateDataSet)
                    {
                        dataSetInfo.StreamId = -1;
                        dataSetInfo.StreamHandle = -1;
                    }
                }
                // The subscription is deactivated with ReasonFailover, and its status message and
                // access callbacks are queued on the event holder.
                if (deactivateDataSet)
                {
                    List<AccessCallback> closingCallbacks;
                    var subStatus = Deactivate(subInfo, dataSets, ReasonFailover, default(RequestGuid),
                        out closingCallbacks);
                    eventHolder.AppendMessage(subStatus, subInfo.IsSnapshotSubscription());
                    eventHolder.AppendAccessCallbacks(closingCallbacks);
                }
            }

            Route(outgoingRequests, operation);
        }
        
        /// <summary>
        /// Goes through ProcessSubscriptionFailure with no request guid, so the subscription gets
        /// the same correlation removal, messaging, callback and data set closing as any other
        /// failure.
        /// </summary>
        private void TerminateClusterServiceSubscription(string errorMessage, SubscriptionInfo subscriptionInfo, StatusEventHolder eventHolder)
        {
            Precondition.ParameterNotNull(errorMessage, "errorMessage");
            Precondition.ParameterNotNull(subscriptionInfo, "subscriptionInfo");
            Precondition.ParameterNotNull(eventHolder, "eventHolder");

            var resultCode = CreateResultCode(errorMessage);
            ProcessSubscriptionFailure(resultCode, subscriptionInfo, eventHolder, null);
        }

        /// <summary>
        /// Returns early when Info logging is off or the map is empty. Otherwise it builds one line
        /// that lists each subscription's connection followed by each data set as StreamId,
        /// StreamHandle and Id in angle brackets.
        /// </summary>
        private void LogDataSets(Dictionary<SubscriptionInfo, List<DataSetInfo>> dataSetsPerSubscriptionInfo,
            string operation)
        {
            Precondition.ParameterNotNull(dataSetsPerSubscriptionInfo, "dataSetsPerSubscriptionInfo");
            Precondition.ParameterNotNull(operation, "operation");
            
            if (!Logger.IsLoggable(TraceLevel.Info) || dataSetsPerSubscriptionInfo.Count == 0)
            {
                return;
            }
            var sb = new StringBuilder();
            foreach(var entry in dataSetsPerSubscriptionInfo)
            {
                SubscriptionInfo subInfo = entry.Key;
                sb.Append($"( {subInfo.Connection}: ");
                foreach (DataSetInfo dataSet in entry.Value)
                {
                    sb.Append($"<{dataSet.StreamId} {dataSet.StreamHandle} {dataSet.Id}> ");
                }
                sb.Append("); ");
            }
            logger.Info("{0}:{1}", operation, sb);
        }
    }
}
