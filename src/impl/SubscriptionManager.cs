/*
 * Tracks a session's subscriptions from the first request until they end. Subscribe and
 * resubscribe record each correlation ID in a SubscriptionRegistry, group topics by service
 * (opening missing services first) and send requests in batches through the RequestProvider.
 * Response handlers match each result to a pending SubscriptionHandle by topic string, move the
 * handle through the SubscriptionStatus states, store stream IDs in the registry and publish
 * SUBSCRIPTION_STATUS events on the admin publisher. Cancellation comes in through the
 * CorrelationCanceler. Lost subscriptions, admin data, failover and incoming subscription data
 * arrive through the public handlers, and data events go out on a separate publisher. The
 * registry's own read/write lock guards its entries, while d_lock keeps a cancel and a subscribe
 * response from interleaving, so a handle canceled mid-flight is already UNSUBSCRIBED when its
 * response is applied.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Handle states are kept as int inside SubscriptionHandle and compared against
    /// SubscriptionStatus values cast to int. Batch sizes for every outgoing request are capped by
    /// the two MAX constants declared below.
    /// </summary>
    internal class SubscriptionManager
    {
        /// <summary>
        /// Message type used to report a subscription that ended. It covers the cancel of a
        /// subscription that had already started and every entry named in a lost-subscription
        /// notice.
        /// </summary>
        private static readonly Name SUBSCRIPTION_TERMINATED =
            Name.GetName("SubscriptionTerminated");
        /// <summary>
        /// Message type used when a subscription is canceled while its handle was still in
        /// SUBSCRIBING, before any subscribe response had changed that state.
        /// </summary>
        private static readonly Name SUBSCRIPTION_FAILURE =
            Name.GetName("SubscriptionFailure");
        /// <summary>
        /// Schema property read in handleAdminData. When an admin message's event definition
        /// carries it, its text chooses the event type the message is published under instead of
        /// ADMIN.
        /// </summary>
        private static readonly Name CATEGORY_MAPPING =
            Name.GetName("categoryMapping");

        /// <summary>
        /// States of a SubscriptionHandle. setSubscriptionStatus swaps in a new state and returns
        /// the old one, so callers can tell what happened concurrently. A new subscribe starts in
        /// SUBSCRIBING, a successful response moves it to WAITING_FOR_MESSAGES, and a cancel moves
        /// it to UNSUBSCRIBED. A resubscribe of a handle that is past SUBSCRIBING starts the new
        /// handle in RESUBSCRIBING.
        /// </summary>
        public enum SubscriptionStatus
        {
            /// <summary>
            /// The explicit zero fixes the numbering that the int casts rely on; the later states
            /// follow as 1 to 4 in the order written.
            /// </summary>
            SUBSCRIBING         = 0,
            WAITING_FOR_MESSAGES
          , RECEIVING_MESSAGES
          , UNSUBSCRIBED
          , RESUBSCRIBING
        }

        /// <summary>
        /// Source text put into status messages that this class builds itself for cancels and local
        /// failures, as opposed to messages that carry the server's source ID.
        /// </summary>
        private const string  s_source = "SubscriptionManager";

        private SessionOptionsImpl d_sessionOptions;
        private SchemaImpl         d_adminSchema;
        /// <summary>
        /// Created in the constructor rather than passed in. It is shared with
        /// d_secureLoggingHelper and, through subscriptionRegistry(), with other code, and it has
        /// its own read/write lock apart from d_lock.
        /// </summary>
        private SubscriptionRegistry d_subscriptionRegistry;
        /// <summary>
        /// Every status and admin event goes out here; only subscription data events built in
        /// processSubscriptionDataMessage use d_dataPublisher.
        /// </summary>
        private EventPublisher d_adminPublisher;
        private EventPublisher d_dataPublisher;
        private ServiceManager d_serviceManager;
        private RequestProvider d_requestProvider;
        private SecureLoggingHelper d_secureLoggingHelper;
        /// <summary>
        /// Handed out by correlationCanceler(); its cancel method is the only route into the
        /// private unsubscribe.
        /// </summary>
        private CorrelationCanceler d_correlationCanceler;

        /// <summary>
        /// Held for the whole of unsubscribe and while subscribe and resubscribe results are
        /// applied, so a cancel and a response touching the same handle are applied one after the
        /// other, never interleaved.
        /// </summary>
        private object d_lock; // lock for SubscriptionManager

        private Logger d_logger;

        // Maximum size for User Topic List exposed by Subscription providers.
        private static readonly int MAX_UTS_PER_REQUEST = 1000;

        // Maximum Subscription handles that the SAPI exposes as part of an
        // unsubscibe request.
        private static readonly int MAX_SUBSCRIPTION_HANDLES_PER_REQUEST
                = 100000;

        // CREATORS
        public SubscriptionManager(
            SessionOptionsImpl sessionOptions,
            SchemaImpl adminSchema,
            EventPublisher adminPublisher,
            EventPublisher dataPublisher,
            ServiceManager serviceManager,
            RequestProvider requestManager,
            int sessionId)
        {
            // The logger name ends in the session ID, so output from the managers of different
            // sessions stays apart.
            d_logger = Logger.getLogger(
                           "bravelor.Session.SubscriptionManager."
                            + sessionId);

            d_sessionOptions = sessionOptions;
            d_adminSchema = adminSchema;
            // The same registry instance is given to the secure logging helper on the next lines,
            // so its logging sees exactly the entries this manager adds and removes.
            d_subscriptionRegistry = new SubscriptionRegistry();
            d_adminPublisher = adminPublisher;
            d_dataPublisher = dataPublisher;
            d_serviceManager = serviceManager;
            d_requestProvider = requestManager;
            d_secureLoggingHelper = new SecureLoggingHelper(d_subscriptionRegistry);

            d_correlationCanceler = new AnonymousClassCorrelationCanceler(this);

            d_lock = new object();
        }

        // MANIPULATORS
        public SubscriptionRegistry subscriptionRegistry()
        {
            return d_subscriptionRegistry;
        }

        public CorrelationCanceler correlationCanceler()
        {
            return d_correlationCanceler;
        }


        /// <summary>
        /// Batch limit for subscribe requests. It is true once 1000 topics are queued, so
        /// prepareSubscriptionRequests flushes a batch at exactly 1000 and never builds a larger
        /// one.
        /// </summary>
        private bool isRequestLargeEnough(SubscriptionRequest request)
        {
            return request.topicStringList().Count >= MAX_UTS_PER_REQUEST;
        }

        /// <summary>
        /// The same 1000-entry limit, applied to the resubscription batches built in
        /// immediateResubscribe.
        /// </summary>
        private bool isRequestLargeEnough(ResubscriptionRequest request)
        {
            return request.resubscriptionList().Count >= MAX_UTS_PER_REQUEST;
        }

        /// <summary>
        /// Unsubscribe batches hold up to 100000 server handles, and unsubscribe flushes one as
        /// soon as that count is reached.
        /// </summary>
        private bool isRequestLargeEnough(UnsubscriptionRequest request)
        {
            return request.subscriptionHandle().Count >=
                    MAX_SUBSCRIPTION_HANDLES_PER_REQUEST;
        }

        /// <summary>
        /// Registers every correlation ID before anything is sent, because
        /// prepareSubscriptionRequests later finds each handle by looking it up in the registry. A
        /// duplicate ID makes addCorrelators throw, and then nothing is sent for any entry of the
        /// list. completionCb is stored in each handle and receives onFailure when that
        /// subscription fails, is canceled or is lost.
        /// </summary>
        public void subscribe(IList<Subscription> subscriptionList,
                              UserHandleImpl identity,
                              string userOptions,
                              SubscriptionStatusCallback completionCb)
        {
            Trace.Assert(null != completionCb);
            addCorrelators(subscriptionList, identity, userOptions, completionCb);
            subscribeImpl(subscriptionList, true, identity, userOptions);
        }

        /// <summary>
        /// Resubscribing replaces the registry entries of existing correlation IDs. Every ID must
        /// already be registered; otherwise resubscribeImpl throws NotFoundException before it
        /// changes any entry.
        /// </summary>
        public void resubscribe(IList<Subscription> subscriptionList,
                                string userOptions)
        {
            if (subscriptionList == null) {
                throw new ArgumentException("Null subscriptionList for resubscribe");
            }
            resubscribeImpl(subscriptionList, userOptions);
        }

        /// <summary>
        /// Cancels each correlator in turn: its registry entry is removed, the user's callback gets
        /// onFailure and its handle is marked UNSUBSCRIBED. Only handles whose old state was not
        /// SUBSCRIBING go into the server request. A handle still in SUBSCRIBING is caught later,
        /// when its subscribe response reaches processSubscriptionResult, sees UNSUBSCRIBED and
        /// returns -1, so handleSubscriptionResponse unsubscribes it then.
        /// </summary>
        private void unsubscribe(IList<CorrelationID> correlators,
            IList<MessageOption> userOptionsList)
        {
            UnsubscriptionRequest request = new UnsubscriptionRequest();
            var statusMsgs = new List<MessageImpl>();

            // Because d_lock is held for the whole pass, a subscribe response for any of these
            // handles is applied either entirely before or entirely after this cancel.
            lock (d_lock)
            {
                for (int i = 0; i < correlators.Count; ++i)
                {
                    CorrelationID c = correlators[i];
                    if (Logger.isLoggable(TraceLevel.Verbose))
                    {
                        d_logger.verbose("Cancel subscription: " + c);
                    }

                    // A null entry means the correlator is unknown or already removed. It is
                    // skipped, but the flush check at the bottom of the loop still runs for it.
                    SubscriptionRegistry.SubscriptionRegEntry e =
                        d_subscriptionRegistry.removeEntry(c);

                    if (null != e)
                    {
                        SubscriptionHandle sInfo = e.subscriptionHandle();
                        sInfo.completionCb().onFailure(sInfo.correlationId());
                        // setSubscriptionStatus returns the old state. Any state other than
                        // SUBSCRIBING counts as started, so that handle's server handle is queued
                        // for the unsubscription request.
                        int result = sInfo.setSubscriptionStatus(
                            (int)SubscriptionStatus.UNSUBSCRIBED);
                        bool hasStarted = (result != (int)SubscriptionStatus.SUBSCRIBING);
                        if (hasStarted)
                        {
                            request.subscriptionHandle().Add(
                                sInfo.subscriptionHandle());
                        }

                        // Generate admin event
                        MessageImpl m = AdminEventsUtil.createSubscriptionStatusMsg(
                            d_adminSchema
                          , hasStarted
                          ? SUBSCRIPTION_TERMINATED
                          : SUBSCRIPTION_FAILURE
                          , s_source
                          , 0
                          , "CANCELED"
                          , "Subscription canceled"
                          , ""
                          , sInfo.correlationId()
                          , sInfo.topicString());
                        // The message is SubscriptionTerminated for a started subscription and
                        // SubscriptionFailure otherwise, with code 0 and category CANCELED in both
                        // cases. A null message is simply not added to the event.
                        if (null != m)
                        {
                            statusMsgs.Add(m);
                        }

                        // serviceImpl is set only once prepareSubscriptionRequests has handled
                        // this handle, so a cancel that comes before that point skips the secure
                        // log.
                        if (sInfo.serviceImpl() != null) {
                            SecureLoggingHelper.logCorrelationID(
                                sInfo.serviceImpl().secureLogger(),
                                c,
                                "Cancel subscription "
                                    + sInfo.subscriptionString());
                        }
                    }

                    // A batch is flushed when it reaches 100000 handles or at the last correlator,
                    // whichever comes first. For example, with three correlators of which only the
                    // first had started, one request carrying one handle is sent at i == 2. An
                    // empty batch is never sent.
                    if (isRequestLargeEnough(request) ||
                     i == correlators.Count - 1)
                    {
                        if (request.subscriptionHandle().Count > 0)
                        {
                            sendUnsubscriptionRequest(request, userOptionsList);
                            // Clearing after the send lets the same request object collect the
                            // next batch.
                            request.subscriptionHandle().Clear();
                        }
                    }
                }

                // All status messages from one cancel call are published together as a single
                // SUBSCRIPTION_STATUS event, still under d_lock.
                if (statusMsgs.Count > 0)
                {
                    EventImpl statusEvent = EventFactory
                        .createSimpleEvent(Event.EventType.SUBSCRIPTION_STATUS,
                                           statusMsgs);
                    d_adminPublisher.publishEvent(statusEvent);
                }
            }
        }

        /// <summary>
        /// Sends a batch of server subscription handles to be closed, with no identity and no
        /// correlation ID; the reply goes through AnonymousClassResponseHandlerUnsub. Both
        /// unsubscribe and handleSubscriptionResponse send through this method.
        /// </summary>
        private void sendUnsubscriptionRequest(
            UnsubscriptionRequest request,
            IList<MessageOption> userOptionsList)
        {
            if (Logger.isLoggable(TraceLevel.Info))
            {
                d_logger.log(TraceLevel.Info, " <-- UnsubscriptionRequest = "
                             + PlainTextEncoderUtil.encodeToString(request));
            }

            d_requestProvider.sendForceRequest(
                new AnonymousClassResponseHandlerUnsub(this)
              , null     // identity
              , request  // encodable
              , null     // correlationId
              , 1210     // unsubscribe request msgType
              , 0      // requestGroupId
              , null   // addressStack
              , null   // psAddressStack
              , userOptionsList
              , true   // advertize
              , false  // normalize
              , 0      // postRequestGroupId
                );
        }

        /// <summary>
        /// Sends every registered subscription again, reusing the existing registry entries without
        /// adding new ones and without calling the user callbacks. Handles already in
        /// WAITING_FOR_MESSAGES are flagged so that their next successful response overwrites their
        /// stream IDs without publishing a second started message. Entries are grouped by identity
        /// and user options, because subscribeImpl takes one identity and one options string per
        /// call.
        /// </summary>
        public virtual void failover()
        {
            var allStreamIds = new List<SubscriptionRegistry.SubscriptionRegEntry>();
            // The registry fills allStreamIds with its entries; as the log line notes, entries
            // that were canceled may be among them.
            d_subscriptionRegistry.clearAllStreamIds(allStreamIds);
            d_logger.info("Try to failover " + allStreamIds.Count +
                    " subscriptions( including the cancelled ).");

            if (allStreamIds.Count == 0)
            {
                return;
            }

            // Per Identity User oiption pair
            var subsPerIdentityMap = new Dictionary<
                                                 IdentityUserOptionPair
                                               , IList<SubscriptionHandle>>();

            foreach (var subsEntry in allStreamIds)
            {
                SubscriptionHandle sIterm = subsEntry.subscriptionHandle();
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    d_logger.verbose("Failover " + sIterm.subscriptionString());
                }

                // Only handles that already had a successful response get the failover flag.
                // Handles still in SUBSCRIBING are treated by processSubscriptionResult as
                // receiving their first response.
                if (sIterm.subscriptionStatus() ==
                        (int)SubscriptionStatus.WAITING_FOR_MESSAGES)
                {
                    sIterm.setFailOver(true);
                }

                // Grouping follows IdentityUserOptionPair equality. Two handles share a group only
                // when their identities compare equal with == and their option strings are equal,
                // where null matches only null.
                IdentityUserOptionPair key = new IdentityUserOptionPair(
                        sIterm.userHandle(), sIterm.userOptions());
                IList<SubscriptionHandle> values = null;
                if (!subsPerIdentityMap.TryGetValue(key, out values)) {
                    values = new List<SubscriptionHandle>();
                    subsPerIdentityMap[key] = values;
                }
                values.Add(sIterm);
            }

            // Each group is rebuilt as plain Subscription values carrying the stored subscription
            // string and correlation ID. subscribeImpl then qualifies and groups them by service
            // again, and prepareSubscriptionRequests finds the unchanged registry entries by
            // correlation ID.
            foreach (var subsPerIdentity in subsPerIdentityMap.Values)
            {
                var subscriptions = new List<Subscription>();
                foreach (var item in subsPerIdentity)
                {
                    subscriptions.Add(new Subscription(item.subscriptionString(),
                                                       item.correlationId()));
                }

                // A group's list gets its first handle in the same pass that creates it, so every
                // group here is non-empty. The first handle's identity and options stand for the
                // whole group.
                if (subscriptions.Count > 0)
                {
                    subscribeImpl(subscriptions,
                            true,
                            subsPerIdentity[0].userHandle(),
                            subsPerIdentity[0].userOptions());
                }
            }
        }

        /// <summary>
        /// Decodes a SubscriptionLost message from the payload and passes it to
        /// processSubscriptionLostMessage; the prolog is not read. An IOException during decoding
        /// is logged and not rethrown, and processing still runs afterwards.
        /// </summary>
        public virtual void handleSubscriptionLost(
            MessageProlog prolog, ByteBuffer payload)
        {
            SubscriptionLost subscriptionLost = new SubscriptionLost();

            ByteBufferInputStream bbis = new ByteBufferInputStream(payload);

            try
            {
                BerDecoderUtil.decode(bbis, subscriptionLost);
                if (Logger.isLoggable(TraceLevel.Info))
                {
                    d_logger.log(TraceLevel.Info, " --> SubscriptionLost = "
                            + PlainTextEncoderUtil.encodeToString(
                                subscriptionLost));
                }
            }
            catch (IOException e)
            {
                d_logger.log(TraceLevel.Verbose,
                    "Failed to decode subscription lost message", e);
            }
            // This second log sits after the try block, so it is written even when decoding threw.
            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                d_logger.verbose("SubscriptionLost = "
                        + PlainTextEncoderUtil.encodeToString(subscriptionLost));
            }
            processSubscriptionLostMessage(subscriptionLost);
        }

        /// <summary>
        /// Stream IDs and result codes are parallel lists: results[i] describes
        /// subscriptionStreamId()[i], so the results list must be at least as long as the ID list.
        /// One stream ID may map to several registry entries. Each of them is removed, gets
        /// onFailure and is reported with a SubscriptionTerminated message that carries the
        /// server's source, code, category, subcategory and text.
        /// </summary>
        public void processSubscriptionLostMessage(
            SubscriptionLost subscriptionLost)
        {
            IList<long> idList = subscriptionLost.subscriptionStreamId();
            IList<ResultCode> results = subscriptionLost.result();

            int idLen = idList.Count;
            IList<MessageImpl> statusMsgs = new List<MessageImpl>(idLen);
            for (int i = 0; i < idLen; ++i)
            {
                ResultCode result = results[i];
                // removeSubscriptionEntries drops every correlator bound to this stream ID. For
                // example, two correlators sharing stream 42 both get a terminated message from a
                // single lost notice.
                IList<SubscriptionRegistry.SubscriptionRegEntry> entries =
                    d_subscriptionRegistry.removeSubscriptionEntries(idList[i]);
                if (null != entries)
                {
                    int entriesLen = entries.Count;
                    for (int j = 0; j < entriesLen; ++j)
                    {
                        SubscriptionRegistry.SubscriptionRegEntry e = entries[j];
                        var subsHandle = e.subscriptionHandle();
                        subsHandle.completionCb().onFailure(subsHandle.correlationId());
                        if (Logger.isLoggable(TraceLevel.Info))
                        {
                            d_logger.info("Subscription terminated. Errorcode: "
                                  + result.result().toInt()
                                  + " - "  + result.resultText()
                                  + " for: " + subsHandle.topicString());
                        }
                        MessageImpl m = AdminEventsUtil.createSubscriptionStatusMsg(
                                d_adminSchema,
                                SUBSCRIPTION_TERMINATED,
                                result.sourceId(),
                                (int) result.result().toInt(),
                                result.category(),
                                result.resultText(),
                                result.subcategory(),
                                e.correlationId(),
                                subsHandle.topicString());
                        // Every message that is created is also written to the secure log of the
                        // handle's service.
                        if (null != m)
                        {
                            statusMsgs.Add(m);
                            SecureLoggingHelper.logMessage(
                                subsHandle.serviceImpl().secureLogger(),
                                m);
                        }
                        else
                        {
                            d_logger.warning("Failed to create subscription"
                                    + " terminated admin msg");
                        }
                    }
                }
                else if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    // A stream ID that no longer has any entries, for example one already
                    // canceled, is only logged at verbose level.
                    d_logger.verbose("No correlators for: " + idList[i]);
                }
            }

            // publish admin event
            EventImpl subsStatusEvent = EventFactory.createSimpleEvent(
                    Event.EventType.SUBSCRIPTION_STATUS,
                    statusMsgs);
            // The status event is published even when statusMsgs is empty, for example when none
            // of the lost stream IDs were still registered.
            d_adminPublisher.publishEvent(subsStatusEvent);
        }

        /// <summary>
        /// Builds an admin event from the payload, resolving correlators through the registry, and
        /// then republishes each message as its own single-message event. The event type defaults
        /// to ADMIN. It is replaced by the type named in the categoryMapping property of the
        /// message's event definition, when that property is present.
        /// </summary>
        public virtual void handleAdminData(
            MessageProlog prolog, ByteBuffer payload)
        {
            EventImpl aEvent = EventFactory.createAdminEvent(
                d_subscriptionRegistry, d_sessionOptions.allowMultipleCorrelatorsPerMsg(),
                payload);

            foreach (MessageImpl msg in aEvent)
            {
                Event.EventType eventType = Event.EventType.ADMIN;
                // eventType is assigned only as the last step of the try block, so any exception
                // caught below leaves it at ADMIN.
                try
                {
                    // The event definition is looked up by the message's root element name, in the
                    // schema of the message's own service.
                    SchemaElementDefinitionImpl mdImpl =
                        msg.serviceImpl().GetEventDefinitionImpl(
                            msg.rootElement().Name);
                    string mappedName = mdImpl.getProperty(CATEGORY_MAPPING);
                    if (null != mappedName)
                    {
                        eventType = AdminEventsUtil.EventTypeMaker.from(mappedName);
                    }
                }
                catch (NotFoundException e)
                {
                    // A missing definition is only logged, and the message is still published as
                    // an ADMIN event.
                    d_logger.warning(e.Message);
                }
                catch (ArgumentException e)
                {
                    d_logger.warning(e.Message);
                }
                EventImpl event1 = EventFactory
                                  .createSimpleEvent(eventType, msg);
                d_adminPublisher.publishEvent(event1);
            }
        }

        /// <summary>
        /// The registry resolves data messages to their correlators while the event is built, and
        /// the session's allowMultipleCorrelatorsPerMsg setting is passed on to event creation. The
        /// event is secure-logged and then published on the data publisher, not the admin one.
        /// </summary>
        public void processSubscriptionDataMessage(
            MessageProlog prolog, ByteBuffer payload)
        {
            EventImpl e = EventFactory.createSubscriptionDataEvent(
                                        d_subscriptionRegistry,
                                        d_sessionOptions.allowMultipleCorrelatorsPerMsg(),
                                        payload);
            d_secureLoggingHelper.logSubscriptionEvent(e);
            d_dataPublisher.publishEvent(e);
        }

        /// <summary>
        /// Sends subscriptions whose services are expected to be open. Topics are grouped per
        /// service, and each group goes to immediateSubscribe. For a service that getService still
        /// cannot find, each subscription is failed with ERR_SERVICE_NOT_OPEN, which removes its
        /// registry entry and publishes one status event per subscription.
        /// </summary>
        private void subscribeOnOpenedService(IList<Subscription> subscriptions,
                                              UserHandleImpl identity,
                                              string userOptions)
        {
            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                d_logger.verbose("Received subscription request for: "
                              + subscriptions.Count);
            }
            // Partition subscriptions based on service Name.
            Hashtable subscriptionsByService = new Hashtable();
            partitionSubscriptionListByService(subscriptions,
                                               subscriptionsByService);
            foreach (DictionaryEntry entry in subscriptionsByService)
            {
                string serviceName = (string)entry.Key;
                IList<Subscription> list = (IList<Subscription>) entry.Value;
                // The service is looked up again at send time. When this is called from the open
                // callback the service is expected to be present, but a group whose service is
                // still missing is failed rather than sent.
                ServiceImpl serviceImpl = d_serviceManager.getService(serviceName);
                if (null != serviceImpl)
                {
                    immediateSubscribe(serviceImpl, list, identity, userOptions);
                }
                else
                {
                    int len = list.Count;
                    for (int j = 0; j < len; ++j)
                    {
                        Subscription s = list[j];
                        handleSubscriptionFailure(
                            SessionUtil.ERR_SERVICE_NOT_OPEN,
                            "Service " + serviceName + " is not open.",
                            s.SubscriptionString, s.CorrelationID);
                    }
                }
            }
        }

        /// <summary>
        /// With autoOpen, subscriptions whose service getService already returns are gathered into
        /// nonOpenedServiceSubscriptions, which openedServiceSubscriptions then points at, and are
        /// sent at once. For every other service, openService is called and that group is sent from
        /// SubscriptionOpenServiceCompletionCallback once the open completes. For example, two
        /// topics on an open service and one on an unknown service produce one subscribe for the
        /// two now, while the third waits for the open. Without autoOpen, the whole list goes
        /// straight to subscribeOnOpenedService.
        /// </summary>
        private void subscribeImpl(
            IList<Subscription> subscriptions,
            bool autoOpen,
            UserHandleImpl identity,
            string userOptions)
        {
            IList<Subscription> openedServiceSubscriptions = subscriptions;
            IList<Subscription> nonOpenedServiceSubscriptions
                   = new List<Subscription>();

            if (autoOpen)
            {
                // From here on the variable refers to the list filled in the loop below, so the
                // check at the end sees only the subscriptions of services that were already open.
                openedServiceSubscriptions = nonOpenedServiceSubscriptions;

                // Partition subscriptions based on service Name.
                Hashtable subscriptionsByService = new Hashtable();
                // Partitioning qualifies each topic with the session's default service and topic
                // prefix, so the per-service lists hold qualified strings.
                partitionSubscriptionListByService(subscriptions,
                                                   subscriptionsByService);

                // AutoOpen per-service subscriptions.
                foreach (DictionaryEntry entry in subscriptionsByService)
                {
                    string serviceName = (string)entry.Key;
                    var list = (List<Subscription>)entry.Value;
                    if (null != d_serviceManager.getService(serviceName))
                    {
                        ((List<Subscription>)nonOpenedServiceSubscriptions).AddRange(list);
                    }
                    else
                    {
                        // Each list was created for a subscription that was added to it right
                        // away, so it is never empty.
                        Trace.Assert(list.Count > 0);
                        // Each open gets a fresh CorrelationID. If the open fails, the callback
                        // reports the open's DetailedResult against every subscription in this
                        // group.
                        d_serviceManager.openService(
                                 serviceName
                               , new CorrelationID()
                               , new SubscriptionOpenServiceCompletionCallback(this, list, identity, userOptions, serviceName));
                    }
                }
            }
            if (openedServiceSubscriptions.Count > 0)
            {
                subscribeOnOpenedService(openedServiceSubscriptions,
                                         identity,
                                         userOptions);
            }
        }

        /// <summary>
        /// Under the registry write lock, registers one SUBSCRIBING handle per subscription with no
        /// service yet; the service is set later in prepareSubscriptionRequests. The list is added
        /// all or nothing. A correlation ID that is already present, including one repeated earlier
        /// in the same list, throws DuplicateCorrelationIDException, and the finally block undoes
        /// the entries this call added.
        /// </summary>
        private void addCorrelators(
            IList<Subscription> srcSubsList,
            UserHandleImpl identity,
            string userOptions,
            SubscriptionStatusCallback completionCb)
        {
            int sz = srcSubsList.Count;
            int i = 0;
            d_subscriptionRegistry.lockWrite();
            try
            {
                for (; i < sz; ++i)
                {
                    CorrelationID correlator = srcSubsList[i].CorrelationID;
                    if (null != d_subscriptionRegistry.findEntryLocked(correlator))
                    {
                        d_logger.warning("Non unique correlation Id: " + correlator);
                        throw new DuplicateCorrelationIDException(
                                "Non unique correlation Id: " + correlator + ".");
                    }
                    // Despite the variable's name, this is the caller's string as given;
                    // qualification with the session defaults happens later, in
                    // partitionSubscriptionListByService.
                    string qualifiedTopic = srcSubsList[i].SubscriptionString;
                    string unqualifiedTopic = TopicStringUtil.getTopic(
                            qualifiedTopic);
                    var subsHandle =
                        new SubscriptionHandle(
                                    unqualifiedTopic,
                                    qualifiedTopic,
                                    correlator,
                                    (int)SubscriptionStatus.SUBSCRIBING,
                                    null,   //serviceImpl
                                    identity,
                                    userOptions,
                                    completionCb);

                    d_subscriptionRegistry.addEntryLocked(correlator, subsHandle);
                }
            }
            finally {
                // i stops short of sz only when the loop threw. Example with five subscriptions
                // where index 3 is a duplicate: the throw leaves i == 3, --i makes it 2, and
                // entries 2, 1 and 0 are removed and each gets onFailure. Index 3 was never added,
                // so an earlier registry entry with that ID stays in place.
                if (i < sz) { // an exception occured
                    // adding entries is atomic
                    --i;
                    for (; i >= 0; --i) {
                        d_subscriptionRegistry.removeEntryLocked(srcSubsList[i].CorrelationID);
                        completionCb.onFailure(srcSubsList[i].CorrelationID);
                    }
                }
                // The write lock is released on every path, after any rollback, so no reader sees
                // a partly added list.
                d_subscriptionRegistry.unLockWrite();
            }
        }

        /// <summary>
        /// True when the service names a subscriber resolution service ID, has a resolution
        /// service, or has no resolution service name. The result becomes the resolve flag of every
        /// subscribe and resubscribe request sent for that service.
        /// </summary>
        private bool isResolveRequired(ServiceImpl service)
        {
            return (null != service.subscriberResolutionServiceId())
                    || service.hasResolutionService()
                    || null == service.resolutionServiceName();
        }

        /// <summary>
        /// Entry point that takes options as a string. An empty list returns before anything is
        /// logged or sent. Otherwise the list is secure-logged on the service's logger, and the
        /// options string is parsed once into MessageOption values for all batches.
        /// </summary>
        private void immediateSubscribe(
            ServiceImpl service,
            IList<Subscription> subscriptionList,
            UserHandleImpl identity,
            string userOptions)
        {
            if (subscriptionList.Count <= 0)
            {
                return;
            }
            Trace.Assert(null != service);

            SecureLoggingHelper.logSubscription(
                    service.secureLogger(),
                    subscriptionList);

            // convert the userOptions input from a string to list of MessageOption
            IList<MessageOption> userOptionsList =
                OptionsHelper.getOptions(userOptions);

            immediateSubscribe(service, subscriptionList, identity, userOptionsList);
        }

        /// <summary>
        /// Splits the list into batches of up to 1000 topics and sends each one. Every batch's
        /// response handler gets the same pendingSubscriptions map, so a result in any response,
        /// partial ones included, can be matched to any handle from this call.
        /// </summary>
        private void immediateSubscribe(
            ServiceImpl service,
            IList<Subscription> subscriptionList,
            UserHandleImpl identity,
            IList<MessageOption> userOptionsList)
        {
            Trace.Assert(null != service);
            Trace.Assert(subscriptionList.Count > 0);

            // Keyed by qualified topic string. Each value is a list of handles, so several
            // correlators subscribing to the same topic can each be matched to their own result.
            var pendingSubscriptions =
                    new Dictionary<string, IList<SubscriptionHandle>>(subscriptionList.Count);

            // The resolve flag is computed once per call, so every batch for this service carries
            // the same value.
            bool resolveRequired = isResolveRequired(service);
            var requests = prepareSubscriptionRequests(resolveRequired
                               , subscriptionList
                               , pendingSubscriptions);


            // Receive responses for all subscriptions in a common callback.
            for (int i = 0; i < requests.Count; ++i )
            {
                var request = requests[i];
                // Logged at info level with the batch index and the last index, for example [0 /
                // 2] through [2 / 2] for three batches.
                d_logger.log(TraceLevel.Info, String.Format(
                                " <-- SubscriptionRequest[{0} / {1}] = {2}",
                                i,
                                requests.Count-1,
                                PlainTextEncoderUtil.encodeToString(request)));
                d_requestProvider.sendForceRequest(
                            new AnonymousClassResponseHandlerSub(this, pendingSubscriptions)
                          , identity             // identity
                          , request              // encodable
                          , null                 // correlationId
                          , 1208                 // subscribe request msgType
                          , 0                    // requestGroupId
                          , null                 // addressStack
                          , null                 // psAddressStack
                          , userOptionsList
                          , true                 // advertize
                          , false                // normalize
                          , 0                    // postRequestGroupId
                          );
            }
        }

        /// <summary>
        /// Qualifies each topic with the session's default service and topic prefix and takes its
        /// service name. It then appends a new Subscription, holding the qualified string and the
        /// same correlation ID, to that service's list in the Hashtable. The input list is left
        /// unchanged.
        /// </summary>
        private void partitionSubscriptionListByService(
                IList<Subscription> subscriptions, Hashtable subscriptionsByService)
        {
            for (int i = 0, len = subscriptions.Count; i < len; ++i)
            {
                Subscription s = subscriptions[i];
                string original = s.SubscriptionString;
                string qualified = TopicStringUtil.qualifyTopicString(original,
                        d_sessionOptions.defaultSubscriptionService(),
                        d_sessionOptions.defaultTopicPrefix());

                string serviceName = TopicStringUtil.getServiceName(qualified);
                IList<Subscription> bucket = getPerServiceSubscriptionList(
                        subscriptionsByService, serviceName);
                bucket.Add(new Subscription(qualified, s.CorrelationID));
            }
        }
        /// <summary>
        /// Returns the list stored under serviceName, creating and storing an empty one on first
        /// use. Values are always created here as List&lt;Subscription&gt;, which lets
        /// subscribeImpl cast them back to that type.
        /// </summary>
        private static IList<Subscription> getPerServiceSubscriptionList(
            Hashtable subscriptionsByService,
            string serviceName)
        {
            var list = (List<Subscription>)subscriptionsByService[serviceName];
            if (null == list)
            {
                list = new List<Subscription>();
                subscriptionsByService[serviceName] = list;
            }
            return list;
        }

        /// <summary>
        /// Every subscribe request asks for no data dictionary download and carries the service's
        /// resolve flag.
        /// </summary>
        private SubscriptionRequest createSubscriptionRequest(bool resolveRequired)
        {
            SubscriptionRequest request = new SubscriptionRequest();
            request.setDownloadDataDictionary(false);
            request.setResolveRequired(resolveRequired);
            return request;
        }

        /// <summary>
        /// Builds the request batches and fills pendingSubscriptions under the registry read lock.
        /// A subscription whose correlation ID has no entry, for example one canceled before this
        /// point, is skipped and contributes no topic to any request. Example with 2500
        /// subscriptions found: batches of 1000 and 1000 are flushed inside the loop, and the
        /// remaining 500 are added after it. With exactly 2000, the fresh empty request left over
        /// at the end is not added.
        /// </summary>
        private List<SubscriptionRequest> prepareSubscriptionRequests(bool resolveRequired,
                               IList<Subscription> subscriptionList,
                               Dictionary<string, IList<SubscriptionHandle>> pendingSubscriptions)
        {
            var requests = new List<SubscriptionRequest>();
            var request = createSubscriptionRequest(resolveRequired);

            int sz = subscriptionList.Count;

            d_subscriptionRegistry.lockRead();
            try
            {
                for (int i = 0; i < sz; ++i)
                {
                    Subscription s = subscriptionList[i];
                    string qualifiedString = s.SubscriptionString;
                    string serviceName = TopicStringUtil.getServiceName(qualifiedString);
                    ServiceImpl serviceImpl = d_serviceManager.getService(serviceName);

                    // Find the correlationID corresponding to this entry
                    CorrelationID correlationId = s.CorrelationID;
                    // Entries are looked up by correlation ID, so during failover and full
                    // resubscribe the handle that gets matched is whichever one the registry holds
                    // at this moment.
                    SubscriptionRegistry.SubscriptionRegEntry
                                e = d_subscriptionRegistry.findEntryLocked(correlationId);

                    if (null != e)
                    {
                        // populate subscription info
                        SubscriptionHandle sInfo = e.subscriptionHandle();

                        // Handles for the same qualified topic are appended in order, and
                        // handleSubscriptionResponse takes them from the end. With C1 and then C2
                        // on one topic, the first result for that topic goes to C2.
                        IList<SubscriptionHandle> bucket;
                        if (pendingSubscriptions.ContainsKey(qualifiedString))
                        {
                            bucket = pendingSubscriptions[qualifiedString];
                            bucket.Add(sInfo);
                        }
                        else
                        {
                            bucket = new List<SubscriptionHandle>(3);
                            bucket.Add(sInfo);
                            pendingSubscriptions[qualifiedString] = bucket;
                        }

                        // The service is recorded on the handle here; cancellation and result
                        // processing read it later for secure logging.
                        sInfo.setServiceImpl(serviceImpl);

                        // The read lock is released around increaseSubCountWithSecureLog and then
                        // taken again, so other threads may change the registry in between. The
                        // handle already found is used as it is afterwards, and the finally block
                        // releases the retaken lock.
                        if (serviceImpl.needSecureLogging())
                        {
                            d_subscriptionRegistry.unLockRead();
                            d_subscriptionRegistry.increaseSubCountWithSecureLog();
                            d_subscriptionRegistry.lockRead();   
                        }

                        // A topic is added once per correlator, so a topic subscribed twice is
                        // sent twice, in the same batch or in adjacent ones.
                        request.topicStringList().Add(qualifiedString);
                        if (isRequestLargeEnough(request))
                        {
                            requests.Add(request);
                            request = createSubscriptionRequest(resolveRequired);
                        }
                    }
                }
            }
            finally
            {
                d_subscriptionRegistry.unLockRead();
            }

            if (request.topicStringList().Count > 0)
            {
                requests.Add(request);
            }

            return requests;
        }

        /// <summary>
        /// Under the registry write lock, every correlation ID is checked first, so a single
        /// unknown ID throws NotFoundException before any entry is replaced. preProcessResubscribe
        /// then swaps in new handles and sorts them by service, and also by identity when the old
        /// handle had one. Outside the lock, each group is sent: handles past SUBSCRIBING go out as
        /// resubscription requests, and the rest as new subscribe requests.
        /// </summary>
        private void resubscribeImpl(
            IList<Subscription> subscriptionList,
            string userOptions)
        {
            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                d_logger.verbose("Received resubscription request for: "
                                + subscriptionList.Count);
            }
            var defaultAuthTokenResubInfoList =
                new Dictionary< ServiceImpl, IList<ResubscriptionInfo> >();
            var perAuthTokenResubListMap =
                new Dictionary< UserHandleImpl, Dictionary
                                            <ServiceImpl, IList<ResubscriptionInfo>>>();
            d_subscriptionRegistry.lockWrite();
            try
            {
                checkSubscriptionsExist(subscriptionList);
                preProcessResubscribe(subscriptionList,
                                      defaultAuthTokenResubInfoList,
                                      perAuthTokenResubListMap,
                                      userOptions);
            }
            finally
            {
                d_subscriptionRegistry.unLockWrite();
            }
            // Options are parsed once here and shared by every request that this resubscribe
            // sends.
            IList<MessageOption> userOptionsList =
                OptionsHelper.getOptions(userOptions);
            // This list is reused for every group and cleared first, so each fullResubscribe call
            // sees only its own group's entries.
            var fullResubList = new List<ResubscriptionInfo>();
            foreach (var kvp in defaultAuthTokenResubInfoList)
            {
                fullResubList.Clear();
                // Groups with no identity are sent with a null identity.
                immediateResubscribe(kvp.Value, kvp.Key, null, fullResubList, userOptionsList);
                fullResubscribe(fullResubList, null, userOptionsList);
            }

            // Do Auth
            foreach (var kvp in perAuthTokenResubListMap)
            {
                var identity = kvp.Key;

                foreach (var kvp2 in kvp.Value)
                {
                    var resubInfoList = kvp2.Value;
                    fullResubList.Clear();
                    immediateResubscribe(resubInfoList, kvp2.Key, identity, fullResubList, userOptionsList);
                    fullResubscribe(fullResubList, identity, userOptionsList);
                }
            }
        }

        /// <summary>
        /// Runs under the registry write lock taken by resubscribeImpl. A correlator whose service
        /// is not open is failed through handleSubscriptionFailure instead of being resubscribed,
        /// which removes its entry and publishes a failure.
        /// </summary>
        private void preProcessResubscribe(IList<Subscription> srcSubsList,
            Dictionary<ServiceImpl, IList<ResubscriptionInfo>> defaultAuthTokenResubInfoList,
            Dictionary<UserHandleImpl, Dictionary<ServiceImpl, IList<ResubscriptionInfo>>> perAuthTokenResubListMap,
            string userOptions)
        {
            // At this stage, we are guaranteed that all the correlationIDs in the srcSubsList exist
            // and are valid.
            // For each of those correlationIDs, we copy the subscriptionHandle to a new
            // subscriptionHandle.
            // Once this is done, the resubscriptions will proceed to resubscribe without affecting
            // the existing subscription
            int srcSubsLen = srcSubsList.Count;
            for (int i = 0; i < srcSubsLen; ++i)
            {
                Subscription s = srcSubsList[i];
                CorrelationID correlator = s.CorrelationID;
                string currentUt = s.SubscriptionString;
                // The service is found from the qualified topic, while the new handle built below
                // keeps the caller's string as given.
                string qualifiedUt = TopicStringUtil.qualifyTopicString(currentUt,
                                              d_sessionOptions.defaultSubscriptionService(),
                                              d_sessionOptions.defaultTopicPrefix());
                string serviceName = TopicStringUtil.getServiceName(qualifiedUt);
                ServiceImpl serviceImpl = d_serviceManager.getService(serviceName);
                if (null == serviceImpl)
                {
                    string errMsg = "Service " + serviceName + " is not open.";
                    d_logger.warning(errMsg);
                    handleSubscriptionFailure(
                        SessionUtil.ERR_SERVICE_NOT_OPEN,
                        errMsg,
                        qualifiedUt,
                        correlator);
                }
                else
                {
                    // checkSubscriptionsExist has already confirmed that this entry and its handle
                    // exist.
                    var e = d_subscriptionRegistry.findEntryLocked(correlator);

                    var currentEntry = e.subscriptionHandle();
                    // If the old handle is still SUBSCRIBING, it is flipped to UNSUBSCRIBED, so
                    // its pending subscribe response later returns -1 and is unsubscribed; the new
                    // handle then starts in SUBSCRIBING and is sent as a full subscribe. Otherwise
                    // the new handle starts in RESUBSCRIBING and reuses the old server handle.
                    bool flipped = currentEntry.compareAndSetSubscriptionStatus(
                            (int)SubscriptionStatus.SUBSCRIBING,
                            (int)SubscriptionStatus.UNSUBSCRIBED);
                    // The new handle uses the caller's string as given for both topic fields. It
                    // takes the service just found and the old handle's identity and completion
                    // callback, but the new userOptions.
                    var newEntry =
                        new SubscriptionHandle(
                                TopicStringUtil.getTopic(s.SubscriptionString),
                                s.SubscriptionString,
                                correlator,
                                flipped
                                ? (int)SubscriptionStatus.SUBSCRIBING
                                : (int)SubscriptionStatus.RESUBSCRIBING,
                                serviceImpl,
                                currentEntry.userHandle(),
                                userOptions,
                                currentEntry.completionCb());

                    // Copying the server handle lets immediateResubscribe name the existing server
                    // subscription. The registry entry then points at the new handle, while the
                    // old one stays reachable through ResubscriptionInfo.
                    newEntry.setSubscriptionHandle(currentEntry.subscriptionHandle());
                    e.setSubscriptionHandle(newEntry);

                    var resubInfo = new ResubscriptionInfo(s, newEntry, currentEntry, qualifiedUt, serviceImpl);

                    // Distribute the ResubscriptionInfo into buckets.
                    if (null != currentEntry.userHandle()) {
                        // Handles with an identity are grouped first by identity and then by
                        // service, so each request can carry that identity.
                        var values = getPerAuthTokenResubInfoList(
                            perAuthTokenResubListMap, currentEntry.userHandle(), serviceImpl);
                        values.Add(resubInfo);
                    }
                    else {
                        // Handles without an identity share one list per service, which is sent
                        // with a null identity.
                        IList<ResubscriptionInfo> values = null;
                        if (!defaultAuthTokenResubInfoList.TryGetValue(serviceImpl, out values)) {
                            values = new List<ResubscriptionInfo>();
                            defaultAuthTokenResubInfoList[serviceImpl] = values;
                        }
                        values.Add(resubInfo);
                    }
                }
            }
        }

        /// <summary>
        /// A two-level get-or-create: the identity's service map and then the service's list are
        /// each created on first use, and the list is returned for appending.
        /// </summary>
        private IList<ResubscriptionInfo> getPerAuthTokenResubInfoList(Dictionary
            <UserHandleImpl, Dictionary<ServiceImpl, IList<ResubscriptionInfo>>> perAuthTokenResubInfoListMap,
            UserHandleImpl identity,
            ServiceImpl service) {

            Dictionary<ServiceImpl, IList<ResubscriptionInfo>> perAuthTokenList = null;
            if (!perAuthTokenResubInfoListMap.TryGetValue(identity, out perAuthTokenList)) {
                perAuthTokenList = new Dictionary<ServiceImpl, IList<ResubscriptionInfo>>();
                perAuthTokenResubInfoListMap[identity] = perAuthTokenList;
            }

            IList<ResubscriptionInfo> rval = null;
            if (!perAuthTokenList.TryGetValue(service, out rval)) {
                rval = new List<ResubscriptionInfo>();
                perAuthTokenList[service] = rval;
            }
            return rval;
        }

        /// <summary>
        /// Splits one service group in two. Entries whose new handle is SUBSCRIBING go to
        /// fullResubList for a normal subscribe; the rest become Resubscription items naming the
        /// server handle and the qualified topic. Items are sent in batches of up to 1000, and all
        /// batches share one pendingResubscriptions map keyed by topic.
        /// </summary>
        private void immediateResubscribe(
                IList<ResubscriptionInfo> resubList,
                ServiceImpl service,
                UserHandleImpl identity,
                IList<ResubscriptionInfo> fullResubList,
                IList<MessageOption> userOptionsList)
        {
            if (resubList.Count <= 0) {
                return;
            }
            // Create a single resubscribeRequest
            ResubscriptionRequest resubscribeRequest = new ResubscriptionRequest();
            resubscribeRequest.setResolveRequired(isResolveRequired(service));

            var pendingResubscriptions = new Dictionary<string, SubscriptionHandle>(resubList.Count);

            int resubListSz = resubList.Count;

            for (int i = 0; i < resubListSz; ++i)
            {
                var resub = resubList[i];
                if (resub.subscriptionHandle.subscriptionStatus()
                    == (int)SubscriptionStatus.SUBSCRIBING)
                {
                    fullResubList.Add(resub);
                }
                else
                {
                    string subscriptionString = resub.qualifiedTopicString;
                    // The map holds one handle per topic: if two entries resubscribe the same
                    // qualified topic, the later one replaces the earlier.
                    pendingResubscriptions[subscriptionString] = resub.subscriptionHandle;

                    Resubscription r = new Resubscription();
                    r.setSubscriptionHandle(resub.subscriptionHandle.subscriptionHandle());
                    r.setTopicString(subscriptionString);

                    resubscribeRequest.resubscriptionList().Add(r);
                }

                // A batch is flushed at 1000 items or at the last entry. For example, with three
                // entries where the last goes to fullResubList, the first two are still flushed at
                // i == 2. A group made only of SUBSCRIBING entries sends nothing here.
                if (isRequestLargeEnough(resubscribeRequest)
                    || i == resubListSz - 1)
                {
                    if (resubscribeRequest.resubscriptionList().Count > 0)
                    {
                        if (Logger.isLoggable(TraceLevel.Info))
                        {
                            d_logger.log(TraceLevel.Info, " <-- ResubscriptionRequest = "
                               + PlainTextEncoderUtil.encodeToString(resubscribeRequest));
                        }
                        d_requestProvider.sendForceRequest(
                            new AnonymousClassResponseHandlerResub(this, pendingResubscriptions)
                          , identity    // identity
                          , resubscribeRequest // encodable
                          , null      // correlationId
                          , 1216      // resubscribe request msgType
                          , 0       // requestGroupId
                          , null    // addressStack
                          , null    // psAddressStack
                          , userOptionsList
                          , true    // advertize
                          , false   // normalize
                          , 0       // postRequestGroupId
                          );
                        // The same request object is cleared and filled again for the next batch.
                        resubscribeRequest.resubscriptionList().Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Sends the entries that never got a subscribe response as fresh subscribe requests,
        /// without auto-opening a service. Every entry in one list came from the same service
        /// group, so the first topic's service is used for all of them. The registry now holds the
        /// new handles, so those are the handles the responses update.
        /// </summary>
        private void fullResubscribe(
            IList<ResubscriptionInfo> fullResubList,
            UserHandleImpl identity,
            IList<MessageOption> userOptionsList)
        {
            if (fullResubList.Count <= 0) {
                return;
            }

            int fullResubListSz = fullResubList.Count;
            IList<Subscription> fullResubscriptionKeys = new List<Subscription>(fullResubListSz);
            for (int i = 0; i < fullResubListSz; ++i)
            {
                var resub = fullResubList[i];
                fullResubscriptionKeys.Add(
                    new Subscription(resub.qualifiedTopicString,
                        resub.subscription.CorrelationID));
            }
            string firstSubscription = fullResubscriptionKeys[0].SubscriptionString;
            string serviceName = TopicStringUtil.getServiceName(firstSubscription);

            ServiceImpl service = d_serviceManager.getService(serviceName);

            immediateSubscribe(service, fullResubscriptionKeys, identity, userOptionsList);
        }

        /// <summary>
        /// Expects the caller to hold the registry lock, since it uses findEntryLocked. An entry
        /// that is missing, or that has no handle, throws NotFoundException naming the first such
        /// correlation ID.
        /// </summary>
        private void checkSubscriptionsExist(IList<Subscription> subsList) {
            int sz = subsList.Count;
            for (int ii = 0; ii < sz; ++ii)
            {
                SubscriptionRegistry.SubscriptionRegEntry
                    e = d_subscriptionRegistry.findEntryLocked(subsList[ii].CorrelationID);
                if((null == e) || (null == e.subscriptionHandle())) {
                    throw new NotFoundException("CorrelationID: "
                            + subsList[ii].CorrelationID + " not found");
                }
            }
        }

        private int getSuggestSizeOfBuffer(IList<Subscription> subscriptions)
        {
            if (subscriptions.Count > 8)
            {
                return 4096;
            }
            int totalSubsStrLen = 0;
            foreach (Subscription s in subscriptions)
            {
                totalSubsStrLen += s.SubscriptionString.Length;
            }

            if (totalSubsStrLen < 1024)
            {
                // Proposed size for subscriptions buffer is
                // SF * (INT(TOTAL_LENGTH_SUBS / 128) + 1)
                return (totalSubsStrLen / 128 + 1)
                           * 128;
            }
            else if (totalSubsStrLen < 1848)
            {
                return 2048;
            }
            else
            {
                return 4096;
            }
        }

        /// <summary>
        /// Applies one subscribe response, full or partial, to the handles of the call that sent
        /// it. A result other than SUCCESS or PARTIAL_RESPONSE, or a missing prolog or payload, is
        /// logged and dropped, leaving the map as it was. Server handles of results that match no
        /// pending handle, or whose processing returns non-zero, are collected and sent in one
        /// unsubscription request after d_lock is released.
        /// </summary>
        private void handleSubscriptionResponse(
            PlatformProxy.RequestResult result,
            MessageProlog prolog,
            ByteBuffer payload,
            Dictionary<string, IList<SubscriptionHandle>> pendingSubscriptions)
        {
            Trace.Assert(pendingSubscriptions != null);

            if (!((result == PlatformProxy.RequestResult.SUCCESS)
                  || (result == PlatformProxy.RequestResult.PARTIAL_RESPONSE))
                || (prolog == null)
                || (payload == null))
            {
                d_logger.warning("Invalid subscription response");
                return;
            }

            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                d_logger.verbose("Received subscription response for"
                            + " requestId: " + prolog.contextIdAsLong()
                            + ", result " + result);
            }
            SubscriptionResponse subscriptionResponse =
                new SubscriptionResponse();

            ByteBufferInputStream bbis = new ByteBufferInputStream(payload);
            try
            {
                BerDecoderUtil.decode(bbis, subscriptionResponse);
                if (Logger.isLoggable(TraceLevel.Info))
                {
                    d_logger.log(TraceLevel.Info, " --> SubscriptionResponse = "
                         + PlainTextEncoderUtil.encodeToString(subscriptionResponse));
                }
            }
            catch (IOException e)
            {
                d_logger.log(TraceLevel.Warning,
                        "Failed to decode subscription response", e);
            }

            UnsubscriptionRequest unsubscribeRequest = new UnsubscriptionRequest();
            // This is the request's own handle list, so adding IDs to it below fills the request
            // directly.
            IList<long> idsToUnsubscribe = unsubscribeRequest.subscriptionHandle();

            IList<SubscriptionResult> subscriptionResultList =
                subscriptionResponse.subscriptionResult();
            int srcSize = subscriptionResultList.Count;
            IList<MessageImpl> subsStatusMsgs = new List<MessageImpl>(srcSize);

            lock (d_lock)
            {
                for (int i = 0; i < srcSize; ++i)
                {
                    SubscriptionResult subscriptionResult = subscriptionResultList[i];
                    SubscriptionHandle sInfo = null;
                    // Look it up the correlator from the topic
                    IList<SubscriptionHandle> bucket = null;
                    // Takes the last handle queued for this topic and drops the topic once its
                    // list is empty. For example, a bucket [C1, C2] yields C2 now and C1 on the
                    // next result for the same topic.
                    if (pendingSubscriptions.TryGetValue(subscriptionResult.topicString(), out bucket)) {
                        int count = bucket.Count;
                        if (count > 0) {
                            sInfo = bucket[count - 1];
                            bucket.RemoveAt(count - 1);
                        }
                        if (bucket.Count <= 0) {
                            pendingSubscriptions.Remove(subscriptionResult.topicString());
                        }
                    }

                    if (null == sInfo)
                    {
                        if (Logger.isLoggable(TraceLevel.Verbose))
                        {
                            d_logger.verbose("Subscription result for unknown topic: "
                                + subscriptionResult.topicString());
                        }
                        // this may happen if we received unsubscribe request for a
                        // topic and before receiving unsubscribe response we got
                        // subscribe response.  To close the topic on publisher
                        // we still need to send unsubscribe request.
                        idsToUnsubscribe.Add(subscriptionResult.subscriptionHandle());
                    }
                    else
                    {
                        // A non-zero result means the handle was canceled while its request was in
                        // flight (-1) or its stream IDs could not be stored (-2). In both cases
                        // the server subscription is closed again.
                        if (processSubscriptionResult(subscriptionResult, sInfo, subsStatusMsgs) != 0)
                        {
                            idsToUnsubscribe.Add(subscriptionResult.subscriptionHandle());
                        }
                    }
                }

                // The status messages from this response go out as one event, and only when there
                // are any.
                if (subsStatusMsgs.Count != 0)
                {
                    // Publish subscription status
                    EventImpl statusEvent = EventFactory
                               .createSimpleEvent(Event.EventType.SUBSCRIPTION_STATUS,
                                                  subsStatusMsgs);
                    d_adminPublisher.publishEvent(statusEvent);
                }
            }

            if (idsToUnsubscribe.Count > 0)
            {
                // Sent outside d_lock, with the session's agent info options rather than any user
                // options.
                sendUnsubscriptionRequest(unsubscribeRequest,
                        SessionUtil.AGENT_INFO_OPTION);
            }
        }

        /// <summary>
        /// Fails one subscription that has no server subscription: it removes the entry, calls
        /// onFailure and publishes a one-message status event with the given code and text and an
        /// empty category. If the entry is already gone, for example after a cancel, nothing is
        /// reported, so the user never gets two outcomes for one correlator.
        /// </summary>
        private void handleSubscriptionFailure(int errorCode,
            string errorMessage, string subscriptionString,
            CorrelationID correlationId)
        {
            SubscriptionRegistry.SubscriptionRegEntry e =
                        d_subscriptionRegistry.removeEntry(correlationId);
            if (null == e)
            {
                return;
            }
            SubscriptionHandle sInfo = e.subscriptionHandle();
            sInfo.completionCb().onFailure(correlationId);

            MessageImpl status = AdminEventsUtil.createSubscriptionFailureMsg(
                                           d_adminSchema
                                          , s_source
                                          , errorCode
                                          , ""
                                          , errorMessage
                                          , null
                                          , null
                                          , correlationId
                                          , subscriptionString);
            if (null != status)
            {
                EventImpl statusEvent = EventFactory
                           .createSimpleEvent(Event.EventType.SUBSCRIPTION_STATUS,
                                              status);
                d_adminPublisher.publishEvent(statusEvent);
            }
        }

        /// <summary>
        /// Fails a whole group after a service open failed, using the open's DetailedResult for
        /// source, code, category and subcategory. Only correlators still registered produce a
        /// message and an onFailure call. All messages go out together as one event, which is also
        /// secure-logged with the given logger.
        /// </summary>
        private void handleSubscriptionFailure(
            DetailedResult result,
            string errorMessage,
            IList<Subscription> subscriptionList,
            SecureLogger secureLogger)
        {
            int sz = subscriptionList.Count;
            if (sz > 0)
            {
                var msgs = new List<MessageImpl>(sz);
                foreach (var entry in subscriptionList)
                {
                    var rEntry = d_subscriptionRegistry.removeEntry(entry.CorrelationID);
                    if (null != rEntry)
                    {
                        var m = AdminEventsUtil.createSubscriptionFailureMsg(
                                               d_adminSchema
                                              , result.source()
                                              , result.resultCode()
                                              , result.category()
                                              , errorMessage
                                              , result.subcategory()
                                              , null
                                              , entry.CorrelationID
                                              , entry.SubscriptionString);
                        if (null != m)
                        {
                            msgs.Add(m);
                        }

                        var sInfo = rEntry.subscriptionHandle();
                        sInfo.completionCb().onFailure(sInfo.correlationId());
                    }
                }

                if (msgs.Count > 0)
                {
                    var event1 = EventFactory
                        .createSimpleEvent(Event.EventType.SUBSCRIPTION_STATUS,
                        msgs);
                    SecureLoggingHelper.logEvent(secureLogger, event1);
                    d_adminPublisher.publishEvent(event1);
                }
            }
        }

        /// <summary>
        /// Uses the same validity check and decoding as handleSubscriptionResponse, but each topic
        /// maps to a single handle, which is removed when its result arrives. Results for unknown
        /// topics are only logged, and no unsubscription is sent for them. The status event is
        /// published even when it holds no messages.
        /// </summary>
        private void handleResubscriptionResponse(
            PlatformProxy.RequestResult result,
            MessageProlog prolog,
            ByteBuffer payload,
            Dictionary<string, SubscriptionHandle> pendingResubscriptions)
        {
            if (!((result == PlatformProxy.RequestResult.SUCCESS)
                  || (result == PlatformProxy.RequestResult.PARTIAL_RESPONSE))
                || (prolog == null)
                || (payload == null))
            {
                d_logger.warning("Invalid subscription response");
                return;
            }

            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                d_logger.verbose("Received resubscription response for"
                            + " requestId: " + prolog.contextIdAsLong()
                            + ", result " + result);
            }

            ResubscriptionResponse resubscriptionResponse
                                    = new ResubscriptionResponse();
            ByteBufferInputStream bbis = new ByteBufferInputStream(payload);
            try
            {
                BerDecoderUtil.decode(bbis, resubscriptionResponse);
                if (Logger.isLoggable(TraceLevel.Info))
                {
                    d_logger.log(TraceLevel.Info, " --> ResubscriptionResponse = "
                      + PlainTextEncoderUtil.encodeToString(resubscriptionResponse));
                }
            }
            catch (IOException e)
            {
                d_logger.log(TraceLevel.Warning,
                        "Failed to decode subscription response", e);
            }

            IList<ResubscriptionResult> resubscriptionResultList =
                resubscriptionResponse.resubscriptionResult();
            int srcSize = resubscriptionResultList.Count;
            IList<MessageImpl> subsStatusMsgs = new List<MessageImpl>(srcSize);

            lock (d_lock)
            {
                for (int i = 0; i < srcSize; ++i)
                {
                    ResubscriptionResult resubscriptionResult = resubscriptionResultList[i];
                    SubscriptionHandle sInfo = null;
                    // Because the topic is removed at once, a second result for the same topic is
                    // treated as unknown.
                    if (pendingResubscriptions.TryGetValue(resubscriptionResult.topicString(), out sInfo)) {
                        pendingResubscriptions.Remove(resubscriptionResult.topicString());
                        processResubscriptionResult(resubscriptionResult,
                                                sInfo,
                                                subsStatusMsgs);
                    }
                    else if (Logger.isLoggable(TraceLevel.Verbose)) {
                        d_logger.verbose("Resubscription result for unknown topic: "
                                + resubscriptionResult.topicString());
                    }
                }
                // Publish subscription status
                EventImpl statusEvent = EventFactory
                           .createSimpleEvent(Event.EventType.SUBSCRIPTION_STATUS,
                                              subsStatusMsgs);
                d_adminPublisher.publishEvent(statusEvent);
            } // end synch
        }

        private void handleUnsubscriptionResponse(
            PlatformProxy.RequestResult result,
            MessageProlog prolog,
            ByteBuffer payload)
        {
        }

        // returns 0 if everything is OK, non-zero otherwise
        private int processSubscriptionResult(
            SubscriptionResult subscriptionResult,
            SubscriptionHandle subsHandle,
            IList<MessageImpl> subsStatusMsgs)
        {
            // A failed result removes the registry entry, notifies the callback and queues a
            // failure message, but leaves the handle's status unchanged; it still returns 0.
            CorrelationID correlator = subsHandle.correlationId();
            MessageImpl aMsg = null;
            ResultCode resultCode = subscriptionResult.resultCode();
            Result r = resultCode.result();
            if (Result.SUCCESS != r)
            {
                // Case of failure.
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    d_logger.verbose("Subscription failed - resultcode: "
                            + r);
                }

                // Remove the stream ID entry.
                SubscriptionRegistry.SubscriptionRegEntry e =
                    d_subscriptionRegistry.removeEntry(correlator);
                // A null entry means the correlator was already canceled. No failure message is
                // built, so the warning at the end is logged instead.
                if (null != e)
                {
                    aMsg = AdminEventsUtil.createSubscriptionFailureMsg(
                                                            d_adminSchema,
                                                             resultCode,
                                                             correlator,
                                                             subsHandle.topicString());

                    // Notify user of failure
                    SubscriptionHandle eSubsInfo = e.subscriptionHandle();
                    eSubsInfo.completionCb().onFailure(eSubsInfo.correlationId());
                }
            }
            else
            {
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    d_logger.verbose("Subscribe succeeded for: "
                            + subsHandle.topicString());
                }
                // Populate the subscription handle
                subsHandle.setSubscriptionHandle(subscriptionResult.subscriptionHandle());

                // The old state decides the outcome. UNSUBSCRIBED means unsubscribe canceled this
                // handle after the request went out, so -1 tells the caller to close the server
                // subscription; the handle has been set to WAITING_FOR_MESSAGES either way.
                int prevStatus = subsHandle.setSubscriptionStatus(
                                       (int)SubscriptionStatus.WAITING_FOR_MESSAGES);
                if (prevStatus == (int)SubscriptionStatus.UNSUBSCRIBED)
                {
                    return -1;
                }

                IList<long> streamIds =
                    subscriptionResult.alternateSubscriptionStreamIds();

                IList<long> streamIdsAfterAssignment = null;
                // Alternate stream IDs take precedence when present: [7, 9] is stored as it is,
                // while an empty list stores the single subscriptionStreamId instead.
                if (streamIds.Count > 0)
                {
                    streamIdsAfterAssignment = streamIds;
                }
                else
                {
                    streamIdsAfterAssignment = new List<long>(1);
                    streamIdsAfterAssignment.Add(subscriptionResult.subscriptionStreamId());
                }

                // Setup stream Ids
                if (subsHandle.isFailOver())
                {
                    // in case of failover, override the existing subscription streamId
                    d_subscriptionRegistry.overwriteStreamIds(correlator, streamIdsAfterAssignment);
                    // The flag is cleared after the registry's stream IDs are replaced. Returning
                    // 0 here publishes no second started message for a subscription that already
                    // had one.
                    subsHandle.setFailOver(false);
                    return 0;
                }

                // normal case
                int returnVal = d_subscriptionRegistry.setStreamIds(
                                                        correlator,
                                                        streamIdsAfterAssignment);

                // A non-zero result from setStreamIds marks the handle UNSUBSCRIBED and returns
                // -2, so the caller unsubscribes it on the server and no started message is
                // published.
                if (0 != returnVal)
                {
                    subsHandle.setSubscriptionStatus(
                        (int)SubscriptionStatus.UNSUBSCRIBED);
                    return -2;
                }
                // Genreate subscription started status.
                aMsg = AdminEventsUtil.createSubscriptionStartedMsg(
                                                        d_adminSchema,
                                                        resultCode,
                                                        correlator,
                                                        subsHandle.topicString());
            }
            if (null != aMsg)
            {
                subsStatusMsgs.Add(aMsg);
                // The message is secure-logged through the handle's service logger, which
                // prepareSubscriptionRequests set.
                SecureLoggingHelper.logMessage(subsHandle.serviceImpl().secureLogger(), aMsg);
            }
            else
            {
                d_logger.warning("Failed to create subscription status"
                        + " admin event");
            }
            return 0;
        }

        /// <summary>
        /// A failed result only produces a failure message; the registry entry and the handle are
        /// left as they were. On success, the handle, which must have been RESUBSCRIBING, receives
        /// the new server handle, and its stream IDs replace the correlator's old ones before a
        /// started message is queued.
        /// </summary>
        private void processResubscriptionResult(
            ResubscriptionResult resubscriptionResult,
            SubscriptionHandle sinfo,
            IList<MessageImpl> subsStatusMsgs)
        {
            CorrelationID correlator = sinfo.correlationId();
            MessageImpl aMsg = null;
            ResultCode resultCode = resubscriptionResult.resultCode();
            Result r = resultCode.result();
            if (Result.SUCCESS != r)
            {
                // Case of falure
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    d_logger.verbose("Resubscription failed - resultcode: "
                              + r);
                }

                // The failure message takes its topic from the response, passed through getTopic.
                aMsg = AdminEventsUtil.createSubscriptionFailureMsg(
                                                    d_adminSchema,
                                                    resultCode,
                                                    correlator,
                                                    TopicStringUtil.getTopic(resubscriptionResult.topicString()));
            }
            else
            {
                // Any old state other than RESUBSCRIBING, for example UNSUBSCRIBED after a cancel,
                // returns without storing stream IDs or queuing a message.
                int prevState = sinfo.setSubscriptionStatus(
                    (int)SubscriptionStatus.WAITING_FOR_MESSAGES);

                // update after resubscription
                if (prevState != (int)SubscriptionStatus.RESUBSCRIBING)
                {
                    // should not happen
                    return;
                }

                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    d_logger.verbose("Subscribe succeeded for: "
                            + sinfo.topicString());
                }
                long handle = resubscriptionResult.subscriptionHandle();
                IList<long> streamIds =
                             resubscriptionResult.alternateSubscriptionStreamIds();

                IList<long> streamIdsAfterAssignment = null;
                if (streamIds.Count > 0)
                {
                    streamIdsAfterAssignment = streamIds;
                }
                else
                {
                    streamIdsAfterAssignment = new List<long>(1);
                    streamIdsAfterAssignment.Add(resubscriptionResult.subscriptionStreamId());
                }

                // The server handle is replaced only on success; overwriteStreamIds then binds the
                // correlator to the new stream IDs in place of the old ones.
                sinfo.setSubscriptionHandle(handle);
                // Setup stream Ids
                d_subscriptionRegistry.overwriteStreamIds(
                                            correlator,
                                            streamIdsAfterAssignment);

                aMsg = AdminEventsUtil.createSubscriptionStartedMsg(
                                                     d_adminSchema,
                                                     resultCode,
                                                     correlator,
                                                     sinfo.topicString());
            }
            if (null != aMsg)
            {
                subsStatusMsgs.Add(aMsg);
                SecureLoggingHelper.logMessage(sinfo.serviceImpl().secureLogger(), aMsg);
            }
            else
            {
                d_logger.warning("Failed to create subscription status"
                              + " admin event");
            }
        }

        /// <summary>
        /// Key for grouping subscriptions during failover. GetHashCode adds the parts' hashes,
        /// counting null as 0. Equals compares identities with == and option strings with Equals,
        /// where null equals only null.
        /// </summary>
        private class IdentityUserOptionPair
        {
            public UserHandleImpl d_identity;
            public string d_userOption;

            public IdentityUserOptionPair(UserHandleImpl identity, string userOption)
            {
                d_identity = identity;
                d_userOption = userOption;
            }

            public override int GetHashCode()
            {
               return (d_identity == null ? 0 : d_identity.GetHashCode())
                      + (d_userOption == null ? 0 : d_userOption.GetHashCode());
            }

            public override bool Equals(object obj)
            {
                if (obj is IdentityUserOptionPair)
                {
                  if (d_identity == (((IdentityUserOptionPair)obj)).d_identity)
                  {
                    if (d_userOption != null)
                      return d_userOption.Equals(
                        (((IdentityUserOptionPair)obj)).d_userOption);
                    else
                      return null == (((IdentityUserOptionPair)obj)).d_userOption;
                  }
                  else
                    return false;
                }else
                  return false;
            }
        }
        private class AnonymousClassCompletionCallback : ServiceManager_Types.CompletionCallback
        {
            private IList<Subscription> bucket;
            private UserHandleImpl identity;
            private string userOptions;
            private string serviceName;
            private SubscriptionManager enclosingInstance;
            public AnonymousClassCompletionCallback(IList<Subscription> bucket, UserHandleImpl identity, string userOptions, string serviceName, SubscriptionManager enclosingInstance)
            {
                this.bucket = bucket;
                this.identity = identity;
                this.userOptions = userOptions;
                this.serviceName = serviceName;
                this.enclosingInstance = enclosingInstance;
            }
            public SubscriptionManager Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public void onComplete(DetailedResult result, ServiceImpl service)
            {
                if (!result.isFailure())
                {   // open the actual subscribe
                    Enclosing_Instance.subscribeOnOpenedService(bucket, identity, userOptions);
                }
                else
                {
                    Enclosing_Instance.handleSubscriptionFailure(result,
                           "Failed to auto-open corresponding service (" + serviceName + ")",
                            bucket,
                            null);
                }
            }
        }
        /// <summary>
        /// Waits for an auto-open started by subscribeImpl. On success, its group is sent through
        /// subscribeOnOpenedService, which looks the service up again. On failure, each
        /// subscription of the group that is still registered is failed with the open's result and
        /// a message naming the service.
        /// </summary>
        private class SubscriptionOpenServiceCompletionCallback
                        : ServiceManager_Types.CompletionCallback
        {
            private SubscriptionManager d_instance;
            private IList<Subscription> d_subscriptions;
            private UserHandleImpl d_identity;
            private string d_userOptions;
            private string d_serivceName;
            public SubscriptionOpenServiceCompletionCallback(
                    SubscriptionManager instance,
                    IList<Subscription> subscriptions,
                    UserHandleImpl identity,
                    string userOptions,
                    string serviceName)
            {
                d_instance = instance;
                d_subscriptions = subscriptions;
                d_identity = identity;
                d_userOptions = userOptions;
                d_serivceName = serviceName;
            }
            public void onComplete(DetailedResult result, ServiceImpl service)
            {
                if (!result.isFailure())
                {   // open the actual subscribe
                    d_instance.subscribeOnOpenedService(d_subscriptions, d_identity, d_userOptions);
                }
                else
                {
                    d_instance.handleSubscriptionFailure(result,
                           "Failed to auto-open corresponding service (" + d_serivceName + ")",
                            d_subscriptions,
                            null);
                }
            }
        }
        private class AnonymousClassResponseHandler : RequestProvider.ResponseHandler
        {
            private SubscriptionManager enclosingInstance;
            public AnonymousClassResponseHandler(SubscriptionManager enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(SubscriptionManager enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public SubscriptionManager Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public virtual void onResponse(PlatformProxy.RequestResult result, Talrotrolp.Bravelor.impl.infr.msg.MessageProlog prolog, Talrotrolp.Bravelor.impl.infr.io.ByteBuffer payload)
            {
                Enclosing_Instance.handleUnsubscriptionResponse(result, prolog, payload);
            }
        }
        /// <summary>
        /// Lets other session code cancel subscriptions by correlation ID; cancel forwards to the
        /// private unsubscribe together with the caller's option list.
        /// </summary>
        private class AnonymousClassCorrelationCanceler : CorrelationCanceler
        {
            private SubscriptionManager enclosingInstance;
            public AnonymousClassCorrelationCanceler(SubscriptionManager enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(SubscriptionManager enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public SubscriptionManager Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public void cancel(IList<CorrelationID> correlators, IList<MessageOption> userOptionsList)
            {
                Enclosing_Instance.unsubscribe(correlators, userOptionsList);
            }
        }
        /// <summary>
        /// Response handler for one subscribe call. It keeps the pendingSubscriptions map shared by
        /// every batch of that call and passes it to handleSubscriptionResponse with each response,
        /// partial ones included.
        /// </summary>
        private class AnonymousClassResponseHandlerSub : RequestProvider.ResponseHandler
        {
            private SubscriptionManager d_enclosingInstance;
            private Dictionary<string, IList<SubscriptionHandle>> d_pendingSubscriptionsMap;
            public AnonymousClassResponseHandlerSub(
                SubscriptionManager enclosingInstance,
                Dictionary<string, IList<SubscriptionHandle>> pendingSubscriptionMap)
            {
                d_enclosingInstance = enclosingInstance;
                d_pendingSubscriptionsMap = pendingSubscriptionMap;
            }
            public virtual void onResponse(
                PlatformProxy.RequestResult result,
                Talrotrolp.Bravelor.impl.infr.msg.MessageProlog prolog,
                Talrotrolp.Bravelor.impl.infr.io.ByteBuffer payload)
            {
                d_enclosingInstance.handleSubscriptionResponse(result, prolog, payload, d_pendingSubscriptionsMap);
            }
        }
        /// <summary>
        /// The resubscription counterpart: it holds the topic-to-handle map shared by every batch
        /// of one immediateResubscribe call.
        /// </summary>
        private class AnonymousClassResponseHandlerResub : RequestProvider.ResponseHandler
        {
            private SubscriptionManager d_enclosingInstance;
            private Dictionary<string, SubscriptionHandle> d_pendingResubscriptionsMap;
            public AnonymousClassResponseHandlerResub(
                SubscriptionManager enclosingInstance,
                Dictionary<string, SubscriptionHandle> pendingResubscriptionsMap)
            {
                d_enclosingInstance = enclosingInstance;
                d_pendingResubscriptionsMap = pendingResubscriptionsMap;
            }
            public virtual void onResponse(
                PlatformProxy.RequestResult result,
                Talrotrolp.Bravelor.impl.infr.msg.MessageProlog prolog,
                Talrotrolp.Bravelor.impl.infr.io.ByteBuffer payload)
            {
                d_enclosingInstance.handleResubscriptionResponse(result, prolog, payload, d_pendingResubscriptionsMap);
            }
        }

        /// <summary>
        /// Handler for requests sent by sendUnsubscriptionRequest. Unlike the subscribe and
        /// resubscribe handlers it carries no per-request state, and it forwards each response to
        /// handleUnsubscriptionResponse.
        /// </summary>
        private class AnonymousClassResponseHandlerUnsub : RequestProvider.ResponseHandler
        {
            private SubscriptionManager enclosingInstance;
            public AnonymousClassResponseHandlerUnsub(SubscriptionManager enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public virtual void onResponse(PlatformProxy.RequestResult result, Talrotrolp.Bravelor.impl.infr.msg.MessageProlog prolog, Talrotrolp.Bravelor.impl.infr.io.ByteBuffer payload)
            {
                enclosingInstance.handleUnsubscriptionResponse(result, prolog, payload);
            }
        }
    }
} // end namespace
