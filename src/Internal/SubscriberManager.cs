/*
 * Tracks, for a provider session, which platform connections are subscribed to which topics. It
 * turns subscription, unsubscription, resubscription and trace requests into BER responses, topic
 * status admin events and tick delivery. Requests are answered per topic, with a partial flag on
 * all but the last, and recorded in two mirrored maps, topic to connections and connection to
 * topics, under one reader-writer lock. Publish formats each tick once for the tick buffer cache
 * and again into one batch per subscribed connection, while recap ticks go only to the connection
 * whose correlation id RequestUserRecap registered. New subscribers are replayed from the cache, a
 * recap is requested when the cache cannot cover the gap, and connection loss, service removal and
 * topic deletion clear the matching entries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apimsg;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionDataEvents;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal class SubscriberManager
    {
        private readonly Logger d_logger;

        /// <summary>
        /// Every response and data message leaves through this proxy's SendMessage. An
        /// IoErrorException from it is logged wherever it is called here and is never rethrown.
        /// </summary>
        private readonly PlatformProxy d_platformProxy;
        /// <summary>
        /// Receives every TOPIC_STATUS admin event raised here: subscribed, activated, deactivated,
        /// unsubscribed and recap.
        /// </summary>
        private readonly IEventPublisher d_eventPublisher;
        /// <summary>
        /// Maps topic ids and strings to TopicImpl. A null result from it is treated everywhere
        /// here as an unknown topic.
        /// </summary>
        private readonly TopicImplRegistry d_topicRegistry;
        private readonly IDeferredRequestManager d_deferredRequestManager;
        /// <summary>
        /// Recent data ticks keyed by topic id and sequence number. Publish adds to it while
        /// holding its monitor, and new subscribers are replayed from it.
        /// </summary>
        private readonly TickBufferCache d_tickBufferCache;

        // This is a data structure to access subscribed instruments
        private readonly Dictionary<ServiceImpl, ServiceSubscriptionContext> d_subscriptionContext;

        // Maps the internal topic id to the active connection handles receiving ticks
        // for this topic
        private readonly Dictionary<long, Dictionary<ConnectionContext, int>> d_activeSubscriptionsPerTopic;
        /// <summary>
        /// Mirror of d_activeSubscriptionsPerTopic keyed by connection, so ConnectionDown can find
        /// everything a connection had. Unlike the per-topic map, it also holds control-topic ids.
        /// In both maps the int values are always 0 and only the keys are read.
        /// </summary>
        private readonly Dictionary<ConnectionContext, Dictionary<long, int>> d_activeTopicsPerConnection;

        /// <summary>
        /// A RecapContext is added by RequestUserRecap and removed only when ProcessRecapMessages
        /// matches a recap tick carrying the same correlation id.
        /// </summary>
        private readonly Dictionary<CorrelationID, RecapContext> d_pendingRecapRequests;

        /// <summary>
        /// The writer lock is taken again by the same thread (OnTopicCreated asks for recaps while
        /// holding it), which this lock allows.
        /// </summary>
        private readonly ReaderWriterLock d_lock;

        /// <summary>
        /// Guards d_pendingRecapRequests on the publish path. ProcessRecapMessages runs before
        /// Publish takes d_lock.
        /// </summary>
        private readonly object d_lockRecapRequests;

        /// <summary>
        /// Shared message names that every status event built by
        /// AdminEventsUtil.CreateTopicStatusMessage here is tagged with.
        /// </summary>
        private static readonly Name TopicSubscribed    = Name.GetName("TopicSubscribed");
        private static readonly Name TopicUnsubscribed  = Name.GetName("TopicUnsubscribed");
        private static readonly Name TopicActivated     = Name.GetName("TopicActivated");
        private static readonly Name TopicDeactivated   = Name.GetName("TopicDeactivated");
        private static readonly Name TopicRecap         = Name.GetName("TopicRecap");

        /// <summary>
        /// Event id written into every control-topic data message. This covers the full
        /// AvailableTopicList sent on subscribe and the one-entry TopicAvailable sent when a topic
        /// is created.
        /// </summary>
        private const int TopicListEventId = 10002;

        /// <summary>
        /// All maps start empty, so no topic counts as subscribed and no recap is pending until
        /// requests arrive.
        /// </summary>
        public SubscriberManager(PlatformProxy platformProxy,
                                 IEventPublisher eventPublisher,
                                 TopicImplRegistry topicRegistry,
                                 IDeferredRequestManager deferredRequestManager,
                                 TickBufferCache tickBufferCache,
                                 Guid instanceId,
                                 string sessionName,
                                 int sessionId,
                                 LoggerCreator loggerCreator)
        {
            d_logger = loggerCreator.Create(nameof(SubscriberManager));
            d_platformProxy = platformProxy;
            d_eventPublisher = eventPublisher;
            d_topicRegistry = topicRegistry;
            d_deferredRequestManager = deferredRequestManager;
            d_tickBufferCache = tickBufferCache;

            d_subscriptionContext = new Dictionary<ServiceImpl, ServiceSubscriptionContext>();
            d_activeSubscriptionsPerTopic = new Dictionary<long, Dictionary<ConnectionContext, int>>();
            d_activeTopicsPerConnection = new Dictionary<ConnectionContext, Dictionary<long, int>>();
            d_pendingRecapRequests = new Dictionary<CorrelationID, RecapContext>();
            d_lock = new ReaderWriterLock();
            d_lockRecapRequests = new object();
        }

        /// <summary>
        /// Sends SUCCESS first, with the topic id as both stream id and handle. Then, under the
        /// writer lock, it raises first-subscriber status events, replays cached ticks and records
        /// the connection in both maps. A tick published between the response and the lock is
        /// therefore not fanned out to this connection. The replay that follows starts from the
        /// subscriber's last known sequence number plus one.
        /// </summary>
        private void HandleTopicSubscription(TopicImpl topic, string requestUts,
                ConnectionContext connection, int lastKnowSeqNo, long contextId, bool isPartial)
        {
            d_logger.Verbose("Handling topic subscription request on topic {0} "
                             + "from Sequence Number {1} over connection {2}",
                             topic.NormalizedTopic, lastKnowSeqNo, connection);

            // Single topic subscription response
            var subscriptionResponse = new SubscriptionResponse();

            var subscriptionResult = new SubscriptionResult();
            long topicId = topic.TopicId;
            subscriptionResult.setSubscriptionStreamId(topicId);
            subscriptionResult.setSubscriptionHandle(topicId);
            subscriptionResult.setTopicString(requestUts);
            subscriptionResult.resultCode().setResult(Result.SUCCESS);

            subscriptionResponse.subscriptionResult().Add(subscriptionResult);
            SendSubscriptionResponse(connection, subscriptionResponse,
                MessageType.SUBSCRIPTION_RESPONSE, contextId, isPartial);

            d_lock.AcquireWriterLock(Timeout.Infinite);

            bool replaySuccess = false;
            try
            {
                // Only the first subscriber of a topic raises TopicSubscribed. TopicActivated is
                // also raised if the topic is already created. Later subscribers raise no status
                // event.
                if (!d_activeSubscriptionsPerTopic.ContainsKey(topicId))
                {
                    var adminMsgs = new List<MessageImpl>();

                    // A topic not created yet has only a local id, so the status message carries
                    // null instead of topicId.
                    adminMsgs.Add(AdminEventsUtil.CreateTopicStatusMessage(
                            GetAdminSchema(),
                            TopicSubscribed,
                            new CorrelationID(),
                            topic.IsCreated() ? (long?)topicId : null,
                            topic.UserTopic.ToString()));

                    if (topic.IsCreated())
                    {
                        topic.NotifiedActivated = true;
                        adminMsgs.Add(AdminEventsUtil.CreateTopicStatusMessage(
                                GetAdminSchema(),
                                TopicActivated, new CorrelationID(),
                                topicId, topic.UserTopic.ToString()));
                    }

                    d_eventPublisher.PublishEvent(EventFactory.createSimpleEvent(
                            Event.EventType.TOPIC_STATUS, adminMsgs));
                }

                // Replay starts one past what the subscriber last saw: lastKnowSeqNo 41 asks the
                // cache for 42. Because the writer lock is held, Publish cannot add ticks to the
                // cache while this replay runs.
                replaySuccess = FindAndReplayFromTickBufferCache(topic, lastKnowSeqNo + 1, connection);

                d_logger.Verbose("Adding connection context {0} for topic {1}", connection, topic.UserTopic);
                if (!d_activeTopicsPerConnection.ContainsKey(connection))
                {
                    d_activeTopicsPerConnection[connection] = new Dictionary<long, int>();
                }
                // Assigning with the indexer makes a repeated subscription from the same
                // connection overwrite its entry, so the connection is listed once per topic.
                d_activeTopicsPerConnection[connection][topicId] = 0;

                if (!d_activeSubscriptionsPerTopic.ContainsKey(topicId))
                {
                    d_activeSubscriptionsPerTopic[topicId] = new Dictionary<ConnectionContext, int>();
                }
                // Same rule on the per-topic side: one unsubscribe from this connection removes
                // it, however many times it subscribed.
                d_activeSubscriptionsPerTopic[topicId][connection] = 0;
            }
            finally
            {
                d_lock.ReleaseWriterLock();
            }

            // When the cache cannot cover the gap, the topic's sequence is raised to the
            // subscriber's last known value. A recap is requested only when the service's
            // publisher supports recaps and the topic is created. This happens outside the lock,
            // because RequestUserRecap takes the writer lock itself.
            if (!replaySuccess)
            {
                topic.SetSequenceNumberIfLess(lastKnowSeqNo);

                if (topic.Service.PublisherSupportsRecap && topic.IsCreated())
                {
                    RequestUserRecap(topic, connection, false);
                }
            }
        }

        /// <summary>
        /// Entry point for a subscription request payload. An IOException while decoding is logged
        /// and the request is dropped, and no response of any kind is sent for it.
        /// </summary>
        public void HandleSubscriptionRequest(MessageProlog prolog, ByteBuffer payload,
                ConnectionContext connection)
        {
            var request = new SubscriptionRequest();
            try
            {
                BerDecoderUtil.Decode(new ByteBufferInputStream(payload), request);
            }
            catch (System.IO.IOException e)
            {
                d_logger.Warning("Subscription request decoding failed", e);
                return;
            }

            d_logger.Info("{0} --> SubscriptionRequest = {1}", connection, request);
            // The prolog's context id is carried into each response for this request;
            // SendSubscriptionResponse writes it only when it is not 0.
            OnSubscriptionRequest(request, connection, prolog.ContextIdAsLong());
        }

        /// <summary>
        /// Topic strings and contexts are parallel lists: contextList()[i] holds the last sequence
        /// number the platform saw for topics[i]. If their lengths differ, the whole request is
        /// dropped with no response.
        /// </summary>
        private void OnSubscriptionRequest(SubscriptionRequest request,
                ConnectionContext connectionContext, long contextId)
        {
            List<string> topics = request.topicStringList();
            if (topics.Count != request.contextList().Count)
            {
                d_logger.Warning("Ignoring invalid subscription request.");
                return;
            }

            // Every response except the one for the last topic is flagged partial, so the platform
            // knows when the batch is complete.
            bool isPartial = true;
            for (int i = 0; i < topics.Count; i++)
            {
                // For three topics, i = 0 and i = 1 are partial and i = 2 is final. A single topic
                // is final at once, and an empty list sends nothing.
                if (i == topics.Count - 1)
                {
                    isPartial = false;
                }

                int sequenceNumber = request.contextList()[i].sequenceNumber();
                string requestUts = topics[i];
                TopicString.Normalized subscribedTopic =
                        TopicString.Util.normalizeTopicString(new TopicString.FromBackEnd(requestUts));
                string serviceName = null;
                try
                {
                    serviceName = TopicString.Util.getServiceName(subscribedTopic);
                }
                catch (ArgumentException)
                {
                    // A topic without a service name is answered with INVALID_UTS below.
                }
                // Copied into a per-iteration local so the deferred lambda captures this topic's
                // flag, not the shared isPartial that later iterations change.
                bool partial = isPartial;
                // A topic of a service still registering is parked and processed on
                // registration. Responses for deferred topics can therefore arrive out of request
                // order.
                if (serviceName != null)
                {
                    d_deferredRequestManager.ExecuteOnRegistration(() =>
                            ProcessSingleSubscriptionRequest(subscribedTopic, requestUts,
                                    sequenceNumber, connectionContext, contextId, partial),
                            new ServiceName(serviceName), connectionContext);
                    continue;
                }
                // Runs at once on this thread, because there is no service registration to wait
                // for.
                ProcessSingleSubscriptionRequest(subscribedTopic, requestUts,
                        sequenceNumber, connectionContext, contextId, partial);
            }
        }

        /// <summary>
        /// Resolves or creates the topic for the normalized string, then takes one of three paths:
        /// the error response, the control-topic path or the data-topic path.
        /// </summary>
        private void ProcessSingleSubscriptionRequest(TopicString.Normalized subscribedTopic,
                string requestUts, int sequenceNumber, ConnectionContext connectionContext,
                long contextId, bool isPartial)
        {
            // Find a local or a new topic entry for the normalized uts
            TopicImpl topic = d_topicRegistry.findOrAdd(
                    TopicString.Util.asTopicStringFromUser(subscribedTopic), subscribedTopic);

            // A null from findOrAdd means no topic could be made for the string. The response then
            // carries only a result code and text, with no stream id or handle.
            if (topic == null)
            {
                d_logger.Info("Error creating TopicImpl for topic: {0}", subscribedTopic);

                // Create a Subscription Response containing an error result.
                var response = new SubscriptionResponse();
                var res = new SubscriptionResult();
                res.setTopicString(requestUts);
                res.resultCode().setResult(Result.INVALID_UTS);
                res.resultCode().setResultText("Cannot find the corresponding registered service");

                response.subscriptionResult().Add(res);
                SendSubscriptionResponse(connectionContext, response,
                    MessageType.SUBSCRIPTION_RESPONSE, contextId, isPartial);
                return;
            }

            // A subscription to the service's topic-announcement topic registers the connection
            // for topic-list events instead of data ticks. It also skips cache replay and recaps.
            if (topic.IsTopicAnnouncementTopic())
            {
                HandleControlTopicSubscription(topic.Service, topic, requestUts,
                        connectionContext, contextId, isPartial);
                return;
            }

            HandleTopicSubscription(topic, requestUts, connectionContext, sequenceNumber,
                    contextId, isPartial);
        }

        /// <summary>
        /// Every step, network sends included, runs inside the writer lock. OnTopicCreated also
        /// needs that lock to add a created topic, so it cannot add one between building the list
        /// and recording the subscriber. The subscriber therefore either finds a topic in this list
        /// or later receives a TopicAvailable for it.
        /// </summary>
        private void HandleControlTopicSubscription(ServiceImpl service, TopicImpl controlTopic,
                string requestUts, ConnectionContext connectionContext, long contextId, bool isPartial)
        {
            d_logger.Verbose("Handling ControlTopic subscription request on topic {0} over "
                             + "connection {1}", controlTopic.NormalizedTopic, connectionContext);

            d_lock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                ServiceSubscriptionContext context = GetOrAddServiceContext_unlock(service);
                // Overwritten on each control-topic subscription. OnTopicCreated reads it to
                // address and sequence TopicAvailable events.
                context.d_controlTopic = controlTopic;

                long topicId = controlTopic.TopicId;
                // The control topic is recorded per connection, so ConnectionDown and unsubscribe
                // can remove it. It is deliberately not added to d_activeSubscriptionsPerTopic, so
                // Publish never fans data out on it.
                if (!d_activeTopicsPerConnection.ContainsKey(connectionContext))
                {
                    d_activeTopicsPerConnection[connectionContext] = new Dictionary<long, int>();
                }
                d_activeTopicsPerConnection[connectionContext][topicId] = 0;

                var response = new SubscriptionResponse();
                var result = new SubscriptionResult();
                result.setSubscriptionStreamId(topicId);
                result.setSubscriptionHandle(topicId);
                result.setTopicString(requestUts);
                result.resultCode().setResult(Result.SUCCESS);
                response.subscriptionResult().Add(result);

                SendSubscriptionResponse(connectionContext, response,
                    MessageType.SUBSCRIPTION_RESPONSE, contextId, isPartial);

                // Send the AvailableTopicList event to the subscriber
                var evt = new AvailableTopicListEvent();
                // Lists every topic currently recorded as created for the service. With none
                // recorded, the event is still sent, with an empty list.
                foreach (TopicImpl topicImpl in context.d_createdTopics.Keys)
                {
                    var topicEntry = new TopicEventEntry();
                    topicEntry.setTopic(TopicString.Util.extractTopic(topicImpl.NormalizedTopic));
                    evt.list().Add(topicEntry);
                }

                try
                {
                    var formatter = new SubscriptionDataMsgFormatter();
                    var extended2 = new SubscriptionDataEventHeaderExtended2();
                    // Every control-topic event takes the next value of the control topic's own
                    // counter, and AvailableTopicList and TopicAvailable messages share that
                    // counter.
                    extended2.SetSequenceNumber(controlTopic.IncrementSequenceNumber(1));
                    // A 64-bit topic id is split into two 32-bit halves, source id and stream id.
                    formatter.appendEvent((int)(topicId >> 32), (int)(topicId & 0xffffffffL), 0,
                            TopicListEventId, extended2, evt);

                    int messageSize = formatter.getMessageSize();
                    ByteBuffer[] bufferArray = formatter.data();
                    // If the list cannot be sent, the connection is not added to
                    // d_serviceSubscribers and so gets no later TopicAvailable events. Its control
                    // topic stays recorded in d_activeTopicsPerConnection.
                    if (!SendMessageToOne(connectionContext, MessageType.SUBSCRIPTION_DATA,
                            messageSize, bufferArray))
                    {
                        return;
                    }
                    context.d_serviceSubscribers[connectionContext] = 0;
                }
                catch (System.IO.IOException e)
                {
                    // A formatting error also leaves the connection out of d_serviceSubscribers,
                    // even though its SUCCESS response has already been sent.
                    d_logger.Error("Error in add schema based event.", e);
                }
            }
            finally
            {
                d_lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Entry point for an unsubscription request payload. A decoding IOException is logged and
        /// the request is dropped without a response.
        /// </summary>
        public void HandleUnsubscriptionRequest(MessageProlog prolog, ByteBuffer payload,
                ConnectionContext connection)
        {
            var request = new UnsubscriptionRequest();
            try
            {
                BerDecoderUtil.Decode(new ByteBufferInputStream(payload), request);
            }
            catch (System.IO.IOException e)
            {
                d_logger.Warning("Unsubscribe request decoding failed.", e);
                return;
            }

            d_logger.Info("{0} --> UnsubscriptionRequest = {1}", connection, request);
            OnUnsubscriptionRequest(request, connection, prolog.ContextIdAsLong());
        }

        private void OnUnsubscriptionRequest(UnsubscriptionRequest request,
                ConnectionContext connection, long contextId)
        {
            // The handles are the topic ids given out as subscription handles in earlier
            // SubscriptionResults.
            List<long> subscriptionHandles = request.subscriptionHandle();

            bool isPartial = true;
            for (int i = 0; i < subscriptionHandles.Count; i++)
            {
                int statusCode;
                if (i == subscriptionHandles.Count - 1)
                {
                    isPartial = false;
                }

                long topicId = subscriptionHandles[i];
                // The lock is taken and released once per handle, so a Publish or another request
                // can run between two handles of one request.
                d_lock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    if (!d_activeTopicsPerConnection.ContainsKey(connection))
                    {
                        d_logger.Info("Received UnsubscriptionRequest for topic id = {0} "
                                      + "from unknown connection {1}", topicId, connection);
                        // A connection with no recorded topics ends the whole loop. No response is
                        // sent for this handle or any later one, including the final non-partial
                        // one.
                        break;
                    }

                    // The handle is dropped from the per-connection map before the per-topic
                    // check. A handle that then yields INTERNAL_ERROR is therefore still forgotten
                    // for this connection.
                    d_activeTopicsPerConnection[connection].Remove(topicId);

                    statusCode = HandleUnsubscriptionRequest_unlock(connection, topicId);
                }
                finally
                {
                    d_lock.ReleaseWriterLock();
                }

                var response = new UnsubscriptionResponse();
                var result = new UnsubscriptionResult();
                result.setSubscriptionHandle(topicId);
                // The helper returns 0 or -1. Here -1 means an unknown topic id, a connection that
                // never subscribed to the data topic, or a service with no control-topic context.
                result.resultCode().setResult(statusCode == 0 ? Result.SUCCESS : Result.INTERNAL_ERROR);

                response.unsubscriptionResult().Add(result);
                SendSubscriptionResponse(connection, response,
                    MessageType.UNSUBSCRIPTION_RESPONSE, contextId, isPartial);
            }
        }

        // Returns 0 upon successful unsubscription, -1 upon unsuccessful
        // unsubscription
        private int HandleUnsubscriptionRequest_unlock(ConnectionContext ctx, long topicId)
        {
            // Callers must already hold the writer lock, as OnUnsubscriptionRequest and
            // ConnectionDown both do. This helper sends no response itself.
            TopicImpl topic = d_topicRegistry.find(topicId);

            if (topic == null)
            {
                d_logger.Info("{0} --> Received UnsubscriptionRequest for unknown topic id = {1}", ctx, topicId);
                return -1;
            }

            d_logger.Verbose("Handling UnsubscriptionRequest on topic = {0}, topicId = {1}",
                             topic.UserTopic, topicId);

            // A data-topic unsubscribe works on the per-topic subscriber map. A control-topic
            // unsubscribe only touches the service's d_serviceSubscribers.
            if (!topic.IsTopicAnnouncementTopic())
            {
                Dictionary<ConnectionContext, int> subscribers;
                d_activeSubscriptionsPerTopic.TryGetValue(topicId, out subscribers);
                // Remove returns false when this connection is not among the topic's subscribers,
                // for example on a second unsubscribe for the same handle.
                if (null == subscribers || !subscribers.Remove(ctx))
                {
                    d_logger.Error("Received UnsubscriptionRequest before SubscriptionRequest for topicId = " + topicId);
                    return -1;
                }

                // The last subscriber leaving raises TopicDeactivated, for created topics only,
                // followed by TopicUnsubscribed. This mirrors the subscribed and activated order
                // on the first subscribe.
                if (subscribers.Count == 0)
                {
                    // Removing the empty entry keeps ContainsKey(topicId) meaning "has at least
                    // one subscriber", which the first-subscriber check and OnTopicCreated rely
                    // on.
                    d_activeSubscriptionsPerTopic.Remove(topicId);
                    var adminMsgs = new List<MessageImpl>();
                    if (topic.IsCreated())
                    {
                        topic.NotifiedActivated = false;
                        adminMsgs.Add(AdminEventsUtil.CreateTopicStatusMessage(
                                GetAdminSchema(),
                                TopicDeactivated,
                                new CorrelationID(),
                                topicId,
                                topic.UserTopic.ToString()));
                    }
                    adminMsgs.Add(AdminEventsUtil.CreateTopicStatusMessage(
                            GetAdminSchema(),
                            TopicUnsubscribed,
                            new CorrelationID(),
                            topic.IsCreated() ? (long?)topicId : null,
                            topic.UserTopic.ToString()));

                    d_eventPublisher.PublishEvent(EventFactory.createSimpleEvent(
                            Event.EventType.TOPIC_STATUS, adminMsgs));
                }
            }
            else
            {
                ServiceSubscriptionContext serviceContext;
                d_subscriptionContext.TryGetValue(topic.Service, out serviceContext);
                if (serviceContext == null)
                {
                    d_logger.Info("Received UnsubscriptionRequest before SubscriptionRequest "
                                  + "for control topic = {0}", topic.NormalizedTopic);
                    return -1;
                }
                // Removing a connection that is not present does nothing, so this branch still
                // returns 0 for it.
                serviceContext.d_serviceSubscribers.Remove(ctx);
            }

            return 0;
        }

        /// <summary>
        /// Entry point for a resubscription request payload. A decoding IOException is logged and
        /// the request is dropped without a response.
        /// </summary>
        public void HandleResubscriptionRequest(MessageProlog prolog, ByteBuffer payload,
                ConnectionContext connection)
        {
            var request = new ResubscriptionRequest();
            try
            {
                BerDecoderUtil.Decode(new ByteBufferInputStream(payload), request);
            }
            catch (System.IO.IOException e)
            {
                d_logger.Warning("Resubscribe request decoding failed.", e);
                return;
            }

            d_logger.Info("{0} --> ResubscriptionRequest = {1}", connection, request);
            OnResubscriptionRequest(request, connection, prolog.ContextIdAsLong());
        }

        /// <summary>
        /// Each element carries a topic string and an earlier handle. Only the handle is used to
        /// find the topic, and the string is echoed back in the result.
        /// </summary>
        private void OnResubscriptionRequest(ResubscriptionRequest request,
                ConnectionContext connection, long contextId)
        {
            System.Collections.ArrayList resubscriptionList = request.resubscriptionList();

            bool isPartial = true;
            for (int i = 0; i < resubscriptionList.Count; i++)
            {
                if (i == resubscriptionList.Count - 1)
                {
                    isPartial = false;
                }
                var resubscriptionElem = (Resubscription)resubscriptionList[i];

                string topicString = resubscriptionElem.TopicString();
                long topicId = resubscriptionElem.subscriptionHandle();

                d_logger.Verbose("Handling ResubscriptionRequest on topic {0} with TopicId {1}",
                                 topicString, topicId);

                // Resubscription leaves the subscription maps unchanged; the connection must
                // already be recorded there for ordinary ticks to reach it.
                bool isErrorResult = true;
                var response = new ResubscriptionResponse();

                var result = new ResubscriptionResult();
                result.setTopicString(topicString);

                TopicImpl topic = d_topicRegistry.find(topicId);
                if (topic == null)
                {
                    d_logger.Info("Ignoring ResubscriptionRequest for unknown topicId = {0}", topicId);
                }
                else if (!topic.Service.PublisherSupportsRecap)
                {
                    d_logger.Info("Ignoring ResubscriptionRequest since publisherSupportsRecap is false.");
                }
                else if (topic.IsControlTopic())
                {
                    d_logger.Info("Ignoring ResubscriptionRequest for control topic.");
                }
                else
                {
                    isErrorResult = false;
                    result.setSubscriptionStreamId(topicId);
                    result.setSubscriptionHandle(topicId);
                }

                result.resultCode().setResult(isErrorResult ? Result.INTERNAL_ERROR : Result.SUCCESS);
                response.resubscriptionResult().Add(result);
                SendSubscriptionResponse(connection, response,
                    MessageType.RESUBSCRIPTION_RESPONSE, contextId, isPartial);

                // A successful resubscription asks for a solicited recap only when the topic is
                // created. Its ticks keep the publisher's tick id, while unsolicited recaps get
                // the forced-recap tick id in Publish.
                if (!isErrorResult && topic.IsCreated())
                {
                    RequestUserRecap(topic, connection, true);
                }
            }
        }

        /// <summary>
        /// Decodes a BER TraceSubscriptionRequest and logs what this provider holds for the
        /// subscription it names: the topic and the connections subscribed to it.
        /// </summary>
        public void HandleTraceSubscription(ConnectionContext connection, MessageProlog prolog,
                ByteBuffer payload)
        {
            var request = new TraceSubscriptionRequest();
            try
            {
                BerDecoderUtil.Decode(new ByteBufferInputStream(payload), request);
            }
            catch (System.IO.IOException e)
            {
                d_logger.Warning("Trace subscription request decoding failed.", e);
                return;
            }

            d_logger.Info("{0} --> {1}", connection, request);

            // A request without a handle is logged the same way as an unknown topic id.
            long? topicId = request.subscriptionHandle();
            TopicImpl topic = topicId.HasValue ? d_topicRegistry.find(topicId.Value) : null;
            if (topic == null)
            {
                d_logger.Info("Trace subscription: unknown topic id = {0}", topicId);
                return;
            }

            // Only the reader lock is taken because nothing changes. A topic with no subscribers
            // gives a null map, which is logged as an empty list.
            d_lock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                Dictionary<ConnectionContext, int> subscribers;
                d_activeSubscriptionsPerTopic.TryGetValue(topic.TopicId, out subscribers);
                d_logger.Info("Trace subscription: topic = {0}, topicId = {1}, created = {2}, active = {3}, subscriber connections = {4}",
                              topic.UserTopic, topic.TopicId, topic.IsCreated(), topic.IsActive(),
                              subscribers == null ? string.Empty : string.Join(", ", subscribers.Keys));
            }
            finally
            {
                d_lock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Gives each connection one formatter per Publish call, so all ticks that connection
        /// receives from one event go out as a single SUBSCRIPTION_DATA message.
        /// </summary>
        private static SubscriptionDataMsgFormatter GetOrCreateFormatter(
                Dictionary<ConnectionContext, SubscriptionDataMsgFormatter> map,
                ConnectionContext ctx)
        {
            SubscriptionDataMsgFormatter formatter;
            if (!map.TryGetValue(ctx, out formatter))
            {
                formatter = new SubscriptionDataMsgFormatter();
                map[ctx] = formatter;
            }

            return formatter;
        }

        /// <summary>
        /// Runs in three phases. First it claims recap contexts under d_lockRecapRequests. Then it
        /// formats ticks under the reader lock and the cache's monitor. Last, it sends one message
        /// per connection with no lock held. If ProcessRecapMessages throws, nothing is formatted
        /// or sent and the pending recaps are left unchanged.
        /// </summary>
        public void Publish(WritableSubscriptionEvent pevent)
        {
            List<IPublishMessageInfo> eventMessages = pevent.Messages;
            d_logger.Verbose("Recieved event for publish with num Messages = {0}", eventMessages.Count);

            var recapContexts = new List<RecapContext>();
            List<IPublishMessageInfo> recapMessages = pevent.SolicitedRecapMessages;
            if (recapMessages.Count > 0)
            {
                ProcessRecapMessages(recapContexts, recapMessages);
            }

            // This list will be re-useable for all non-recap messages
            var topics = new TickBufferCache.TopicAndSeqNoList();

            // Only connections that receive at least one tick in this event get a key, and only
            // those get a message.
            var allMaps = new Dictionary<ConnectionContext, SubscriptionDataMsgFormatter>();

            d_lock.AcquireReaderLock(Timeout.Infinite);

            int recapContextIndex = 0;
            try
            {
                lock (d_tickBufferCache)
                {
                    foreach (IPublishMessageInfo eventMsg in eventMessages)
                    {
                        TopicImpl topic = eventMsg.Topic;
                        long topicId = topic.TopicId;

                        // With a global sequence number, the tick carries its own sequence
                        // number. Otherwise the topic's counter is advanced here; a message with a
                        // correlation id (a solicited recap) does not advance it.
                        if (topic.SequenceNumberState != SequenceNumberState.GlobalSequenceNumber)
                        {
                            // For example, two ordinary ticks on a topic each advance its counter
                            // by one. A recap tick published between them calls
                            // IncrementSequenceNumber(0), so it takes the counter's current value
                            // without moving it.
                            eventMsg.SequenceNumber = topic.IncrementSequenceNumber(
                                    (eventMsg.CorrelationId != null) ? 0 : 1);
                        }

                        d_logger.Verbose("Recieved Tick. Topic = {0} Sequence number = {1} PublisheEventId = {2}",
                                         topic.UserTopic, eventMsg.SequenceNumber, eventMsg.TickId);

                        // Recap ticks are matched to recapContexts by position, in the same order
                        // ProcessRecapMessages collected them.
                        if (eventMsg.CorrelationId != null)
                        {
                            // The index moves only on recap ticks. Recap ticks in Messages must
                            // therefore come in the same order as in SolicitedRecapMessages, and
                            // there can be no more of them than were claimed.
                            RecapContext recapContext = recapContexts[recapContextIndex];
                            recapContextIndex++;

                            if (!recapContext.d_isSolicitedRecap)
                            {
                                // Force the event id to the forced recap type as it is an unsolicited recap
                                eventMsg.TickId = TickTypes.FORCED_RECAP_TICK_TYPE;
                            }

                            try
                            {
                                // Recap ticks are neither cached nor fanned out; they go only into
                                // the batch of the connection that asked for the recap.
                                eventMsg.AppendTick(GetOrCreateFormatter(allMaps, recapContext.d_requestingContext));
                            }
                            catch (System.IO.IOException e)
                            {
                                d_logger.Warning("Error formatting recap event", e);
                            }
                        }
                        else
                        {
                            // Reused for each tick, it holds the single (topicId, sequence number)
                            // pair that indexes the cache entry.
                            topics.reset();
                            topics.add(topicId, eventMsg.SequenceNumber.Value);

                            try
                            {
                                // Each tick is formatted into its own message for the cache, so
                                // replay can send it on its own, and is then appended again to
                                // each subscriber's batch.
                                var single = new SubscriptionDataMsgFormatter();
                                eventMsg.AppendTick(single);
                                int bufferSize = single.getMessageSize();
                                ByteBuffer[] byteBuffers = single.data();

                                // The tick is cached even when nobody is subscribed, so a
                                // subscriber that arrives later can still be replayed from it.
                                d_tickBufferCache.addLocked(topics, MessageType.SUBSCRIPTION_DATA,
                                        bufferSize, byteBuffers);

                                Dictionary<ConnectionContext, int> activeSubscriptions;
                                if (!d_activeSubscriptionsPerTopic.TryGetValue(topicId, out activeSubscriptions))
                                {
                                    d_logger.Verbose("Publishing data on unsubscribed topic uts = {0} topicId = {1}",
                                                     topic.UserTopic, topicId);
                                    // Moves on to the next tick; the cache entry added above
                                    // stays.
                                    continue;
                                }

                                foreach (ConnectionContext ctx in activeSubscriptions.Keys)
                                {
                                    eventMsg.AppendTick(GetOrCreateFormatter(allMaps, ctx));
                                }
                            }
                            catch (System.IO.IOException e)
                            {
                                d_logger.Warning("Error formatting non-recap event", e);
                            }
                        }
                    }
                }
            }
            finally
            {
                d_lock.ReleaseReaderLock();
            }

            if (allMaps.Count == 0)
            {
                d_logger.Verbose("Recieved event with {0} ticks. Sent 0 ticks on the wire.", eventMessages.Count);
                return;
            }

            foreach (KeyValuePair<ConnectionContext, SubscriptionDataMsgFormatter> entry in allMaps)
            {
                SubscriptionDataMsgFormatter formatter = entry.Value;

                d_logger.Info("{0} <-- publishing {1} events out of {2}",
                              entry.Key, formatter.numEvents(), eventMessages.Count);
                // The result is ignored. A failed send to one connection is logged inside
                // SendMessageToOne and does not stop sends to the others.
                SendMessageToOne(entry.Key, MessageType.SUBSCRIPTION_DATA,
                        formatter.getMessageSize(), formatter.data());
            }
        }

        /// <summary>
        /// Raises the activation status event for a newly created topic. For a local publisher it
        /// also records the topic for the control-topic list, starts unsolicited recaps for early
        /// subscribers and tells control-topic subscribers about the topic.
        /// </summary>
        public void OnTopicCreated(TopicImpl topicImpl)
        {
            bool isSubscribedTopic = false;
            ServiceImpl service = topicImpl.Service;

            // For any publisher type other than LocalPublisher, TopicActivated is raised whether
            // or not anyone subscribed, and no subscription state here changes.
            if (service.PublisherType != PublisherType.LocalPublisher)
            {
                topicImpl.NotifiedActivated = true;
                d_eventPublisher.PublishEvent(EventFactory.createSimpleEvent(
                        Event.EventType.TOPIC_STATUS,
                        AdminEventsUtil.CreateTopicStatusMessage(
                                GetAdminSchema(),
                                TopicActivated, new CorrelationID(),
                                topicImpl.TopicId, topicImpl.UserTopic.ToString())));
                return;
            }

            ServiceSubscriptionContext serviceSubsContext;
            d_lock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                if (d_activeSubscriptionsPerTopic.ContainsKey(topicImpl.TopicId))
                {
                    isSubscribedTopic = true;
                }

                serviceSubsContext = GetOrAddServiceContext_unlock(service);

                serviceSubsContext.d_createdTopics[topicImpl] = 0;
                // Set to true only when a subscriber exists, matching whether TopicActivated or
                // TopicDeactivated is raised just below.
                topicImpl.NotifiedActivated = isSubscribedTopic;
                d_eventPublisher.PublishEvent(EventFactory.createSimpleEvent(
                        Event.EventType.TOPIC_STATUS,
                        AdminEventsUtil.CreateTopicStatusMessage(
                                GetAdminSchema(),
                                isSubscribedTopic ? TopicActivated : TopicDeactivated,
                                new CorrelationID(), topicImpl.TopicId,
                                topicImpl.UserTopic.ToString())));

                // Subscribers who arrived before the topic was created received no recap then.
                // Each one is given an unsolicited recap now.
                if (isSubscribedTopic && service.PublisherSupportsRecap)
                {
                    // Each subscriber gets its own correlation id and RecapContext, so each
                    // recap's ticks are routed only to that connection.
                    foreach (ConnectionContext ctx in d_activeSubscriptionsPerTopic[topicImpl.TopicId].Keys)
                    {
                        RequestUserRecap(topicImpl, ctx, false);
                    }
                }
            }
            finally
            {
                d_lock.ReleaseWriterLock();
            }

            // Publish the event to inform pre-existing
            // subscribers there is new topic available on this service.
            Dictionary<ConnectionContext, int> serviceSubscribers = serviceSubsContext.d_serviceSubscribers;
            TopicImpl controlTopic = serviceSubsContext.d_controlTopic;
            // Nothing is sent when no connection has subscribed to the service's control topic, or
            // none of them is still listening.
            if (controlTopic == null || serviceSubscribers.Count == 0)
            {
                d_logger.Verbose("No active subscribers for control topic of topic  = {0}", topicImpl.UserTopic);
                return;
            }

            d_logger.Info("Notifying topic availability to {0} platforms subscribed to {1}",
                          serviceSubscribers.Count, controlTopic.UserTopic);

            var evt = new TopicAvailableEvent();
            var eventEntry = new TopicEventEntry();
            eventEntry.setTopic(TopicString.Util.extractTopic(topicImpl.NormalizedTopic));
            evt.list().Add(eventEntry);

            try
            {
                var formatter = new SubscriptionDataMsgFormatter();
                var extended2 = new SubscriptionDataEventHeaderExtended2();
                extended2.SetSequenceNumber(controlTopic.IncrementSequenceNumber(1));

                long topicId = controlTopic.TopicId;
                formatter.appendEvent((int)(topicId >> 32), (int)(topicId & 0xffffffffL), 0,
                        TopicListEventId, extended2, evt);
                // A failed send to one connection is logged and the loop goes on. The connection
                // stays in serviceSubscribers.
                SendMessageToMany(serviceSubscribers, MessageType.SUBSCRIPTION_DATA, formatter.data());
            }
            catch (System.IO.IOException e)
            {
                d_logger.Warning("Error in formatting TopicAvailable message", e);
            }
        }

        /// <summary>
        /// Registers a RecapContext under a new correlation id, then raises a TopicRecap status
        /// event carrying that id. Recap ticks published with the id are matched by
        /// ProcessRecapMessages and sent by Publish to ctx only.
        /// </summary>
        private void RequestUserRecap(TopicImpl topic, ConnectionContext ctx, bool isSolicited)
        {
            var cid = new CorrelationID();
            d_logger.Info("Requesting user recap for topic = {0} using cid = {1}", topic.UserTopic, cid);

            d_lock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // The writer lock is taken before this monitor, the same order RemoveSubscriptions
                // uses. ProcessRecapMessages takes only this inner monitor.
                lock (d_lockRecapRequests)
                {
                    d_pendingRecapRequests[cid] = new RecapContext(topic, isSolicited, ctx);
                }
            }
            finally
            {
                d_lock.ReleaseWriterLock();
            }

            // Published after both locks are released. The pending entry already exists, so a
            // recap tick that arrives quickly still finds it.
            d_eventPublisher.PublishEvent(EventFactory.createSimpleEvent(
                    Event.EventType.TOPIC_STATUS,
                    AdminEventsUtil.CreateTopicStatusMessage(
                            GetAdminSchema(),
                            TopicRecap,
                            cid,
                            topic.TopicId,
                            topic.UserTopic.ToString())));
        }

        /// <summary>
        /// Clears everything recorded for a connection that went away. Each of its topics goes
        /// through the same path as an explicit unsubscribe, but no responses are sent.
        /// </summary>
        public void ConnectionDown(ConnectionContext ctx)
        {
            d_logger.Info("{0} --> ConnectionDown", ctx);

            d_lock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                Dictionary<long, int> activeTopics;
                if (!d_activeTopicsPerConnection.TryGetValue(ctx, out activeTopics))
                {
                    d_logger.Info("No subscriptions found over connection {0}", ctx);
                    return;
                }

                // The helper does not modify activeTopics, so this enumeration is not disturbed.
                // Topics this connection was last to leave raise TopicDeactivated and
                // TopicUnsubscribed as usual.
                foreach (long topicId in activeTopics.Keys)
                {
                    d_logger.Info("{0} --> generated Unsubscribe request for topic id = {1}", ctx, topicId);
                    HandleUnsubscriptionRequest_unlock(ctx, topicId);
                }
                // The whole per-connection entry is removed at once, after the loop.
                d_activeTopicsPerConnection.Remove(ctx);
            }
            finally
            {
                d_lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Forgets every subscription to the topics of a service that is going away: its created
        /// topics, its control-topic subscribers, each connection's subscriptions to its topics and
        /// the recaps pending on them. No status events are raised.
        /// </summary>
        public void RemoveSubscriptions(ServiceImpl service)
        {
            d_lock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // Removing the service context forgets its created topics, its control topic and
                // its control-topic subscribers in one step.
                d_subscriptionContext.Remove(service);

                foreach (Dictionary<long, int> activeTopics in d_activeTopicsPerConnection.Values)
                {
                    // The keys are copied first because entries are removed from activeTopics
                    // inside the loop.
                    foreach (long topicId in new List<long>(activeTopics.Keys))
                    {
                        TopicImpl topic = d_topicRegistry.find(topicId);
                        if (topic != null && ReferenceEquals(topic.Service, service))
                        {
                            activeTopics.Remove(topicId);
                            // The per-topic entry is removed outright, whatever other connections
                            // it held, and no status events are raised.
                            d_activeSubscriptionsPerTopic.Remove(topicId);
                        }
                    }
                }

                lock (d_lockRecapRequests)
                {
                    // A copy is iterated because matching entries are removed from the map itself.
                    foreach (KeyValuePair<CorrelationID, RecapContext> entry in
                             new List<KeyValuePair<CorrelationID, RecapContext>>(d_pendingRecapRequests))
                    {
                        if (ReferenceEquals(entry.Value.d_topicImpl.Service, service))
                        {
                            d_pendingRecapRequests.Remove(entry.Key);
                        }
                    }
                }
            }
            finally
            {
                d_lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Takes deleted topics out of their services' created topics, so a later control-topic
        /// subscriber is not told of them, and marks them inactive. Subscriptions to them stay, so
        /// creating the topic again activates it for its subscribers.
        /// </summary>
        public void DeleteTopics(List<TopicImpl> topics)
        {
            // Subscriber maps and pending recaps are left unchanged here; only created-topic lists
            // and activation flags change.
            d_lock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                foreach (TopicImpl topic in topics)
                {
                    ServiceSubscriptionContext serviceContext;
                    if (d_subscriptionContext.TryGetValue(topic.Service, out serviceContext))
                    {
                        serviceContext.d_createdTopics.Remove(topic);
                    }
                    // Cleared even for topics whose service has no context here.
                    topic.NotifiedActivated = false;
                }
            }
            finally
            {
                d_lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Encodes any of the response types as BER and sends it under a prolog of the given type.
        /// A context id of 0 is not written, and Flags = 1 marks a partial response. An encoding
        /// error drops the response after logging it.
        /// </summary>
        private void SendSubscriptionResponse(ConnectionContext connection,
                IEncodableSequence response, MessageType messageType, long contextId,
                bool isPartialResponse)
        {
            d_logger.Info("{0} <-- {1}", connection, response);

            var outStream = new ByteBufferOutputStream();
            try
            {
                BerEncoderUtil.Encode(outStream, response);
            }
            catch (System.IO.IOException)
            {
                d_logger.Error("Error encoding SubscriptionResponse");
                return;
            }

            // The size is read before Reset, which hands back the written buffers.
            int messageSize = outStream.Size;
            ByteBuffer[] bufferArray = outStream.Reset();
            var prolog = new MessageProlog();
            prolog.MessageType = messageType;
            prolog.PayloadEncoding = Encoding.BER;
            prolog.PayloadNumBytes = messageSize;
            if (contextId != 0)
            {
                prolog.SetContextId(contextId);
            }
            if (isPartialResponse)
            {
                prolog.Flags = 1;
            }

            try
            {
                d_platformProxy.SendMessage(prolog, bufferArray, connection);
            }
            catch (IoErrorException e)
            {
                d_logger.Error("Error sending SubscriptionResponse", e);
            }
        }

        /// <summary>
        /// Looks up the cache entry for the topic at seqNo and, if it can be used, iterates the
        /// cache from it with ReplayCallback to send to ctx. It returns false when nothing suitable
        /// is cached, or when the first entry found lies past seqNo and the publisher can recap.
        /// Example: seqNo 42 finds an entry at 45, which gives false with recap support; without
        /// it, replay starts at 45 and the gap is not filled.
        /// </summary>
        private bool FindAndReplayFromTickBufferCache(TopicImpl topic, int seqNo, ConnectionContext ctx)
        {
            TickBufferCache.PayloadHandleAndSeqNo payloadHandleAndSeqNo =
                    d_tickBufferCache.find(topic.TopicId, seqNo, null);

            TickBufferCache.PayloadInfo payload = payloadHandleAndSeqNo.payloadInfo();
            if (payload == null || !payloadHandleAndSeqNo.seqNo().HasValue)
            {
                d_logger.Info("Failed to find requested cache info for topic: {0} seqNo: {1} ctx: {2}",
                              topic.NormalizedTopic, seqNo, ctx);
                return false;
            }
            int topicSeq = payloadHandleAndSeqNo.seqNo().Value;

            if (topicSeq > seqNo && topic.Service.PublisherSupportsRecap)
            {
                d_logger.Info("Found tickbuffercache entry sequence number: {0} is higher than requested sequence: {1}",
                              topicSeq, seqNo);
                return false;
            }

            d_logger.Verbose("Starting tick buffer cache replay from sequence number: {0} requested sequence: {1} found topic sequence number: {2}",
                             payload.getSeqNo(), seqNo, topicSeq);

            // This runs while the caller holds the writer lock. A failed send makes the callback
            // return false to the cache's iteration.
            d_tickBufferCache.iterate(payload, new ReplayCallback(this, ctx));

            return true;
        }

        /// <summary>
        /// Data messages use STRUCT encoding and carry no context id or flags, unlike the BER
        /// response prolog.
        /// </summary>
        private static MessageProlog CreateMessageProlog(MessageType messageType, int payloadSize)
        {
            var prolog = new MessageProlog();
            prolog.MessageType = messageType;
            prolog.PayloadEncoding = Encoding.STRUCT;
            prolog.PayloadNumBytes = payloadSize;

            return prolog;
        }

        /// <summary>
        /// Sums each buffer's Limit to get the payload size, for callers that have no size from a
        /// formatter, such as ReplayCallback.
        /// </summary>
        private bool SendMessageToOne(ConnectionContext connectionContext, MessageType messageType,
                ByteBuffer[] payload)
        {
            int payloadSize = 0;
            foreach (ByteBuffer buffer in payload)
            {
                payloadSize += buffer.Limit;
            }

            return SendMessageToOne(connectionContext, messageType, payloadSize, payload);
        }

        /// <summary>
        /// Returns false instead of throwing on IoErrorException, so each caller decides whether to
        /// go on.
        /// </summary>
        private bool SendMessageToOne(ConnectionContext connectionContext, MessageType messageType,
                int payloadSize, ByteBuffer[] payload)
        {
            MessageProlog prolog = CreateMessageProlog(messageType, payloadSize);

            try
            {
                d_platformProxy.SendMessage(prolog, payload, connectionContext);
            }
            catch (IoErrorException e)
            {
                d_logger.Error("Failed to send event to one platform.", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// One prolog is built and reused for every connection because the type and size are the
        /// same for all of them.
        /// </summary>
        private void SendMessageToMany(Dictionary<ConnectionContext, int> connections,
                MessageType messageType, ByteBuffer[] payload)
        {
            int payloadSize = 0;
            foreach (ByteBuffer buffer in payload)
            {
                payloadSize += buffer.Limit;
            }

            MessageProlog prolog = CreateMessageProlog(messageType, payloadSize);

            foreach (ConnectionContext connCtx in connections.Keys)
            {
                try
                {
                    d_platformProxy.SendMessage(prolog, payload, connCtx);
                }
                catch (IoErrorException e)
                {
                    d_logger.Error("Failed to send events to many platforms.", e);
                }
            }
        }

        /// <summary>
        /// Collects one RecapContext per solicited recap message, in message order, and removes
        /// each from the pending map. On the first unknown or mismatched correlation id, the
        /// removed entries are restored and an exception is thrown. The pending map is then
        /// unchanged.
        /// </summary>
        private void ProcessRecapMessages(List<RecapContext> recapContexts,
                List<IPublishMessageInfo> recapMessages)
        {
            // Publish passes a new, empty list, so after this loop entry i lines up with
            // recapMessages[i].
            recapContexts.Capacity = recapMessages.Count;
            CorrelationID cid = null;
            lock (d_lockRecapRequests)
            {
                foreach (IPublishMessageInfo eventMessage in recapMessages)
                {
                    RecapContext recapContext;
                    // The correlation id must be pending and registered for the same topic id as
                    // the tick. A valid id used on another topic is rejected.
                    if (d_pendingRecapRequests.TryGetValue(eventMessage.CorrelationId, out recapContext)
                        && recapContext.d_topicImpl.TopicId == eventMessage.Topic.TopicId)
                    {
                        recapContexts.Add(recapContext);
                        d_pendingRecapRequests.Remove(eventMessage.CorrelationId);
                        continue;
                    }

                    cid = eventMessage.CorrelationId;
                    d_logger.Error("Invalid Correlation Id = " + cid + " specified in recap message");
                    break;
                }

                // Entry i in recapContexts came from recapMessages[i], so the restore loop can
                // pair them by position.
                if (recapMessages.Count != recapContexts.Count)
                {
                    // Put the popped out correlation ids back in the
                    // d_pendingRecapRequests
                    for (int index = 0; index < recapContexts.Count; ++index)
                    {
                        // Example: with three recap messages where the third is invalid, the
                        // entries removed for messages 0 and 1 are put back here, and the
                        // exception names the third id.
                        d_pendingRecapRequests[recapMessages[index].CorrelationId] = recapContexts[index];
                    }

                    // Notify App to fix its Message Dispatcher error
                    throw new ArgumentException("Invalid Correlation Id = "
                                                + cid + " specified in recap message");
                }
            }
        }

        /// <summary>
        /// Creates the context on first use. Callers hold the writer lock.
        /// </summary>
        private ServiceSubscriptionContext GetOrAddServiceContext_unlock(ServiceImpl service)
        {
            ServiceSubscriptionContext serviceContext;
            if (!d_subscriptionContext.TryGetValue(service, out serviceContext))
            {
                serviceContext = new ServiceSubscriptionContext();
                d_subscriptionContext[service] = serviceContext;
            }
            return serviceContext;
        }

        /// <summary>
        /// Every status message here is built against the admin service's schema.
        /// </summary>
        private static SchemaImpl GetAdminSchema()
        {
            return AdminEventsUtil.AdminServiceDefinition().Schema();
        }

        /// <summary>
        /// Per-service state: topics created for the AvailableTopicList, connections subscribed to
        /// the control topic, and that control topic. The int values are always 0.
        /// </summary>
        private class ServiceSubscriptionContext
        {
            public readonly Dictionary<TopicImpl, int> d_createdTopics = new Dictionary<TopicImpl, int>();
            public readonly Dictionary<ConnectionContext, int> d_serviceSubscribers = new Dictionary<ConnectionContext, int>();
            /// <summary>
            /// Stays null until a connection subscribes to the control topic, and OnTopicCreated
            /// sends nothing while it is null.
            /// </summary>
            public TopicImpl d_controlTopic;
        }

        /// <summary>
        /// What a pending correlation id stands for: the topic it was asked for, whether the recap
        /// was solicited by a resubscription, and the connection its ticks go to.
        /// </summary>
        private class RecapContext
        {
            public RecapContext(TopicImpl topicImpl, bool isSolicitedRecap, ConnectionContext requestingContext)
            {
                d_topicImpl = topicImpl;
                d_isSolicitedRecap = isSolicitedRecap;
                d_requestingContext = requestingContext;
            }

            public readonly TopicImpl d_topicImpl;
            public readonly bool d_isSolicitedRecap;
            public readonly ConnectionContext d_requestingContext;
        }

        /// <summary>
        /// Turns cache iteration into sends on the one connection being replayed to.
        /// </summary>
        private class ReplayCallback : TickBufferCache.IterationCallback
        {
            private readonly SubscriberManager d_instance;
            private readonly ConnectionContext d_ctx;

            public ReplayCallback(SubscriberManager instance, ConnectionContext ctx)
            {
                d_instance = instance;
                d_ctx = ctx;
            }

            public bool execute(MessageType messageType, int payloadSize, ByteBuffer[] payload)
            {
                foreach (ByteBuffer buffer in payload)
                {
                    // Each buffer's position is reset to 0 before sending, because the same cached
                    // buffers can be sent again in several replays.
                    buffer.Rewind();
                }
                // A false result from a failed send is handed back to the cache's iteration.
                return d_instance.SendMessageToOne(d_ctx, messageType, payload);
            }
        }
    }
}
