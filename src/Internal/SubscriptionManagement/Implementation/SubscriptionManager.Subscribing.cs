/*
 * Handles three jobs for the subscription manager: preparing failover, ending subscriptions the
 * platform reports as lost, and sending new subscriptions. Failover sorts every tracked
 * subscription by protocol. Legacy ones on the failing service are collected for resubscribe or
 * cancel, and non-legacy datasets left on unavailable connections are collected for rerouting.
 * Subscription-lost messages are matched against the dataset registry, and status events are
 * gathered in one holder that is published once. Subscribing may first open services
 * asynchronously, whose callback re-enters the subscribe path under the shared lock. Legacy
 * requests are batched through the bundler, and each returned id is recorded in the legacy result
 * map.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Bundling;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Common;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Components;
using Talrotrolp.Bravelor.Internal.TickDelivery;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal partial class SubscriptionManager : ISubscriptionManager
    {
        /// <summary>
        /// Adds to toReroute, under their owning subscription, the datasets of one non-legacy
        /// subscription that must move because their connection is no longer available for the
        /// failing service.
        /// </summary>
        private void PreprocessFailoverNonLegacy(IDictionary<SubscriptionInfo, List<DataSetInfo>> toReroute,
            SubscriptionInfo subscriptionInfo, IReadOnlyCollection<ConnectionContext> connections, uint serviceCode)
        {
            Precondition.ParameterNotNull(toReroute, "toReroute");
            Precondition.ParameterNotNull(subscriptionInfo, "subscriptionInfo");
            Precondition.ParameterNotNull(connections, "connections");

            // Subscriptions in any other status are skipped whole, so none of their datasets are
            // rerouted.
            if (subscriptionInfo.SubscriptionStatus() != SubscriptionStatus.Subscribed)
            {
                return;
            }

            // Worked case: a subscribed item has datasets on connections c1 and c2 and only c2 is
            // still available, so only the c1 dataset is added to the list.
            foreach (DataSetInfo dataSetInfo in subscriptionInfo.GetDataSetInfos())
            {
                // Already Processed
                if (dataSetInfo.UpdateState != UpdateStateType.None)
                {
                    continue;
                }
                // Datasets belonging to other services stay where they are, even when the
                // subscription itself is non-legacy.
                if (dataSetInfo.Service.GetServiceId() != serviceCode)
                {
                    continue;
                }

                // Contains uses the default equality of ConnectionContext, so a dataset is kept
                // only if its exact connection appears in the available set.
                if (!connections.Contains(dataSetInfo.Connection))
                {
                    toReroute.AddToList(subscriptionInfo, dataSetInfo);
                }
            }
        }

        /// <summary>
        /// Puts all subscriptions that need to be rerouted after failing over an endpoint into a dictionary
        /// mapping each failing-over subscription to its datasets that need to be rerouted.
        /// </summary>
        /// <param name="toSubscribe">The legacy subscriptions that need to be subscribed again, grouped by identity and user options</param>
        /// <param name="toReroute">The dictionary containing all failing-over subscriptions that need to be rerouted</param>
        /// <param name="serviceCode">Service code of the failing-over service</param>
        private void PreprocessFailoverSubscriptions(out Dictionary<IdentityUserOptionPair, List<SubscriptionInfo>> toSubscribe,
            out Dictionary<SubscriptionInfo, List<DataSetInfo>> toReroute, uint serviceCode)
        {
            // Both outputs are created before any early return, so callers always get empty,
            // non-null dictionaries when there is nothing to do.
            toSubscribe = new Dictionary<IdentityUserOptionPair, List<SubscriptionInfo>>();
            toReroute = new Dictionary<SubscriptionInfo, List<DataSetInfo>>();

            // Reads the live value collection of the correlation map rather than a copy, so this
            // loop sees the subscriptions as they are right now.
            Dictionary<CorrelationID, SubscriptionInfo>.ValueCollection allSubscriptions = subscriptionCorrelation.Values;
            if (allSubscriptions.Count == 0)
            {
                return;
            }

            // Always use the newest instance of this service
            // this is done because there is some code, such as the MIE detection code inside TSScheme
            // that depends on the internal state on this service in service manager.
            var service = this.serviceManager.GetService(serviceCode);
            // An unknown service code ends the whole preprocessing with a warning, leaving both
            // outputs empty.
            if (service == null)
            {
                this.logger.Warning("Attempted failover of an unknown service with serviceCode: '{0}'.", serviceCode);
                return;
            }

            // The legacy connection is looked up once from the newest service instance and shared
            // by every legacy subscription processed below.
            var legacyConnection = this.serviceConnectionView.GetSubConnection(service);

            // Available connections for the service code are fetched once and are what non-legacy
            // datasets are checked against.
            var connections = serviceAvailabilityMap.GetAvailableConnectionsForService(serviceCode);

            var toCancel = new Dictionary<ConnectionContext, List<long>>();
            var tickDeliveryInfosToRemove = new List<TickDeliveryInfo>();

            // Legacy subscriptions are only handled when their service id matches the failing
            // code, while non-legacy ones are always passed down and filtered per dataset inside
            // PreprocessFailoverNonLegacy.
            foreach (SubscriptionInfo subscriptionInfo in allSubscriptions)
            {
                if (subscriptionInfo.SubscriptionProtocol == SubscriptionInfo.Protocol.Legacy)
                {
                    // The null-conditional call makes a legacy subscription with no service never
                    // match, so it is left alone.
                    if (serviceCode == subscriptionInfo.Service?.GetServiceId())
                    {
                        PreProcessFailoverLegacy(toSubscribe, toCancel, tickDeliveryInfosToRemove, subscriptionInfo, legacyConnection);
                    }
                }
                else
                {
                    // Passes the same connections collection for every subscription, so every
                    // dataset is compared against one consistent availability snapshot.
                    PreprocessFailoverNonLegacy(toReroute, subscriptionInfo, connections, serviceCode);
                }
            }

            // toCancel is keyed by connection, so the count logged here is the number of
            // connection groups.
            if (toCancel?.Count > 0)
            {
                logger.Debug("Unsubscribing '{0}' legacy subscriptions for failover for service code '{1}'.",
                    toCancel.Count, serviceCode);
                foreach (var pair in toCancel)
                {
                    var connectionContext = pair.Key;
                    var subscriptions = pair.Value;
                    // If this status change was not generated by a connection down error, cancel the subscriptions
                    if (this.platformProxy.IsConnectionUp(connectionContext))
                    {
                        // Unsubscribe requests go only to connections the platform proxy reports
                        // as up, and groups on a down connection are just dropped here.
                        this.SendUnsubscriptionRequest(subscriptions, connectionContext);
                    }
                }
            }

            // Tick delivery infos collected by the legacy preprocessing are removed later on the
            // admin thread, not here.
            if (tickDeliveryInfosToRemove?.Count > 0)
            {
                // All removals from the user miE registry and subscription context data structures must occur on the 
                // admin thread. Removing here will introduce race conditions where processTickData() etc can be executed by
                // the user thread after the subscription is removed but before the terminate subscription message is processed.
                var e = EventFactory.CreateInternalEvent(new List<AccessCallback>()
                {
                    () =>
                    {
                        this.userSubscriptionRegistry.RemoveTickDeliveryInfos(tickDeliveryInfosToRemove);
                    }
                });
                // Publishing only queues the removal, so the infos are still registered when this
                // method returns.
                this.adminPublisher.PublishEvent(e);
            }
        }

        /// <summary>
        /// Terminates every subscription named in a subscription-lost message, matching entries by
        /// stream handle or, failing that, by stream id, and then publishes the resulting status
        /// events together.
        /// </summary>
        private void ProcessSubscriptionLostMessageImpl(SubscriptionLost subscriptionLost, ConnectionContext ctx)
        {
            // The three lists are parallel, so entry i of the handles or ids goes with result code
            // i.
            List<long> streamHandles = subscriptionLost.subscriptionStreamHandle();
            List<long> streamIds = subscriptionLost.subscriptionStreamId();
            List<ResultCode> resultCodes = subscriptionLost.result();

            // No need to proceed and send a subscription terminated message if stream handles and ids are empty,
            // since there was no subscription that was lost
            if (streamHandles.Count == 0 && streamIds.Count == 0)
            {
                if (Logger.IsLoggable(TraceLevel.Warning))
                {
                    logger.Warning("Neither stream handles nor stream ids provided with subscription lost message: {0}",
                        PlainTextEncoderUtil.encodeToString(subscriptionLost));
                }
                return;
            }

            // The holder collects every terminated-status message built for this call, so they go
            // out as one publish at the end.
            StatusEventHolder eventHolder = new StatusEventHolder();
            // Shared across all entries of the message so that a subscription hit through several
            // datasets is terminated only once.
            var subscriptionForTermination = new HashSet<SubscriptionInfo>();

            // Checked after the empty-message guard, and on stop the call logs and returns without
            // touching any registry.
            if (IsStopped)
            {
                logger.Info("{0} called after {1} for connection: {2}", "ProcessSubscriptionLostMessageImpl", "Stop", ctx);
                return;
            }

            // Process subscription lost message for subscriptions that do not contain stream ids.
            // Stream IDs were introduced in API 3.6.3. In API versions prior to that despite 
            // MessageProperties in the message it contained only stream handles.
            if (streamHandles.Count != 0)
            {
                // A length mismatch drops the whole message. For example, handles [10, 11] with
                // one result code terminate nothing at all.
                if (streamHandles.Count != resultCodes.Count)
                {
                    if (Logger.IsLoggable(TraceLevel.Warning))
                    {
                        logger.Warning("Number of stream handles and result codes differ! {0}",
                            PlainTextEncoderUtil.encodeToString(subscriptionLost));
                    }
                    return;
                }
                // Handles are looked up per connection, so the same handle number on another
                // connection refers to a different dataset.
                for (int index = 0; index < streamHandles.Count; ++index)
                {
                    long streamHandle = streamHandles[index];
                    ResultCode resultCode = resultCodes[index];

                    // User thread may terminate a subscription by calling UnsubscribeAsync() or session.Stop() while
                    // this code is reading/updating the id/handle registries.
                    var dataSetInfoPair = this.dataSetRegistry.GetDataSet(ctx, streamHandle);
                    // A handle with no registered dataset is logged and skipped, and the other
                    // entries in the message are still processed.
                    if (dataSetInfoPair == null)
                    {
                        this.logger.Warning("SubscriptionLost for unknown data set received on connection {0} with stream handle {1}", ctx, streamHandle);
                        continue;
                    }

                    // The registry pair holds the dataset first and its owning subscription
                    // second.
                    var dataSetInfo = dataSetInfoPair.First;
                    var subInfo = dataSetInfoPair.Second;
                    TerminateSubscriptionLostDataSets(eventHolder, dataSetInfo, subInfo, resultCode, subscriptionForTermination);
                }
            }
            // Process subscription lost message containing stream ids. Since multiple subscriptions may be mapped to the
            // same stream id, we need to go through all the suscriptions that are mapped to specific result code and 
            // process each of them.
            else
            {
                // The same all-or-nothing length check as for handles, applied to the id list.
                if (streamIds.Count != resultCodes.Count)
                {
                    if (Logger.IsLoggable(TraceLevel.Warning))
                    {
                        logger.Warning("Number of stream ids and result codes differ! {0}",
                            PlainTextEncoderUtil.encodeToString(subscriptionLost));
                    }
                    return;
                }
                // Only reached when no handles were sent, so a message carrying both handles and
                // ids is processed by handle alone.
                for (int index = 0; index < streamIds.Count; ++index)
                {
                    long streamId = streamIds[index];
                    ResultCode resultCode = resultCodes[index];

                    // User thread may terminate a subscription by calling UnsubscribeAsync() or session.Stop() while
                    // this code is reading/updating the id/handle registries.
                    var dataSetInfoPairs = this.dataSetRegistry.GetDataSets(ctx, streamId);
                    // Unlike the handle lookup, this returns a list that is empty rather than null
                    // when nothing matches.
                    if (dataSetInfoPairs.Count == 0)
                    {
                        this.logger.Warning("SubscriptionLost for unknown data set received on connection '{0}' with stream id '{1}'", ctx, streamId);
                        continue;
                    }

                    // Each matching dataset may belong to a different subscription, and the shared
                    // set still limits each subscription to one termination.
                    foreach (var pair in dataSetInfoPairs)
                    {
                        var dataSetInfo = pair.First;
                        var subInfo = pair.Second;
                        TerminateSubscriptionLostDataSets(eventHolder, dataSetInfo, subInfo, resultCode, subscriptionForTermination);
                    }
                }
            }

            // Runs even when every entry was skipped, in which case the holder has no appended
            // messages.
            eventHolder.Publish(this.adminPublisher);
        }

        /// <summary>
        /// Ends one subscription because one of its datasets was reported lost, or just marks the
        /// dataset when it is in the middle of an update.
        /// </summary>
        private void TerminateSubscriptionLostDataSets(StatusEventHolder eventHolder, DataSetInfo dataSet, SubscriptionInfo subInfo, ResultCode resultCode,
            HashSet<SubscriptionInfo> subscriptionForTermination)
        {
            Precondition.ParameterNotNull(eventHolder, "eventHolder");
            Precondition.ParameterNotNull(dataSet, "dataSet");
            Precondition.ParameterNotNull(subInfo, "subInfo");
            Precondition.ParameterNotNull(resultCode, "resultCode");
            Precondition.ParameterNotNull(subscriptionForTermination, "subscriptionForTermination");

            // Only process once
            if (dataSet.UpdateState == UpdateStateType.None)
            {
                // Only want to do once per subscription, so only do when adding
                if (!subscriptionForTermination.Add(subInfo))
                {
                    return;
                }

                // Closes and clears the subscription's datasets before it is marked cancelled and
                // removed, passing the same holder so any status messages from that step join this
                // batch.
                CloseAndClearDataSets(subInfo, eventHolder, null);
                // The status is set to cancelled before TerminateSubscription runs.
                subInfo.SetSubscriptionStatus(SubscriptionStatus.Cancelled);

                // Terminates the subscription including mapping and registry clean-up.
                TerminateSubscription(subInfo);

                logger.Info("Subscription terminated. ResultCode: {0} - {1} for: {2}",
                    resultCode.result().toInt(), resultCode.resultText(), subInfo.TopicString);

                // Snapshot subscriptions report the failure through the snapshot termination
                // handler, while the others get a terminated status message.
                if (subInfo.IsSnapshotSubscription())
                {
                    var errorInfo = new ErrorInfo();
                    errorInfo.setSource(resultCode.sourceId());
                    // The specific result code is used when present and otherwise falls back to
                    // the integer of the general result.
                    errorInfo.setCode(resultCode.resultCode() ?? resultCode.result().toInt());
                    errorInfo.setCategory(resultCode.category());
                    errorInfo.setMessage(resultCode.resultText());
                    errorInfo.setSubcategory(resultCode.subcategory());
                    OnSnapshotSubscriptionTerminated(subInfo, errorInfo);
                }
                else
                {
                    // The status message carries the subscription's correlation id and topic
                    // string, so the user can tell which subscription ended.
                    MessageImpl msg = AdminEventsUtil.CreateSubscriptionStatusMsg(adminSchema, Names.SubscriptionTerminated,
                                                resultCode.sourceId(),
                                                resultCode.result().toInt(), resultCode.category(),
                                                resultCode.resultText(), resultCode.subcategory(),
                                                subInfo.CorrelationID, subInfo.TopicString);
                    // A null message is only logged, and the subscription stays terminated
                    // regardless.
                    if (null != msg)
                    {
                        eventHolder.AppendMessage(msg, false);
                        logger.Debug("Publishing message {0}", msg);
                    }
                    else
                    {
                        logger.Warning("Failed to create subscription terminated msg");
                    }
                }
            }
            else
            {
                // A dataset whose UpdateState is not None is not terminated here. It only gets the
                // lost flag, and its subscription is not added to the shared set.
                dataSet.SubscriptionLost = true;
            }
        }

        /// <summary>
        /// Chooses which snapshot requests receive this recap data, based on the recap sub-type.
        /// RecapTypeNotSet (no recap) serves a complete recap in one go: waiting requests are moved into receiving and
        /// then all receiving requests are cleared and served. RecapStart only admits requests that
        /// are currently waiting. RecapEnd serves and releases the receiving ones. Ticks in between
        /// go to whoever is receiving, without changing any state.
        /// </summary>
        private void PublishSnapshotResponses(ReceivedData receivedData,
            RecapSubType tickSubType,
            long tickOffset, SubscriptionInfo subInfo)
        {
            // Every branch below reads or changes this one context, so the order of recap ticks
            // decides which requests see which data.
            ISnapshotContext context = subInfo.SnapshotContext;
            IList<CorrelationID> correlationIds;
            switch (tickSubType)
            {
                case RecapSubType.RecapTypeNotSet:
                    context.MoveWaitingRequestsToReceivingState();
                    // The list returned by the move is not kept, because clearing the receiving
                    // set returns those just moved plus any that were already receiving.
                    correlationIds = context.ClearReceivingRequests();
                    break;
                case RecapSubType.RecapStart:
                    // Requests that were already receiving before this start are not in the
                    // returned list, so they get no event for this tick.
                    correlationIds = context.MoveWaitingRequestsToReceivingState();
                    break;
                case RecapSubType.RecapEnd:
                    correlationIds = context.ClearReceivingRequests();
                    break;
                case RecapSubType.RecapIntermediate:
                default:
                    correlationIds = context.GetReceivingRequests();
                    break;
            }
            ServiceImpl service = subInfo.Service;
            // An empty list publishes nothing, and the tick is then simply dropped for this
            // snapshot.
            foreach (CorrelationID correlationID in correlationIds)
            {
                // Every event built for one tick gets the same completed flag, payload, offset and
                // timestamp and differs only in its correlation id.
                EventImpl evt =
                    EventFactory.createSnapshotResponseEvent(IsRecapCompleted(tickSubType),
                        receivedData.Payload, tickOffset, correlationID, service, receivedData.Timestamp);
                this.responsePublisher.PublishEvent(evt);
                logger.Verbose("Published snapshot response for request CID: {0}", correlationID);
            }
        }

        /// <summary>
        /// Sends one recap tick of a snapshot subscription to its pending requests, then cancels
        /// the underlying subscription once the context reports that no more requests need it.
        /// </summary>
        private void ProcessRecapTickForSnapshotSubscription(ReceivedData receivedData, RecapSubType tickSubType,
            long tickOffset, SubscriptionInfo subInfo)
        {
            logger.Verbose("Processing recap tick for snapshot with topic: {0} and status cid: {1}",
                subInfo.TopicString, subInfo.SnapshotContext.StatusCid());
            ISnapshotContext context = subInfo.SnapshotContext;
            // A terminated context makes the tick a no-op, with no responses sent and no cancel
            // attempted.
            if (SnapshotContextState.Terminated == context.State())
            {
                // This snapshot was terminated due to error or if user unsubscribed/cancelled it.
                return;
            }

            if (IsRecapCompleted(tickSubType))
            {
                logger.Verbose("Recap is completed");
            }

            // Responses are published before the cancel check, so requests completed by this tick
            // get their data before the subscription is torn down.
            PublishSnapshotResponses(receivedData, tickSubType, tickOffset, subInfo);

            // The cancel is requested with the context's status correlation id.
            if (context.NeedToCancel())
            {
                logger.Verbose("Finished processing recap tick for snapshot with topic:  {0} and status cid: {1}. Canceling snapshot since there are not more requests.", subInfo.TopicString, subInfo.SnapshotContext.StatusCid());
                var correlationIDs = new List<CorrelationID>()
                {
                    context.StatusCid()
                };
                // CancelSubscriptionsWhileLocked is called directly from here and is given null as
                // its second argument.
                CancelSubscriptionsWhileLocked(correlationIDs, null);
            }
        }

        /// <summary>
        /// Groups subscriptions by service name and subscribes each group on its service if the
        /// service manager knows it, or fails the whole group otherwise.
        /// </summary>
        private void SubscribeOnOpenedService(IList<SubscriptionInfo> subscriptions, AbstractIdentity identity,
                                              string userOptions, ConnectionContext ctx)
        {
            logger.Verbose("Received subscription request for: {0}", subscriptions.Count);
            var subscriptionListBuckets = new Dictionary<string, List<SubscriptionInfo>>();
            // Fills the bucket map keyed by service name, so each service is looked up once per
            // call rather than once per subscription.
            PartitionSubscriptionListByService(subscriptions, subscriptionListBuckets);

            foreach (var kvp in subscriptionListBuckets)
            {
                var serviceName = kvp.Key;
                var bucket = kvp.Value;
                // The service is looked up by name again here, so a service that finished opening
                // before this call is picked up.
                var service = serviceManager.GetService(serviceName);
                if (service != null)
                {
                    foreach (var subscriptionInfo in bucket)
                    {
                        // Each subscription gets its service set before ImmediateSubscribe, which
                        // later uses it for routing and request content.
                        subscriptionInfo.Service = service;
                    }

                    ImmediateSubscribe(service, bucket, identity, userOptions, ctx);
                }
                else
                {
                    // Every subscription in the bucket fails together with the same fixed source,
                    // code and message naming the service.
                    HandleSubscriptionOpenServiceFailure(
                        "SubscriptionManager", 1007, string.Empty,
                        "Service " + serviceName + " is not open.", null, bucket);
                }
            }
        }

        /// <summary>
        /// Callback run when an automatic service open finishes, continuing the subscribe for the
        /// bucket that waited on that service.
        /// </summary>
        private void OnSubscriptionOpenServiceCompleteResult(string serviceName, IList<SubscriptionInfo> subscriptions,
                                                             AbstractIdentity identity, string userOptions, ConnectionContext connection, DetailedResult result)
        {
            // Takes the manager lock because this runs as a callback from the service manager,
            // apart from the caller that started the open.
            lock (@lock)
            {
                if (IsStopped)
                {
                    logger.Info("{0} callback called after {1}", "OnSubscriptionOpenServiceCompleteResult", "Stop");
                    return;
                }

                // failure
                if (result.isFailure())
                {
                    // On failure every subscription in the bucket is failed with the source, code,
                    // category and subcategory taken from the open result.
                    HandleSubscriptionOpenServiceFailure(result.source(), result.resultCode(), result.category(),
                                                         "Failed to auto-open corresponding service (" + serviceName +
                                                         ")", result.subcategory(), subscriptions);
                }
                else
                {
                    // On success the bucket is routed again through the by-name lookup rather than
                    // using the service passed to the callback.
                    SubscribeOnOpenedService(subscriptions, identity, userOptions, connection);
                }
            }
        }

        /// <summary>
        /// Starts subscribing and returns the services the subscriptions were found on. Without
        /// autoOpen the whole list is sent at once and the returned collection is empty.
        /// </summary>
        private IEnumerable<ServiceImpl> SubscribeImpl(
            IList<SubscriptionInfo> subscriptions,
            bool autoOpen,
            AbstractIdentity identity,
            string userOptions,
            ConnectionContext connection)
        {
            // Defaults to the caller's full list, which is what is subscribed when autoOpen is
            // false.
            IList<SubscriptionInfo> toSubscribeNow = subscriptions;
            var toOpen = new List<SubscriptionInfo>();
            var servicesToBeOpened = new Dictionary<ServiceImpl, ServiceImpl>();

            // With autoOpen, only buckets whose service is already known are subscribed in this
            // call, and the rest wait for their open callback.
            if (autoOpen)
            {
                // From here the subscribe-now list is toOpen, which the bucket loop below fills
                // only from already known services.
                toSubscribeNow = toOpen;

                // Some subscriptions are associated with services that
                // are already open, those can be immediately subscribed
                // to. For all other subscriptions, we need to open the
                // service before any attempts to subscribe can be made
                var subscriptionListBuckets = new Dictionary<string, List<SubscriptionInfo>>();
                PartitionSubscriptionListByService(subscriptions, subscriptionListBuckets);

                foreach (var subscriptionListBucket in subscriptionListBuckets)
                {
                    var serviceName = subscriptionListBucket.Key;
                    var bucket = subscriptionListBucket.Value;
                    // A non-null result here means the service manager already holds this service,
                    // so its bucket can be sent at once.
                    var serviceImpl = serviceManager.GetService(serviceName);
                    if (serviceImpl != null)
                    {
                        // Using the service as its own key keeps each service only once in the
                        // returned keys, however many buckets mention it.
                        servicesToBeOpened[serviceImpl] = serviceImpl;
                        toOpen.AddRange(bucket);
                    }
                    else
                    {
                        // Buckets come from partitioning real subscriptions, so one is never
                        // expected to be empty.
                        Trace.Assert(bucket.Count > 0);
                        // Each unknown service gets its own open request with a new correlation
                        // id, and the lambda captures that bucket so the callback subscribes
                        // exactly those items.
                        serviceManager.OpenService(serviceName,
                            new CorrelationID(),
                            (result, service) =>
                            {
                                OnSubscriptionOpenServiceCompleteResult(
                                    serviceName, bucket, identity, userOptions, connection,
                                    result);
                            });
                    }
                }
            }

            // With autoOpen and no already known services, this list is empty and nothing is sent
            // synchronously.
            if (toSubscribeNow.Count > 0)
            {
                SubscribeOnOpenedService(toSubscribeNow, identity, userOptions, connection);
            }

            // Node that if we are autoOpening, the result
            // may not depict the actual state.
            return servicesToBeOpened.Keys;
        }

        /// <summary>
        /// Builds a subscription record from a user subscription after validating it, keeping the
        /// raw subscription string alongside the validated topic string.
        /// </summary>
        private SubscriptionInfo CreateSubscriptionInfo(Subscription subscription,
            AbstractIdentity identity, string userOptions)
        {
            // Validation runs before anything else is read from the subscription, and its first
            // tuple item is used as the topic string below.
            var topicStringAndSubInfo = ValidateSubscription(subscription, false);
            string topic = TopicString.Util.getTopic(subscription.SubscriptionString);
            // A pre-resolved subscription only triggers a warning and is still created with its
            // resolved flag set.
            if (subscription.IsResolved)
            {
                logger.Warning("Pre-resolved topic found. Usage of pre-resolved topic is not supported and should be discontinued");
            }
            // The terminate-on-failover setting is carried from the user subscription into the
            // record.
            return SubscriptionInfo.CreateSubscriptionInfo(topic,
                subscription.SubscriptionString,
                topicStringAndSubInfo.Item1, // get TopicString.FromUser
                subscription.IsResolved,
                subscription.CorrelationID,
                identity,
                userOptions,
                subscription.TerminateOnFailover);
        }

        /// <summary>
        /// Routes subscriptions on an open service. When subscription-management endpoints are
        /// available, unresolved topics go through ResolveAndRoute and pre-resolved ones go through the
        /// legacy path. Otherwise everything goes through the legacy path. An empty list does
        /// nothing.
        /// </summary>
        private void ImmediateSubscribe(ServiceImpl service, IList<SubscriptionInfo> subscriptionList,
            AbstractIdentity identity, string userOptions, ConnectionContext connection)
        {
            // Returns before the service assertion, so an empty list is accepted even with a null
            // service.
            if (subscriptionList.Count <= 0)
            {
                return;
            }

            Trace.Assert(service != null);

            if (Logger.IsLoggable(TraceLevel.Verbose))
            {
                logger.Verbose("Making {0} subscriptions: {1}",
                       subscriptionList.Count, string.Join(", ", subscriptionList));
            }

            // User options are parsed once and the same list is passed to both the resolve path
            // and the legacy path.
            var userOptionsList = OptionsHelper.getOptions(userOptions);
            // When endpoints are available, one call can send work down both paths, with
            // unresolved items going to resolve and pre-resolved ones going to legacy.
            if (SubscriptionManagementEndpointsAvailable())
            {
                // SeparatePreresolved splits the list into two lists, and each is sent only if it
                // is non-empty.
                SeparatePreresolved(subscriptionList,
                                    out var resolved,
                                    out var nonResolved);

                if (nonResolved.Count > 0)
                {
                    ResolveAndRoute(nonResolved, identity, userOptionsList, OpType.Subscribe, connection);
                }

                if (resolved.Count > 0)
                {
                    LegacySubscribe(service, resolved, identity, userOptionsList);
                }
            }
            else
            {
                LegacySubscribe(service, subscriptionList, identity, userOptionsList);
            }
        }

        /// <summary>
        /// Sends subscriptions over the service's legacy subscription connection as one bundle,
        /// recording a result context for each request so the reply can be tied back to its
        /// subscription.
        /// </summary>
        private void LegacySubscribe(ServiceImpl service, IList<SubscriptionInfo> subscriptionList,
                                                AbstractIdentity identity, IList<MessageOption> userOptionsList)
        {
            Precondition.ParameterNotNull(service, "service");
            Trace.Assert(service != null);
            Trace.Assert(subscriptionList.Count > 0);

            // Worked out once per call, and a request asks for resolution only when the service
            // needs it and the item is not already resolved.
            bool isResolveRequired = IsResolveRequired(service);

            // All items in the list share the single subscription connection the service
            // connection view returns for the service.
            var connection = serviceConnectionView.GetSubConnection(service);

            // With no connection, or an identity not authorized on it, every item in the list
            // fails with the same result code, including ones already cancelled.
            if (connection == null || !AbstractIdentity.IsAuthorizedOnConnection(identity, connection))
            {
                logger.Warning("No authorized connection to send subscription request.");
                ProcessSubscribeFailure(subscriptionList, CreateResultCode("No authorized connection to send subscription request."), null);
                return;
            }

            bool hasSendableSubscription = false;
            // Cancelled subscriptions are skipped, so a list made only of cancelled items sends no
            // bundle.
            foreach (SubscriptionInfo subInfo in subscriptionList.Where(x=> x.SubscriptionStatus() != SubscriptionStatus.Cancelled))
            {
                // The protocol is set before sending, so a later failover treats this subscription
                // as legacy.
                subInfo.SubscriptionProtocol = SubscriptionInfo.Protocol.Legacy;
                // The request carries the fully qualified subscription string, not the raw user
                // string.
                var content = new SubscriptionRequestContent(subInfo.QualifiedSubscriptionString.ToString(),
                                                             service,
                                                             isResolveRequired && !subInfo.IsResolved);

                subInfo.Connection = connection;
                var resultContext = new SubscriptionResultContext(service, connection, subInfo);

                hasSendableSubscription = true;
                // Include only adds the request to the pending bundle, and the returned id
                // identifies this request.
                long id = bundler.Include(content, identity, connection, userOptionsList);

                // The result context is keyed by the bundler id, and Add is used here rather than
                // the indexer.
                legacySubscriptionResultIdMap.Add(id, resultContext);
            }

            // One Send flushes every request included above, so the whole list goes out as a
            // single bundle.
            if (hasSendableSubscription)
            {
                bundler.Send();
            }
        }
    }
}
