/*
 * Implements the provider side of a session: it decodes out-of-band platform messages into
 * subscription, activation, recap, resolve and service requests, turns them into admin events for
 * the application, and sends published data to the platform. Topic resolution and creation run
 * asynchronously through chained callbacks that gather per-topic results, write them back into the
 * shared TopicListImpl and publish status events; the blocking variants wait on semaphores that
 * those callbacks release. Published ticks are cached in a tick buffer under its lock, so that
 * after failover the cached payloads can be replayed before live publishing resumes. The
 * constructor builds and wires the managers before it registers the out-of-band handler.
 */
namespace Talrotrolp.Bravelor.impl {
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.impl.infr;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.util;

internal class ProviderSessionImpl : SessionImpl {
    #region Nested Classes
    /// <summary>
    /// Gathers one resolution result per list entry and acts only once the last one has arrived.
    /// Entries that need no creation get their status written back and are reported in a single
    /// RESOLUTION_STATUS event. Resolved entries that still lack a topic id are handed to the topic
    /// manager for creation, and the per-topic results of that step arrive later in a
    /// TopicCreateAfterResolutionCallback.
    /// </summary>
    internal sealed class TopicResolutionToCreationCallback :
       TopicResolutionCompletionCallback
    {
        /// <summary>
        /// Number of completions received so far. It is incremented with Interlocked, so each
        /// caller sees a distinct count and only the caller whose count equals the list size runs
        /// the final pass.
        /// </summary>
        private int d_countDone;
        /// <summary>
        /// Whether creation outcomes are reported as TOPIC_STATUS events and written into the
        /// entries as creation results. It follows the caller's createTopics flag alone.
        /// </summary>
        private bool d_reportTopicCreationResult;
        /// <summary>
        /// Whether resolved topics without an id are created at all. It is true when createTopics
        /// is true, and also in compat33x mode.
        /// </summary>
        private bool d_createTopics;
        /// <summary>
        /// Results in arrival order. Because an index here need not match an entry index, entries
        /// are matched back to the resolution list by correlation id.
        /// </summary>
        private List<TopicInfo> d_topicList = new List<TopicInfo>();
        private TopicListImpl d_resolutionList;
        private UserHandleImpl d_providerIdentity;
        private SchemaImpl d_adminSchema;
        private EventPublisher d_eventPublisher;
        private ServiceManager d_serviceManager;
        private TopicManager d_topicManager;
        private PlatformProxy d_platform;
        private TopicResolvedCallback d_callback;

        private static Logger s_logger = Logger.getLogger("TopicResolutionToCreationCallback");

        public TopicResolutionToCreationCallback(TopicListImpl resolutionList,
                                                        bool createTopics,
                                                        bool compat33x,
                                                        UserHandleImpl providerIdentity,
                                                        SchemaImpl adminSchema,
                                                        EventPublisher eventPublisher,
                                                        ServiceManager serviceManager,
                                                        TopicManager topicManager,
                                                        TopicResolvedCallback callback)
            : this( resolutionList, createTopics, compat33x, providerIdentity, 
                    adminSchema,eventPublisher, serviceManager, topicManager, 
                    null, callback ) {
        }

        public TopicResolutionToCreationCallback(TopicListImpl resolutionList,
                                                        bool createTopics,
                                                        bool compat33x,
                                                        UserHandleImpl providerIdentity,
                                                        SchemaImpl adminSchema,
                                                        EventPublisher  eventPublisher,
                                                        ServiceManager  serviceManager,
                                                        TopicManager    topicManager,
                                                        PlatformProxy   platform, 
                                                        TopicResolvedCallback callback) {

            // Example: createTopics=false with compat33x=true gives d_createTopics=true and
            // d_reportTopicCreationResult=false. Topics are then still created, but the outcome
            // shows up only as resolution status and no TOPIC_STATUS event is raised.
            d_reportTopicCreationResult = createTopics;
            d_createTopics = createTopics;
            if (!createTopics)
            {
                d_createTopics = compat33x;
            }
            d_resolutionList = resolutionList;
            d_providerIdentity = providerIdentity;
            d_adminSchema = adminSchema;
            d_eventPublisher = eventPublisher;
            d_serviceManager = serviceManager;
            d_topicManager = topicManager;
            d_platform = platform;
            d_callback = callback;
        }

        /// <summary>
        /// Called once per list entry as each topic's resolution finishes, possibly on different
        /// threads. Only the final call builds the events and starts creation.
        /// </summary>
        public void onResolutionCompletion(TopicInfo topic) {
            Trace.Assert(topic.status() != ResolutionStatus.UNRESOLVED);

            d_topicList.Add(topic);
            int count = System.Threading.Interlocked.Increment(ref d_countDone);

            // With a three-entry list, the first two calls return here after storing their result.
            // The third call sees count 3 and processes all three stored results at once.
            if (count != d_resolutionList.size())
            {
                return;
            }
            Trace.Assert(d_topicList.Count == d_resolutionList.size());
            List<TopicInfo> topicsForCreation = new List<TopicInfo>();
            List<MessageImpl> resolutionMessages = new List<MessageImpl>();
            List<MessageImpl> creationMessages = new List<MessageImpl>();

            for (int i = 0; i < d_topicList.Count; ++i)
            {
                TopicInfo topicInfo = d_topicList[i];
                // A topic is queued for creation only when creation is enabled, resolution
                // succeeded, and no topic id exists yet. A resolved topic that already has an id
                // takes the else branch and is reported as it stands.
                if (d_createTopics && topicInfo.status() ==
                                ResolutionStatus.RESOLVED &&
                                ! topicInfo.topicId().HasValue)
                {
                    // The service is looked up from the topic string's service part and attached
                    // to the TopicInfo, because the topic manager's creation step works from that
                    // service. The assertion expects the service to be known already by this
                    // point.
                    string serviceName = TopicStringUtil.getServiceName(
                                        topicInfo.uts());
                    ServiceImpl service =
                                d_serviceManager.getService(serviceName);
                    Trace.Assert(null != service);
                    topicInfo.setService(service);
                    topicsForCreation.Add(topicInfo);
                }
                else
                {
                    // The status starts as the resolution status's integer value, and the message
                    // starts as the one produced by resolution.
                    MessageImpl msg   = topicInfo.msg();
                    int      status   = (int)topicInfo.status();

                    if (d_reportTopicCreationResult)
                    {
                        // When creation results are reported, an unresolved topic with no id is
                        // recorded with status code 2 and a creation-failure message built for its
                        // correlation id and topic string. That message also goes into the
                        // TOPIC_STATUS batch.
                        if (!topicInfo.topicId().HasValue &&
                            topicInfo.status() !=
                                ResolutionStatus.RESOLVED)
                        {
                            status = 2;
                            msg = AdminEventsUtil.createTopicCreationFailureMessage(
                                        d_adminSchema,
                                        topicInfo.cid(),
                                        topicInfo.uts(),
                                        new DetailedResult(
                                                -1,
                                                "Create Topic Failure due to " +
                                                "Resolution Failure ",
                                                s_source,
                                                "UNCLASSIFIED",
                                                null));
                            creationMessages.Add(msg);
                        }
                    }
                    // Writes the chosen status and message into the resolution list entry that has
                    // the same correlation id as this result.
                    d_resolutionList.updateEntry(
                                    topicInfo.cid(),
                                    status,
                                    msg);
                    // The RESOLUTION_STATUS batch takes the TopicInfo's own message, not the
                    // creation-failure message that may have been stored in the entry just above.
                    resolutionMessages.Add(topicInfo.msg());

                    // The callback receives the entry's index in the resolution list, found
                    // through its correlation id. For topics queued for creation, this call
                    // happens later, in TopicCreateAfterResolutionCallback.
                    if (d_callback != null)
                    {
                        d_callback.onResolved(
                                d_resolutionList.getIndex(
                                                    topicInfo.cid()));
                    }
                }
            }
            // Each batch is published as one event, and only when it has at least one message.
            // Both are published before creation starts, so these topics are reported ahead of any
            // creation outcome.
            if (resolutionMessages.Count != 0)
            {
                EventImpl resEvent =
                    EventFactory.createSimpleEvent(
                            Event.EventType.RESOLUTION_STATUS,
                            resolutionMessages);
                d_eventPublisher.publishEvent(resEvent);
            }

            if (creationMessages.Count != 0)
            {
                EventImpl crEvent =
                    EventFactory.createSimpleEvent(
                            Event.EventType.TOPIC_STATUS,
                            creationMessages);
                d_eventPublisher.publishEvent(crEvent);
            }
            // With nothing to create, the work ends here; every entry has already received its
            // callback above.
            if (topicsForCreation.Count == 0){
                return;
            }

            // The list is built only when Info logging is enabled, to avoid the string work
            // otherwise.
            if (Logger.isLoggable(System.Diagnostics.TraceLevel.Info))
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.Append("Starting create Topics for");

                foreach (TopicInfo info in topicsForCreation)
                {
                    builder.Append(info.ToString()).Append(", ");
                }
                // topicsForCreation has at least one entry here, so a trailing ", " is always
                // present to strip.
                builder.Remove(builder.Length - 2, 2);
                
                ProviderSessionImpl.TopicResolutionToCreationCallback.s_logger.info(builder.ToString());
            }
            // A null platform proxy is treated like PROTOCOL_V2. Both branches wrap the same
            // creation list in a TopicCreateAfterResolutionCallback, so per-topic results flow
            // back through onCreateCompletion.
            if (d_platform == null ||
                d_platform.protocolMode()
                                    == PlatformProxy.ProtocolMode.PROTOCOL_V2)
            {
                d_topicManager.createTopics(topicsForCreation,
                                            d_providerIdentity,
                    new TopicCreateAfterResolutionCallback(
                                           d_resolutionList,
                                           topicsForCreation,
                                           d_reportTopicCreationResult,
                                           d_adminSchema,
                                           d_eventPublisher,
                                           d_callback));
            }
            else if (d_platform.protocolMode()
                            == PlatformProxy.ProtocolMode.PROTOCOL_V3)
            {
                // The V3 branch uses the overload that takes reportTopicStatus and passes false
                // explicitly.
                d_topicManager.createTopicsV3(topicsForCreation,
                                              d_providerIdentity,
                    new TopicCreateAfterResolutionCallback(
                                           d_resolutionList,
                                           topicsForCreation,
                                           d_reportTopicCreationResult,
                                           false,
                                           d_adminSchema,
                                           d_eventPublisher,
                                           d_callback));
            }
            else
            {
                ProviderSessionImpl.TopicResolutionToCreationCallback.s_logger.warning(
                        "Platform mode is incorrect.");
            }
        }
    }

    /// <summary>
    /// Receives one creation result per topic passed to the topic manager. For each one it records
    /// a final status and message in the matching resolution list entry, publishes a
    /// RESOLUTION_STATUS event and, when creation results are reported, a TOPIC_STATUS event. It
    /// then tells the caller's callback which list entry is done.
    /// </summary>
    internal sealed class TopicCreateAfterResolutionCallback :
                        TopicCreateCompletionCallback
    {
        private TopicListImpl       d_resolutionList;
        /// <summary>
        /// The same list that was handed to the topic manager; completion indices refer to
        /// positions in this list.
        /// </summary>
        private IList<TopicInfo>  d_topicsForCreate;
        private bool                d_reportTopicCreationResult;
        /// <summary>
        /// Adds an activated or deactivated status message after a successful first allocation. The
        /// six-argument constructor leaves it at its default of false.
        /// </summary>
        private bool                d_reportTopicStatus;
        private SchemaImpl          d_adminSchema;
        private EventPublisher      d_eventPublisher;
        private TopicResolvedCallback d_callback;

        public TopicCreateAfterResolutionCallback(
                TopicListImpl       resolutionList,
                IList<TopicInfo>  topicsForCreate,
                bool                reportTopicCreationResult,
                SchemaImpl          adminSchema,
                EventPublisher      eventPublisher,
                TopicResolvedCallback callback)
        {
            d_resolutionList        = resolutionList;
            d_topicsForCreate       = topicsForCreate;
            d_reportTopicCreationResult   = reportTopicCreationResult;
            d_adminSchema           = adminSchema;
            d_eventPublisher        = eventPublisher;
            d_callback              = callback;
        }

        public TopicCreateAfterResolutionCallback(
                TopicListImpl       resolutionList,
                IList<TopicInfo>  topicsForCreate,
                bool                reportTopicCreationResult,
                bool                reportTopicStatus,
                SchemaImpl          adminSchema,
                EventPublisher      eventPublisher,
                TopicResolvedCallback callback)
        {
            d_reportTopicStatus     = reportTopicStatus;
            d_resolutionList        = resolutionList;
            d_topicsForCreate       = topicsForCreate;
            d_reportTopicCreationResult   = reportTopicCreationResult;
            d_adminSchema           = adminSchema;
            d_eventPublisher        = eventPublisher;
            d_callback              = callback;
        }

        /// <summary>
        /// Called once for each topic in d_topicsForCreate. The index is a position in that
        /// creation list, not in the resolution list.
        /// </summary>
        public void onCreateCompletion(int           index,
                                       DetailedResult result,
                                       MessageImpl    creationMessage,
                                       TopicImpl     topic,
                                       int?           sequenceNumber)
        {
            Trace.Assert(index >= 0 && index < d_topicsForCreate.Count);

            TopicInfo     topicInfo = d_topicsForCreate[index];
            // Converts the creation-list position into the resolution-list position by correlation
            // id; the callback receives that index at the end.
            int             i     = d_resolutionList.getIndex(topicInfo.cid());
            TopicListImpl.Entry entry = d_resolutionList.list()[i];

            // On success the new topic id is stored both on the TopicInfo and on its resolution
            // message, so the RESOLUTION_STATUS event published below carries the id. Either way
            // the entry gets status code 1. Its message is the creation message when creation
            // results are reported, and otherwise the resolution message.
            if (!result.isFailure()){
                long topicId = topic.topicId();
                topicInfo.setTopicId(new Nullable<long>(topicId));
                topicInfo.msg().setTopicId(new Nullable<long>(topicId));

                if (d_reportTopicCreationResult) {
                    entry.setStatus(1);
                    entry.setMessage(creationMessage);
                }
                else {
                    entry.setStatus(1);
                    topicInfo.msg().setTopicId(new Nullable<long>(topic.topicId()));
                    entry.setMessage(topicInfo.msg());
                }
            }
            else
            {
                // On failure with reporting, the entry keeps the creation message under status
                // code 2. Without reporting, the entry gets status code 5 and a newly built
                // resolution-failure message, which also replaces the TopicInfo's message so that
                // the event below carries the failure.
                if (d_reportTopicCreationResult)
                {
                    entry.setStatus(2);
                    entry.setMessage(creationMessage);
                }
                else
                {
                    entry.setStatus(5);
                    MessageImpl msg =
                        AdminEventsUtil.createResolutionFailureMessage(
                                                    d_adminSchema,
                                                    topicInfo.cid(),
                                                    new DetailedResult(
                                                            -1,
                                                            "Resolution Failure due to Create Topic Failure",
                                                            s_source,
                                                            "UNCLASSIFIED",
                                                            null));
                    topicInfo.setMsg(msg);
                    entry.setMessage(msg);
                }
            }
            // Every completion publishes its own single-message RESOLUTION_STATUS event, whether
            // creation succeeded or not.
            MessageImpl ssmsg = topicInfo.msg();
            EventImpl ssEvent =
                    EventFactory.createSimpleEvent(
                            Event.EventType.RESOLUTION_STATUS,
                            ssmsg);
            d_eventPublisher.publishEvent(ssEvent);

            // The creation message is always the first one in the TOPIC_STATUS event. An activated
            // or deactivated message follows only for a topic whose allocate() call returns 1
            // while d_reportTopicStatus is set.
            if (d_reportTopicCreationResult)
            {
                List<MessageImpl> ctMessages = new List<MessageImpl>();
                ctMessages.Add(creationMessage);
                if (topic != null &&
                    topic.allocate() == 1 && d_reportTopicStatus)
                {
                    ctMessages.Add(
                            AdminEventsUtil.createTopicStatusMessage(
                                d_adminSchema,
                                topic.IsActive() ? ProviderSessionImpl.TOPIC_ACTIVATED :
                                                   ProviderSessionImpl.TOPIC_DEACTIVATED,
                                topicInfo.cid(),
                                topic.topicId(),
                                topicInfo.uts()
                                ));
                }
                EventImpl ctEvent =
                        EventFactory.createSimpleEvent(
                                Event.EventType.TOPIC_STATUS,
                                ctMessages);
                d_eventPublisher.publishEvent(ctEvent);
            }
            // Signals completion for this entry's resolution-list index, after both events have
            // been published.
            if (d_callback != null) {
                d_callback.onResolved(i);
            }
        }
    }

    /// <summary>
    /// Used as both callbacks for the topic manager's failover. onCreateCompletion is called for
    /// each re-created topic and records it together with its sequence number. onCompletion then
    /// replays cached ticks from the tick buffer, marks the connection usable and arms the
    /// unsubscribe timer for the recorded topics.
    /// </summary>
    private class TopicManagerFailoverSink : TopicCreateInFailoverCallback,
                                             CompletionCallback
    {
        /// <summary>
        /// Owns the list of re-created topics; onCompletion starts its single-shot timer.
        /// </summary>
        internal UnsubscribeOnFailoverTimerCallback d_timerCb;
        public TopicManagerFailoverSink(ProviderSessionImpl
                                            enclosingInstance){
            InitBlock(enclosingInstance);
        }
        private void InitBlock(ProviderSessionImpl enclosingInstance) {
                this.enclosingInstance = enclosingInstance;
                d_timerCb = new UnsubscribeOnFailoverTimerCallback(
                                            enclosingInstance);
        }
        private ProviderSessionImpl enclosingInstance;
        public ProviderSessionImpl Enclosing_Instance {
            get {
                return enclosingInstance;
            }

        }
        /// <summary>
        /// (topic id, sequence number) pairs filled by onCreateCompletion and read in onCompletion.
        /// This list belongs to the sink and is separate from the session's per-thread d_tsnList
        /// slot.
        /// </summary>
        private List<TickBufferCache.TopicAndSeqNo> d_tsnList = new List<TickBufferCache.TopicAndSeqNo>();
        
        /// <summary>
        /// Runs after all failover creations have been reported. Replay and marking the connection
        /// usable both happen while the tick buffer lock is held.
        /// </summary>
        public void onCompletion(){
            if(Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose))
                enclosingInstance.getLogger().verbose("In TopicManagerFailoverSink.onCompletion");
            
            TickBufferCache.PayloadInfo pi = null;
            // Holding the cache lock is what orders replay against live publishing: publish()
            // caches its data and reads isConnectionUsable under this same lock. A tick published
            // before this block is cached and replayed here, and a tick published after it sees
            // the connection as usable and is sent directly.
            lock (Enclosing_Instance.d_tickBufferCache) 
            {
                pi = null;

                // Each lookup gets the result of the previous one, so the final pi reflects every
                // recorded topic and sequence number. It stays null when the list is empty.
                foreach (TickBufferCache.TopicAndSeqNo tsno in d_tsnList)
                {
                    pi = Enclosing_Instance.d_tickBufferCache.findLocked(tsno.getTopicId(), tsno.getSeqNo(), pi);
                }
                if(Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose))
                {
                    enclosingInstance.getLogger().verbose("d_tsnList.Count = " + d_tsnList.Count);
                    enclosingInstance.getLogger().verbose(pi != null ? "pi seqNo= " + pi.getSeqNo() : "pi = null");            
                }
                // Starts iterating from pi, and sends each cached payload through the session's
                // private publish.
                Enclosing_Instance.d_tickBufferCache.iterateLocked(
                        pi,
                        new AnonymousClassIterationCallback(enclosingInstance));
                Enclosing_Instance.setIsConnectionUsable(true);
            }
            // Arms a 30-second single-shot timer; when it fires, each re-created topic goes
            // through TopicStateManager.onTimerExpired.
            d_timerCb.registerTimer(UNSUBSCRIBE_ON_FAILOVER_TIMEOUT);
            enclosingInstance.setIsConnectionUsable(true);
        }

        private class AnonymousClassIterationCallback : TickBufferCache.IterationCallback {
            public AnonymousClassIterationCallback(ProviderSessionImpl enclosingInstance) {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(ProviderSessionImpl enclosingInstance) {
                this.enclosingInstance = enclosingInstance;
            }
            private ProviderSessionImpl enclosingInstance;
            public ProviderSessionImpl Enclosing_Instance {
                get {
                    return enclosingInstance;
                }

            }

            /// <summary>
            /// The buffers were read when they were first sent, so each one is rewound to position
            /// zero before it is sent again. Returning true continues the iteration.
            /// </summary>
            public bool execute(int messageType, int payloadSize, ByteBuffer[] payload) {
                foreach (ByteBuffer buf in payload) {
                    buf.rewind();
                }
                enclosingInstance.publish(messageType, payloadSize, payload);
                return true;
            }
        }

        /// <summary>
        /// The verbose log runs before the failure check, so it also records failed or null
        /// results.
        /// </summary>
        public void onCreateCompletion(DetailedResult result,
                                       TopicImpl   topic,
                                       int?         sequenceNumber){
            if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
                // This log line runs before the null check below and tolerates a null topic.
                Enclosing_Instance.getLogger().verbose(
                        "In TopicManagerFailoverSink.onCreateCompletion" +
                        "  topic=" + (topic != null ? topic.resolvedUts() : null) +
                        " result=" + result +
                        " seqNo=" + sequenceNumber);
            }

            // Failed creations and null topics are neither monitored nor used to position the
            // replay.
            if (result.isFailure() || topic == null) {
                return;
            }
            d_timerCb.topicList().Add(topic);
            // A topic with no sequence number is still monitored by the timer but does not affect
            // where replay starts.
            if (sequenceNumber != null) {
                d_tsnList.Add(new TickBufferCache.TopicAndSeqNo(topic.topicId(),
                                                  (int)sequenceNumber));
            }
        }
        
        
    }

    /// <summary>
    /// Holds topics re-created during failover and, when a one-shot timer fires, runs each one
    /// through TopicStateManager.onTimerExpired, publishing any TOPIC_STATUS message that results.
    /// </summary>
    private class UnsubscribeOnFailoverTimerCallback
    {
        private readonly List<TopicImpl> d_topicsToMonitor;
        private Timer d_timer;
        private ProviderSessionImpl enclosingInstance;

        public UnsubscribeOnFailoverTimerCallback(ProviderSessionImpl
                                                            enclosingInstance) {
            this.enclosingInstance = enclosingInstance;
            this.d_topicsToMonitor = new System.Collections.Generic.List<TopicImpl>();
        }

        public List<TopicImpl> topicList() {
            return d_topicsToMonitor;
        }
        
        /// <summary>
        /// Runs on a System.Threading.Timer thread. Each topic is locked while its state is
        /// checked, the same lock the subscribe and unsubscribe handlers take, so the state
        /// transitions do not interleave.
        /// </summary>
        public void timerCallback(System.Object state){
            foreach (TopicImpl topic in d_topicsToMonitor)
            {
                lock (topic) 
                {
                    MessageImpl msg = TopicStateManager.onTimerExpired(
                        topic, enclosingInstance.getAdminSchema());
                    if (msg != null)
                    {
                        enclosingInstance.getLogger().info(
                         "Expiring Topic : " + topic.uts());
                        enclosingInstance.d_eventPublisher.publishEvent(
                            EventFactory.createSimpleEvent(
                                Event.EventType.TOPIC_STATUS, msg));
                    }
                }
            }
        }

        /// <summary>
        /// Disposes any earlier timer first, so at most one is pending. The Timeout.Infinite period
        /// makes the new timer fire once, after timeout milliseconds.
        /// </summary>
        public void registerTimer(int timeout){
            if(d_timer != null) {
                d_timer.Dispose();
                d_timer = null;
            }

            d_timer = new System.Threading.Timer(
                new TimerCallback(timerCallback), null, timeout, Timeout.Infinite);
        }

        public void deregisterTimer()
        {
            if(d_timer != null) {
                d_timer.Dispose();
                d_timer = null;
            }
        }
    }

    #endregion Nested Classes

    /// <summary>
    /// The category constants are not referenced in this class; s_source is the source string
    /// placed in the DetailedResults built by the callbacks.
    /// </summary>
    private const string CATEGORY_BAD_TOPIC          = "BAD_TOPIC";
    private const string CATEGORY_NOT_AUTHORIZED     = "NOT_AUTHORIZED";
    private const string s_source = "ProviderSession";

    /// <summary>
    /// Passed as the first TickBufferCache constructor argument.
    /// </summary>
    private const int EXPIRATION_INTERVAL = 5000;
    /// <summary>
    /// 1024 * 1024 * 16 = 16,777,216 bytes, the upper bound on the tick buffer size that the
    /// constructor computes.
    /// </summary>
    private const int MAX_TOTAL_PAYLOAD_SIZE = 1024 * 1024 * 16;
    /// <summary>
    /// Delay in milliseconds (30 seconds) before the post-failover timer checks the re-created
    /// topics.
    /// </summary>
    private const int UNSUBSCRIBE_ON_FAILOVER_TIMEOUT = 30000;
    /// <summary>
    /// Share of the available memory, as reported by the performance counter, that the tick buffer
    /// may use before the cap is applied.
    /// </summary>
    private const double RATIO_TICK_BUFFER_TO_MAX_MEMORY = 0.2;

    /// <summary>
    /// Message-type and element names that getTopic and createTopic compare against, and that are
    /// used to build status messages.
    /// </summary>
    private static readonly Name PERMISSION_RESPONSE = Name.GetName("PermissionResponse");
    private static readonly Name RESOLUTION_SUCCESS = Name.GetName("ResolutionSuccess");
    private static readonly Name RESOLVED_TOPIC = Name.GetName("resolvedTopic");
    private static readonly Name SERVICE_REGISTERED = Name.GetName("ServiceRegistered");
    private static readonly Name SERVICE_REGISTER_FAILURE = Name.GetName("ServiceRegisterFailure");
    private static readonly Name SESSION_STARTED = Name.GetName("SessionStarted");
    private static readonly Name SESSION_STARTUP_FAILURE = Name.GetName("SessionStartupFailure");
    private static readonly Name SESSION_TERMINATED = Name.GetName("SessionTerminated");
    private static readonly Name TOPIC = Name.GetName("topic");
    private static readonly Name TOPIC_RECAP = Name.GetName("TopicRecap");
    private static readonly Name TOPIC_SUBSCRIBED = Name.GetName("TopicSubscribed");
    private static readonly Name TOPIC_UNSUBSCRIBED = Name.GetName("TopicUnsubscribed");
    private static readonly Name TOPIC_CREATED = Name.GetName("TopicCreated");
    private static readonly Name TOPIC_ACTIVATED = Name.GetName("TopicActivated");
    private static readonly Name TOPIC_DEACTIVATED = Name.GetName("TopicDeactivated");

    private static readonly Name OBJECTID_RESOLVE_REQUEST = Name.GetName("ObjectIdResolveRequest");
    private static readonly Name TOPIC_STRING             = Name.GetName("topicString");
    private static readonly Name PRICING_SOURCE           = Name.GetName("pricingSource");
    private static readonly Name CORRELATION_ID           = Name.GetName("correlationId");
    private static readonly Name NAME_reason              = Name.GetName("reason");
    private static readonly Name NAME_source              = Name.GetName("source");
    private static readonly Name NAME_category            = Name.GetName("category");
    private static readonly Name NAME_subcategory         = Name.GetName("subcategory");
    private static readonly Name NAME_description         = Name.GetName("description");
    private static readonly Name NAME_result              = Name.GetName("result");
    private static readonly Name NAME_topicPermissions    = Name.GetName("topicPermissions");
    private static readonly Name NAME_permissions         = Name.GetName("permissions");
    private static readonly Name NAME_permissionService   = Name.GetName("permissionService");
    private static readonly Name NAME_eids                = Name.GetName("eids");

    /// <summary>
    /// Thread-local slot holding each publishing thread's TopicAndSeqNoList, so the list is reused
    /// across publish calls on the same thread and is never shared between threads.
    /// </summary>
    private readonly System.LocalDataStoreSlot d_tsnList = System.Threading.Thread.AllocateDataSlot();
    /// <summary>
    /// Correlation ids issued by onRecapRequest, mapped to the topic they were issued for. publish
    /// checks solicited recap events against this map and removes an id once it is used, so each id
    /// is accepted once. Access goes through a lock on the dictionary.
    /// </summary>
    private Dictionary<CorrelationID, TopicImpl> d_pendingRecapRequests;
    private TopicManager      d_topicManager;
    private ResponseManager   d_responseManager;
    private readonly TickBufferCache    d_tickBufferCache;
    private readonly TopicImplRegistry  d_topicRegistry;
    private readonly DeferredRequestManager d_deferredRequestManager;
    private readonly SubscriberManager  d_subscriberManager;

    /// <summary>
    /// AUTO_REGISTER_SERVICES is passed on to the topic manager's resolve as true; any other value
    /// is passed as false.
    /// </summary>
    public enum ResolveMode : int {
        DONT_REGISTER_SERVICES = 1,
        AUTO_REGISTER_SERVICES = 2
    }

    /// <summary>
    /// Receives the resolution-list index of each entry whose processing is complete.
    /// </summary>
    public interface TopicResolvedCallback {
        void onResolved(int index);
    }

    /// <summary>
    /// Publisher platform settings: product type, client mode, the feature string, a 30-second
    /// keep-alive send interval, the receive interval from SessionUtil, and the session's request
    /// limits.
    /// </summary>
    public static PlatformProxy.Config defaultPublisherConfig(
                                            SessionOptionsImpl sessionOptions)
    {
        PlatformProxy.Config config = new PlatformProxy.Config();

        config.setProductType(ProductType.PUBLISHER);

        config.setClientMode(sessionOptions.clientMode());

        config.setFeatures("FUNCTION: PUBLISH\r\n" +
                           "APIPLUS_SUPPORTED:1\r\n");
        int heartbeatSendInterval = SessionUtil.s_keepAliveRecvInterval;
        config.setDefaultKeepAliveSendIntervalSecs(30);
        config.setDefaultKeepAliveRecvIntervalSecs(heartbeatSendInterval);
        config.setMaxOutstandingRequests(sessionOptions.maxOutstandingRequests());
        config.setMaxPendingRequests(sessionOptions.maxPendingRequests());

        return config;
    }

    /// <summary>
    /// Convenience constructors chain down to the full one, supplying the default platform, service
    /// manager and response manager factories and a null deferred request manager.
    /// </summary>
    public ProviderSessionImpl(
                            SessionOptionsImpl          sessionOptions,
                            SessionEventHandler         handler,
                            EventDispatcherImpl          dispatcher)
    : this(sessionOptions, handler, dispatcher,
                            new DefaultPlatformProxyFactory()) { }

    public ProviderSessionImpl(
                            SessionOptionsImpl          sessionOptions,
                            SessionEventHandler         handler,
                            EventDispatcherImpl          dispatcher,
                            PlatformProxyFactory factory) 
    : this(sessionOptions, handler, dispatcher, 
        null, defaultPublisherConfig(sessionOptions), factory,
        new DefaultServiceManagerFactory(),
        new DefaultResponseManagerFactory()) { }

    public ProviderSessionImpl(
                            SessionOptionsImpl          sessionOptions,
                            SessionEventHandler         handler,
                            EventDispatcherImpl          dipatcher,
                            DeferredRequestManager        deferredRequestManager,
                            PlatformProxy.Config platformConfig,
                            PlatformProxyFactory platformProxyFactory,
                            ServiceManagerFactory serviceManagerFactory,
                            ResponseManagerFactory responseManagerFactory) 
    : base(sessionOptions, handler, dipatcher, platformConfig, platformProxyFactory, serviceManagerFactory) 

    {
        // The cache gets 20% of available memory, capped at 16 MiB. Example: with 40 MB free this
        // gives 8 MB; with 200 MB free it gives 40 MB, capped to 16 MiB. The cap is applied
        // before the cast to int.
        PerformanceCounter ramCounter = new PerformanceCounter("Memory", "Available Bytes");
        // Reads the performance counter once when the session is constructed; the buffer size does
        // not change afterwards.
        long memAvailable = Convert.ToInt64(ramCounter.NextValue());
        int tickBufferSize =  (int)Math.Min((long)(memAvailable*RATIO_TICK_BUFFER_TO_MAX_MEMORY), MAX_TOTAL_PAYLOAD_SIZE);
        if(tickBufferSize > MAX_TOTAL_PAYLOAD_SIZE) {
            tickBufferSize = MAX_TOTAL_PAYLOAD_SIZE;
        }

        getLogger().info("Tick buffer size = " + tickBufferSize + 
                          ", Free Memory size = " + memAvailable);
        // The cache is created first because the subscriber manager built below and the publish
        // paths both use it.
        this.d_tickBufferCache = new TickBufferCache(
                                       EXPIRATION_INTERVAL,
                                       tickBufferSize,
                                       null,
                                       d_sessionId);
        this.d_topicRegistry = new TopicImplRegistry(d_serviceManager, d_sessionId);
        // A null deferred request manager means the default implementation is created over this
        // session's service manager.
        if(deferredRequestManager == null) {
            this.d_deferredRequestManager = new DeferredRequestManagerImpl(d_serviceManager,
                                                                       d_sessionId);
        }
        else {
            this.d_deferredRequestManager = deferredRequestManager;
        }
        // The service manager then announces registrations to the deferred request manager.
        d_serviceManager.setRegistrationAnnouncementCb(d_deferredRequestManager);
        // Construction order follows the dependencies: the subscriber manager needs the registry,
        // the deferred manager and the cache, and the topic manager needs the subscriber manager.
        this.d_subscriberManager =  new SubscriberManager(
                d_platformProxy,
                d_eventPublisher,
                d_topicRegistry,
                d_deferredRequestManager,
                d_tickBufferCache,
                d_sessionId);
        this.d_topicManager = new TopicManagerImpl(
                d_serviceManager,
                d_requestProvider,
                d_eventPublisher,
                d_subscriberManager,
                d_topicRegistry,
                d_sessionId);

        this.d_responseManager = responseManagerFactory.createResponseManager(
                                            d_eventPublisher,
                                            getAdminSchema(),
                                            d_platformProxy,
                                            d_sessionId);
        this.d_pendingRecapRequests = new Dictionary<CorrelationID, TopicImpl>();
        // Registered last, so out-of-band messages are only dispatched to this session once all
        // the managers they use exist.
        d_platformProxy.setProviderEventHandler(new PlatformProxy.OutOfBandMsgCallback(
                                                handleProviderOutofBandMessage));
    }

    /// <summary>
    /// The base session handles the connection first, and the subscriber manager is told
    /// afterwards.
    /// </summary>
    sealed override protected void connectionUp(ConnectionContext ctx) {
        base.connectionUp(ctx);
        d_subscriberManager.connectionUp(ctx);
    }

    /// <summary>
    /// On connection loss the base session, then the subscriber manager, then the response manager
    /// are informed, in that order.
    /// </summary>
    sealed override protected void connectionDown(ConnectionContext ctx) {
        base.connectionDown(ctx);
        d_subscriberManager.connectionDown(ctx);
        d_responseManager.connectionDown(ctx);
    }

    /// <summary>
    /// Dispatches on the prolog's message type. Returning true marks the message as handled here;
    /// 956 and unlisted types return false, which leaves them unhandled by this handler.
    /// </summary>
    private bool handleProviderOutofBandMessage(
            MessageProlog prolog,
            ByteBuffer payload,
            ConnectionContext ctx) {

        int messageType = prolog.messageType();

        switch (messageType) {
        // These types trip Trace.Assert. If execution continues past the assertion, the break
        // leads to returning true.
        case 984:
        case 1212:
        case 1213:
        case 1235:
        case 1253:
        {
            System.Diagnostics.Trace.Assert(false);
            break;
        }
        case 956:
            return false;

        // Some types are decoded and handled by this class, while others go to the subscriber
        // manager together with the connection context; for example 1267 is handled locally and
        // 1208 is passed on.
        case 1267:
            handleSubscriptionRequest(prolog, payload);
            break;
        case 1208:
            d_subscriberManager.handleSubscriptionRequest(prolog, payload, ctx);
            break;
        case 1268:
            handleResubscriptionRequest(prolog, payload);
            break;
        case 1216:
            d_subscriberManager.handleResubscriptionRequest(prolog, payload, ctx);
            break;
        case 1269:
            handleUnsubscriptionRequest(prolog, payload);
            break;
        case 1210:
            d_subscriberManager.handleUnsubscriptionRequest(prolog, payload, ctx);
            break;
        case 1254:
            handleActivateTopicRequest(prolog, payload);
            break;
        case 1255:
            handleDeactivateTopicRequest(prolog, payload);
            break;
        // Both recap types are decoded as the same RecapRequest.
        case 1260:
        case 1270:
            handleRecapRequest(prolog, payload);
            break;
        case 1206:
            handleResolveRequest(prolog, payload, ctx);
            break;
        case 1214:
            handleServiceRequest(prolog, payload, ctx);
            break;
        case 1226:
            handleRequestCancelled(prolog, ctx);
            break;
        // Cancels only for service codes 2 or 3; with any other code the message is still reported
        // as handled, without any action.
        case 1055:
            if (prolog.serviceCode() == 3 || prolog.serviceCode() == 2) {
                handleRequestCancelled(prolog, ctx);
            }
            break;
        default:
            return false;
        }
      return true;
    }

    /// <summary>
    /// Pulls identity details from the prolog options, decodes the topic list, and hands everything
    /// to the response manager together with the request's context id.
    /// </summary>
    private void handleResolveRequest(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx)
    {       
        long requestId = prolog.contextIdAsLong();
        int? uuid = null;
        int? applicationId = null;
        int? seatType = null;

        string userName = null;
        string appName = null;
        string serviceName = null;
        string deviceAddress = null;

        RawOption optionPtr;
        // The auth-user-info option takes priority and can fill all seven identity fields. Only
        // when it is absent is the API-ident option tried, and that one supplies just the uuid and
        // the application id. Fields that are not found stay null.
        optionPtr = prolog.findOption((int)RemoveablePrologOption.PROTOCOL_OPTION_AUTH_USER_INFO);

        if(optionPtr != null) {
            getLogger().verbose("Recieved ResolveRequest with " +
                                "PROTOCOL_OPTION_AUTH_USER_INFO.");

            Bpuid bpuid = Bpuid.load(optionPtr);
            if(bpuid != null) {
                uuid = bpuid.uuid();
                applicationId = bpuid.guid();
                seatType = bpuid.seatType();
                userName = bpuid.userName();
                appName = bpuid.appName();
                serviceName = bpuid.serviceName();
                deviceAddress = bpuid.deviceAddress();
            }
            else {
                // Option bytes that cannot be loaded are logged as ASCII, and only at Info level;
                // the identity fields then stay null.
                if(Logger.isLoggable(System.Diagnostics.TraceLevel.Info)) {
                    getLogger().info("Invalid PROTOCOL_OPTION_AUTH_USER_INFO " +
                                     "recieved: " +
                                     System.Text.Encoding.ASCII.GetString(
                                                            optionPtr.data())
                                     );
                }
            }
        }
        else {
            optionPtr = prolog.findOption((int)
                            RemoveablePrologOption.TAIL_OPTION_API_IDENT);
            if(optionPtr != null) {
                getLogger().verbose("Recieved ResolveRequest with" +
                                    " TAIL_OPTION_API_IDENT.");
                ByteBuffer byteBuf = ByteBuffer.wrap(optionPtr.data());
                ByteBufferInputStream inpStream =
                                            new ByteBufferInputStream(byteBuf);

                MessageOptionApiIdent apiIdent = new MessageOptionApiIdent();
                try {
                    apiIdent.streamIn(inpStream);
                }
                catch(IOException e) {
                    getLogger().log(System.Diagnostics.TraceLevel.Error,
                                    e.Message, e);
                }
                uuid = apiIdent.getUuid();
                applicationId = apiIdent.getApplicationId();
            }
            else {
                getLogger().warning("Cant extract uuid, applicationId" +
                                    " and seatType from ResolveRequest");
            }
        }
        ByteBufferInputStream inputStream
                        = new ByteBufferInputStream(payload);

        ResolveRequest request = new ResolveRequest();
        try {
            BerDecoderUtil.decode(inputStream, request);
        }
        catch (IOException e) {
            getLogger().log(System.Diagnostics.TraceLevel.Warning,
                            "Failed BER decoding", e);
        }
        d_responseManager.handleResolveRequest(request.topicStringList(),
                                               uuid,
                                               applicationId,
                                               seatType,
                                               userName,
                                               appName,
                                               serviceName,
                                               deviceAddress,
                                               requestId,
                                               ctx);
    }

    /// <summary>
    /// Finds the service from the prolog's service code, uses it to decode the request element, and
    /// selects the matching operation before handing the request to the response manager.
    /// </summary>
    private void handleServiceRequest(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx) {
        long requestId = prolog.contextIdAsLong();

        ServiceImpl service = d_serviceManager.getService((int)prolog.serviceCode());
        if (service == null) {
            getLogger().warning(
                "Publisher received unknown service request with serviceCode=" +
                prolog.serviceCode());
            return;
        }
        int op;
        // The first operation whose serviceId equals the service code provides the request element
        // definition used for decoding. If none matches, the request is dropped with a warning.
        for (op = 0; op < service.NumOperations; ++op)
        {
            if (((OperationImpl)service.GetOperation(op)).serviceId() ==
                    (int)prolog.serviceCode())
            {
                break;
            }
        }

        if (op == service.NumOperations)
        {
            getLogger().warning(
                "Failed to find operations for request with serviceCode=" +
                prolog.serviceCode() + " in service " + service.Name);
            return;
        }

        SchemaElementDefinitionImpl def =
            ((OperationImpl)service.GetOperation(op)).requestElementDefinition();

        ElementImpl requestElement = ElementImplFactory.createField(def, true);

        ByteBufferInputStream inputStream =
            new ByteBufferInputStream(payload);

        try
        {
            BerDecoderUtil.decode(inputStream, requestElement);
        }
        catch (IOException e)
        {
            getLogger().log(System.Diagnostics.TraceLevel.Warning, "Service request for publisher decoding failed", e);
            return;
        }

        // The search resumes at that first match and stops at an operation with no request
        // selection definition, or at one whose selector names the chosen element. Example:
        // operations A (selector "x") and B (selector "y") share the code; a decoded choice
        // holding "y" fails the check at A and matches at B.
        for (; op < service.NumOperations; ++op)
        {
            OperationImpl concreteOp = ((OperationImpl)service.GetOperation(op));
            if (concreteOp.serviceId() != (int)prolog.serviceCode()) {
                continue;
            }
            if (concreteOp.requestSelectionDefition() == null) {
                break;
            }

            Name requestSelector = concreteOp.requestSelectionDefition().Name;
            if (requestElement.IsChoice && requestElement.HasElement(requestSelector))
            {
                break;
            }
        }

        if ( op == service.NumOperations)
        {
            getLogger().warning("Failed to find operation for request for publisher: " +
                requestElement);
            return;
        }

        OperationImpl operation = ((OperationImpl)service.GetOperation(op));
        
        // When the operation has a selector, the choice's first sub-element, the one that was
        // selected, is passed on; otherwise the whole decoded element is.
        ElementImpl request = operation.requestSelectionDefition() != null
            ? (ElementImpl)requestElement.GetElement(0) : requestElement;
        
        d_responseManager.handleServiceRequest(
            request,
            service,
            operation,
            requestId,
            ctx);

    }

    private void handleRequestCancelled(MessageProlog prolog, ConnectionContext ctx)
    {
        d_responseManager.handleRequestCancelled(prolog.contextIdAsLong(), ctx);
    }

    /// <summary>
    /// Each of these handlers follows the same pattern: BER-decode the payload into its request
    /// type, drop the message after a warning if decoding fails, log the decoded request at Verbose
    /// level, then dispatch to the matching on… method.
    /// </summary>
    private void handleSubscriptionRequest(MessageProlog prolog, ByteBuffer payload)
    {
        Subscribe request = new Subscribe();

        ByteBufferInputStream inputStream
                        = new ByteBufferInputStream(payload);
        try {
            BerDecoderUtil.decode(inputStream, request);
        }
        catch (IOException e) {
            getLogger().log(System.Diagnostics.TraceLevel.Warning, "Subscribe request decoding failed", e);
            return;
        }
        if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
            getLogger().verbose("Subscribe = " +
                                PlainTextEncoderUtil.encodeToString(request));
        }
        onSubscriptionRequest(request);
    }

    private void handleResubscriptionRequest(MessageProlog prolog, ByteBuffer payload)
    {
        Resubscribe request = new Resubscribe();

        ByteBufferInputStream inputStream
                        = new ByteBufferInputStream(payload);
        try {
            BerDecoderUtil.decode(inputStream, request);
        }catch (IOException e) {
            getLogger().log(System.Diagnostics.TraceLevel.Warning, "Resubscribe request decoding failed", e);
            return;
        }
        if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
            getLogger().verbose("Resubscribe = " +
                                PlainTextEncoderUtil.encodeToString(request));
        }
        onResubscriptionRequest(request);
    }

    private void handleUnsubscriptionRequest(MessageProlog prolog, ByteBuffer payload)
    {
        Unsubscribe request = new Unsubscribe();

        ByteBufferInputStream inputStream
                        = new ByteBufferInputStream(payload);
        try {
            BerDecoderUtil.decode(inputStream, request);
        }
        catch (IOException e) {
            getLogger().log(System.Diagnostics.TraceLevel.Warning, "Unsubscribe request decoding failed", e);
            return;
        }
        if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
            getLogger().verbose("Unsubscribe = " +
                                PlainTextEncoderUtil.encodeToString(request));
        }
        onUnsubscriptionRequest(request);
    }

    private void handleDeactivateTopicRequest(MessageProlog prolog, ByteBuffer payload)
    {
        DeactivateTopic request = new DeactivateTopic();

        ByteBufferInputStream inputStream
                        = new ByteBufferInputStream(payload);
        try {
            BerDecoderUtil.decode(inputStream, request);
        }
        catch (IOException e) {
            getLogger().log(System.Diagnostics.TraceLevel.Warning, "DeactivateTopic request decoding failed", e);
            return;
        }
        if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
            getLogger().verbose("DeactivateTopic = " +
                                PlainTextEncoderUtil.encodeToString(request));
        }
        onDeactivateTopicRequest(request);
    }

    private void handleActivateTopicRequest(MessageProlog prolog, ByteBuffer payload)
    {
        ActivateTopic request = new ActivateTopic();

        ByteBufferInputStream inputStream
                        = new ByteBufferInputStream(payload);
        try {
            BerDecoderUtil.decode(inputStream, request);
        }
        catch (IOException e) {
            getLogger().log(System.Diagnostics.TraceLevel.Warning, "ActivateTopic request decoding failed", e);
            return;
        }
        if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
            getLogger().verbose("ActivateTopic = " +
                                PlainTextEncoderUtil.encodeToString(request));
        }
        onActivateTopicRequest(request);
    }

    private void handleRecapRequest(MessageProlog prolog, ByteBuffer payload)
    {
        RecapRequest request = new RecapRequest();

        ByteBufferInputStream inputStream
                        = new ByteBufferInputStream(payload);
        try {
            BerDecoderUtil.decode(inputStream, request);
        }
        catch (IOException e) {
            getLogger().log(System.Diagnostics.TraceLevel.Warning, "RecapRequest decoding failed", e);
            return;
        }
        if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
            getLogger().verbose("RecapRequest = " +
                                PlainTextEncoderUtil.encodeToString(request));
        }
        onRecapRequest(request);
    }

    /// <summary>
    /// Encodes the event's messages for active topics into one payload, caches it in the tick
    /// buffer, and sends it when the connection is usable. A second formatter is used only when the
    /// event carries a solicited recap message.
    /// </summary>
    public void publish(PublishEventImpl eventObj)
    {
        SubscriptionDataMsgFormatter formatter = null;
        SubscriptionDataMsgFormatter formatterSolRecapMsg = null;
        try {
            formatter =
                new SubscriptionDataMsgFormatter();
            if (eventObj.hasSolicitedRecapMessage()) {
                formatterSolRecapMsg =
                    new SubscriptionDataMsgFormatter();
            }
        } catch (IOException e) {
            getLogger().
                log(System.Diagnostics.TraceLevel.Error,
                    "Exception creating SubscriptionDataMsgFormatter: ",
                    e);
            throw new System.ArgumentException(
                    "Exception creating SubscriptionDataMsgFormatter: ", e);
        }

        // The per-thread list is created on a thread's first call and kept in the slot. It has to
        // be empty on entry; reset at the end of this method clears it for the next call.
        TickBufferCache.TopicAndSeqNoList tsnList =
            (TickBufferCache.TopicAndSeqNoList) Thread.GetData(d_tsnList);
        if (tsnList == null)
        {
            tsnList = new TickBufferCache.TopicAndSeqNoList();
            Thread.SetData(d_tsnList, tsnList);
        }
        System.Diagnostics.Trace.Assert(tsnList.getCount() == 0);

        IList<ProviderEventImpl.TopicMessage> newME =
            eventObj.Messages();
        foreach (ProviderEventImpl.TopicMessage tm in newME)
        {
            // Messages for inactive topics are skipped entirely: they get no sequence number, are
            // not encoded and are not cached.
            if (tm.topic().IsActive())
            {
                TopicImpl topic = tm.topic();
                int seqNum = 0;
                // Topics with a global sequence number use the number supplied with the message.
                // Otherwise the topic's own counter is incremented, with NO passed when the
                // message has a correlation id and YES when it has none.
                if (topic.sequenceNumberState() ==
                    TopicImpl.SequenceNumberState.GLOBAL_SEQUENCE_NUMBER)
                {
                    seqNum = (int)tm.sequenceNumber();
                }
                else
                {
                    seqNum = topic.incrementSequenceNumber(
                                    (tm.correlationID() != null)
                                        ? (int)NonSolicitedStatus.NO
                                        : (int)NonSolicitedStatus.YES);
                }

                ElementImpl field = tm.field();

                // An event with id 9999 and a correlation id is accepted only when that id was
                // issued by onRecapRequest for this same topic id. The id is then removed, so a
                // second use fails; an unknown or mismatched id is logged and the message is
                // dropped.
                if (tm.eventId() == 9999 &&
                        tm.correlationID() != null) {
                    TopicImpl regTopic = null;
                    lock (d_pendingRecapRequests) {
                    if (d_pendingRecapRequests.ContainsKey(tm.correlationID())) {
                        regTopic = d_pendingRecapRequests[tm.correlationID()];
                    }
                    if (regTopic != null &&
                        regTopic.topicId() == tm.topic().topicId()) {
                        // recap is solicited
                        d_pendingRecapRequests.Remove(tm.correlationID());
                    }
                    else {
                        getLogger().error("Invalid CorrelationId specified");
                        continue;
                    }
                    }
                }

                try
                {
                    SubscriptionDataEvent.SubscriptionDataEventHeaderExtended2 hdr =
                       new SubscriptionDataEvent.SubscriptionDataEventHeaderExtended2((byte)16);

                    hdr.setSequenceNumber(seqNum);

                    // The 64-bit topic id is split into its high and low 32 bits. Example:
                    // 0x0000000500000007 gives 5 and 7.
                    formatter.appendEvent((int)(tm.topic().topicId() >> 32),
                                           (int)(tm.topic().topicId() & 0xffffffff),
                                           0,
                                           tm.eventId(),
                                           hdr,
                                           field);

                    // The recap formatter receives every message except the 9999 ones, so the copy
                    // that gets cached leaves out the solicited recap.
                    if (formatterSolRecapMsg != null &&
                        tm.eventId() != 9999) {

                        formatterSolRecapMsg.appendEvent(
                            (int)(tm.topic().topicId() >> 32),
                            (int)(tm.topic().topicId() & 0xffffffff),
                            0,
                            tm.eventId(),
                            hdr,
                            field);
                    }
                }
                catch (IOException e)
                {
                    // An encoding failure drops only this message from the payload. Its sequence
                    // number is still recorded below unless its event id is 9999.
                    getLogger().log(System.Diagnostics.TraceLevel.Error, "Exception while encoding: " + field, e);
                }

                // Only the messages that go into the cache are recorded, and 9999 messages are
                // kept out of it, so they are never recorded.
                if (tm.eventId() != 9999)
                {
                    tsnList.add(tm.topic().topicId(), seqNum);
                }
            }
        }

        // When no message was encoded, nothing is cached or sent.
        if (formatter.numEvents() > 0)
        {
            int msgSize = formatter.getMessageSize();
            ByteBuffer[] msg = null;
            try
            {
                msg = formatter.data();
            }
            catch (IOException e)
            {
                getLogger().log(System.Diagnostics.TraceLevel.Error, "Exception getting data from " +
                         "SubscriptionDataMsgFormatter. " +
                         "Cannot publish or cache event.",
                         e);
               throw new System.ArgumentException(
                        "Exception getting data from " +
                        "SubscriptionDataMsgFormatter. " +
                        "Cannot publish or cache event.",
                        e);
            }

            bool connectionUsable;
            // Caching and reading isConnectionUsable happen under the lock that failover replay
            // holds, so each payload is either cached before replay starts or published directly
            // once replay has finished.
            lock (d_tickBufferCache)
            { 
                // With a solicited recap present, only the recap-free payload is cached, and
                // nothing at all is cached if every message was a recap. Otherwise the full
                // payload is cached. In both cases the full payload is the one sent.
                if (formatterSolRecapMsg != null)
                {
                    if (formatterSolRecapMsg.numEvents() > 0)
                    {
                        int msgSizeSolRecap = formatterSolRecapMsg.getMessageSize();
                        ByteBuffer[] msgRecap = null;
                        try {
                            msgRecap = formatterSolRecapMsg.data();
                            d_tickBufferCache.addLocked(
                                    tsnList,
                                    1213,
                                    msgSizeSolRecap,
                                    msgRecap);
                        }
                        catch (IOException e)
                        {
                            getLogger().log(System.Diagnostics.TraceLevel.Error, 
                                     "Exception getting data from " +
                                     "SubscriptionDataMsgFormatter. " +
                                     "Cannot cache",
                                     e);
                        }
                    }
                }
                else
                {
                    d_tickBufferCache.addLocked(tsnList, 1213, msgSize, msg);
                }
                connectionUsable = isConnectionUsable();
            }
            if (connectionUsable)
            {
                publish(1213,
                                       msgSize,
                                       msg);
            }
        }
        // Clears the per-thread list so the emptiness assertion holds on this thread's next call.
        tsnList.reset();
    }

    /// <summary>
    /// Sends one pre-encoded payload with STRUCT encoding. Both live publishing and failover replay
    /// use it; send errors are logged and not rethrown.
    /// </summary>
    private void publish(int messageType, int payloadSize, ByteBuffer[] payload)
    {
        MessageProlog prolog = new MessageProlog();

        prolog.setMessageType(messageType);
        prolog.setPayloadNumBytes(payloadSize);
        prolog.setPayloadEncoding(Encoding.STRUCT);
        try
        {
            d_platformProxy.sendMessage(prolog, payload);
        }
        catch (IOException e)
        {
            getLogger().log(System.Diagnostics.TraceLevel.Error, "Exception in sending publishing message: ", e);
        }
    }

    /// <summary>
    /// BER-encodes the response and sends it with message type 1207 and the caller's context id.
    /// Flag 1 is set for partial responses. It returns 0 on success and -1 on an encoding or send
    /// failure.
    /// </summary>
    private int sendResolveResponse(
                                    ResolveResponse response,
                                    long            contextId,
                                    bool            isPartialResponse
                                   ){
        ByteBufferOutputStream outputStream
                        = new ByteBufferOutputStream();
        try {
            BerEncoderUtil.encode(outputStream, response);
        }catch (IOException) {
            getLogger().log(System.Diagnostics.TraceLevel.Error, "Error encoding SubscriptionResponse");
            return -1;
        }

        int payloadSize = outputStream.size();
        ByteBuffer[] payload = outputStream.reset();
        MessageProlog prolog = new MessageProlog();

        prolog.setMessageType(1207);
        prolog.setPayloadEncoding(Encoding.BER);
        prolog.setPayloadNumBytes(payloadSize);
        prolog.setContextId(contextId);
        if (isPartialResponse) {
            prolog.setFlags(1);
        }
        int rc = 0;
        try
        {
            d_platformProxy.sendMessage(prolog, payload);
        }
        catch (IOException e)
        {
            getLogger().log(System.Diagnostics.TraceLevel.Error, "Exception in sending resovle response: ", e);
            rc = -1;
        }
        return rc;
    }


    /// <summary>
    /// A message without a topic id yields null for TopicSubscribed and TopicUnsubscribed, and
    /// throws for any other type. A topic that is unknown or not yet allocated also yields null.
    /// </summary>
    public Topic getTopic(MessageImpl message)
    {
        Name messageType = message.MessageType;
        long? topicId = message.topicId();
        if (topicId == null)
        {
            if (messageType == TOPIC_UNSUBSCRIBED ||
                messageType == TOPIC_SUBSCRIBED)
            {
                return null;
            }
            throw new System.ArgumentException("Invalid message type " + messageType);
        }

        TopicImpl topicImpl = d_topicManager.getTopic((long)topicId);
        if (topicImpl == null ||
            !topicImpl.isAllocated())
        {
            return null;
        }
        return topicImpl;
    }

    /// <summary>
    /// Takes the topic string from resolvedTopic or topic, depending on the message type. It needs
    /// a topic id already on the message, because creation cannot finish locally; that id is then
    /// looked up in the topic manager.
    /// </summary>
    public Topic createTopic(MessageImpl message)
    {
        Name messageType = message.MessageType;
        string uts = null;
        if (messageType == RESOLUTION_SUCCESS )
        {
            uts = message.GetElementAsString(RESOLVED_TOPIC);
        }
        else if (messageType == TOPIC_RECAP ||
                 messageType == TOPIC_UNSUBSCRIBED ||
                 messageType == TOPIC_SUBSCRIBED)
        {
            uts = message.GetElementAsString(TOPIC);
        }
        else
        {
            throw new System.ArgumentException("Invalid message type " + messageType);
        }
        
        long? topicId = message.topicId();
        if (topicId == null)
        {
            throw new System.ArgumentException(
                    "Create topic request could not complete locally, "+
                     "please use bravelor_ProviderSession_createTopicsAsync() "+
                     "or ProviderSession::createTopicsAsync()");
        }

        TopicImpl topic = d_topicManager.getTopic((long)topicId);
        Trace.Assert(topic != null);
        // An allocate() result of 1 is treated as the first allocation and publishes TopicCreated
        // followed by TopicActivated or TopicDeactivated. Any other result only logs a duplicate,
        // and the same topic is still returned.
        if (topic.allocate() == 1)
        {
            MessageImpl msg =
                    AdminEventsUtil.createTopicStatusMessage(getAdminSchema(),
                            TOPIC_CREATED,
                            new CorrelationID(),
                            topicId,
                            uts);

            d_eventPublisher.publishEvent(
                    EventFactory.createSimpleEvent(
                            Event.EventType.TOPIC_STATUS,
                            msg));
            MessageImpl msg2 =
                AdminEventsUtil.createTopicStatusMessage(getAdminSchema(),
                                                         topic.IsActive() ?
                                                            TOPIC_ACTIVATED :
                                                            TOPIC_DEACTIVATED,
                                                         new CorrelationID(),
                                                         topicId,
                                                         uts);
            d_eventPublisher.publishEvent(
                    EventFactory.createSimpleEvent(
                            Event.EventType.TOPIC_STATUS,
                            msg2));
        }
        else
        {
            getLogger().log(System.Diagnostics.TraceLevel.Warning, 
                            "Duplicate createTopic request for topic: " +
                            topic.uts());
        }
        return topic;
    }

    /**
     * Registers the provided service and blocks until the registration
     * completes.
     * @param providerIdentity The handle which identifies the user on
     *     whose behalf the service registration request will be
     *     processed.
     * @return true if the registration succeeded.
     */
    public bool registerService(string serviceName,
                                      UserHandleImpl providerIdentity,
                                      CorrelationID correlationId,
                                      ServiceRegistrationOptionsImpl registrationOptions
                                      )
    {
        // Requires an established session, and registers the correlation id before the request is
        // sent; a duplicate id throws before anything is sent.
        if (status() != SessionStatus.SESSION_ESTABLISHED)
        {
            throw new System.InvalidOperationException("Session Not Started");
        }

        if (0 != d_correlationRegistry.addEntry(correlationId,
                                        d_serviceManager.correlationCanceler())) {
            throw new DuplicateCorrelationIDException(
                    "Non unique correlation Id: " + correlationId);
        }
        VolatileBoolean boolResult = new VolatileBoolean(false);
        // Starts at 0 with a maximum of 1, so WaitOne blocks until the completion callback
        // releases it once. If the callback has already run, WaitOne returns at once.
        Semaphore semaphore = new Semaphore(0, 1);
        ServiceManager_Types.CompletionCallback callback =
            new AnonymousCompletionCallback(this,
                                            semaphore,
                                            boolResult,
                                            correlationId);

        d_serviceManager.registerService(serviceName,
                                         providerIdentity, 
                                         correlationId,
                                         registrationOptions,
                                         callback);
        semaphore.WaitOne();
        // The result was written by the callback before it released the semaphore, so it is
        // available once WaitOne returns.
        return boolResult.d_value;
    }

    /// <summary>
    /// Completion for registerService: it clears the correlation entry, stores whether the
    /// registration succeeded, then releases the waiting caller.
    /// </summary>
    private class AnonymousCompletionCallback: ServiceManager_Types.CompletionCallback {
        private ProviderSessionImpl d_instance;
        private Semaphore d_semaphore;
        private VolatileBoolean d_boolResult;
        private CorrelationID   d_correlationId;
        public AnonymousCompletionCallback(ProviderSessionImpl instance,
                                           Semaphore semaphore,
                                           VolatileBoolean boolResult,
                                           CorrelationID correlationId)
        {
            d_instance = instance;
            d_semaphore = semaphore;
            d_boolResult = boolResult;
            d_correlationId = correlationId;
        }

        public void onComplete(DetailedResult result, ServiceImpl service)
        {
            d_instance.d_correlationRegistry.removeEntry(d_correlationId);
            d_boolResult.d_value = !result.isFailure();
            d_semaphore.Release();
        }
    }

    /// <summary>
    /// Same checks as registerService, but returns right away; the completion callback only clears
    /// the correlation entry.
    /// </summary>
    public void registerServiceAsync(string serviceName,
                                      UserHandleImpl providerIdentity,
                                      CorrelationID correlationId,
                                      ServiceRegistrationOptionsImpl registrationOptions)
    {
        if (status() != SessionStatus.SESSION_ESTABLISHED)
        {
            throw new System.InvalidOperationException("Session Not Started");
        }

        if (0 != d_correlationRegistry.addEntry(correlationId, d_serviceManager.correlationCanceler())) {
            throw new DuplicateCorrelationIDException(
                    "Non unique correlation Id: " + correlationId);
        }
        ServiceManager_Types.CompletionCallback callback =
                            new AnonymousCompletionCallbackAsync(this,
                                              correlationId);

        d_serviceManager.registerService(serviceName,
                                         providerIdentity,
                                         correlationId,
                                         registrationOptions,
                                         callback);
    }


    private class AnonymousCompletionCallbackAsync : ServiceManager_Types.CompletionCallback
    {
        private ProviderSessionImpl d_instance;
        private CorrelationID d_correlationId;

        public AnonymousCompletionCallbackAsync(ProviderSessionImpl instance,
                                           CorrelationID correlationId)
        {
            d_instance = instance;
            d_correlationId = correlationId;
        }

        public void onComplete(DetailedResult result, ServiceImpl service)
        {
            d_instance.d_correlationRegistry.removeEntry(d_correlationId);
        }
    }

    /// <summary>
    /// Only PublishEventImpl events are accepted. Contributor events are sent as a request through
    /// the request's service provider identity; all others go to the subscriber manager in
    /// PROTOCOL_V3 mode and to the local publish otherwise.
    /// </summary>
    public void publish(EventImpl eventObj)
    {
        PublishEventImpl event_impl = eventObj as PublishEventImpl;
        if (event_impl == null) {
            getLogger().warning("Attempted to publish non-publishable event");
            throw new System.ArgumentException("event must be a PublishEvent");
        }

        // The status check takes the session lock, but publishing itself happens outside it.
        lock (this)
        {
            if (status() != SessionStatus.SESSION_ESTABLISHED)
            {
                throw new System.InvalidOperationException("Session Not Started");
            }
        }

        if (event_impl.isContributorEvent())
        {
            RequestImpl request = event_impl.request();
            if (request != null) {
                sendRequest(request,
                        ((ServiceImpl)request.service()).providerIdentity(),
                        new EventQueueImpl(),
                        new CorrelationID(),
                        null);
            }
        }
        else
        {
            if(d_platformProxy.protocolMode() ==
                                PlatformProxy.ProtocolMode.PROTOCOL_V3)
            {
                d_subscriberManager.publish(event_impl);
            }
            else {
                publish(event_impl);
            }
        }
    }

    /// <summary>
    /// IOExceptions from the response manager are swallowed, so the caller is not told that sending
    /// failed.
    /// </summary>
    public void sendResponse(EventImpl eventObj, bool isPartialResponse)
    {
        if (status() != SessionStatus.SESSION_ESTABLISHED)
        {
            throw new System.InvalidOperationException("Session Not Started");
        }

        try
        {
            d_responseManager.sendResponse(eventObj, isPartialResponse);
        }
        catch (IOException) {
            // Intentionally ignore the errors.
        }
    }

    /// <summary>
    /// Each entry finds or adds its topic, and the topic state manager decides under the topic lock
    /// whether a TOPIC_STATUS message is due. Each message is published as its own event.
    /// </summary>
    private void onSubscriptionRequest(Subscribe request)
    {
        foreach(SubscribeEntry entry in request.list()) {
            getLogger().info("Topic subscribed: " + entry.topic());
            long topicId = entry.topicId();
            // Subscribe entries are expected to carry a nonzero topic id.
            Trace.Assert(topicId != 0);
            TopicImpl topic = d_topicManager.findOrAddTopic(topicId, entry.topic());
            lock(topic) {
                MessageImpl msg = TopicStateManager.onSubscribe(topic,
                                                                entry.topic(),
                                                                getAdminSchema());

                if (msg != null) {
                    d_eventPublisher.publishEvent(
                        EventFactory.createSimpleEvent(
                            Event.EventType.TOPIC_STATUS, msg));
                }
            }
        }
    }

    private void onResubscriptionRequest(Resubscribe request) {
    }

    /// <summary>
    /// Unknown topic ids are logged and skipped. For known topics, TopicStateManager.onUnsubscribe
    /// runs under the same per-topic lock that subscription and the failover timer use.
    /// </summary>
    private void onUnsubscriptionRequest(Unsubscribe request){
        foreach(UnsubscribeEntry entry in request.list()) {
            long topicId = entry.topicId();
            TopicImpl topic = d_topicManager.getTopic(topicId);
            if (topic == null) {
                getLogger().warning("Received UNSUBSCRIBE request" +
                                    " for unknown topicId " + topicId +
                                    ", ignoring");
                continue;
            }
            getLogger().info("Topic unsubscribed: " + topic.uts());

            lock ( topic)
            {
                MessageImpl msg = TopicStateManager.onUnsubscribe(
                                        topic,
                                        getAdminSchema());

                if (msg != null) {
                    d_eventPublisher.publishEvent(
                        EventFactory.createSimpleEvent(
                            Event.EventType.TOPIC_STATUS, msg));
                }
            }
        }
    }

    /// <summary>
    /// Each known topic gets a new correlation id stored in d_pendingRecapRequests and a TopicRecap
    /// message carrying that id. The application is expected to answer with a 9999 event using the
    /// id, which publish then checks and removes. All the messages go out as one event.
    /// </summary>
    protected void onRecapRequest(RecapRequest request)
    {
        List<MessageImpl> newMessages = new List<MessageImpl>();
        foreach(RecapRequestEntry entry in request.list()) {
            long topicId = entry.topicId();
            TopicImpl topic = d_topicManager.getTopic(topicId);

            if (topic == null) {
                getLogger().warning("Received RECAP request" +
                                    " for unknown topicId " + topicId +
                                    ", ignoring");
                continue;
            }
            CorrelationID solicitedId = new CorrelationID();
            lock (d_pendingRecapRequests) {
                d_pendingRecapRequests[solicitedId] = topic;
            }
            MessageImpl msg =
                null;
            msg = AdminEventsUtil.createTopicStatusMessage(
                                        getAdminSchema(),
                                        TOPIC_RECAP,
                                        solicitedId,
                                        topicId,
                                        topic.uts());
            getLogger().info("Received Recap Request: " + topic.uts());
            Trace.Assert(msg.AsElement != null);
            newMessages.Add(msg);
        }
            // deliver RecapRequest to session event handler
        if (newMessages.Count > 0) {
            d_eventPublisher.publishEvent(
                EventFactory.createSimpleEvent(
                    Event.EventType.TOPIC_STATUS, newMessages));
        }
    }

    /// <summary>
    /// Marks each known topic inactive. Only allocated topics produce a TopicDeactivated message,
    /// and those messages are published together as one event.
    /// </summary>
    protected void onDeactivateTopicRequest(DeactivateTopic request)
    {
        List<MessageImpl> newMessages = new List<MessageImpl>();
        foreach(DeactivateTopicEntry entry in request.list()) {
            long topicId = entry.TopicId();
            TopicImpl topic = d_topicManager.getTopic(topicId);

            if (topic == null) {
                getLogger().warning("Received DEACTIVATE request" +
                                    " for unknown topicId " + topicId +
                                    ", ignoring");
                continue;
            }

            // The flag is changed even for a topic that is not allocated, so later publishes skip
            // it even though no event was raised for it.
            topic.setActive(false);
            getLogger().info("Deactivated Topic: " + topic.uts());

            if ( topic.isAllocated())
            {
                MessageImpl msg =
                    AdminEventsUtil.createTopicStatusMessage(
                                                getAdminSchema(),
                                                TOPIC_DEACTIVATED,
                                                 new CorrelationID(),
                                                 topicId,
                                                 topic.uts());
                newMessages.Add(msg);
            }
            
        }

        if (newMessages.Count > 0)
        {
            d_eventPublisher.publishEvent(
                EventFactory.createSimpleEvent(
                    Event.EventType.TOPIC_STATUS, newMessages));
        }
    }

    /// <summary>
    /// Marks each known topic active and, when a last tick sequence is given, sets the topic's
    /// counter to it, so the next locally incremented number continues from that value. Only
    /// allocated topics produce a TopicActivated message.
    /// </summary>
    protected void onActivateTopicRequest(ActivateTopic request)
    {
        List<MessageImpl> newMessages = new List<MessageImpl>();
        foreach (ActivateTopicEntry entry in request.List()) {
            long topicId = entry.TopicId();
            TopicImpl topic = d_topicManager.getTopic(topicId);

            if (topic == null) {
                getLogger().warning("Received ACTIVATE request" +
                                    " for unknown topicId " + topicId +
                                    ", ignoring");
                continue;
            }

            topic.setActive(true);
            getLogger().info("Activated Topic: " + topic.uts());
            if (entry.LastTickSequence() != null) {
                topic.getAndSetSequenceNumber((int)entry.LastTickSequence());
            }

            if (topic.isAllocated())
            {
                MessageImpl msg =
                        AdminEventsUtil.createTopicStatusMessage(
                                                    getAdminSchema(),
                                                    TOPIC_ACTIVATED,
                                                    new CorrelationID(),
                                                    topicId,
                                                    topic.uts());
                newMessages.Add(msg);
            }
        }

        if (newMessages.Count > 0)
        {
            d_eventPublisher.publishEvent(
                EventFactory.createSimpleEvent(
                    Event.EventType.TOPIC_STATUS, newMessages));
        }
    }

    /// <summary>
    /// Blocking resolve without creation.
    /// </summary>
    public void resolve(TopicListImpl resolutionList,
                               ResolveMode resolveMode,
                               UserHandleImpl providerIdentity)
    {
        resolve(resolutionList, resolveMode, false,
                     providerIdentity);
    }

    /// <summary>
    /// Waits for one callback per list entry. Example: with three entries the semaphore is created
    /// with a maximum of 3, and the loop calls WaitOne three times, each call matched by one
    /// onResolved release.
    /// </summary>
    public void resolve(TopicListImpl resolutionList,
                               ResolveMode resolveMode,
                               bool createTopics,
                               UserHandleImpl providerIdentity)
    {
        int size = resolutionList.size();
        System.Threading.Semaphore completionSemaphore = new System.Threading.Semaphore(0, size);
        resolveAsync(resolutionList, resolveMode, createTopics, providerIdentity, 
            new AnonymousTopicResolvedCallback(this, completionSemaphore, resolutionList));
        
        for(int i = 0; i < size; ++i) {
            completionSemaphore.WaitOne();
        }
    }

    /// <summary>
    /// Used by the blocking resolve: each call clears the entry's correlation id and releases one
    /// semaphore slot.
    /// </summary>
    private class AnonymousTopicResolvedCallback : TopicResolvedCallback
    {
        private ProviderSessionImpl d_instance;
        private Semaphore d_semaphore;
        private TopicListImpl d_resolutionList;

        public AnonymousTopicResolvedCallback(ProviderSessionImpl instance, Semaphore semaphore, TopicListImpl resolutionList)
        {
            d_instance = instance;
            d_semaphore = semaphore;
            d_resolutionList = resolutionList;
        }

        public void onResolved(int index)
        {
            d_instance.d_correlationRegistry.removeEntry(d_resolutionList.getCorrelationId(index));
            d_semaphore.Release();
        }
    }

    /// <summary>
    /// Blocking variant that also creates resolved topics that have no id.
    /// </summary>
    public void createTopics(TopicListImpl resolutionList,
                                    ResolveMode resolveMode,
                                    UserHandleImpl providerIdentity)
    {
        resolve(resolutionList, resolveMode, true, providerIdentity);
    }

    /// <summary>
    /// Non-blocking variant with creation. Correlation entries are cleared as results arrive, and
    /// the results themselves reach the application only as events.
    /// </summary>
    public void createTopicsAsync(TopicListImpl resolutionList,
                                         ResolveMode resolveMode,
                                         UserHandleImpl providerIdentity)
    {
        bool createTopics = true;
        resolveAsync(resolutionList, resolveMode, createTopics, providerIdentity);
    }

    public void resolveAsync(TopicListImpl resolutionList,
                                    ResolveMode resolveMode,
                                    bool createTopics,
                                    UserHandleImpl providerIdentity)
    {
        resolveAsync(resolutionList,
                     resolveMode,
                     createTopics,
                     providerIdentity, 
                     new AnonymousTopicResolvedCallbackAsync(this, 
                                                             resolutionList));
    }

    /// <summary>
    /// Used by the non-blocking resolve; it only clears the entry's correlation id from the
    /// registry.
    /// </summary>
    private class AnonymousTopicResolvedCallbackAsync : TopicResolvedCallback
    {
        private ProviderSessionImpl d_instance;
        private TopicListImpl d_resolutionList;

        public AnonymousTopicResolvedCallbackAsync(ProviderSessionImpl instance, TopicListImpl resolutionList)
        {
            d_instance = instance;
            d_resolutionList = resolutionList;
        }

        public void onResolved(int index)
        {
            d_instance.d_correlationRegistry.removeEntry(d_resolutionList.getCorrelationId(index));
        }
    }

    /// <summary>
    /// Requires an established session, registers every entry's correlation id and then starts
    /// resolution. The callback chain is built before registration, and resolution is started only
    /// after every id has been accepted.
    /// </summary>
    public void resolveAsync(TopicListImpl resolutionList,
                                    ResolveMode resolveMode,
                                    bool createTopics,
                                    UserHandleImpl providerIdentity,
                                    TopicResolvedCallback callback)
    {
        if (status() != SessionStatus.SESSION_ESTABLISHED)
        {
            throw new System.InvalidOperationException("Session Not Started");
        }

        TopicResolutionCompletionCallback requestCallback =
                                            new TopicResolutionToCreationCallback(
                                                    resolutionList,
                                                    createTopics,
                                                    d_sessionOptions.isCompat33x(),
                                                    providerIdentity,
                                                    getAdminSchema(),
                                                    d_eventPublisher,
                                                    d_serviceManager,
                                                    d_topicManager,
                                                    d_platformProxy,
                                                    callback);
        foreach (TopicListImpl.Entry entry in resolutionList.list()) {
            CorrelationID cid = entry.getCorrelationId();
            // The entry's topic string is stored with its correlation id; a duplicate id throws
            // before the topic manager is called.
            if (0 != d_correlationRegistry.addEntry(cid, entry.getUts())) {
                throw new DuplicateCorrelationIDException(
                                "Non unique correlation Id: " + cid);
            }
        }
        d_topicManager.resolve(resolutionList,
                               resolveMode ==
                                   ResolveMode.AUTO_REGISTER_SERVICES,
                               providerIdentity,
                               requestCallback);
        return;
    }

    /// <summary>
    /// After service manager failover, the topic manager re-creates topics and reports to a new
    /// sink, which then replays the tick cache and arms the unsubscribe timer.
    /// </summary>
    override protected void onServiceManagerFailoverDone() {
        TopicManagerFailoverSink sink = new TopicManagerFailoverSink(this);
        d_topicManager.failover(sink,sink);
    }

    /// <summary>
    /// Default factory producing ResponseManagerImpl over the session's event publisher, admin
    /// schema, platform proxy and session id.
    /// </summary>
    private class DefaultResponseManagerFactory : ResponseManagerFactory {
        public ResponseManager createResponseManager(
                                                    EventPublisher eventPublisher,
                                                    SchemaImpl adminSchema,
                                                    PlatformProxy platform,
                                                    int sessionId) {
            return new ResponseManagerImpl(
                                        eventPublisher,
                                        adminSchema,
                                        platform,
                                        sessionId);
        }
    }
}

}
