/*
 * Processes the outcomes of subscription, resubscription and unsubscription requests, and builds
 * and sends new resubscription requests. Each result handler runs under @lock. It matches result
 * IDs against a map filled when the request was sent, and removes the matched entry so that each
 * ID is handled once. It then updates the SubscriptionInfo and its data sets, collects admin
 * status messages and access callbacks in a StatusEventHolder, and publishes them after the batch.
 * Finally it runs any resubscriptions that were queued in the meantime. ResubscribeImpl queues a
 * request on each SubscriptionInfo and groups the ones ready to send by identity and service, or
 * by service name if that service is not open yet. Requests are then routed, or bundled by
 * ImmediateResubscribe, whose result IDs come back through OnResubscriptionResult.
 */
namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using AdminEvents;
    using Components;
    using Bundling.Components;
    using Bundling.Implementation.Components;
    using Infrastructure.Messages.Options;
    using Infrastructure;
    using Infrastructure.Components;
    using Infrastructure.ExtensionMethods;
    using Infrastructure.Messages;    
    using Interfaces;
    using Infrastructure.Messages.SubscriptionManagement;
    using Logging;
    using Requests;
    using ServiceImplementation;
    using ServiceManagement;
    using ServiceManagement.Delegates;
    using Authorization;
    using Authorization.Implementation;
    using TickDelivery;
    using Platform.Interfaces;
    using Infrastructure.Utilities;

    internal partial class SubscriptionManager: ISubscriptionManager {
        /// <summary>
        /// Handles a batch of subscription results. Each result carries either an error string
        /// (Item2) or a SubscriptionResult (Item1). Its result ID is looked up in
        /// legacySubscriptionResultIdMap to find the connection, service and SubscriptionInfo the
        /// request was sent for.
        /// </summary>
        private void OnSubscriptionResult(object sender, ResultEventArgs<SubscriptionResult> eventArgs) {
            RequestGuid requestGuid = eventArgs.RequestGuid;
            try {
                // All three result handlers take the same @lock, so their map lookups, removals
                // and status changes never interleave with each other.
                lock(@lock) {
                    // After Stop the batch is dropped without touching any map or subscription
                    // state.
                    if(IsStopped) {
                        logger.Info("{0} called after {1}.", 
                                    "OnSubscriptionResult", "Stop");
                        return;
                    }
                    
                    // Handles of server-side streams that are no longer wanted, grouped by the
                    // connection that created them. The HashSet drops a handle reported twice, and
                    // one unsubscription request per connection is sent after the loop.
                    var terminateConnToSubscriptionHandlesMap =
                        new Dictionary<ConnectionContext, HashSet<long>>();                    
                    // Buffers admin messages and access callbacks for the whole batch so they are
                    // published together once every result has been applied.
                    var msgHolder = new StatusEventHolder();
                    // These maps collect resubscriptions that were queued on a subscription while
                    // its request was pending. MergeResubscriptionsIfPending fills them, and
                    // ResubscribePending runs them at the end.
                    var resubMap = new ResubscriptionMap();
                    var resubNoServiceMap = new ResubscriptionNoServiceMap();
                    foreach(ResultIdAndResult<SubscriptionResult> resultIdAndResult in eventArgs.Results) {
                        long resultId = resultIdAndResult.ResultId;
                        SubscriptionResultContext context;
                        // An ID that is not in the map was either never registered or already
                        // consumed, so the result is logged and skipped.
                        if(!legacySubscriptionResultIdMap.TryGetValue(resultId, out context)) {
                            logger.Verbose("Received subscription response " +
                                           "for unknown result ID: '{0}' requestId : '{1}'", resultId, requestGuid);
                            continue;
                        }
                        
                        // Removing the entry makes a second delivery of the same result ID fall
                        // into the unknown-ID branch above.
                        legacySubscriptionResultIdMap.Remove(resultId);                        
                        var connectionContext = context.ConnectionContext;
                        var resultService = context.Service;                        
                        var subscriptionInfo = context.SubscriptionInfo;

                        var result = resultIdAndResult.Result;                        
                        if(result.HasItem2) {
                            string error = result.Item2;
                            // An IO_ERROR is only logged here and the subscription is left as it
                            // is. Any other error fails the subscription, but only if it is still
                            // bound to the connection the request went out on; a late error from a
                            // connection the subscription has already left is ignored.
                            if(eventArgs.Status != PlatformProxy.RequestResult.IO_ERROR) {
                                if(ObjectEx.Equals(subscriptionInfo.Connection, connectionContext)) {
                                    var resultCode =
                                        CreateResultCode("Terminating subscription because of bad response: " 
                                                         + error);
                                    logger.Info("Subscription failed: {0}, Topic: {1}, " +
                                                "CorrelationId: {2}, Connection: {3}, RequestId : {4}",
                                                error, subscriptionInfo.TopicString,
                                                subscriptionInfo.CorrelationID, connectionContext, requestGuid);
                                    ProcessSubscriptionFailure(resultCode, subscriptionInfo,
                                                               msgHolder, requestGuid);                                    
                                }
                            } else {
                                logger.Info("IO Error encountered for SubscriptionRequest, will failover.");                                
                            }
                        } else {
                            SubscriptionResult successResponse = result.Item1;
                            // A result code above zero is a failure, for example 2; zero counts as
                            // success and goes to the else branch. As with errors, failure is
                            // applied only while the subscription still uses this connection.
                            if(successResponse.resultCode().result().toInt() > 0) {
                                if(ObjectEx.Equals(subscriptionInfo.Connection, connectionContext)) {
                                    logger.Info("Subscription failed: {0}, Topic: {1}, " +
                                            "CorrelationId: {2}, Connection: {3}, RequestId : {4}",
                                            successResponse.resultCode(), successResponse.topicString(),
                                            subscriptionInfo.CorrelationID, connectionContext, requestGuid);
                                    ProcessSubscriptionFailure(successResponse.resultCode(), subscriptionInfo,
                                                               msgHolder, requestGuid);
                                }
                            } else {
                                // The server accepted, but the subscription was cancelled
                                // meanwhile or has moved to another connection. The new stream is
                                // not wanted, so its handle is queued for unsubscription on the
                                // connection that returned it.
                                if(subscriptionInfo.SubscriptionStatus() == SubscriptionStatus.Cancelled ||
                                   !ObjectEx.Equals(subscriptionInfo.Connection, connectionContext)) {
                                    terminateConnToSubscriptionHandlesMap.AddToSet(connectionContext,
                                                                                   successResponse.subscriptionHandle());
                                } else {
                                    // The service is checked on the connection the result came
                                    // from. This decides between termination, registration only,
                                    // or activation below.
                                    var service = GetServiceForSubscriptionInfo(subscriptionInfo);
                                    uint serviceId = service.GetServiceId();
                                    bool serviceIsDown = serviceAvailabilityMap.IsServiceDownOnConnection(connectionContext,
                                                                                                          serviceId);
                                    // A terminateOnFailover subscription is failed outright when
                                    // its service is down. The continue skips data set creation
                                    // and the status messages for this result.
                                    if(serviceIsDown && subscriptionInfo.TerminateOnFailover) {
                                        string message = "Received ROUTE_DOWN for terminateOnFailover subscription.";
                                        logger.Verbose("{0} RequestId: '{1}'", message, requestGuid);
                                        var cResultCode = CreateResultCode(CreateError(message));
                                        var terminateList = new List<SubscriptionInfo> { subscriptionInfo };
                                        ProcessSubscribeFailure(terminateList, cResultCode, requestGuid);
                                        continue;
                                    }

                                    IList<DataSetInfo> dataSetInfos = subscriptionInfo.GetDataSetInfos();
                                    bool isFailover = false;
                                    DataSetInfo addedDataSetInfo;
                                    // There are three cases. With no data set yet, the response
                                    // creates the first one. A first data set marked
                                    // LegacyFailoverInProgress is replaced by one for the new
                                    // stream. Any other existing data set makes the new stream
                                    // redundant, so its handle is unsubscribed.
                                    if(dataSetInfos.Count < 1) {
                                        addedDataSetInfo = subscriptionInfo.AddDataSetInfo(
                                            resultService,
                                            successResponse.topicString(),
                                            successResponse.topicString(),
                                            null,
                                            null, null,
                                            connectionContext,
                                            successResponse.subscriptionHandle(),
                                            successResponse.subscriptionStreamId());
                                    }
                                    else if (dataSetInfos[0].UpdateState ==
                                        UpdateStateType.LegacyFailoverInProgress) {

                                        // The old data set is captured before ClearDataSetInfos so
                                        // its Id can still be read after the list is emptied.
                                        var existingDSInfo = dataSetInfos[0];
                                        subscriptionInfo.ClearDataSetInfos();
                                        addedDataSetInfo = subscriptionInfo.AddDataSetInfo(
                                                            resultService,
                                                            successResponse.topicString(),
                                                            successResponse.topicString(),
                                                            null, null, null,
                                                            connectionContext,
                                                            successResponse.subscriptionHandle(),
                                                            successResponse.subscriptionStreamId());
                                        // The replacement keeps the previous data set Id, and
                                        // isFailover selects ReasonFailover when the data set is
                                        // activated below.
                                        addedDataSetInfo.Id = existingDSInfo.Id;
                                        isFailover = true;
                                    } else {
                                        terminateConnToSubscriptionHandlesMap.AddToSet(connectionContext,
                                                                                   successResponse.subscriptionHandle());
                                        continue;
                                    }

                                    // The SubscriptionStarted admin message is emitted only on the
                                    // first move to Subscribed. A failover on an already
                                    // Subscribed subscription publishes no second started message.
                                    if(subscriptionInfo.SubscriptionStatus() != SubscriptionStatus.Subscribed) {
                                        string address = 
                                            platformProxy.GetServerAddress(connectionContext).ToEndpointString();
                                        var subStartedMsg =
                                            AdminEventsUtil.
                                            CreateSubscriptionStartedMsg(adminSchema,
                                                                         successResponse.resultCode(),
                                                                         subscriptionInfo.CorrelationID,
                                                                         subscriptionInfo.TopicString,
                                                                         new List<DataSetInfo>{addedDataSetInfo},
                                                                         address, ReasonSubscription, requestGuid);
                                        logger.Verbose("{0}", subStartedMsg);
                                        msgHolder.AppendMessage(subStartedMsg,
                                                                subscriptionInfo.IsSnapshotSubscription());
                                        // Status is set after the started message is built, so
                                        // this branch runs once per subscription.
                                        subscriptionInfo.SetSubscriptionStatus(SubscriptionStatus.Subscribed);
                                    }
                                    
                                    var dataSetInfosList = new List<DataSetInfo> { addedDataSetInfo };
                                    List<AccessCallback> accessCallbacks;
                                    // While the service is down the data set is only registered,
                                    // not activated. Once it is up, Activate may return null, and
                                    // then no status message is added.
                                    if (serviceIsDown) {
                                        RegisterDataSets(subscriptionInfo, dataSetInfosList,
                                                         requestGuid, out accessCallbacks);
                                    }
                                    else {
                                        string reason = isFailover ? ReasonFailover : ReasonSubscription;
                                        MessageImpl statusMessge = Activate(subscriptionInfo, dataSetInfosList,
                                                                   reason, requestGuid, out accessCallbacks);
                                        if (statusMessge != null) {
                                            msgHolder.AppendMessage(statusMessge,
                                                                    subscriptionInfo.IsSnapshotSubscription());
                                        }
                                    }

                                    // Access callbacks from either branch go into the same holder
                                    // and are released with the batch publish.
                                    msgHolder.AppendAccessCallbacks(accessCallbacks);
                                    // Resubscriptions that arrived while this subscription was
                                    // pending are moved into the batch maps here, after its data
                                    // set exists.
                                    MergeResubscriptionsIfPending(subscriptionInfo, resubMap, resubNoServiceMap);
                                }
                            }
                        }
                    }
                                        
                    // Unsubscription requests are sent only after the loop, so handles from all
                    // results in the batch share one request per connection.
                    foreach(var mapping in terminateConnToSubscriptionHandlesMap) {
                        SendUnsubscriptionRequest(mapping.Value.ToList(), mapping.Key);
                    }

                    // Messages are published before ResubscribePending, so status for this batch
                    // goes out ahead of anything the pending resubscriptions produce.
                    msgHolder.Publish(adminPublisher);

                    // It is possible that while processing current response, new resubscribe came in. Execute it now.
                    ResubscribePending(resubMap, resubNoServiceMap);
                }
            } catch(Exception ex) {
                // Any exception ends the batch. Messages still buffered in msgHolder are not
                // published, and the lock is released when the lock block exits.
                LogResultException(eventArgs, ex, "Subscription");
            }
        }        

        /// <summary>
        /// Handles a batch of resubscription results found through resubscriptionResultIdMap. On
        /// success the subscription's front resubscription request replaces its current
        /// subscription and data set. On failure the request is failed and pending ones are merged
        /// for a later attempt.
        /// </summary>
        private void OnResubscriptionResult(object sender, ResultEventArgs<ResubscriptionResult> eventArgs) {
            RequestGuid requestGuid = eventArgs.RequestGuid;
            try {
                lock(@lock) {
                    if(IsStopped) {
                        logger.Info("{0} called after {1}", "OnResubscriptionResult",
                                    "Stop");
                        return;
                    }
                    
                    var msgHolder = new StatusEventHolder();
                    var resubMap = new ResubscriptionMap();
                    var resubNoServiceMap = new ResubscriptionNoServiceMap();

                    // subscription terminated because service associated with this provider is down.
                    var terminatedSubscriptions = new List<SubscriptionInfo>();

                    foreach(ResultIdAndResult<ResubscriptionResult> resultIdAndResult in eventArgs.Results) {
                        ResubscriptionResultContext context;
                        if(!resubscriptionResultIdMap.TryGetValue(resultIdAndResult.ResultId, out context)) {
                                logger.Verbose(
                                    "Received resubscription response for unknown result ID '{0}' with requestId '{1}'.",
                                    resultIdAndResult.ResultId, requestGuid);
                                continue;
                        } 
                        ConnectionContext connectionContext = context.ConnectionContext;
                        SubscriptionInfo subscriptionInfo = context.SubscriptionInfo;
                        // The entry is removed before the cancellation check, so results for
                        // cancelled subscriptions are consumed as well.
                        resubscriptionResultIdMap.Remove(resultIdAndResult.ResultId);
                        // A cancelled subscription gets no further processing for this result,
                        // whether it succeeded or failed.
                        if(subscriptionInfo.SubscriptionStatus() == SubscriptionStatus.Cancelled) {
                            logger.Warning("Subscription has been cancelled.");
                            continue;
                        }
                        var result = resultIdAndResult.Result;
                        // As in OnSubscriptionResult, an IO_ERROR is only logged. Other errors
                        // fail the resubscription, and the log shows the front request's topic, or
                        // an empty string when none is queued.
                        if(result.HasItem2) {
                            string errorMessage = result.Item2;
                            if(eventArgs.Status != PlatformProxy.RequestResult.IO_ERROR) {
                                if(subscriptionInfo.SubscriptionStatus() != SubscriptionStatus.Cancelled) {
                                    logger.Info("Resubscription failed: {0}, Topic: {1}, " 
                                                + "CorrelationId: {2}, Connection: {3}, RequestId : {4}", errorMessage,
                                         subscriptionInfo.HasResubscriptions() ? subscriptionInfo.FrontResubscription.TopicString : 
                                            String.Empty, subscriptionInfo.CorrelationID,
                                         connectionContext, requestGuid);                                         
                                    var resultCode =
                                        CreateResultCode("Resubscription failed because of bad response: " + 
                                                         errorMessage);
                                    // Failure handling is followed by a merge, so resubscriptions
                                    // queued behind the failed one still run at the end of the
                                    // batch.
                                    ProcessResubscriptionFailure(resultCode, subscriptionInfo, msgHolder,
                                                                 requestGuid);
                                    MergeResubscriptionsIfPending(subscriptionInfo, resubMap,
                                                                  resubNoServiceMap);
                                }
                            } else {
                                logger.Info("IO Error encountered for ResubscriptionRequest.");                            
                            }
                        } else {
                            // Process resubscription success
                            ResubscriptionResult resubscriptionResult = result.Item1;
                            logger.Info("ResubscriptionResult = '{0}' with requestId '{1}'.",
                                        resubscriptionResult, requestGuid);
                            // Any result other than Result.SUCCESS counts as a failure here.
                            if(!Result.SUCCESS.Equals(resubscriptionResult.resultCode().result())) {
                                logger.Info("Resubscription failed: {0}, Topic: {1}, "
                                            + "CorrelationId: {2}, Connection: {3}, RequestId : {4}",
                                            resubscriptionResult.resultCode(),
                                            resubscriptionResult.topicString(),
                                            subscriptionInfo.CorrelationID, connectionContext, requestGuid);                                
                                
                                ProcessResubscriptionFailure(
                                    resubscriptionResult.resultCode(), subscriptionInfo, msgHolder, 
                                    requestGuid);
                                MergeResubscriptionsIfPending(subscriptionInfo, resubMap, 
                                                              resubNoServiceMap);
                            }
                            else {
                                // The front request is the one this result answers. Removing it
                                // takes it off the subscription's queue before it is turned into
                                // the active subscription.
                                SubscriptionRequestInfo removedResubscription =
                                    subscriptionInfo.RemoveFrontResubscription();
                                // A null means no request was at the front any more, so the
                                // successful result is not applied.
                                if(removedResubscription == null) {
                                    // Resubscription might have been cancelled while resubscription was in progress.
                                    continue;
                                }
                                var service = removedResubscription.Service;
                                uint serviceId = service.GetServiceId();
                                bool serviceIsDown =
                                    serviceAvailabilityMap.IsServiceDownOnConnection(
                                        connectionContext, serviceId);
                                // terminateOnFailover subscriptions whose service is down are
                                // collected and terminated after the loop rather than converted.
                                if (serviceIsDown && subscriptionInfo.TerminateOnFailover) {
                                    logger.Verbose("Resubscription failed because the service " +
                                                   "is down for terminateOnFailover subscription. "+
                                                   "Terminating subscription. RequestId: '{0}'", 
                                                   requestGuid);
                                    terminatedSubscriptions.Add(subscriptionInfo);
                                    continue;
                                }
                                // Merging happens before conversion, so a resubscription queued
                                // meanwhile is run by ResubscribePending after this one takes
                                // effect.
                                MergeResubscriptionsIfPending(subscriptionInfo, resubMap, 
                                                              resubNoServiceMap);

                                string reason = GetStreamStatusChangeReason(OpType.Resubscribe);
                                var dataSetInfos = subscriptionInfo.GetDataSetInfos();

                                List<AccessCallback> accessCallbacks;
                                // Deactivate runs on the old data sets while they still exist;
                                // ClearDataSetInfos below discards them. Its status message is
                                // added only after the started message.
                                var statusMessage = Deactivate(subscriptionInfo,
                                                               dataSetInfos,
                                                               reason, requestGuid, out accessCallbacks);
                                msgHolder.AppendAccessCallbacks(accessCallbacks);

                                // The subscription takes over the request's service and topic, and
                                // its data sets are rebuilt from the server's response.
                                subscriptionInfo.ConvertToSubscription(removedResubscription);
                                subscriptionInfo.ClearDataSetInfos();
                                // The new data set combines the requested topic with the topic
                                // string, stream handle and stream ID returned by the server.
                                DataSetInfo addedDataSetInfo =
                                    subscriptionInfo.
                                    AddDataSetInfo(removedResubscription.Service,
                                                   removedResubscription.TopicString,
                                                   resubscriptionResult.topicString(), null, null, null,
                                                   connectionContext, resubscriptionResult.subscriptionHandle(),
                                                   resubscriptionResult.subscriptionStreamId());
                                subscriptionInfo.SetSubscriptionStatus(SubscriptionStatus.Subscribed);
                                string address = platformProxy.GetServerAddress(connectionContext)
                                                              .ToEndpointString();
                                // The started message carries ResubId, so the admin event can be
                                // tied to the resubscription that caused it.
                                var subResubEvent = AdminEventsUtil.CreateSubscriptionStartedMsg
                                    (adminSchema, resubscriptionResult.resultCode(),
                                     subscriptionInfo.CorrelationID, subscriptionInfo.TopicString,
                                     new List<DataSetInfo>{addedDataSetInfo}, address,
                                     ReasonResubscription, requestGuid, subscriptionInfo.ResubId);
                                logger.Debug("Publishing message {0}",subResubEvent);
                                // Messages are queued in this order: started, then deactivation
                                // status of the old data set, then activation status of the new
                                // one.
                                msgHolder.AppendMessage(subResubEvent,
                                                        subscriptionInfo.IsSnapshotSubscription());
                                if(statusMessage != null) {
                                    msgHolder.AppendMessage(statusMessage,
                                                            subscriptionInfo.IsSnapshotSubscription());    
                                }
                                
                                var accessCallbacksForStream= new List<AccessCallback>();
                                var dataSetInfosList = new List<DataSetInfo> {addedDataSetInfo};
                                // This is the same choice as for a new subscription: register only
                                // while the service is down, otherwise activate with
                                // ReasonResubscription.
                                if (serviceIsDown) {
                                    RegisterDataSets(subscriptionInfo, dataSetInfosList,
                                                     requestGuid, out accessCallbacksForStream);
                                }
                                else {
                                    statusMessage = Activate(subscriptionInfo, dataSetInfosList,
                                                             ReasonResubscription, requestGuid,
                                                             out accessCallbacksForStream);
                                    if (statusMessage != null) {
                                        msgHolder.AppendMessage(statusMessage,
                                                                subscriptionInfo.IsSnapshotSubscription());
                                    }
                                }
                                msgHolder.AppendAccessCallbacks(accessCallbacksForStream);
                            }
                        }
                    }

                    // Terminate all failed over terminate on failover subscriptions.
                    if(terminatedSubscriptions.Count > 0) {
                        // Terminations use their own holder, published before msgHolder, so
                        // "Service Down" terminations precede the other status messages of this
                        // batch.
                        var failedOverTerminateMsgHolder = new StatusEventHolder();
                        foreach(var term in terminatedSubscriptions) {
                            TerminateSubscriptionAndPublishMessage(failedOverTerminateMsgHolder,
                                                                   term, "Service Down", requestGuid);
                        }
                        failedOverTerminateMsgHolder.Publish(adminPublisher);
                    }
                    
                    // Publishing comes before ResubscribePending, as in OnSubscriptionResult.
                    msgHolder.Publish(adminPublisher);
                    // It is possible that while processing current response, new resubscribe came in. Execute it now.
                    ResubscribePending(resubMap, resubNoServiceMap);
                }
            } catch(Exception ex) {
                LogResultException(eventArgs, ex, "Resubscription");
            }
        }

        /// <summary>
        /// Handles unsubscription results. No subscription state changes here: each known result ID
        /// is removed from unsubscriptionResultIds and the outcome is only logged.
        /// </summary>
        private void OnUnsubscriptionResult(object sender, ResultEventArgs<UnsubscriptionResult> eventArgs) {
            PlatformProxy.RequestResult requestStatus = eventArgs.Status;
            try {
                lock(@lock) {
                    if(IsStopped) {
                        logger.Info("{0} called after {1}", "OnUnsubscriptionResult",
                                    "Stop");
                        return;
                    }                    
                    foreach(ResultIdAndResult<UnsubscriptionResult> resultIdAndResult in eventArgs.Results) {
                        long resultId = resultIdAndResult.ResultId;
                        // Remove returns false when the ID was not registered or was already
                        // consumed; such results are skipped.
                        if(!unsubscriptionResultIds.Remove(resultId)) {
                            logger.Verbose("Received unsubscription response for unknown result ID: {0}, requestId: {1}", 
                                         resultId, eventArgs.RequestGuid);
                            continue;
                        }
                        var result = resultIdAndResult.Result;
                        if(result.HasItem2) {
                            string error = result.Item2;
                            // Errors are told apart only for the log message: a bad response
                            // versus an IO_ERROR.
                            if(requestStatus != PlatformProxy.RequestResult.IO_ERROR) {
                                logger.Info("Unsubscription failed because of bad response: {0}, requestId: {1}", 
                                            error, eventArgs.RequestGuid);
                            } else {
                                logger.Info("IO Error encountered for UnsubscriptionRequest with requestId {0}, will failover: {1}", eventArgs.RequestGuid, error);
                            }
                        } else {
                            UnsubscriptionResult successResponse = result.Item1;
                            var resultCode = successResponse.resultCode();
                            // A result code above zero is logged as a failure; zero is silent.
                            if(resultCode.result().toInt() > 0) {
                                logger.Info("Unsubscription with requestId {0} failed. Result code: {1}",
                                    eventArgs.RequestGuid, resultCode);                                
                            }
                        }
                    }
                }
            } catch(Exception ex) {
                LogResultException(eventArgs, ex, "Unsubscription");
            }
        }

        /// <summary>
        /// Queues a resubscription for each subscription, then sends those that can go now. Open
        /// services are sent directly; services not open yet are opened first and continue in their
        /// completion callback. The returned errors list one entry per subscription that failed
        /// preprocessing.
        /// </summary>
        private IList<SubscriptionPreprocessError> ResubscribeImpl(
            IList<Subscription> subscriptionList, int? resubId, string userOptions,
            SubscriptionPreprocessMode mode, out IEnumerable<ServiceImpl> openedServices) {
            logger.Verbose("Received resubscription request for: {0}", subscriptionList.Count);
            
            // ServiceName => PerAuthTokenResubList
            var noServiceResubListMapMap = new Dictionary<string, 
                Dictionary<AbstractIdentity, List<SubscriptionInfo>>>();

            // PerAuthToken => PerServiceResubListMap
            var perAuthTokenResubListMap = new Dictionary<AbstractIdentity,
                Dictionary<ServiceImpl, List<SubscriptionInfo>>>();

            // In FailOnFirstError mode the first preprocessing error is rethrown, so the error list is never
            // needed and stays null.
            List<SubscriptionPreprocessError> errors = mode == SubscriptionPreprocessMode.FailOnFirstError ? null
                                                       : new List<SubscriptionPreprocessError>();

            // openedServiceSet is handed out through openedServices and is filled by
            // PreProcessResubscribe with the target services that were already open.
            var openedServiceSet = new HashSet<ServiceImpl>();
            openedServices = openedServiceSet;
            // Each subscription is preprocessed on its own. In the mode that collects errors, one
            // failure is recorded and the loop moves on to the next subscription.
            foreach(Subscription subscription in subscriptionList) {
                try {
                    PreProcessResubscribe(subscription, noServiceResubListMapMap, perAuthTokenResubListMap, 
                        openedServiceSet, resubId, userOptions);
                } catch(Exception ex) {
                    logger.Warning("Failed to preprocess resubscription", ex);
                    if(mode == SubscriptionPreprocessMode.FailOnFirstError) {
                        throw;
                    }
                    // A NotFoundException maps to CorrelationIdError; any other exception maps to
                    // InvalidSubscriptionString.
                    SubscriptionPreprocessError.ErrorCode code =
                         ex is NotFoundException ? SubscriptionPreprocessError.ErrorCode.CorrelationIdError
                         : SubscriptionPreprocessError.ErrorCode.InvalidSubscriptionString;
                    var error = new SubscriptionPreprocessError(subscription.CorrelationID, 
                                    subscription.SubscriptionString, code, ex.Message);							
                    errors.Add(error);
                }                        
            }            
            // User options are parsed once and shared by every request sent from this call.
            IList<MessageOption> userOptionsList = OptionsHelper.getOptions(userOptions);

            // Continue processing for services which are being opened. Open these services now.
            foreach(var serviceResubVec in noServiceResubListMapMap) {
                string serviceName = serviceResubVec.Key;
                var resubscriptionMap = serviceResubVec.Value;
                // The lambda captures this iteration's serviceName and resubscriptionMap. When the
                // service finishes opening, the callback continues with the subscriptions grouped
                // under that name.
                ServiceOperationCompletionCallback onOpenServiceCallback = 
                        (result, service) => OnOpenServiceCompleteResubscriptionCallback(result, service, 
                            serviceName, resubscriptionMap);
                // Each service name is opened once, however many subscriptions target it, because
                // they were grouped by name first.
                serviceManager.OpenService(serviceResubVec.Key, new CorrelationID(), onOpenServiceCallback);
            }
            

            // Services which are already opened are resubscribed directly.
            foreach(var perAuthMap in perAuthTokenResubListMap) {
                // NullIdentity stands in for a missing identity, because a null key is not allowed
                // in the dictionary. It is turned back into null before routing.
                AbstractIdentity identity = perAuthMap.Key == NullIdentity ?
                                              null : perAuthMap.Key;                
                foreach(var perServiceMap in perAuthMap.Value) {
                    // When subscription management endpoints are available, requests go through
                    // ResolveAndRoute. Otherwise they are bundled directly for the connection of
                    // each subscription's data set.
                    if(SubscriptionManagementEndpointsAvailable()) {
                        ResolveAndRoute(perServiceMap.Value, identity, userOptionsList, 
                                        OpType.Resubscribe, null);
                    } else {
                        ImmediateResubscribe(perServiceMap.Value, perServiceMap.Key, identity,
                                             userOptionsList);                        
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// Continue Resubscription request flow for the given opened service.
        /// </summary>
        private void ResubscribeOnOpenedService(IList<SubscriptionInfo> resubInfoList, ServiceImpl service, 
                                                AbstractIdentity identity, IList<MessageOption> userOptionsList)

        {
            // Front requests for a service that was not open were queued with a null service in
            // PreProcessResubscribe, so the opened service is filled in before sending.
            foreach(var resubInfo in resubInfoList) {
                resubInfo.FrontResubscription.Service = service;
            }

            if(SubscriptionManagementEndpointsAvailable()) {
                ResolveAndRoute(resubInfoList, identity, userOptionsList, OpType.Resubscribe, null);
            }
            else {
                ImmediateResubscribe(resubInfoList, service, identity, userOptionsList);
            }
        }

        /// <summary>
        /// Validates one subscription and queues a resubscription request on its SubscriptionInfo.
        /// Only a subscribed subscription whose new request is now at the front is grouped for
        /// sending. Otherwise the request stays queued behind an earlier one and is not sent now.
        /// </summary>
        private void PreProcessResubscribe(Subscription subscription,
            // PerServiceName => PerAuthTokenResubInfoList
            Dictionary<string, Dictionary<AbstractIdentity, 
                                          List<SubscriptionInfo>>> noServiceResubListMap, 
            // PerAuthToken => PerServiceResubList
            Dictionary<AbstractIdentity, Dictionary<ServiceImpl, 
                                                    List<SubscriptionInfo>>> perAuthTokenResubListMap,
            HashSet<ServiceImpl> openedServices, int? resubId, string userOptions) {
            Precondition.ParameterNotNull(subscription, "subscription");
            Precondition.ParameterNotNull(noServiceResubListMap, "noServiceResubListMap");
            Precondition.ParameterNotNull(perAuthTokenResubListMap, "perAuthTokenResubListMap");
            Precondition.ParameterNotNull(openedServices, "openedServices");
            // Validation returns the parsed topic and the existing SubscriptionInfo. Its
            // exceptions propagate to ResubscribeImpl, which turns them into preprocess errors or
            // rethrows them.
            var pair = ValidateSubscription(subscription, true);
            var topic = pair.Item1;
            var subscriptionInfo = pair.Item2;
            var serviceName = TopicString.Util.getServiceName(topic);
            // GetService is null when the target service is not open yet; this chooses which
            // grouping map is used below.
            var service = serviceManager.GetService(serviceName);
            var requestInfo = subscriptionInfo.AddResubscription(service, 
                TopicString.Util.getTopic(subscription.SubscriptionString), subscription.SubscriptionString, 
                topic, subscription.IsResolved, userOptions, resubId);
            // ReferenceEquals checks that the request just added is the front one, meaning no
            // earlier resubscription is still in flight.
            if(subscriptionInfo.IsSubscribed && 
               ReferenceEquals(requestInfo, subscriptionInfo.FrontResubscription)) {
                var identity = subscriptionInfo.Identity ?? NullIdentity;

                // For an open service, the subscription is grouped by identity and then by the
                // subscription's current Service, while openedServices records the target service.
                if(service != null) {
                    openedServices.Add(service);
                    var resubInfoList = GetPerAuthTokenResubInfoList(perAuthTokenResubListMap, identity,
                                                                     subscriptionInfo.Service);
                    resubInfoList.Add(subscriptionInfo);
                }
                else {
                    // For an unopened service, grouping is by service name and then identity,
                    // matching what ResubscribeImpl opens and passes to the callback.
                    var resubInfoList = GetPerAuthTokenResubInfoList(noServiceResubListMap, serviceName, identity);
                    resubInfoList.Add(subscriptionInfo);
                }    
            }            
        }

        /// <summary>
        /// Builds one resubscription request per subscription from its front request and first data
        /// set, includes it in the bundler, and records the result ID. Then everything is sent in
        /// one Send.
        /// </summary>
        private void ImmediateResubscribe(IList<SubscriptionInfo> resubList, ServiceImpl service, 
                                          AbstractIdentity identity, 
                                          IList<MessageOption> userOptionsList) {
            // An empty list returns without calling Send.
            if(resubList.Count <= 0) {
                return;
            }

            foreach(var subscriptionInfo in resubList) {
                var requestInfo = subscriptionInfo.FrontResubscription;
                var topic = requestInfo.QualifiedSubscriptionString;
                // First() needs at least one data set; with none it throws
                // InvalidOperationException.
                var dataSetInfo = subscriptionInfo.GetDataSetInfos().First();                
                // Subscriptions whose data set has no registered stream are skipped and get no
                // request or result ID.
                if(!subscriptionRegistry.HasStream(dataSetInfo.TickDeliveryInfo)) {
                    continue;
                }

                logger.Debug("Resubscribing {0} with '{1}'",
                             subscriptionInfo, topic);
                // The resolve flag is true only when the request is not yet resolved and the
                // service requires resolution.
                var request = new Bundling.Content.ResubscriptionRequestContent(
                             topic.ToString(),
                             dataSetInfo.StreamHandle,
                             service,
                             !requestInfo.IsResolved
                             && IsResolveRequired(service));
                // The result ID from Include is mapped to the service, connection and
                // subscription, so OnResubscriptionResult can match the reply.
                long resultId = bundler.Include(request, identity, dataSetInfo.Connection,
                                                userOptionsList);
                var resultContext =
                    new ResubscriptionResultContext(service,
                                                    dataSetInfo.Connection,
                                                    subscriptionInfo);
                resubscriptionResultIdMap.Add(resultId, resultContext);
            }            

            // Send is called once after all requests are included, so they go out as one bundle.
            bundler.Send();
        }                
    }
}
