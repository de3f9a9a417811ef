using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Tracks which platform connections are subscribed to which topics and drives all traffic for
    /// them. Both subscription maps are guarded by d_lock, and the pending recap map by
    /// d_lockRecapRequests. Where both locks are needed, d_lock is taken first.
    /// </summary>
    class SubscriberManager
    {
        // default flags is four least significant bits
        private const int DEFAULT_EXTENDED2FLAG = 240;  // 11110000

        private Talrotrolp.Bravelor.impl.infr.util.Logger d_logger;

        private PlatformProxy d_platformProxy;
        private EventPublisher d_eventPublisher;
        private TopicImplRegistry d_topicRegistry;
        private DeferredRequestManager d_deferredRequestManager;
        private TickBufferCache d_tickBufferCache;

        // This is a data structure to access subscribed instruments
        private Dictionary<ServiceImpl, ServiceSubscriptionContext> d_subscriptionContext;

        // Maps the internal topic id to the active connection handles receiving ticks
        // for this topic
        private Dictionary<long, Dictionary<ConnectionContext, int>> d_activeSubscriptionsPerTopic;
        /// <summary>
        /// Reverse index of d_activeSubscriptionsPerTopic, keyed by connection. It also holds
        /// control-topic ids, which never appear in the per-topic map. The int values are unused
        /// placeholders, so the dictionaries act as sets.
        /// </summary>
        private Dictionary<ConnectionContext, Dictionary<long, int>> d_activeTopicsPerConnection;

        /// <summary>
        /// A RecapContext is added by requestUserRecap and removed only when processRecapMessages
        /// matches a recap tick carrying the same correlation id.
        /// </summary>
        private Dictionary<CorrelationID, RecapContext> d_pendingRecapRequests;

        private ReaderWriterLock d_lock;

        /// <summary>
        /// Guards d_pendingRecapRequests on the publish path. processRecapMessages runs before
        /// publish takes d_lock.
        /// </summary>
        private Object d_lockRecapRequests;

        private readonly Name TOPIC_SUBSCRIBED    = Name.GetName("TopicSubscribed");
        private readonly Name TOPIC_UNSUBSCRIBED  = Name.GetName("TopicUnsubscribed");
        private readonly Name TOPIC_ACTIVATED     = Name.GetName("TopicActivated");
        private readonly Name TOPIC_DEACTIVATED   = Name.GetName("TopicDeactivated");
        private readonly Name TOPIC_RECAP         = Name.GetName("TopicRecap");

        public SubscriberManager(PlatformProxy platformProxy, EventPublisher eventPublisher,
                TopicImplRegistry topicRegistry, DeferredRequestManager deferredRequestManager,
                TickBufferCache tickBufferCache, int sessionId) {

            d_logger = Logger.getLogger("bravelor.ProviderSession.SubscriberManager." + sessionId);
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
            d_lockRecapRequests = new Object();
        }

        protected Logger getLogger()
        {
            return this.d_logger;
        }

        /// <summary>
        /// The success response goes out before the writer lock is taken. Cached ticks replayed
        /// below therefore always reach the subscriber after its SubscriptionResponse.
        /// </summary>
        private void handleTopicSubscription(TopicImpl topic, string topicUts, string requestUts,
                ConnectionContext connection, int lastKnowSeqNo, long contextId, bool isPartial) {

            if (Logger.isLoggable(TraceLevel.Verbose)) {
                d_logger.log(TraceLevel.Verbose, string.Format(
                        "Handling topic subscription request on topic {0} "
                        + "from Sequence Number {1} over connection {2}",
                        topicUts, lastKnowSeqNo, connection));
            }

            // Single topic subscription response
            SubscriptionResponse subscriptionResponse = new SubscriptionResponse();

            SubscriptionResult subscriptionResult = new SubscriptionResult();
            long topicId = topic.topicId();
            subscriptionResult.setSubscriptionStreamId(topicId);
            subscriptionResult.setSubscriptionHandle(topicId);
            subscriptionResult.setTopicString(requestUts);
            subscriptionResult.resultCode().setResult(Result.SUCCESS);

            subscriptionResponse.subscriptionResult().Add(subscriptionResult);
            sendSubscriptionResponse(connection, subscriptionResponse,
                1209, contextId, isPartial);

            d_lock.AcquireWriterLock(Timeout.Infinite);

            bool replaySuccess = false;
            try {

                // Only the first subscriber of a topic raises TopicSubscribed. TopicActivated is
                // also raised if the topic is already allocated. Later subscribers raise no status
                // event.
                if (!d_activeSubscriptionsPerTopic.ContainsKey(topicId)) {

                    // This is the first subscription for this topic. Generate the
                    // TopicStatus event.
                    List<MessageImpl> adminMsgs = new List<MessageImpl>();

                    // An unallocated topic has no id yet, so the status message carries null
                    // instead of topicId.
                    MessageImpl msg1 = AdminEventsUtil.createTopicStatusMessage(
                            getAdminSchema(),
                            TOPIC_SUBSCRIBED,
                            new CorrelationID(),
                            topic.isAllocated() ? (long?)topicId : null,
                            topicUts);
                    adminMsgs.Add(msg1);

                    if (topic.isAllocated()) {
                        topic.setActive(true);
                        MessageImpl msg2 = AdminEventsUtil.createTopicStatusMessage(
                                getAdminSchema(),
                                TOPIC_ACTIVATED, new CorrelationID(),
                                topicId, topicUts);
                        adminMsgs.Add(msg2);
                    }

                    Event statusEvent = EventFactory.createSimpleEvent(
                            Event.EventType.TOPIC_STATUS, adminMsgs);
                    d_eventPublisher.publishEvent(statusEvent);
                }

                // The replay starts from the tick after the last one the subscriber saw. For
                // example, a lastKnowSeqNo of 41 replays from 42. The replay runs while the writer
                // lock is held, so no live publish, which needs the reader lock, can interleave
                // with it.
                replaySuccess = findAndReplayFromTickBufferCache(topic,
                        lastKnowSeqNo + 1, connection);

                d_logger.verbose(string.Format("Adding connection context {0} for topic {1}",
                     connection, topic.uts()));
                // connectionUp normally creates this entry already. It is created here too, so a
                // request that arrives without a prior connectionUp is still tracked.
                if (!d_activeTopicsPerConnection.ContainsKey(connection)) {
                    d_activeTopicsPerConnection[connection] = new Dictionary<long, int>();
                }
                d_activeTopicsPerConnection[connection][topicId] = 0;

                if (!d_activeSubscriptionsPerTopic.ContainsKey(topicId)) {
                    d_activeSubscriptionsPerTopic[topicId] = new Dictionary<ConnectionContext, int>();
                }
                d_activeSubscriptionsPerTopic[topicId][connection] = 0;
            }
            finally {
                d_lock.ReleaseWriterLock();
            }

            // When the cache cannot cover the gap, the topic's sequence is raised to the
            // subscriber's last known value. A recap is requested only when the service's
            // publisher supports recaps and the topic is allocated. This happens outside the lock,
            // because requestUserRecap takes the writer lock itself.
            if (!replaySuccess) {

                // Providing the requested sequence number since we do not have
                // matching info in the tick buffer cache
                topic.increaseSequenceNumber(lastKnowSeqNo);

                if (((ServiceImpl)topic.Service).publisherSupportsRecap() && topic.isAllocated()) {
                    // Submit a recap request for this (topic, connection)
                    requestUserRecap(topic, connection, false);
                }
            }
        }

        /// <summary>
        /// Decodes a BER SubscriptionRequest. A payload that fails to decode is logged and dropped
        /// with no response. The prolog's context id is echoed back in every response.
        /// </summary>
        public void handleSubscriptionRequest(MessageProlog prolog, ByteBuffer payload,
                ConnectionContext connection) {

            SubscriptionRequest request = new SubscriptionRequest();
            ByteBufferInputStream inStream = new ByteBufferInputStream(payload);
            try {
                BerDecoderUtil.decode(inStream, request);
            }
            catch (IOException e) {
                d_logger.log(TraceLevel.Warning, "Subscription request decoding failed", e);
                return;
            }

            if (Logger.isLoggable(TraceLevel.Info)) {
                d_logger.log(TraceLevel.Info, connection + " --> SubscriptionRequest = "
                        + PlainTextEncoderUtil.encodeToString(request));
            }
            long contextId = prolog.contextIdAsLong();
            onSubscriptionRequest(request, connection, contextId);
        }

        private void onSubscriptionRequest(SubscriptionRequest request,
                ConnectionContext connectionContext, long contextId) {

            ArrayList topics = request.topicStringList();
            // Each topic string must be paired with one SourceIdAndSequenceNumber entry. On a
            // count mismatch the whole request is dropped and no response is sent.
            if (topics.Count != request.contextList().Count) {
                d_logger.warning("Ignoring invalid subscription request.");
                return;
            }

            // Every response except the one for the last topic is flagged partial, so the platform
            // knows when the batch is complete. A request with one topic gets a single non-partial
            // response.
            bool isPartial = true;
            for (int i = 0; i < topics.Count; i++) {
                if (i == topics.Count - 1) {
                    isPartial = false;
                }

                int sequenceNumber = ((SourceIdAndSequenceNumber)request.contextList()[i]).sequenceNumber();

                String subscribedTopic = TopicStringUtil.normalizeTopicString((String)topics[i]);
                String serviceName = TopicStringUtil.getServiceName(subscribedTopic);
                // If the service is not yet registered, the topic is parked and processed on
                // registration. Responses for deferred topics can therefore arrive out of request
                // order.
                if (serviceName != null &&
                        d_deferredRequestManager.getService(serviceName) == null) {

                    // process the request when the service is registered
                    ServiceName sn = new ServiceName(serviceName);
                    DeferredRequestManager_Types.DeferredRequestJob job =
                            new ProcessSingleSubscriptionRequestJob(this,
                            subscribedTopic, (String)topics[i], sequenceNumber,
                            connectionContext, contextId, isPartial);
                    d_deferredRequestManager.executeOnRegistration(job, sn,
                            connectionContext);
                    continue;
                }
                processSingleSubscriptionRequest(subscribedTopic, (String)topics[i],
                        sequenceNumber, connectionContext, contextId, isPartial);
            }
        }

        /// <summary>
        /// Captures one subscription item so it can be replayed once its service registers. The
        /// original, non-normalized topic string is kept so the response echoes what the client
        /// sent.
        /// </summary>
        private class ProcessSingleSubscriptionRequestJob
                : DeferredRequestManager_Types.DeferredRequestJob
        {
            public ProcessSingleSubscriptionRequestJob(SubscriberManager enclosingInstance,
                string subscribedTopic, string requestUtsFinal, int requestedSequenceNumber,
                ConnectionContext connectionContext, long contextId, bool isPartial) {
                d_enclosingInstance = enclosingInstance;
                d_subscribedTopic = subscribedTopic;
                d_requestUtsFinal = requestUtsFinal;
                d_requestedSequenceNumber = requestedSequenceNumber;
                d_connectionContext = connectionContext;
                d_contextId = contextId;
                d_isPartial = isPartial;
            }

            private SubscriberManager d_enclosingInstance;
            private string d_subscribedTopic;
            private string d_requestUtsFinal;
            private int d_requestedSequenceNumber;
            private ConnectionContext d_connectionContext;
            private long d_contextId;
            private bool d_isPartial;
            
            public void execute() {
                d_enclosingInstance.processSingleSubscriptionRequest(d_subscribedTopic, d_requestUtsFinal,
                        d_requestedSequenceNumber, d_connectionContext, d_contextId, d_isPartial);
            }

            public override string ToString() {
                return "Subscription Request for topic \"" + d_subscribedTopic + "\"";
            }
        }
        /// <summary>
        /// Resolves the normalized topic and routes it. A topic with no service produces an
        /// INVALID_UTS error response. A topic-announcement topic goes to the control path.
        /// Anything else is treated as a normal data topic.
        /// </summary>
        private void processSingleSubscriptionRequest(string subscribedTopic,
                string requestUts, int sequenceNumber, ConnectionContext connectionContext,
                long contextId, bool isPartial) {

            // Find a local or an allocatable topic entry for the normalized uts
            TopicImpl topic = d_topicRegistry.findOrAdd(subscribedTopic);

            if (topic == null) {
                d_logger.log(TraceLevel.Info, string.Format(
                        "Error creating TopicImpl for topic: {0}", subscribedTopic));

                // Create a Subscription Response containing an error result.
                SubscriptionResponse response = new SubscriptionResponse();
                SubscriptionResult res = new SubscriptionResult();
                res.setTopicString(requestUts);
                res.resultCode().setResult(Result.INVALID_UTS);
                res.resultCode().setResultText(
                        "Cannot find the corresponding registered service");

                response.subscriptionResult().Add(res);
                sendSubscriptionResponse(connectionContext, response,
                    1209, contextId, isPartial);

                return;
            }

            if (topic.isTopicAnnouncementTopic()) {
                handleControlTopicSubscription((ServiceImpl)topic.Service, topic, subscribedTopic,
                        requestUts, connectionContext, contextId, isPartial);
                return;
            }

            handleTopicSubscription(topic, subscribedTopic,
                    requestUts, connectionContext, sequenceNumber,
                    contextId, isPartial);
        }

        /// <summary>
        /// Subscribes a connection to a service's control topic. The subscriber first gets a
        /// success response, then one AvailableTopicList event listing every topic created so far
        /// for that service.
        /// </summary>
        private void handleControlTopicSubscription(ServiceImpl service, TopicImpl controlTopic,
                string topicString, string requestUts, ConnectionContext connectionContext,
                long contextId, bool isPartial) {

            d_logger.verbose(String.Format(
                    "Handling ControlTopic subscription request on topic {0} over "
                    + "connection {1}", topicString, connectionContext));

            d_lock.AcquireWriterLock(Timeout.Infinite);

            try {

                ServiceSubscriptionContext context = getOrAddServiceContext_unlock(service);
                // The last control topic subscribed to for a service is the one whose id and
                // sequence are used for later TopicAvailable notices.
                context.d_controlTopic = controlTopic;

                long topicId = controlTopic.topicId();
                // The control topic is recorded per connection, so connectionDown and unsubscribe
                // can remove it. It is deliberately not added to d_activeSubscriptionsPerTopic, so
                // publish never fans data out on it.
                if (d_activeTopicsPerConnection.ContainsKey(connectionContext)) {

                    d_activeTopicsPerConnection[connectionContext][topicId] = 0;
                } else {

                    Dictionary<long, int> activeTopicContexts = new Dictionary<long, int>();
                    activeTopicContexts[topicId] = 0;
                    d_activeTopicsPerConnection[connectionContext] = activeTopicContexts;
                }

                // Send the AvailableTopicList event to the subscriber
                SubscriptionResponse response = new SubscriptionResponse();
                SubscriptionResult result = new SubscriptionResult();
                result.setSubscriptionStreamId(topicId);
                result.setSubscriptionHandle(topicId);
                result.setTopicString(requestUts);
                result.resultCode().setResult(Result.SUCCESS);
                response.subscriptionResult().Add(result);

                sendSubscriptionResponse(connectionContext, response,
                    1209, contextId, isPartial);

                AvailableTopicListEvent evt = new AvailableTopicListEvent();

                Dictionary<TopicImpl, int> createdTopics = context.d_createdTopics;
                foreach (TopicImpl topicImpl in createdTopics.Keys) {
                    TopicEventEntry topicEntry = new TopicEventEntry();
                    String tempTopic = TopicStringUtil.extractTopicFromUts(topicImpl.resolvedUts());
                    topicEntry.setTopic(tempTopic);
                    evt.list().Add(topicEntry);
                }

                try {

                    // Publish the AvailableTopicListEvent back to the Subscriber
                    SubscriptionDataMsgFormatter recapMF = new SubscriptionDataMsgFormatter();
                    SubscriptionDataEvent.SubscriptionDataEventHeaderExtended2 recapEvent2 =
                        new SubscriptionDataEvent.SubscriptionDataEventHeaderExtended2(DEFAULT_EXTENDED2FLAG);
                    // The control topic keeps its own sequence, advanced by one for each
                    // availability event sent on it.
                    recapEvent2.setSequenceNumber(controlTopic.incrementSequenceNumber(1));
                    // A 64-bit topic id is split into two 32-bit halves, source id and stream id.
                    // For example, 0x0000000500000007 becomes 5 and 7.
                    recapMF.appendEvent((int)(topicId >> 32),
                            (int)(topicId & 0xffffffffL), 0,
                            10002, recapEvent2, evt);

                    int messageSize = recapMF.getMessageSize();
                    ByteBuffer[] bufferArray = recapMF.data();
                    // The connection is registered as a service subscriber only if the initial
                    // list was sent. Otherwise it will not receive later TopicAvailable notices.
                    if (!sendMessageToOne(connectionContext, (short)1213,
                            messageSize, bufferArray)) {
                        return;
                    }
                    context.d_serviceSubscribers[connectionContext] = 0;
                } catch (IOException e) {
                    d_logger.log(TraceLevel.Error, "Error in add schema based event.", e);
                }
            }
            finally {
                d_lock.ReleaseWriterLock();
            }
        }

        public void handleUnsubscriptionRequest(MessageProlog prolog, ByteBuffer payload,
                ConnectionContext connection)
        {
            UnsubscriptionRequest request = new UnsubscriptionRequest();
            ByteBufferInputStream inStream = new ByteBufferInputStream(payload);
            try {
                BerDecoderUtil.decode(inStream, request);
            }
            catch (IOException e) {
                d_logger.log(TraceLevel.Warning, "Unsubscribe request decoding failed.", e);
                return;
            }

            if (Logger.isLoggable(TraceLevel.Info)) {
                d_logger.info(connection + " --> UnsubscriptionRequest = "
                        + PlainTextEncoderUtil.encodeToString(request));
            }
            long contextId = prolog.contextIdAsLong();
            onUnsubscriptionRequest(request, connection, contextId);
        }

        /// <summary>
        /// Handles are processed one at a time, each under its own lock acquisition, and each gets
        /// its own response. Only the last response is non-partial.
        /// </summary>
        private void onUnsubscriptionRequest(UnsubscriptionRequest request,
                ConnectionContext connection, long contextId) {

            List<long> subscriptionHandles = request.subscriptionHandle();

            bool isPartial = true;
            for (int i = 0; i < subscriptionHandles.Count; i++) {
                int statusCode = -1;
                if (i == subscriptionHandles.Count - 1) {
                    isPartial = false;
                }

                d_lock.AcquireWriterLock(Timeout.Infinite);

                try {

                    long topicId = (long)subscriptionHandles[i];
                    // For a connection that is not tracked, the loop stops here with no response
                    // for this handle or any later one.
                    if (!d_activeTopicsPerConnection.ContainsKey(connection)) {
                        d_logger.info(String.Format("Received UnsubscriptionRequest for topic id = {0} "
                               + "from unknown connection {1}",
                               topicId, connection));
                        break;
                    }

                    Dictionary<long, int> activeTopics = d_activeTopicsPerConnection[connection];
                    // The handle is removed from the connection's set first. The per-topic side
                    // may still report failure if no subscription was recorded there.
                    activeTopics.Remove(topicId);

                    statusCode = handleUnsubscriptionRequest_unlock(connection, topicId);
                } finally {
                    d_lock.ReleaseWriterLock();
                }

                UnsubscriptionResponse response = new UnsubscriptionResponse();
                UnsubscriptionResult result = new UnsubscriptionResult();
                result.setSubscriptionHandle(subscriptionHandles[i]);
                result.resultCode().setResult(
                        statusCode == 0 ? Result.SUCCESS : Result.INTERNAL_ERROR);

                response.unsubscriptionResult().Add(result);
                sendSubscriptionResponse(connection, response,
                    1211, contextId, isPartial);
            }
        }

        // Returns 0 upon successful unsubscription, -1 upon unsuccessful
        // unsubscription
        private int handleUnsubscriptionRequest_unlock(ConnectionContext ctx, long topicId) {

            TopicImpl topic = d_topicRegistry.find(topicId);

            if (topic == null) {
                this.getLogger().info(ctx + " --> Received UnsubscriptionRequest "
                        + "for unknown topic id = " + topicId);
                return -1;
            }

            Logger logger = getLogger();
            logger.verbose("Handling UnsubscriptionRequest on topic = " +
                    topic.uts() + ", topicId = " + topicId);

            if (!topic.isTopicAnnouncementTopic()) {
                Dictionary<ConnectionContext, int> subscribers = null;
                d_activeSubscriptionsPerTopic.TryGetValue(topicId, out subscribers);
                if (null == subscribers || !subscribers.Remove(ctx)) {
                    this.getLogger().error("Received UnsubscriptionRequest before "
                            + "SubscriptionRequest for topicId = " + topicId);
                    return -1;
                }

                // The last subscriber leaving raises TopicDeactivated, for allocated topics only,
                // followed by TopicUnsubscribed. This mirrors the subscribed and activated order
                // on the first subscribe.
                if (subscribers.Count == 0) {
                    d_activeSubscriptionsPerTopic.Remove(topicId);
                    List<MessageImpl> adminMsgs = new List<MessageImpl>();
                    if (topic.isAllocated()) {
                        topic.setActive(false);
                        MessageImpl msg1 = AdminEventsUtil.createTopicStatusMessage(
                                getAdminSchema(),
                                TOPIC_DEACTIVATED,
                                new CorrelationID(),
                                topicId,
                                topic.uts());
                        adminMsgs.Add(msg1);
                    }
                    MessageImpl msg2 = AdminEventsUtil.createTopicStatusMessage(
                            getAdminSchema(),
                            TOPIC_UNSUBSCRIBED,
                            new CorrelationID(),
                            topic.isAllocated() ? (long?)topicId : null,
                            topic.uts());
                    adminMsgs.Add(msg2);

                    Event statusEvent = EventFactory.createSimpleEvent(
                            Event.EventType.TOPIC_STATUS, adminMsgs);
                    d_eventPublisher.publishEvent(statusEvent);
                }

            }
            else {

                ServiceSubscriptionContext serviceContext = null;
                d_subscriptionContext.TryGetValue((ServiceImpl)topic.Service,
                        out serviceContext);
                if (serviceContext == null) {
                    this.getLogger().info(
                            "Received UnsubscriptionRequest before SubscriptionRequest "
                            + "for control topic = " + topic.resolvedUts());
                    return -1;
                }
                // Removing a connection that is not present is a no-op and still reports success.
                serviceContext.d_serviceSubscribers.Remove(ctx);

            }

            return 0;
        }

        public void handleResubscriptionRequest(MessageProlog prolog, ByteBuffer payload,
                ConnectionContext connection) {

            ResubscriptionRequest request = new ResubscriptionRequest();
            ByteBufferInputStream inStream = new ByteBufferInputStream(payload);
            try {
                BerDecoderUtil.decode(inStream, request);
            }
            catch (IOException e) {
                getLogger().log(TraceLevel.Warning, "Resubscribe request decoding failed.", e);
                return;
            }

            if (Logger.isLoggable(TraceLevel.Info)) {
                getLogger().info(connection + " --> ResubscriptionRequest = "
                        + PlainTextEncoderUtil.encodeToString(request));
            }
            long contextId = prolog.contextIdAsLong();
            onResubscriptionRequest(request, connection, contextId);
        }

        /// <summary>
        /// A resubscription only asks for a fresh recap. Subscription maps are untouched. Unknown
        /// topics, publishers without recap support, and control topics each get INTERNAL_ERROR.
        /// </summary>
        private void onResubscriptionRequest(ResubscriptionRequest request,
                ConnectionContext connection, long contextId) {

                ArrayList resubscriptionList = request.resubscriptionList();

                bool isPartial = true;
                for (int i = 0; i < resubscriptionList.Count; i++) {
                    if (i == resubscriptionList.Count - 1) {
                        isPartial = false;
                    }
                    Resubscription resubscriptionElem = (Resubscription)resubscriptionList[i];

                    string tempStr = resubscriptionElem.TopicString();
                    long topicId = resubscriptionElem.subscriptionHandle();

                    getLogger().verbose("Handling ResubscriptionRequest on topic " +
                            tempStr + " with TopicId " + topicId);

                    bool isErrorResult = true;
                    ResubscriptionResponse response = new ResubscriptionResponse();

                    ResubscriptionResult result = new ResubscriptionResult();
                    result.setTopicString(tempStr);

                    TopicImpl topic = d_topicRegistry.find(topicId);
                    if (topic == null) {
                        getLogger().info("Ignoring ResubscriptionRequest for unknown topicId = " +
                                topicId);
                    } else if (!((ServiceImpl)topic.Service).publisherSupportsRecap()) {
                        getLogger().info("Ignoring ResubscriptionRequest since " +
                                "publisherSupportsRecap is false.");
                    } else if (topic.isControlTopic()) {
                        getLogger().info("Ignoring ResubscriptionRequest for control topic.");
                    } else {
                        isErrorResult = false;
                        result.setSubscriptionStreamId(topicId);
                        result.setSubscriptionHandle(topicId);
                    }

                    if (isErrorResult) {
                        result.resultCode().setResult(
                                Result.INTERNAL_ERROR);
                    } else {
                        result.resultCode().setResult(
                                Result.SUCCESS);
                    }
                    response.resubscriptionResult().Add(result);
                    sendSubscriptionResponse(connection, response,
                        1217, contextId, isPartial);

                    // The recap is marked solicited, so its tick keeps the publisher's event id
                    // and is not rewritten to the forced-recap type.
                    if (!isErrorResult && topic.isAllocated()) {
                        requestUserRecap(topic, connection, true);
                    }
                }
        }

        /// <summary>
        /// Returns one formatter per connection, so every tick for that connection in a publish
        /// call is batched into a single message.
        /// </summary>
        public SubscriptionDataMsgFormatter getOrCreateFormatter(
                Dictionary<ConnectionContext, SubscriptionDataMsgFormatter> map,
                ConnectionContext ctx) {

            SubscriptionDataMsgFormatter subscriptionDataMsgFormatter = null;
            if (!map.TryGetValue(ctx, out subscriptionDataMsgFormatter)) {
                subscriptionDataMsgFormatter = new SubscriptionDataMsgFormatter();
                map[ctx] = subscriptionDataMsgFormatter;
            }

            return subscriptionDataMsgFormatter;
        }

        /// <summary>
        /// Formats each tick of a publish event and sends one batched message per connection. Recap
        /// ticks go only to the connection that requested them. Other ticks are cached and fanned
        /// out to every active subscriber.
        /// </summary>
        public void publish(PublishEventImpl pevent) {

            if (Logger.isLoggable(TraceLevel.Verbose)) {
                getLogger().log(TraceLevel.Verbose, "Recieved event for publish with " +
                        "num Messages = " + pevent.Messages().Count);
            }

            List<RecapContext> recapContexts = new List<RecapContext>();
            if (pevent.hasSolicitedRecapMessage()) {
                // This runs before d_lock is taken. If a recap correlation id is unknown it
                // throws, and nothing in the event is sent.
                processRecapMessages(recapContexts, pevent);
            }

            List<ProviderEventImpl.TopicMessage> eventMessages =
                     pevent.Messages();

            // This list will be re-useable for all non-recap messages
            TickBufferCache.TopicAndSeqNoList topics = new TickBufferCache.TopicAndSeqNoList();

            Dictionary<ConnectionContext, SubscriptionDataMsgFormatter> allMaps = new Dictionary<ConnectionContext, SubscriptionDataMsgFormatter>();

            d_lock.AcquireReaderLock(Timeout.Infinite);
            
            int recapContextIndex = 0;
            const short subscriptionDataMessageType = 1213;
            try {

                // Holding the cache monitor across the loop keeps cached entries in the same order
                // as the sequence numbers assigned here.
                lock (d_tickBufferCache) {
                    foreach (ProviderEventImpl.TopicMessage eventMsg in eventMessages) {

                        TopicImpl topic = eventMsg.topic();

                        long topicId = topic.topicId();
                        int sequenceNumber = 0;
                        // With a global sequence number, the tick must carry its own sequence
                        // number. Otherwise the topic's counter is advanced here.
                        if (topic.sequenceNumberState() == TopicImpl.SequenceNumberState.GLOBAL_SEQUENCE_NUMBER) {
                            int? sequenceValue = eventMsg.sequenceNumber();
                            sequenceNumber = (int)sequenceValue;
                        }
                        else {

                            // If a EventMessage with correlation ID is submitted
                            // to a topic, we don't want to trigger its sequence
                            // number to increment.
                            sequenceNumber = topic.incrementSequenceNumber(
                                    (eventMsg.correlationID() != null) ? 0 : 1);
                        }

                        int eventId = eventMsg.eventId();
                        ElementImpl field = eventMsg.field();

                        getLogger().verbose("Recieved Tick. Topic = " + topic.uts() +
                                " Sequence number = " + sequenceNumber +
                                " PublisheEventId = " + eventId);

                        const int eventTime = 0;
                        EventFormatterVisitor eventFormatterVisitor = new EventFormatterVisitor(
                                (int)(topicId >> 32), (int)(topicId & 0xffffffff), eventTime,
                                eventId, sequenceNumber, field, d_logger);

                        // Recap ticks are matched to recapContexts by position, in the same order
                        // processRecapMessages collected them. The nth 9999 tick uses the nth
                        // context.
                        if (eventId == 9999)
                        {
                            // process recap ticks at the end

                            RecapContext recapContext = recapContexts[recapContextIndex];
                            recapContextIndex++;

                            if (!recapContext.d_isSolicitedRecap)
                            {
                                // Force the event id to the forced recap type as it is an unsolicited recap
                                eventId = TickTypes.FORCED_RECAP_TICK_TYPE;
                                eventFormatterVisitor.setEventId(eventId);
                            }

                            try
                            {
                                SubscriptionDataMsgFormatter sdmf = getOrCreateFormatter(
                                        allMaps, recapContext.d_requestingContext);
                                eventFormatterVisitor.visit(sdmf);
                            }
                            catch (IOException e)
                            {
                                getLogger().log(TraceLevel.Warning,
                                        "Error formatting recap event", e);
                            }
                        }
                        else {

                            // A single list is reused. It holds only the current tick's topic id
                            // and sequence number when the tick is cached.
                            topics.reset();
                            topics.add(topicId, sequenceNumber);

                            try {
                                // A separate formatter holds just this tick. The cached payload
                                // must not contain other connections' batched events.
                                SubscriptionDataMsgFormatter sdmf = new SubscriptionDataMsgFormatter();
                                eventFormatterVisitor.visit(sdmf);
                                int bufferSize = sdmf.getMessageSize();
                                ByteBuffer[] byteBuffers = sdmf.data();

                                // Ticks are cached even when nobody is subscribed, so a later
                                // subscriber can replay them.
                                d_tickBufferCache.addLocked(topics, subscriptionDataMessageType,
                                        bufferSize, byteBuffers);

                                Dictionary<ConnectionContext, int> activeSubscriptions = null;
                                if (!d_activeSubscriptionsPerTopic.TryGetValue(topicId, out activeSubscriptions))
                                {
                                    getLogger().verbose("Publishing data on unsubscribed topic uts = "
                                          + topic.uts() + " topicId = " + topicId);
                                    continue;
                                }

                                foreach (ConnectionContext ctx in activeSubscriptions.Keys)
                                {
                                    SubscriptionDataMsgFormatter subscriptionDataMessageFormatter =
                                            getOrCreateFormatter(allMaps, ctx);
                                    eventFormatterVisitor.visit(subscriptionDataMessageFormatter);
                                }
                            } catch (IOException e) {
                                getLogger().log(TraceLevel.Warning,
                                        "Error formatting non-recap event", e);
                            }
                        }
                    }
                }

            } finally {
                d_lock.ReleaseReaderLock();
            }

            // When every tick went to unsubscribed topics, nothing is sent.
            if (allMaps.Count == 0) {

                getLogger().verbose("Recieved event with "
                        + pevent.Messages().Count + " ticks. Sent 0 ticks on the wire.");
                return;
            }

            foreach (ConnectionContext ctx in allMaps.Keys) {
                SubscriptionDataMsgFormatter subscriptionDataMessageFormatter =
                         allMaps[ctx];

                getLogger().info(ctx + " <-- publishing " +
                        subscriptionDataMessageFormatter.numEvents() + " events out of " +
                        eventMessages.Count);
                try {
                    // A send failure for one connection does not stop delivery to the others.
                    sendMessageToOne(ctx, subscriptionDataMessageType,
                            subscriptionDataMessageFormatter.getMessageSize(),
                            subscriptionDataMessageFormatter.data());
                } catch (IOException e) {
                    getLogger().log(TraceLevel.Warning, "Error getting eventformatter data", e);
                }
            }
        }

        /// <summary>
        /// Contributor service topics are activated immediately and bypass subscription tracking.
        /// Other topics are registered with their service and activated only if someone is already
        /// subscribed.
        /// </summary>
        public void onTopicCreated(TopicImpl topicImpl) {
            bool isSubscribedTopic = false;
            ServiceImpl service = (ServiceImpl)topicImpl.Service;

            if (service.isContributor()) {
                topicImpl.setActive(true);
                MessageImpl msg2 = AdminEventsUtil.createTopicStatusMessage(
                        getAdminSchema(),
                        TOPIC_ACTIVATED, new CorrelationID(),
                        topicImpl.topicId(), topicImpl.uts());
                Event evt = EventFactory.createSimpleEvent(
                        Event.EventType.TOPIC_STATUS, msg2);
                d_eventPublisher.publishEvent(evt);
                return;
            }

            d_lock.AcquireWriterLock(Timeout.Infinite);
            ServiceSubscriptionContext serviceSubsContext;
            try {
                if (d_activeSubscriptionsPerTopic.ContainsKey(topicImpl.topicId())) {

                    isSubscribedTopic = true;
                }

                serviceSubsContext = getOrAddServiceContext_unlock(service);

                serviceSubsContext.d_createdTopics[topicImpl] = 0;
                topicImpl.setActive(isSubscribedTopic);
                MessageImpl msg1 = AdminEventsUtil.createTopicStatusMessage(
                        getAdminSchema(),
                        isSubscribedTopic ? TOPIC_ACTIVATED : TOPIC_DEACTIVATED,
                        new CorrelationID(), topicImpl.topicId(),
                        topicImpl.uts());
                Event evt = EventFactory.createSimpleEvent(
                        Event.EventType.TOPIC_STATUS, msg1);
                d_eventPublisher.publishEvent(evt);

                // Subscribers who arrived before the topic was allocated received no recap then.
                // Each one is given an unsolicited recap now.
                if (isSubscribedTopic && ((ServiceImpl)topicImpl.Service).publisherSupportsRecap()) {
                    Dictionary<ConnectionContext, int> activeSubscriptions =
                            d_activeSubscriptionsPerTopic[topicImpl.topicId()];

                    foreach (ConnectionContext ctx in activeSubscriptions.Keys) {
                        requestUserRecap(topicImpl, ctx, false);
                    }
                }
            } finally {
                d_lock.ReleaseWriterLock();
            }

            // Publish the event to inform pre-existing
            // subscribers there is new topic available on this service.
            Dictionary<ConnectionContext, int> serviceSubscribers =
                 serviceSubsContext.d_serviceSubscribers;
            TopicImpl controlTopic = serviceSubsContext.d_controlTopic;
            // The availability notice is sent only after a control topic has been subscribed and
            // at least one connection is listening on it.
            if (controlTopic == null || serviceSubscribers.Count == 0) {
                this.getLogger().verbose(
                        "No active subscribers for control topic of topic  = " +
                        topicImpl.uts());
                return;
            }

            Logger logger = getLogger();
            logger.info("Notifying topic availability to "
                    + serviceSubscribers.Count
                    + " platforms subscribed to " + controlTopic.uts());

            string utsIsolated = TopicStringUtil.extractTopicFromUts(topicImpl.resolvedUts());
            TopicAvailableEvent evt2 = new TopicAvailableEvent();
            TopicEventEntry eventEntry = new TopicEventEntry();
            eventEntry.setTopic(utsIsolated);
            evt2.list().Add(eventEntry);

            try {
                SubscriptionDataMsgFormatter recapMF = new SubscriptionDataMsgFormatter();
                SubscriptionDataEvent.SubscriptionDataEventHeaderExtended2 recapEvent2 =
                    new SubscriptionDataEvent.SubscriptionDataEventHeaderExtended2(DEFAULT_EXTENDED2FLAG);
                recapEvent2.setSequenceNumber(controlTopic.incrementSequenceNumber(1));

                long topicId = controlTopic.topicId();
                recapMF.appendEvent((int)(topicId >> 32),
                        (int)(topicId & 0xffffffffL), 0,
                        10002, recapEvent2,
                        evt2);
                sendMessageToMany(serviceSubscribers,
                        1213, recapMF.data());
            } catch (IOException e) {
                getLogger().log(TraceLevel.Warning,
                        "Error in formatting TopicAvailable message", e);
            }
        }

        /// <summary>
        /// The context is registered before the TopicRecap status event is published. That way, a
        /// recap published in response to the event finds its correlation id.
        /// </summary>
        private void requestUserRecap(TopicImpl topic, ConnectionContext ctx,
                bool isSolicited) {

            CorrelationID cid = new CorrelationID();
            getLogger().info("Requesting user recap for topic = " + topic.uts()
                    + " using cid = " + cid);
            RecapContext recapContext = new RecapContext(topic, isSolicited, ctx);

            d_lock.AcquireWriterLock(Timeout.Infinite);
            try {
                d_pendingRecapRequests[cid] = recapContext;
            }
            finally {
                d_lock.ReleaseWriterLock();
            }
            List<MessageImpl> adminMsgs = new List<MessageImpl>();

            MessageImpl msg = AdminEventsUtil.createTopicStatusMessage(
                    getAdminSchema(),
                    TOPIC_RECAP,
                    cid,
                    topic.topicId(),
                    topic.uts());

            adminMsgs.Add(msg);
            Event statusEvent = EventFactory.createSimpleEvent(
                    Event.EventType.TOPIC_STATUS, adminMsgs);
            d_eventPublisher.publishEvent(statusEvent);
        }

        public void connectionUp(ConnectionContext ctx)  {

            getLogger().log(TraceLevel.Info, ctx.ToString() + " --> ConnectionUp");

            d_lock.AcquireWriterLock(Timeout.Infinite);
            try {
                // Replaces any existing entry, so a reconnect with the same context starts with no
                // tracked topics.
                d_activeTopicsPerConnection[ctx] = new Dictionary<long, int>();
            } finally {
                d_lock.ReleaseWriterLock();
            }
        }

        public void connectionDown(ConnectionContext ctx) {

            getLogger().log(TraceLevel.Info, ctx.ToString() + " --> ConnectionDown");

            d_lock.AcquireWriterLock(Timeout.Infinite);
            try {
                // Every topic still held by the dropped connection is unsubscribed as if
                // requested, so the status events for a last subscriber are still raised.
                if (!d_activeTopicsPerConnection.ContainsKey(ctx)) {
                    getLogger().log(TraceLevel.Info, "No subscriptions found over connection " + ctx);
                    return;
                }

                Dictionary<long, int> activeTopicsPerConnection = d_activeTopicsPerConnection[ctx];
                foreach (long topicId in activeTopicsPerConnection.Keys) {
                    if (Logger.isLoggable(TraceLevel.Info)) {
                        getLogger().log(TraceLevel.Info, String.Format(
                                "{0} --> generated Unsubscribe request for topic id = {1}",
                                ctx, topicId));
                    }
                     handleUnsubscriptionRequest_unlock(ctx, topicId);
                }
                d_activeTopicsPerConnection.Remove(ctx);
            } finally {
                d_lock.ReleaseWriterLock();
            }
        }

        public int numSubscribedUserTopics() {
            d_lock.AcquireReaderLock(Timeout.Infinite);
            try {
                return d_activeSubscriptionsPerTopic.Count;
            }
            finally {
                d_lock.ReleaseReaderLock();
            }
        }

        public int numSubscriberConnections() {
            d_lock.AcquireReaderLock(Timeout.Infinite);
            try {
                return d_activeTopicsPerConnection.Count;
            }
            finally {
                d_lock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// The connection must be tracked. A context without an entry makes the dictionary lookup
        /// throw.
        /// </summary>
        public int numActiveTopicsPerConnection(ConnectionContext ctx) {
            d_lock.AcquireReaderLock(Timeout.Infinite);
            try {
                Dictionary<long, int> activeSubscriptions = d_activeTopicsPerConnection[ctx];
                return activeSubscriptions.Count;
            }
            finally {
                d_lock.ReleaseReaderLock();
            }
        }

        public int numCreatedTopics(ServiceImpl service) {
            d_lock.AcquireReaderLock(Timeout.Infinite);
            try {
                if (!d_subscriptionContext.ContainsKey(service)) {
                    return 0;
                }
                ServiceSubscriptionContext serviceSubscriptionContext =
                        d_subscriptionContext[service];
                return serviceSubscriptionContext.d_createdTopics.Count;
            }
            finally {
                d_lock.ReleaseReaderLock();
            }
        }

        public bool hasTopicSubscriptionOverConnection(ConnectionContext ctx, long topicId) {
            d_lock.AcquireReaderLock(Timeout.Infinite);
            try {

                if (!d_activeTopicsPerConnection.ContainsKey(ctx)) {
                    return false;
                }
                Dictionary<long, int> activeSubscriptions = null;
                d_activeTopicsPerConnection.TryGetValue(ctx, out activeSubscriptions);
                return activeSubscriptions.ContainsKey(topicId);
            }
            finally {
                d_lock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Used to check that a recap with correlation id cid is still pending for this topic and
        /// this connection. It takes d_lock, then d_lockRecapRequests.
        /// </summary>
        public bool hasPendingRecap(CorrelationID cid, long topicId, ConnectionContext ctx) {

            d_lock.AcquireReaderLock(Timeout.Infinite);
            try {
                lock(d_lockRecapRequests) {
                    if (!d_pendingRecapRequests.ContainsKey(cid)) {
                        return false;
                    }
                    RecapContext rc = d_pendingRecapRequests[cid];
                    if (rc.d_topicImpl.topicId().Equals(topicId)
                            && rc.d_requestingContext.Equals(ctx)) {
                        return true;
                    }
                    return false;
                }
            }
            finally {
                d_lock.ReleaseReaderLock();
            }
        }

        private void sendSubscriptionResponse(ConnectionContext connection,
                EncodeableSequence response, short messageType, long contextId,
                bool isPartialResponse) {

            if (Logger.isLoggable(TraceLevel.Info)) {
                getLogger().info(connection + " <-- "
                        + PlainTextEncoderUtil.encodeToString(response));
            }

            ByteBufferOutputStream outStream = new ByteBufferOutputStream();
            try {
                BerEncoderUtil.encode(outStream, response);
            } catch (IOException) {
                getLogger().log(TraceLevel.Error,
                        "Error encoding SubscriptionResponse");
                return;
            }

            int messageSize = outStream.size();
            ByteBuffer[] bufferArray = outStream.reset();
            MessageProlog prolog = new MessageProlog();
            prolog.setMessageType(messageType);
            prolog.setPayloadEncoding(Encoding.BER);
            prolog.setPayloadNumBytes(messageSize);
            // A zero context id is treated as absent and left out of the prolog.
            if (contextId != 0) {
                prolog.setContextId(contextId);
            }
            if (isPartialResponse) {
                // The partial flag is set to 1 only when the response is partial. Otherwise the
                // prolog flags keep their default.
                prolog.setFlags(isPartialResponse ? 1 : 0);
            }

            try {
                d_platformProxy.sendMessage(prolog, bufferArray, connection);
            } catch (IOException e) {
                getLogger().log(TraceLevel.Error, "Error sending SubscriptionResponse", e);
            }
        }

        /// <summary>
        /// Replays cached ticks for a new subscriber, starting at seqNo. It returns false when the
        /// cache has nothing for that point. It also returns false when the oldest match starts
        /// after seqNo and a recap can fill the gap, for example requesting 42 when the cache
        /// starts at 45.
        /// </summary>
        private bool findAndReplayFromTickBufferCache(TopicImpl topic,
                int seqNo, ConnectionContext ctx) {

            TickBufferCache.PayloadHandleAndSeqNo payloadHandleAndSeqNo =
                    d_tickBufferCache.findWithSeqNo(topic.topicId(), seqNo,
                            null);

            TickBufferCache.PayloadInfo payload = payloadHandleAndSeqNo.payloadInfo();
            if (payload == null || !payloadHandleAndSeqNo.seqNo().HasValue) {
                getLogger().info("Failed to find requested cache info for topic: " +
                        topic.resolvedUts() + " seqNo: " + seqNo + " ctx: " + ctx);
                return false;
            }
            var topicSeq = (int) payloadHandleAndSeqNo.seqNo();

            if (topicSeq > seqNo && ((ServiceImpl)topic.Service).publisherSupportsRecap()) {
                getLogger().info("Found tickbuffercache entry sequence number: "
                        + topicSeq
                        + " is higher than requested sequence: " + seqNo);
                return false;
            }

            getLogger().verbose("Starting tick buffer cache replay from sequence number: " +
                    payload.getSeqNo() + " requested sequence: " + seqNo +
                    " found topic sequence number: " + topicSeq);

            d_tickBufferCache.iterateLocked(payload,
                new AnonymousIterationCallback(this, ctx));

            return true;
        }

        private MessageProlog createMessageProlog(short messageType, int payloadSize) {
            
            MessageProlog prolog = new MessageProlog();
            prolog.setMessageType(messageType);
            prolog.setPayloadEncoding(Encoding.STRUCT);
            prolog.setPayloadNumBytes(payloadSize);

            return prolog;
        }

        /// <summary>
        /// The payload size is the sum of each buffer's Limit, so each buffer must already be
        /// flipped or rewound with its limit at the end of its data.
        /// </summary>
        private bool sendMessageToOne(ConnectionContext connectionContext,
                    short messageType, ByteBuffer[] payload) {
            int payloadSize = 0;
            foreach (ByteBuffer buffer in payload) {
                payloadSize += buffer.Limit;
            }

            return sendMessageToOne(connectionContext, messageType, payloadSize, payload);
        }

        private bool sendMessageToOne(ConnectionContext connectionContext,
                    short messageType, int payloadSize, ByteBuffer[] payload) {

            MessageProlog prolog = createMessageProlog(messageType, payloadSize);

            try {
                d_platformProxy.sendMessage(prolog, payload, connectionContext);
            }
            catch (IOException e) {
                getLogger().log(TraceLevel.Error, "Failed to send event to one "
                        + "platform.", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A single prolog is built once and shared by every connection. A failure on one
        /// connection is logged and the rest still receive the message.
        /// </summary>
        private void sendMessageToMany(
                Dictionary<ConnectionContext, int> connections, short messageType,
                ByteBuffer[] payload) {

            int payloadSize = 0;
            foreach (ByteBuffer buffer in payload) {
                payloadSize += buffer.Limit;
            }

            MessageProlog prolog = createMessageProlog(messageType, payloadSize);

            foreach (ConnectionContext connCtx in connections.Keys) {
                try {
                    d_platformProxy.sendMessage(prolog, payload, connCtx);
                } catch (IOException e) {
                    getLogger().log(TraceLevel.Error, "Failed to send "
                            + "events to many platforms.", e);
                }
            }
        }

        // This function is invoked if the pevent has recap messages, each of these
        // messages is guaranteed to have its corresponding correlation id present
        // in the d_pendingRecapRequests map. We also rely on the fact that the order
        // is guaranteed, so one of these messages is a response received for each of the
        // pending RecapRequests.
        void processRecapMessages(List<RecapContext> recapContexts, PublishEventImpl pevent)
        {
            // Collects one RecapContext per recap message, in message order, and removes each from
            // the pending map. On the first unknown or mismatched correlation id, the removed
            // entries are restored and an exception is thrown. The pending map is then unchanged.
            recapContexts.Capacity = pevent.recapMessageIndex().Count;
            CorrelationID cid = null;
            lock(d_lockRecapRequests) {
                IList<int> recapMessageIndex = pevent.recapMessageIndex();
                List<ProviderEventImpl.TopicMessage> eventMessages = pevent.Messages();
                for (int i = 0; i < recapMessageIndex.Count; ++i) {
                    int index = recapMessageIndex[i];

                    ProviderEventImpl.TopicMessage eventMessage = eventMessages[index];
                    long topicId = eventMessage.topic().topicId();
                    if (d_pendingRecapRequests.ContainsKey(eventMessage.correlationID())) {
                        RecapContext recapContext = null;
                        d_pendingRecapRequests.TryGetValue(eventMessage.correlationID(),
                                out recapContext);
                        // A correlation id is only accepted for the same topic it was requested
                        // for.
                        if (recapContext.d_topicImpl.topicId() == topicId) {
                            recapContexts.Add(recapContext);
                            d_pendingRecapRequests.Remove(eventMessage.correlationID());
                            continue;
                        }
                    }

                    cid = eventMessage.correlationID();
                    getLogger().error("Invalid Correlation Id = " + cid +
                            " specified in recap message");
                    break;
                }

                // Entry i in recapContexts came from recapMessageIndex[i], so the restore loop can
                // pair them by position.
                if (recapMessageIndex.Count != recapContexts.Count) {
                    // Put the popped out correlation ids back in the
                    // d_pendingRecapRequests
                    for (int index = 0; index < recapContexts.Count; ++index) {
                        ProviderEventImpl.TopicMessage eventMessage =
                                eventMessages[recapMessageIndex[index]];
                        d_pendingRecapRequests[eventMessage.correlationID()] = recapContexts[index];
                    }

                    // Notify App to fix its Message Dispatcher error
                    throw new ArgumentException("Invalid Correlation Id = "
                                + cid + " specified in recap message");
                }
            }
        }

        /// <summary>
        /// Requires the caller to hold the writer lock. It creates the service's context on first
        /// use.
        /// </summary>
        private ServiceSubscriptionContext getOrAddServiceContext_unlock(ServiceImpl service) {

            if (!d_subscriptionContext.ContainsKey(service)) {
                ServiceSubscriptionContext serviceContext = new ServiceSubscriptionContext();
                d_subscriptionContext[service] = serviceContext;
                return serviceContext;
            }
            else {
                return d_subscriptionContext[service];
            }
        }

        protected SchemaImpl getAdminSchema() {
            return AdminEventsUtil.adminServiceDefinition().Schema();
        }

        private class ServiceSubscriptionContext {
            public ServiceSubscriptionContext() {
                d_createdTopics = new Dictionary<TopicImpl, int>();
                d_serviceSubscribers = new Dictionary<ConnectionContext, int>();
            }

            public Dictionary<TopicImpl, int> d_createdTopics;
            public Dictionary<ConnectionContext, int> d_serviceSubscribers;
            public TopicImpl d_controlTopic;
        };

        private class RecapContext {
            public RecapContext(TopicImpl topicImpl, bool isSolicitedRecap,
                ConnectionContext requestingContext) {
                d_topicImpl = topicImpl;
                d_isSolicitedRecap = isSolicitedRecap;
                d_requestingContext = requestingContext;
            }

            public TopicImpl d_topicImpl;
            public bool d_isSolicitedRecap;
            public ConnectionContext d_requestingContext;
        };

        /// <summary>
        /// Holds the header fields of one tick so the same tick can be appended to several
        /// formatters. Each append uses the same sequence number.
        /// </summary>
        private class EventFormatterVisitor {

            public EventFormatterVisitor(int sourceId, int streamId, int eventTime, int eventId,
                int sequenceNumber, ElementImpl field, Logger logger) {

                d_sourceId = sourceId;
                d_streamId = streamId;
                d_eventTime = eventTime;
                d_eventId = eventId;
                d_extended2 = new SubscriptionDataEvent.SubscriptionDataEventHeaderExtended2(DEFAULT_EXTENDED2FLAG);
                d_extended2.setSequenceNumber(sequenceNumber);
                d_field = field;
                d_logger = logger;
            }

            private int d_sourceId;
            private int d_streamId;
            private int d_eventTime;
            private int d_eventId;
            private SubscriptionDataEvent.SubscriptionDataEventHeaderExtended2 d_extended2;
            private ElementImpl d_field;
            private Logger d_logger;

            public void visit(SubscriptionDataMsgFormatter formatter) {
                try {
                    formatter.appendEvent(d_sourceId, d_streamId, d_eventTime, d_eventId,
                            d_extended2, d_field);
                }
                catch (IOException e) {
                    d_logger.log(TraceLevel.Warning,
                            "Error formatting publish event, SourceId: " +
                            d_sourceId + " EventId: " + d_eventId +
                            " SequenceNumber: " + d_extended2.getSequenceNumber());
                    throw e;
                }
            }

            /// <summary>
            /// Changes the event id for every later visit. Recap ticks call it before visiting, to
            /// switch to the forced-recap type.
            /// </summary>
            public void setEventId(int publishEventId) {
                d_eventId = publishEventId;
            }
        };

        private class AnonymousIterationCallback : TickBufferCache.IterationCallback {
            public AnonymousIterationCallback(SubscriberManager instance, ConnectionContext ctx) {
                d_instance = instance;
                d_ctx = ctx;
            }

            SubscriberManager d_instance;
            ConnectionContext d_ctx;

            /// <summary>
            /// Cached buffers were read by an earlier send, so they are rewound before each replay.
            /// Returning false from a failed send lets the cache iteration stop.
            /// </summary>
            public bool execute(int messageType, int payloadSize, ByteBuffer[] payload) {
                foreach( ByteBuffer buffer in payload ) {
                    buffer.rewind();
                }
                return d_instance.sendMessageToOne(d_ctx, (short)messageType, payload);
            }
        };
    }

}
