// Manages the state for all the topics known to the ProviderSession.
// Listens for resolution & registration results
// Listens for createTopicRequests and
// Sends/Receives invocations to/from the ResolutionProtocol

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using Diagnostics = System.Diagnostics;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Resolves topic strings to services for a provider session, creates topics, and recreates
    /// them after failover, reporting each outcome through admin messages and per-topic callbacks.
    /// resolve sorts every topic into one of three paths: immediate completion, a batched ObjectId
    /// resolution request per resolution service, or a service auto-registration that then leads
    /// into the same request. Per-topic answers and a final completion both flow into
    /// resolutionResultCb, which sets the status and builds the message stored on the TopicInfo.
    /// createTopics takes contributor topic ids from the shared TopicImplRegistry and sends one
    /// CreateTopic request for the rest, with index maps turning response positions back into
    /// caller positions. failover regroups registry topics by service, recreates non-contributor
    /// ones, and counts outstanding topics in a shared atomic counter; whichever decrement brings
    /// it to zero calls the completion callback.
    /// </summary>
    class TopicManagerImpl : TopicManager
    {
        /// <summary>
        /// Forwards null for both the subscriber manager and the topic registry, while every
        /// registry lookup in this class goes through d_topicRegistry.
        /// </summary>
        [Obsolete("")]
        public TopicManagerImpl(ServiceManager serviceManager,
                                RequestProvider requestProvider,
                                EventPublisher eventPublisher,
                                int sessionId)
        : this(serviceManager, requestProvider, eventPublisher, null, null, sessionId)
        {
        }

        /// <summary>
        /// Leaves d_subscriberManager null; createTopicsV3 is the only method here that uses it.
        /// </summary>
        public TopicManagerImpl(ServiceManager serviceManager,
                                RequestProvider requestProvider,
                                EventPublisher eventPublisher,
                                TopicImplRegistry topicRegistry,
                                int sessionId)
        : this(serviceManager, requestProvider, eventPublisher, null, topicRegistry, sessionId)
        {
        }

        public TopicManagerImpl(ServiceManager serviceManager,
                                RequestProvider requestProvider,
                                EventPublisher eventPublisher,
                                SubscriberManager subscriberManager,
                                TopicImplRegistry topicRegistry,
                                int sessionId)
        {
            // Appending the session id to the logger name gives each session its own topic-manager
            // logger.
            d_logger = Logger.getLogger("bravelor.Session.TopicManager." + sessionId);
            d_serviceManager = serviceManager;
            d_requestProvider = requestProvider;
            d_eventPublisher = eventPublisher;
            d_subscriberManager = subscriberManager;
            d_topicRegistry = topicRegistry;
        }

        /// <summary>
        /// Classifies each entry of resolutionList and completes at once those whose outcome is
        /// already known. Topics of a publisher service with a resolution service are batched by
        /// resolution service name. Topics of an unknown service are batched by service name when
        /// autoRegisterServices is set. Once the loop ends, one ObjectId resolution request goes
        /// out per resolution batch and one registration per service batch. callback sees the
        /// immediate outcomes during the loop and the batched ones later through
        /// resolutionResultCb.
        /// </summary>
        public void resolve(TopicListImpl resolutionList, bool autoRegisterServices,
                            UserHandleImpl identity, TopicResolutionCompletionCallback callback)
        {
            getLogger().verbose("In resolve");
            // Keyed by service name; each list holds the topics that wait for that service's
            // registration before they can be resolved.
            Dictionary<string, List<TopicInfo>> servicesToRegister = new Dictionary<string, List<TopicInfo>>();
            // Keyed by resolution service name, so topics from different publisher services that
            // share one resolution service travel in a single request.
            Dictionary<string, List<TopicInfo>> servicesToResolve = new Dictionary<string, List<TopicInfo>>();

            for (int i = 0; i < resolutionList.size(); i++)
            {
                TopicListImpl.Entry listEntry = resolutionList.list()[i];
                // The TopicInfo carries the caller's correlation id and any topic id from the list
                // entry; completeTopicResolution later stamps that id onto the admin message.
                TopicInfo topicInfo = new TopicInfo(listEntry.getUts(),
                                                    listEntry.getCorrelationId(),
                                                    listEntry.getTopicId());

                // The default BAD_SERVICE status survives in three cases: the service is found but
                // is not a publisher, its resolution service is unknown to d_serviceManager, or no
                // service is found and autoRegisterServices is false.
                ResolutionStatus resolutionStatus = ResolutionStatus.RESOLUTION_FAILURE_BAD_SERVICE;
                ServiceImpl service = null;
                String serviceName = null;

                // We don't need to perform resolution of reserved topic
                // strings. Since we are trying to resolve non reserved
                // topic, we can abort if we come across a reserved topic
                // string. Ideally, we should not encounter a reserved topic
                // string at this point as we should have errored earlier.
                if (!TopicStringUtil.isTopicStringReserved(topicInfo.uts())) {
                    try {
                        // If getServiceName throws for a malformed string, the catch marks the
                        // topic BAD_TOPIC, and because serviceName is then still null the topic is
                        // not auto-registered either.
                        serviceName = TopicStringUtil.getServiceName(topicInfo.uts());
                        service = d_serviceManager.getService(serviceName);
                    }
                    catch (Exception) {
                        getLogger().log(TraceLevel.Warning,
                                "Failed to extract service name from the topic '"
                                                            + topicInfo.uts() + "'");
                        resolutionStatus =
                                        ResolutionStatus.RESOLUTION_FAILURE_BAD_TOPIC;
                    }
                }
                else {
                    // Reserved strings are rejected outright as BAD_TOPIC and logged at Error
                    // level, without looking up any service.
                    resolutionStatus =
                                    ResolutionStatus.RESOLUTION_FAILURE_BAD_TOPIC;
                    getLogger().log(TraceLevel.Error,
                            "Using Talrotro Reserved TopicString '"
                                                    + topicInfo.uts() + "'");
                }

                // A publisher without a resolution service resolves immediately;
                // completeTopicResolution then gets a null resolved topic and uses the original
                // uts.
                if (service != null) {
                    if (service.isPublisher()) {
                        if (service.hasResolutionService()) {
                            String resolutionServiceName =
                                                service.resolutionServiceName();
                            List<TopicInfo> topicsToResolveForRS = null;
                            // A name already present in servicesToResolve was looked up
                            // successfully earlier in this call, so the topic joins that batch
                            // without another lookup.
                            if (servicesToResolve.TryGetValue(resolutionServiceName, out topicsToResolveForRS)) {
                                topicsToResolveForRS.Add(topicInfo);
                                resolutionStatus = ResolutionStatus.UNRESOLVED;
                            }
                            else {
                                // The resolution service is looked up only the first time its name
                                // appears; if it is missing, no batch is made and the topic keeps
                                // BAD_SERVICE.
                                ServiceImpl resolutionService =  d_serviceManager.getService(resolutionServiceName);
                                if (resolutionService != null) {
                                    topicsToResolveForRS = new List<TopicInfo>();
                                    servicesToResolve[resolutionServiceName] = topicsToResolveForRS;
                                    topicsToResolveForRS.Add(topicInfo);
                                    resolutionStatus =
                                                ResolutionStatus.UNRESOLVED;
                                }
                            }
                        }
                        else {
                            resolutionStatus = ResolutionStatus.RESOLVED;
                        }
                    }
                }
                else if (serviceName != null) {
                    // Grouping by name means a service mentioned by several topics in one call is
                    // registered only once, and all of its topics wait on that registration.
                    if (autoRegisterServices) {
                        List<TopicInfo> cids;
                        if (!servicesToRegister.TryGetValue(serviceName, out cids)) {
                            cids = new List<TopicInfo>();
                            servicesToRegister[serviceName] = cids;
                        }
                        cids.Add(topicInfo);
                        resolutionStatus = ResolutionStatus.UNRESOLVED;
                    }
                }

                // Topics still pending resolution are completed later
                if (resolutionStatus != ResolutionStatus.UNRESOLVED) {
                    // Immediate outcomes are finished here; UNRESOLVED topics belong to a batch
                    // and reach the callback from the request or registration callbacks instead.
                    topicInfo.setResolutionStatus(resolutionStatus);

                    DetailedResult result;
                    if (topicInfo.status() != ResolutionStatus.RESOLVED) {
                        String failureMessage = "Resolution failure: ";
                        // RESOLUTION_FAILURE_SERVICE_AUTHORIZATION_FAILED shares the default
                        // branch, so any status other than the two named ones reads "Resolution
                        // failure: other"; a bad topic reads "Resolution failure: bad topic - "
                        // followed by its string.
                        switch(topicInfo.status()) {
                        case ResolutionStatus.RESOLUTION_FAILURE_BAD_TOPIC: {
                            failureMessage
                                        += "bad topic - " + topicInfo.uts();
                        } break;
                        case ResolutionStatus
                                .RESOLUTION_FAILURE_BAD_SERVICE: {
                            failureMessage
                                  += "bad service for topic - " + topicInfo.uts();
                        } break;
                        case ResolutionStatus
                                .RESOLUTION_FAILURE_SERVICE_AUTHORIZATION_FAILED:
                        default: {
                            failureMessage += "other";
                        } break;
                        }
                        // The numeric value of the resolution status becomes the result code, with
                        // s_source as the source.
                        result = new DetailedResult((int)topicInfo.status(),
                                failureMessage, s_source);
                        getLogger().log(TraceLevel.Warning, failureMessage);
                    }
                    else {
                        result = DetailedResult.SUCCESS;
                    }

                    // completeTopicResolution stores the admin message, and on success the
                    // resolved string, on topicInfo. It runs before the callback so the callback
                    // receives a filled-in TopicInfo.
                    completeTopicResolution(topicInfo, result, null);
                    callback.onResolutionCompletion(topicInfo);
                }
            }

            // Requests go out only after every entry is classified, so each resolution service
            // gets one request covering all its topics from this call.
            foreach(var entry in servicesToResolve)
            {
                String resolutionServiceName = entry.Key;
                List<TopicInfo> topicsToResolve = entry.Value;

                // precondition
                Trace.Assert(topicsToResolve != null && topicsToResolve.Count != 0);
                // The lookup is repeated here; a batch exists only if the same lookup succeeded
                // during classification.
                ServiceImpl resolutionService = d_serviceManager.getService(resolutionServiceName);

                // MyResolutionRequestCallbacks keeps the same topicsToResolve list, because
                // per-topic answers come back carrying their position in that list as the
                // correlation id.
                requestObjectIdResolve(resolutionService, topicsToResolve, identity,
                        new MyResolutionRequestCallbacks(this,
                        identity, topicsToResolve, callback));
            }

            foreach(var entry in servicesToRegister)
            {
                String serviceName = entry.Key;
                List<TopicInfo> topicsToResolve = entry.Value;

                // precondition
                Trace.Assert(topicsToResolve != null && topicsToResolve.Count != 0);

                getLogger().verbose("start AUTO_REGISTER_SERVICE: "
                                                       + serviceName);
                // The registration outcome and the registered service reach
                // processPostRegistrationResolveCb through
                // AnonymousServiceManagerCompletionCallback, which carries this batch and the
                // caller's callback.
                d_serviceManager.registerService(serviceName, identity,
                    new CorrelationID(), null,
                    new AnonymousServiceManagerCompletionCallback(this,
                                identity, topicsToResolve, callback));
            }
        }

        /// <summary>
        /// Creates the resolved topics in topicList and reports each one by its topicList index.
        /// Topics of contributor services get ids from d_topicRegistry and complete immediately as
        /// active; the rest go into one CreateTopic request. entriesToTopicInfoListMapping records,
        /// for each request entry, the topicList index it came from. For [contributor X, Y, Z] the
        /// request holds Y and Z with mapping [1, 2], so a response for entry 0 is reported as
        /// index 1.
        /// </summary>
        public void createTopics(IList<TopicInfo> topicList,
                                 UserHandleImpl providerIdentity,
                                 TopicCreateCompletionCallback callback)
        {
            getLogger().log(TraceLevel.Verbose, "In createTopics");

            // PRECONDITION
            Trace.Assert(topicList.Count != 0);

            List<int> entriesToTopicInfoListMapping = new List<int>(topicList.Count);

            CreateTopic createMsg = new CreateTopic();
            // The list capacity is sized for the worst case, in which no topic is a contributor.
            createMsg.List().Capacity = topicList.Count;

            for (int i = 0; i < topicList.Count; i++) {
                ServiceImpl service = topicList[i].service();
                Trace.Assert(service != null);
                TopicInfo topicWithCID = topicList[i];
                if (service.isContributor()) {
                    // For contributions, use the findOrAdd to get a topicId
                    TopicImpl topic =
                        d_topicRegistry.findOrAdd(topicWithCID.resolvedUts());
                    // Contributor topics exist only in the local registry, keyed by resolved
                    // string; no request is sent for them.
                    long topicId = topic.topicId();
                        getLogger().log(TraceLevel.Info, string.Format("Creating Topic : {0} with topicId : {1}", topicWithCID.resolvedUts(), topicId));
                    // Completion for contributors happens synchronously during this loop, before
                    // any request for the other topics is built or sent.
                    handleCreateTopicResponseCb(topicList, i,
                                                DetailedResult.SUCCESS,
                                                topicId,
                                                true,
                                                null,
                                                callback);        // isActive out-of-band
                }
                else {
                    // For subscriptions, go through the above route for the original create flow
                    CreateTopicEntry createTopicEntry = new CreateTopicEntry();
                    // The request names the topic by its resolved string, which
                    // completeTopicResolution set during resolution, not by the caller's original
                    // uts.
                    createTopicEntry.setTopic(topicWithCID.resolvedUts());
                    createMsg.List().Add(createTopicEntry);
                    // The mapping grows in step with the request list, which keeps the two counts
                    // checked by the postcondition equal.
                    entriesToTopicInfoListMapping.Add(i);
                }
            }

            // postcondition
            Trace.Assert((createMsg.List().Count
                          == entriesToTopicInfoListMapping.Count));

            // The callbacks translate request entry positions into topicList indices through the
            // mapping before reporting.
            CreateTopicRequestCallbacks cb =
                new AnonymousCreateTopicRequestCallbacks(this,
                        topicList, entriesToTopicInfoListMapping, callback);

            CreateTopicsHandle createHandle = new CreateTopicsHandle(cb);

            if (createMsg.List().Count == 0) {
                // When every topic was a contributor the request is empty, so no request is sent
                // and the handle is told its final response has arrived.
                createHandle.onFinalResponseReceived();
            }
            else {
                try {
                    // Every CreateTopic request in this class is sent with request type 1256 and a
                    // hopsToLive of 0.
                    d_requestProvider.sendForceRequest(
                                              createHandle,          // responseCb
                                              providerIdentity,          // senderIdentity
                                              createMsg,                 // request
                                              null,                      // cid
                                              (short)1256,               // requestType
                                              0,                         // hopsToLive
                                              null,
                                              null,
                                              null);
                }
                catch (Exception) {
                    DetailedResult result =
                        new DetailedResult(SessionUtil.ERR_IO_ERROR,
                                "Error sending create topic request",
                                s_source,
                                "IO_ERROR",
                                null);
                    // A send failure fails only the topics placed in the request, each under its
                    // topicList index; contributor topics already reported success.
                    foreach (int topicInfoIndex in entriesToTopicInfoListMapping) {
                        TopicInfo topicInfo = topicList[topicInfoIndex];
                        MessageImpl errorMessage =
                            AdminEventsUtil.createTopicCreationFailureMessage(
                                    getAdminSchema(),
                                    topicInfo.cid(),
                                    topicInfo.uts(),
                                    result);
                        callback.onCreateCompletion(topicInfoIndex,
                                                    result,
                                                    errorMessage,
                                                    null,
                                                    null);
                    }
                }
            }
        }

        /// <summary>
        /// Creates every topic locally and sends no request. Each topic is found or added in
        /// d_topicRegistry by resolved string, and its id is copied onto topicInfo and onto the
        /// message that completeTopicResolution stored there. Its service is taken from the
        /// registry topic, and success is reported with a TopicCreated message. Unlike createTopics
        /// it neither splits out contributors nor asserts a non-empty list; an empty list simply
        /// does nothing.
        /// </summary>
        public void createTopicsV3(IList<TopicInfo> topicList,
                                 UserHandleImpl providerIdentity,
                                 TopicCreateCompletionCallback callback)
        {
            getLogger().log(TraceLevel.Verbose , "In createTopics");

            for (int i = 0; i < topicList.Count; i++) {
                TopicInfo topicWithCID = topicList[i];
                TopicImpl topic = d_topicRegistry.findOrAdd(topicWithCID.resolvedUts());
                // The registry key is the resolved string, so the caller's original uts is
                // recorded separately on the topic.
                topic.setUts(topicWithCID.uts());
                long topicId = topic.topicId();
                topicWithCID.setTopicId(topicId);
                topicWithCID.msg().setTopicId(topicId);
                // The as cast yields null when the registry topic's service is absent or is not a
                // ServiceImpl.
                topicWithCID.setService(topic.Service as ServiceImpl);
                MessageImpl topicCreatedMessage =
                    AdminEventsUtil.createTopicStatusMessage(
                            getAdminSchema(),
                            TOPIC_CREATED,
                            topicWithCID.cid(),
                            topicId,
                            topicWithCID.uts());

                callback.onCreateCompletion(i,
                                            DetailedResult.SUCCESS,
                                            topicCreatedMessage,
                                            topic,
                                            null);

                // Subscribers are told about the topic only after the caller's completion callback
                // has run for it.
                d_subscriberManager.onTopicCreated(topic);
            }
        }

        /// <summary>
        /// Reports one topic's create outcome under index, which must already be a topicList index;
        /// the request callbacks translate before calling. On success the topic is registered or
        /// updated with the returned id and activity flag, and a TopicCreated message is built. On
        /// failure a creation failure message is built instead.
        /// </summary>
        void handleCreateTopicResponseCb(IList<TopicInfo> topicList,
                                         int index,
                                         DetailedResult result,
                                         long topicId,
                                         bool isActive,
                                         int? lastTickSequence,
                                         TopicCreateCompletionCallback callback)
        {
            getLogger().log(TraceLevel.Verbose, "In handleCreateTopicResponseCb");

            // PRECONDITION
            Trace.Assert(index < topicList.Count);

            TopicInfo topicInfo = topicList[index];
            if (!result.isFailure()) {
                // A successful creation needs the topic's service, because TopicImpl state is
                // filled in from the TopicInfo.
                Trace.Assert(topicInfo.service() != null);

                // Create the TopicImpl corresponding to the topic or update it
                TopicImpl topic =
                    addOrUpdateTopic(topicId, topicInfo, isActive);
                MessageImpl topicCreatedMessage =
                    AdminEventsUtil.createTopicStatusMessage(
                                getAdminSchema(),
                                TOPIC_CREATED,
                                topicInfo.cid(),
                                topicId,
                                topicInfo.uts());
                callback.onCreateCompletion(index,
                                            result,
                                            topicCreatedMessage,
                                            topic,
                                            lastTickSequence);
            }
            else {
                MessageImpl failureMessage =
                    AdminEventsUtil.createTopicCreationFailureMessage(getAdminSchema(),
                            topicInfo.cid(), topicInfo.uts(), result);
                TopicImpl topic = null;
                // Failover entries are built with the topic's existing id, so a failed recreation
                // still hands back the registry's TopicImpl; entries without an id get null.
                if (topicInfo.topicId() != null)
                {
                    topic = getTopic((long)topicInfo.topicId());
                }
                callback.onCreateCompletion(index,
                                            result,
                                            failureMessage,
                                            topic,
                                            null);
            }
        }

        /// <summary>
        /// Runs when a whole create request fails. It reports failure for each topicList entry that
        /// still has no topic id, using the entry's topicList position as index. Entries built with
        /// an id, such as those from createTopicsInFailover, are skipped here.
        /// </summary>
        void processCreateTopicFailure(DetailedResult result,
                                       IList<TopicInfo> topicList,
                                       TopicCreateCompletionCallback callback)
        {
            getLogger().verbose("In processCreateTopicFailure");

            for (int i = 0; i < topicList.Count; i++) {
                TopicInfo topicInfo = topicList[i];
                if (topicInfo.topicId() == null) {
                    MessageImpl failureMessage =
                        AdminEventsUtil.createTopicCreationFailureMessage(
                                getAdminSchema(),
                                topicInfo.cid(),
                                topicInfo.uts(),
                                result);
                    callback.onCreateCompletion(i,
                                                result,
                                                failureMessage,
                                                null,
                                                null);
                }
            }
        }

        /// <summary>
        /// Builds the topic's resolution admin message and stores it on topicInfo. On success it
        /// also records the resolved string, falling back to the original uts when resolvedTopic is
        /// null. createTopics, createTopicsInFailover and createTopicsV3 later read that resolved
        /// string, and createTopicsV3 also reads the stored message.
        /// </summary>
        void completeTopicResolution(TopicInfo topicInfo,
                                     DetailedResult result,
                                     String resolvedTopic)
        {
            getLogger().verbose("In completeTopicResolution");

            MessageImpl msg = null;
            if (result.isFailure()) {
                msg = AdminEventsUtil.createResolutionFailureMessage(
                                        getAdminSchema(),
                                        topicInfo.cid(),
                                        result);
            } else {
                String resolvedTopicInfo = resolvedTopic == null
                            ? topicInfo.uts() : resolvedTopic;
                msg = AdminEventsUtil.createResolutionSuccessMessage(
                                              getAdminSchema(),
                                              topicInfo.cid(),
                                              resolvedTopicInfo);
                topicInfo.setResolvedUts(resolvedTopicInfo);
            }

            // The topic id is attached only when the TopicInfo already carries one, for example
            // from the resolution list entry.
            if (topicInfo.topicId() != null) {
                msg.setTopicId(topicInfo.topicId());
            }
            topicInfo.setMsg(msg);
         }


        /// <summary>
        /// Maps result to a status: success becomes RESOLVED, a failure with code -3 becomes
        /// RESOLUTION_FAILURE_AUTHORIZATION_FAILED, and any other failure becomes
        /// RESOLUTION_FAILURE_SERVICE_DOWN. Moving the status away from UNRESOLVED is what stops
        /// resolutionCompleteCb from reporting the same topic a second time.
        /// </summary>
        void resolutionResultCb(TopicInfo topicInfo,
                                DetailedResult result,
                                String resolvedTopic,
                                TopicResolutionCompletionCallback callback)
        {
            if (Logger.isLoggable(TraceLevel.Verbose)) {
                getLogger().verbose("In resolutionResultCb with resolvedTopic "
                                                             + resolvedTopic);
            }

            // PRECONDITION
            Trace.Assert(result.isFailure() || resolvedTopic != null);

            topicInfo.setResolutionStatus(result.isFailure() ?
                      (result.resultCode() == -3 ?
                       ResolutionStatus.RESOLUTION_FAILURE_AUTHORIZATION_FAILED:
                       ResolutionStatus.RESOLUTION_FAILURE_SERVICE_DOWN) :
                       ResolutionStatus.RESOLVED);

            completeTopicResolution(topicInfo, result, resolvedTopic);
            callback.onResolutionCompletion(topicInfo);
        }

        /// <summary>
        /// Finishes a batch by reporting every topic still UNRESOLVED with the overall result; on
        /// success each resolves to its own uts. If a request for [A, B] returns a per-topic result
        /// only for A (correlation id 0) and then completes successfully, B is resolved here as its
        /// original string.
        /// </summary>
        void resolutionCompleteCb(DetailedResult result,
                                  List<TopicInfo> topicsToResolve,
                                  UserHandleImpl identity,
                                  TopicResolutionCompletionCallback callback)
        {
            foreach(TopicInfo topicInfo in topicsToResolve)
            {
                if (topicInfo.status() == ResolutionStatus.UNRESOLVED) {
                    resolutionResultCb(topicInfo,
                                       result,
                                       result.isFailure()
                                            ? null
                                            : topicInfo.uts(),
                                       callback);
                }
            }
        }

        /// <summary>
        /// Continues resolve for topics whose service has just been registered. If the service has
        /// a resolution service that d_serviceManager knows, an ObjectId request takes over and the
        /// method returns. A registered service without a resolution service leaves the result as
        /// success, so every topic resolves to its own string. A missing resolution service or a
        /// failed registration becomes a -3 result, which resolutionResultCb maps to
        /// RESOLUTION_FAILURE_AUTHORIZATION_FAILED.
        /// </summary>
        void processPostRegistrationResolveCb(DetailedResult registerServiceResult,
                                              ServiceImpl service,
                                              UserHandleImpl identity,
                                              List<TopicInfo> topicsToResolve,
                                              TopicResolutionCompletionCallback callback)
        {
            getLogger().log(TraceLevel.Verbose, "In processPostRegistrationResolveCb");

            // PRECONDITION
            Diagnostics.Trace.Assert(topicsToResolve != null && topicsToResolve.Count > 0);

            DetailedResult result = registerServiceResult;
            if (!result.isFailure()) {
                Trace.Assert(service != null && service.isPublisher());

                if (service.hasResolutionService()) {
                    String resolutionServiceName = service.resolutionServiceName();
                    ServiceImpl resolutionService =d_serviceManager.getService(resolutionServiceName);
                    if (resolutionService != null) {
                        // Start ObjectId resolution
                        requestObjectIdResolve(resolutionService, topicsToResolve, identity,
                             new MyResolutionRequestCallbacks(this, identity,  topicsToResolve, callback));
                        return;
                    }
                    result = new DetailedResult(-3, "resolution Service is not ready", s_source);
                }
            }
            else {
                // The failed registration keeps its text, source, category and subcategory; only
                // its code is replaced with -3.
                result = new DetailedResult(-3,
                                            registerServiceResult.resultText(),
                                            registerServiceResult.source(),
                                            registerServiceResult.category(),
                                            registerServiceResult.subcategory());
            }
            resolutionCompleteCb(result, topicsToResolve, identity, callback);
        }

        /// <summary>
        /// Sends one ObjectIdResolveRequest to resolutionService covering every topic in
        /// topicInfoList. Each request entry's correlation id is its position in the list (0, 1, 2,
        /// ...), and MyResolutionRequestCallbacks uses that number to index the same list when
        /// per-topic results return. The early exits call callbacks directly; a sent request is
        /// answered through AnonymousResponseHandler.
        /// </summary>
        void requestObjectIdResolve(ServiceImpl resolutionService,
                                    List<TopicInfo> topicInfoList,
                                    UserHandleImpl identity,
                                    ResolutionRequestCallbacks callbacks)
        {
            getLogger().verbose("In requestObjectIdResolve");

            int serviceId = 0;
            try {
                // When the resolution service has no ObjectIdResolveRequest operation, resolution
                // is skipped and reported as success, so resolutionCompleteCb resolves each topic
                // to its own string.
                OperationImpl operation =
                    resolutionService.operationImpl(OBJECTID_RESOLVE_REQUEST);
                serviceId = operation.serviceId();
            }
            catch (NotFoundException e) {
                // The comma-separated topic list is built only when Info logging is on, because it
                // exists only for this message.
                if (Logger.isLoggable(TraceLevel.Info)) {
                    StringBuilder buf = new StringBuilder();
                    for(int i = 0; i < topicInfoList.Count; ++i) {
                        if (i != 0) {
                            buf.Append(", ");
                        }
                        buf.Append(topicInfoList[i].uts());
                    }

                    getLogger().info("Skip topic resolution for "
                             + buf.ToString()
                             + " - create request failed on "
                             + resolutionService.Name + " (" + e.Message + ")");
                }
                callbacks.onResolutionComplete(DetailedResult.SUCCESS);
                return;
            }

            // Correlation ids restart at 0 for each request, since they serve only to index
            // topicInfoList.
            int correlationId = 0;
            ObjectIdResolveRequest request = new ObjectIdResolveRequest();
            foreach(TopicInfo topicInfo in topicInfoList)
            {
                String topicString = topicInfo.uts();
                String serviceString = TopicStringUtil.getServiceName(topicString);
                // The pricing source comes from each topic's own service, found from its topic
                // string, not from the resolution service.
                ServiceImpl serviceToResolve = d_serviceManager.getService(serviceString);
                ObjectIdTopic resTopic = new ObjectIdTopic();
                resTopic.setTopicString(topicString);
                resTopic.setPricingSource(serviceToResolve.contributionPricingSource());
                resTopic.setCorrelationId(correlationId);

                request.list().Add(resTopic);
                ++correlationId;
            }

            {
                // This CorrelationID appears only in log lines; the request itself is sent with a
                // null cid.
                CorrelationID cid = new CorrelationID();
                if (Logger.isLoggable(TraceLevel.Verbose)) {
                    getLogger().verbose("Request (cid = "
                                  + cid
                                  + ") = "
                                  + request
                                  );
                    getLogger().verbose(
                            "ObjectIdResolveRequest = "
                            + PlainTextEncoderUtil.encodeToString(request));
                }
                try {
                    // Resolution requests use request type 1214 and carry the serviceId read from
                    // the resolution operation.
                    d_requestProvider.sendForceRequest(
                        new AnonymousResponseHandler(this, topicInfoList, callbacks),
                        identity,
                        request,
                        null,
                        (short)1214,
                        serviceId,
                        null,
                        null,
                        null);

                }
                catch (Exception) {
                    if (Logger.isLoggable(TraceLevel.Info)) {
                        getLogger().info("Failed to send ObjectIdResolveRequest cid = "
                                         + cid
                                         + PlainTextEncoderUtil.encodeToString(request));
                    }
                    // A send failure ends the batch with code -1, which resolutionResultCb turns
                    // into RESOLUTION_FAILURE_SERVICE_DOWN for each topic still unresolved.
                    callbacks.onResolutionComplete(new DetailedResult(-1,
                                                                      "Failed to send resolution request",
                                                                      s_source,
                                                                      "IO_ERROR",
                                                                      null));
                }
            }
        }

        /// <summary>
        /// Handles each response to a resolution request. PARTIAL_RESPONSE and REQUEST_SUCCESS are
        /// accepted; any other status ends the batch with a failure whose code is the status's
        /// numeric value. Per-topic results are forwarded as they arrive. onResolutionComplete
        /// follows a decoded result list only when the status is REQUEST_SUCCESS, so a partial
        /// response adds results without finishing the batch.
        /// </summary>
        void objectIdResolveResultCb(PlatformProxy.RequestResult status,
                                     MessageProlog prolog,
                                     ByteBuffer payload,
                                     List<TopicInfo> topicInfoList,
                                     ResolutionRequestCallbacks callbacks)
        {
            getLogger().verbose("In objectIdResolveResultCb");
            if (status != PlatformProxy.RequestResult.PARTIAL_RESPONSE &&
                   (int)status != PlatformProxy.REQUEST_SUCCESS)
            {
                getLogger().error("ObjectId resolution request failed, status = " + status);
                callbacks.onResolutionComplete(new DetailedResult((int)status,
                                                         "ObjectId resolution request failed",
                                                          s_source,
                                                         "UNCLASSIFIED",
                                                         null));
                return;
            }
            var response = new ObjectIdResolveResponse();
            ByteBufferInputStream istream = new  ByteBufferInputStream(payload);
            try {
                BerDecoderUtil.decode(istream, response);
            }
            catch (System.IO.IOException e) {
                getLogger().log(TraceLevel.Warning,
                                "Failed to decode ObjectIdResolveResponse", e);
                // A decode failure on the final response ends the batch with code 1.
                if (PlatformProxy.REQUEST_SUCCESS == (int)status) {
                    callbacks.onResolutionComplete(new DetailedResult(
                                                      1,
                                                      "Failed to decode ObjectIdResolveResponse",
                                                      s_source,
                                                      "IO_ERROR",
                                                      null));
                    return;
                }
            }

            // A response-level error fails the whole batch with the server's error details, and it
            // is expected only on a final response.
            if (response.isResponseErrorValue()) {
                ErrorInfo info = response.responseError();
                Trace.Assert(0 != info.code());
                Trace.Assert(PlatformProxy.RequestResult.FINAL_RESPONSE == status);
                callbacks.onResolutionComplete(new DetailedResult(info.code(),
                                                          info.message(),
                                                          info.source(),
                                                          info.category(),
                                                          info.subcategory()));
            }
            else if (response.isObjectIdResolveResultValue()) {
                List<ObjectIdResolveResult> responses =
                      response.objectIdResolveResult();

                foreach(ObjectIdResolveResult res in responses)
                {
                    // The correlation id echoes the request entry's position, so it indexes the
                    // batch list in MyResolutionRequestCallbacks.
                    int resultId = res.correlationId();
                    if (res.errorInfo() != null) {
                        ErrorInfo info = res.errorInfo();
                        callbacks.onResolutionResult(resultId,
                               new DetailedResult(info.code(), info.message(), info.source(),info.category(),info.subcategory()),
                               null);
                    }
                    else {
                        callbacks.onResolutionResult(resultId, DetailedResult.SUCCESS,
                                                     res.resolvedTopicString());
                    }
                }
                // Completion after a final response lets resolutionCompleteCb settle any topics
                // that had no per-topic result.
                if (PlatformProxy.REQUEST_SUCCESS == (int)status) {
                    callbacks.onResolutionComplete(DetailedResult.SUCCESS);
                }
            }
            else {
                // A response holding neither an error nor a result list ends the batch with code
                // 1.
                getLogger().error("Unhandled ObjectIdResolveResponse");
                callbacks.onResolutionComplete(new DetailedResult(
                                              1,
                                              "Unhandled ObjectIdResolveResponse",
                                              s_source,
                                              "UNCLASSIFIED",
                                              null));
            }
        }


        /// <summary>
        /// Finds the topic by uts and id, adding it if absent, without touching its activity or
        /// stored uts.
        /// </summary>
        public TopicImpl findOrAddTopic(long topicId, String uts)
        {
            return d_topicRegistry.findOrAdd(uts, topicId);
        }

        /// <summary>
        /// Registers the topic under its resolved string and returned id, then records the caller's
        /// original uts and the activity flag. failover later derives a service name from that uts
        /// when the topic has no service.
        /// </summary>
        TopicImpl addOrUpdateTopic(long topicId,
                                   TopicInfo topicInfo,
                                   bool isActive)
        {
            TopicImpl topic = d_topicRegistry.findOrAdd(topicInfo.resolvedUts(), topicId);
            topic.setUts(topicInfo.uts());
            topic.setActive(isActive);

            return topic;
        }

        public TopicImpl getTopic(long topicId)
        {
            return d_topicRegistry.find(topicId);
        }

        /// <summary>
        /// Recreates topics after failover. The counter starts at the registry's topic count, and
        /// every topic decrements it exactly once on one of four paths: it is skipped as locally
        /// created, its service is a contributor, its service is missing (handled in
        /// failOverTopicCreationCb), or it completes through the create callbacks. Topics of one
        /// service are recreated in a single request.
        /// </summary>
        public void failover(TopicCreateInFailoverCallback topicCreatedCallback,
                             CompletionCallback failOverCompletionCallback)
        {
            getLogger().verbose("Initiating TopicManager failover");

            Dictionary<long, TopicImpl> topics = d_topicRegistry.getTopicIdMap();

            // referenceCount is to keep track of all the requests completed on failover.
            // This is put in a container to make the reference mutable.
            JaltetraAtomicInteger failoverRequestsOutstanding = new JaltetraAtomicInteger(topics.Count);
            // referenceCount holds the value from this method's latest decrement, not a fresh read
            // of the counter. With no topics it stays 0 and completion is called at the end.
            int referenceCount = failoverRequestsOutstanding.get();

            // Topics to create are grouped by their services so that
            // topics on the same service are created together
            Dictionary<String, List<TopicImpl>> failoverByService = new Dictionary<string, List<TopicImpl>>();
            foreach(var entry in topics)
            {
                TopicImpl topic = entry.Value;
                // Locally created topics are not recreated, but they still decrement the counter
                // so that completion can be reached.
                if (topic.isLocallyCreated()) {
                    referenceCount = failoverRequestsOutstanding.decrementAndGet();
                    continue;
                }
                else {
                    getLogger().info("Topic failover for: " + topic.uts());
                }

                // TopicStateManager.onFailover updates the topic's state before recreation is
                // attempted.
                TopicStateManager.onFailover(topic);
                string serviceName = null;
                // Topics without a service fall back to the service name parsed from their stored
                // uts.
                if (topic.Service == null) {
                    serviceName = TopicStringUtil.getServiceName(topic.uts());
                } else {
                    serviceName = topic.Service.Name;
                }

                ServiceImpl service = d_serviceManager.getService(serviceName);
                if (service == null) {
                    // An unknown service fails the topic at once; failOverTopicCreationCb performs
                    // its decrement and may itself call completion.
                    failOverTopicCreationCb(new DetailedResult(-1, "Topic creation failed on failover", s_source),
                                            topic.uts(),
                                            topic,
                                            null,
                                            failoverRequestsOutstanding,
                                            topicCreatedCallback,
                                            failOverCompletionCallback);
                }
                else {
                    List<TopicImpl> createTopicsList = null;
                    if (!failoverByService.TryGetValue(serviceName, out createTopicsList)) {
                        createTopicsList = new List<TopicImpl>();
                        failoverByService[serviceName] = createTopicsList;
                    }
                    Trace.Assert(createTopicsList!=null);
                    createTopicsList.Add(topic);
                }
            }
            foreach(var entry in failoverByService)
            {
                List<TopicImpl> createTopicsList = entry.Value;

                // Groups are made only for services found above, so this lookup is relied on to
                // return non-null.
                ServiceImpl service = d_serviceManager.getService(entry.Key);
                if (service.isContributor()) {
                    // For Contributions, we don't need to send
                    // the failover message, so we simply decrement
                    // the reference counter
                    for (int i = 0; i < createTopicsList.Count; ++i) {
                        // Contributor topics need no request, so each one just decrements the
                        // counter.
                        referenceCount = failoverRequestsOutstanding.decrementAndGet();
                    }
                }
                else {
                    // This callback turns each reported index into a createTopicsList position to
                    // find the topic's uts for failOverTopicCreationCb.
                    TopicCreateCompletionCallback callback = new AnonymousTopicCreateCompletionCallback(this,
                                                        createTopicsList,
                                                        failoverRequestsOutstanding,
                                                        topicCreatedCallback,
                                                        failOverCompletionCallback);
                    createTopicsInFailover(createTopicsList,
                                           service.providerIdentity(),
                                           callback);
                }
            }

            // Topics A (locally created) plus B and C on a contributor service take the counter
            // 3→2→1→0, so completion fires here. If a non-contributor batch is still pending, its
            // callbacks make the final decrement and failOverTopicCreationCb calls completion
            // instead.
            if (referenceCount == 0) {
                // If all the failed over topics are contributions
                // we call the callback as the failovers completed
                getLogger().verbose("TopicManager failover done");
                failOverCompletionCallback.onCompletion();
            }
        }

        /// <summary>
        /// Handles one failed-over topic's outcome. It decrements the shared counter, publishes
        /// failure events when needed, reports to topicCreatedCallback, and calls
        /// failOverCompletionCallback when its own decrement reaches zero.
        /// </summary>
        void failOverTopicCreationCb(DetailedResult result,
                                     string topicUts,
                                     TopicImpl topic,
                                     int? seqNo,
                                     JaltetraAtomicInteger failoverRequestsOutstanding,
                                     TopicCreateInFailoverCallback topicCreatedCallback,
                                     CompletionCallback failOverCompletionCallback)
        {
            getLogger().verbose("In failOverTopicCreationCb");

            // The decrement comes first, so the zero check at the end uses this call's own result.
            int referenceCount = failoverRequestsOutstanding.decrementAndGet();

            if (result.isFailure()) {
                List<MessageImpl> elements = new List<MessageImpl>();

                // The failure message uses TOPIC_FAILOVER_ERROR and a new CorrelationID, and it is
                // stamped below with the topic's id when the topic is known.
                MessageImpl errorMsg = AdminEventsUtil.createTopicCreationFailureMessage(
                                getAdminSchema(),
                                TOPIC_FAILOVER_ERROR,
                                new CorrelationID(),
                                topicUts,
                                result);

                if (topic != null) {
                    // Acquire the lock to flip to done, to avoid multi threaded stateManagement
                    lock (topic) {
                        // onFailoverError() returns a message when the topic status is set as resync
                        MessageImpl activationMessage = TopicStateManager.onFailoverError(topic, getAdminSchema());
                        // When onFailoverError returns an activation message, that message is
                        // published as its own TOPIC_STATUS event, ahead of the failure event.
                        if (activationMessage != null) {
                            getLogger().verbose("Failing for Topic : " + topic.uts());
                            d_eventPublisher.publishEvent(
                                        EventFactory.createSimpleEvent(
                                        Event.EventType.TOPIC_STATUS,
                                        new List<MessageImpl> { activationMessage }));
                        }
                    }

                    // Clear the topics service so that it gets resolved next time.
                    topic.clearService();

                    // set the topicid if topic already allocated
                    errorMsg.setTopicId(topic.topicId());
                }
                // The failure event always holds exactly one message, built above, whether or not
                // a TopicImpl was available.
                elements.Add(errorMsg);

                Event failureEvent = EventFactory.createSimpleEvent(
                                     Event.EventType.TOPIC_STATUS,
                                     elements);
                d_eventPublisher.publishEvent(failureEvent);
            }

            if (topicCreatedCallback != null) {
                if (Logger.isLoggable(TraceLevel.Verbose) && topic != null) {
                    getLogger().verbose("Failover for topic Id : "
                                      + topic.topicId()
                                      + " uts : " + topic.uts()
                                      + " completed with sequence Number : "
                                      + seqNo);
                }
                // The callback receives failures too, with a topic that may be null when its
                // service was missing.
                topicCreatedCallback.onCreateCompletion(result, topic, seqNo);
            }

            // Postcondition
            if (referenceCount == 0 && failOverCompletionCallback != null) {
                // We know that we are done with failover messages
                getLogger().verbose("TopicManager failover done");
                failOverCompletionCallback.onCompletion();
            }
        }

        /// <summary>
        /// Recreates failed-over topics of one service. Allocated topics are copied into topicList
        /// and sent in one request; unallocated topics are reported as successful at once, under
        /// their createTopicsList position. entriesToTopicInfoListMapping maps topicList positions
        /// to createTopicsList positions. For [A allocated, B not, C allocated], topicList is [A,
        /// C] with mapping [0, 2], so a response for entry 1 reaches the callback as index 2.
        /// </summary>
        void createTopicsInFailover(
                              List<TopicImpl> createTopicsList,
                              UserHandleImpl providerIdentity,
                              TopicCreateCompletionCallback topicCreatedCallback)
        {
            getLogger().verbose("In createTopicsInFailover for size = " + createTopicsList.Count);

            List<TopicInfo> topicList = new List<TopicInfo>();
            List<int> entriesToTopicInfoListMapping = new List<int>();
            DetailedResult tmpResult = DetailedResult.SUCCESS;
            int count = 0;

            foreach(TopicImpl topic in createTopicsList)
            {
                if (topic.isAllocated()) {
                    TopicInfo topicWithCID = new TopicInfo(topic.uts(),
                                                           new CorrelationID(),
                                                           topic.topicId());
                    // The resolved string and service are copied so the request entry and
                    // handleCreateTopicResponseCb see the same values the topic had before
                    // failover.
                    topicWithCID.setResolvedUts(topic.resolvedUts());
                    topicWithCID.setService(topic.Service as ServiceImpl);
                    topicList.Add(topicWithCID);
                    entriesToTopicInfoListMapping.Add(count);
                }
                else {
                    // PRECONDITION
                    Trace.Assert(topicCreatedCallback != null);
                    if (Logger.isLoggable(TraceLevel.Verbose)) {
                        getLogger().verbose("onCreateCompletion for index = "
                            + count + " topic Id = " + topic.topicId() + " uts = " + topic.uts());
                    }
                    // Unallocated topics are reported directly with count, their createTopicsList
                    // position, so they bypass MappedTopicCreateCompletionCallback.
                    topicCreatedCallback.onCreateCompletion(count,
                                                            tmpResult,
                                                            null,
                                                            topic,
                                                            null);
                }
                ++count;
            }

            // Optimization - no need to send out a CreateTopicRequest if
            // the list is empty

            if (topicList.Count == 0) {
                // Returns early when every topic was unallocated, because their completions were
                // already reported in the loop.
                return;
            }

            // Send a createTopicRequest to the service provider
            CreateTopic createTopicRequest = new CreateTopic();
            createTopicRequest.List().Capacity = topicList.Count;
            {
                for (int i = 0; i < topicList.Count; i++) {
                    CreateTopicEntry createTopicEntry = new CreateTopicEntry();
                    createTopicEntry.setTopic(topicList[i].resolvedUts());
                    // entriesToTopicInfoListMapping[i] is the createTopicsList position of
                    // topicList[i], so the activation hint comes from the matching TopicImpl.
                    createTopicEntry.setTopicActivationStateHint(createTopicsList[entriesToTopicInfoListMapping[i]].IsActive());
                    createTopicRequest.List().Add(createTopicEntry);
                }

                if (Logger.isLoggable(TraceLevel.Verbose)) {
                    getLogger().info("Sending CreateTopic in failover. createTopicRequest = " + PlainTextEncoderUtil.encodeToString(createTopicRequest));
                }

                // Indices reported back are positions in topicList. The mapped callback converts
                // them to createTopicsList positions before passing them on.
                TopicCreateCompletionCallback mappedCallback =
                    new MappedTopicCreateCompletionCallback(topicCreatedCallback,
                                                            entriesToTopicInfoListMapping);
                // handleCreateTopicResponseCb receives topicList positions here unchanged, since
                // this compact list has one entry per request entry; mappedCallback translates
                // them afterwards.
                CreateTopicRequestCallbacks cb = new AnonymousCreateTopicRequestCallbacksFailover(this,
                        // for the callback
                        topicList,
                        mappedCallback);

                CreateTopicsHandle createHandle = new CreateTopicsHandle(cb);

                try {
                    d_requestProvider.sendForceRequest(
                                              createHandle,                    // responseCb
                                              providerIdentity,                // senderIdentity
                                              createTopicRequest,              // request
                                              null,                            // cid
                                              (short)1256,                     // requestType
                                              0,                               // hopsToLive
                                              null,
                                              null,
                                              null);
                }
                catch (Exception) {
                    DetailedResult result =
                        new DetailedResult(SessionUtil.ERR_IO_ERROR,
                                "Error sending create topic request",
                                s_source,
                                "IO_ERROR",
                                null);
                    // On a send failure every request entry fails, and each is reported through
                    // mappedCallback so its index is translated to a createTopicsList position.
                    for(int i=0;i<topicList.Count;++i) {
                        TopicInfo topicInfo = topicList[i];
                        MessageImpl errorMessage =
                            AdminEventsUtil.createTopicCreationFailureMessage(
                                    getAdminSchema(),
                                    topicInfo.cid(),
                                    topicInfo.uts(),
                                    result);
                        mappedCallback.onCreateCompletion(i,
                                                    result,
                                                    errorMessage,
                                                    null,
                                                    null);
                    }
                }
            }
        }

        Logger getLogger()
        {
            return d_logger;
        }

        SchemaImpl getAdminSchema()
        {
            // All admin status, resolution and failure messages here are built from the admin
            // service definition's schema.
            return AdminEventsUtil.adminServiceDefinition().Schema();
        }

        /// <summary>
        /// Routes a resolution request's per-topic results and final completion back to the manager
        /// for one batch. It holds the batch list whose positions match the request's correlation
        /// ids.
        /// </summary>
        private class MyResolutionRequestCallbacks : ResolutionRequestCallbacks
        {
            private TopicManagerImpl d_instance;
            private readonly UserHandleImpl d_identity;
            private readonly List<TopicInfo> d_topicsToResolve;
            private readonly TopicResolutionCompletionCallback d_callback;
            public MyResolutionRequestCallbacks(TopicManagerImpl instance,
                UserHandleImpl identity,
                List<TopicInfo> topicsToResolve,
                TopicResolutionCompletionCallback callback)
            {
                d_instance = instance;
                d_identity = identity;
                d_topicsToResolve=topicsToResolve;
                d_callback=callback;
            }
            public void onResolutionComplete(DetailedResult result)
            {
                d_instance.resolutionCompleteCb(result, d_topicsToResolve, d_identity, d_callback);
            }
            public void onResolutionResult(int index, DetailedResult result, string resolvedTopic)
            {
                // index is the correlation id from the response, which is the position of the
                // topic in d_topicsToResolve.
                TopicInfo topicInfo = d_topicsToResolve[index];
                d_instance.resolutionResultCb(topicInfo, result, resolvedTopic, d_callback);
            }
        }
        /// <summary>
        /// Bridges a service registration result into processPostRegistrationResolveCb for the
        /// batch of topics waiting on that service.
        /// </summary>
        private class AnonymousServiceManagerCompletionCallback : ServiceManager_Types.CompletionCallback
        {
            private TopicManagerImpl d_instance;
            private UserHandleImpl d_identity;
            private List<TopicInfo> d_topicCidPairs;
            private TopicResolutionCompletionCallback d_callback;
            public AnonymousServiceManagerCompletionCallback(TopicManagerImpl instance,
                    UserHandleImpl identity,
                    List<TopicInfo> topicCidPairs,
                    TopicResolutionCompletionCallback callback)
            {
                d_instance=instance;
                d_identity = identity;
                d_topicCidPairs = topicCidPairs;
                d_callback = callback;
            }
            public void onComplete(DetailedResult result, ServiceImpl service)
            {
                d_instance.processPostRegistrationResolveCb(result,
                                              service,
                                              d_identity,
                                              d_topicCidPairs,
                                              d_callback);
            }
        }
        /// <summary>
        /// Callbacks for a createTopics request; d_topicList is the caller's full list, and the
        /// mapping turns request entry positions into indices of that list.
        /// </summary>
        private class AnonymousCreateTopicRequestCallbacks : CreateTopicRequestCallbacks
        {
            private TopicManagerImpl d_instance;
            private IList<TopicInfo> d_topicList;
            private IList<int> d_entriesToTopicInfoListMapping;
            private TopicCreateCompletionCallback d_callback;
            public AnonymousCreateTopicRequestCallbacks(TopicManagerImpl instance,
                    IList<TopicInfo> topicList,
                    IList<int> entriesToTopicInfoListMapping,
                    TopicCreateCompletionCallback callback)
            {
                d_instance=instance;
                d_topicList = topicList;
                d_entriesToTopicInfoListMapping = entriesToTopicInfoListMapping;
                d_callback = callback;
            }
            public void onCreateTopicResult(int index,
                                            DetailedResult result,
                                            long topicId,
                                            bool isActive,
                                            int? lastTickSequence)
            {
                // Translates the request entry position into the caller's topicList index before
                // reporting.
                d_instance.handleCreateTopicResponseCb(
                                        d_topicList,
                                        d_entriesToTopicInfoListMapping[index],
                                        result,
                                        topicId,
                                        isActive,
                                        lastTickSequence,
                                        d_callback);
            }
            public void onCreateTopicsComplete(DetailedResult result)
            {
                // Only a failed overall completion needs action; a successful one is fully
                // reported through the per-entry results.
                if (result.isFailure()) {
                    d_instance.processCreateTopicFailure(result,
                                           d_topicList,
                                           d_callback);
                }
            }
        }
        /// <summary>
        /// Response handler for an ObjectId resolution request, keeping the batch list and
        /// callbacks for objectIdResolveResultCb.
        /// </summary>
        private class AnonymousResponseHandler : RequestProvider.ResponseHandler
        {
            private TopicManagerImpl d_instance;
            private List<TopicInfo> d_topicInfoList;
            private ResolutionRequestCallbacks d_callbacks;
            public AnonymousResponseHandler(TopicManagerImpl instance,
                List<TopicInfo> topicInfoList,
                ResolutionRequestCallbacks callbacks)
            {
                d_instance = instance;
                d_topicInfoList = topicInfoList;
                d_callbacks = callbacks;
            }
            public void onResponse(PlatformProxy.RequestResult result,
                                   MessageProlog prolog,
                                   ByteBuffer payload)
            {
                d_instance.objectIdResolveResultCb(result,
                                 prolog,
                                 payload,
                                 d_topicInfoList,
                                 d_callbacks);
            }
        }
        /// <summary>
        /// Failover completion callback for one service's batch; it carries the shared
        /// outstanding-request counter and the caller's callbacks into failOverTopicCreationCb.
        /// </summary>
        private class AnonymousTopicCreateCompletionCallback : TopicCreateCompletionCallback
        {
            private TopicManagerImpl d_instance;
            private List<TopicImpl> d_createTopicsList;
            private JaltetraAtomicInteger d_failoverRequestsOutstanding;
            private TopicCreateInFailoverCallback d_topicCreatedCallback;
            private CompletionCallback d_failOverCompletionCallback;
            public AnonymousTopicCreateCompletionCallback(TopicManagerImpl instance,
                    List<TopicImpl> createTopicsList,
                    JaltetraAtomicInteger failoverRequestsOutstanding,
                    TopicCreateInFailoverCallback topicCreatedCallback,
                    CompletionCallback failOverCompletionCallback)
            {
                d_instance=instance;
                d_createTopicsList = createTopicsList;
                d_failoverRequestsOutstanding = failoverRequestsOutstanding;
                d_topicCreatedCallback = topicCreatedCallback;
                d_failOverCompletionCallback = failOverCompletionCallback;
            }
            public void onCreateCompletion(int index,
                                           DetailedResult result,
                                           MessageImpl creationMessage,
                                           TopicImpl topic,
                                           int? sequenceNumber)
            {
                // index must already be a createTopicsList position, which
                // MappedTopicCreateCompletionCallback or the direct calls in
                // createTopicsInFailover guarantee.
                d_instance.failOverTopicCreationCb(result,
                                     d_createTopicsList[index].uts(),
                                     topic,
                                     sequenceNumber,
                                     d_failoverRequestsOutstanding,
                                     d_topicCreatedCallback,
                                     d_failOverCompletionCallback);
            }
        }
        /// <summary>
        /// Failover counterpart of AnonymousCreateTopicRequestCallbacks with no mapping of its own;
        /// topicList positions pass through unchanged and the wrapped
        /// MappedTopicCreateCompletionCallback translates them.
        /// </summary>
        private class AnonymousCreateTopicRequestCallbacksFailover : CreateTopicRequestCallbacks
        {
            private TopicManagerImpl d_instance;
            private List<TopicInfo> d_topicList;
            private TopicCreateCompletionCallback d_topicCreatedCallback;
            public AnonymousCreateTopicRequestCallbacksFailover(
                TopicManagerImpl instance,
                List<TopicInfo> topicList,
                TopicCreateCompletionCallback topicCreatedCallback)
            {
                d_instance = instance;
                d_topicList = topicList;
                d_topicCreatedCallback = topicCreatedCallback;
            }
            public void onCreateTopicResult(int index,
                                            DetailedResult result,
                                            long topicId,
                                            bool isActive,
                                            int? lastTickSequence)
            {
                d_instance.handleCreateTopicResponseCb(
                                      d_topicList,
                                      index,
                                      result,
                                      topicId,
                                      isActive,
                                      lastTickSequence,
                                      d_topicCreatedCallback);
            }
            public void onCreateTopicsComplete(DetailedResult result)
            {
                if (result.isFailure()) {
                    d_instance.processCreateTopicFailure(result,
                                           d_topicList,
                                           d_topicCreatedCallback);
                }
            }
        }
        /// <summary>
        /// Wraps a completion callback and rewrites each index through d_mapping. With mapping [0,
        /// 2], index 1 becomes 2 before the wrapped callback sees it.
        /// </summary>
        private class MappedTopicCreateCompletionCallback : TopicCreateCompletionCallback
        {
            private readonly TopicCreateCompletionCallback d_callback;
            private readonly List<int> d_mapping;
            public MappedTopicCreateCompletionCallback(TopicCreateCompletionCallback callback,
                                                       List<int> mapping)
            {
                d_callback = callback;
                d_mapping = mapping;
            }
            public void onCreateCompletion(int index,
                                           DetailedResult result,
                                           MessageImpl creationMessage,
                                           TopicImpl topic,
                                           int? sequenceNumber)
            {
                d_callback.onCreateCompletion(d_mapping[index],
                                              result,
                                              creationMessage,
                                              topic,
                                              sequenceNumber);
            }
        }
        /// <summary>
        /// Operation name looked up on the resolution service to find the serviceId for resolution
        /// requests.
        /// </summary>
        private static readonly Name OBJECTID_RESOLVE_REQUEST = Name.GetName("ObjectIdResolveRequest");
        private static readonly Name TOPIC_CREATED = Name.GetName("TopicCreated");
        private static readonly Name TOPIC_FAILOVER_ERROR = Name.GetName("TopicFailoverError");
        /// <summary>
        /// Source string for every DetailedResult that this class creates itself.
        /// </summary>
        private static readonly String s_source = "ProviderSession";

        private ServiceManager d_serviceManager;
        private RequestProvider d_requestProvider;
        private EventPublisher d_eventPublisher;
        private SubscriberManager d_subscriberManager;
        /// <summary>
        /// Shared topic registry, keyed by resolved string and by topic id; creation, lookup and
        /// failover all go through it.
        /// </summary>
        private TopicImplRegistry d_topicRegistry;
        private Logger d_logger;
    }
}
