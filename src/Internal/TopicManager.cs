/*
 * Resolves user topic strings into resolved topics, creates the matching registry topics and
 * reports progress as RESOLUTION_STATUS and TOPIC_STATUS events. Resolve sorts each requested
 * entry into one of four paths: finished at once, sent to a named object-id resolution service,
 * sent as an API resolve request by service id, or held until its service is auto-registered. Each
 * pending group is recorded both in pendingResolutionListsMap and in the shared ResolutionInfo.
 * Response and registration callbacks finish topics through HandleSingleResolutionResult or
 * HandleResolutionResult, and every finished topic passes through OnResolutionCompletion, which
 * waits until all entries are done before it publishes events and calls CreateTopics. DeleteTopics
 * and RemoveTopics undo creation by reference count or by service, and every public method and
 * callback does its work under the one mutex.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// One instance owns the pending map and the registry access for all resolutions it starts, so
    /// cancellations in RemoveTopics can reach lists created by any earlier Resolve call.
    /// </summary>
    internal class TopicManager : ITopicManager
    {
        /// <summary>
        /// Used as the source of every DetailedResult this class builds itself, so failures raised
        /// here can be told apart from those copied out of responses or registration results.
        /// </summary>
        private const string Source = "ProviderSession";
        /// <summary>
        /// Category attached only to the failure that RemoveTopics reports when it cancels pending
        /// resolutions for a service that is going away.
        /// </summary>
        private const string AdminCatCancelled = "CANCELLED";
        /// <summary>
        /// Operation name looked up on the resolution service in RequestObjectIdResolve; if the
        /// service lacks it, that list is completed as a success instead of being sent.
        /// </summary>
        private static readonly Name ObjectIdResolveRequest = Name.GetName("ObjectIdResolveRequest");
        /// <summary>
        /// Message type names for admin TOPIC_STATUS messages: TopicCreated is used in
        /// CreateTopics, TopicDeleted in RemoveTopics and PublishTopicDeletedMessages.
        /// </summary>
        private static readonly Name TopicCreated = Name.GetName("TopicCreated");
        private static readonly Name TopicDeleted = Name.GetName("TopicDeleted");
        private readonly IServiceManager serviceManager;
        /// <summary>
        /// Sends both kinds of resolution request; the response delegates registered with it call
        /// back into this class, which then takes the mutex again.
        /// </summary>
        private readonly IRequestProvider requestProvider;
        /// <summary>
        /// Receives every RESOLUTION_STATUS and TOPIC_STATUS event built in this class.
        /// </summary>
        private readonly IEventPublisher eventPublisher;
        /// <summary>
        /// Told about each successful creation and about topics whose creation count has fallen to
        /// zero.
        /// </summary>
        private readonly SubscriberManager subscriberManager;
        /// <summary>
        /// Holds the TopicImpl objects; in this class it is read and changed only while mutex is
        /// held.
        /// </summary>
        private readonly TopicImplRegistry topicRegistry;
        /// <summary>
        /// Single lock for the pending map, the registry calls and the ResolutionInfo counters that
        /// callbacks update. C# locks are reentrant, so a callback that fires on the same thread
        /// while Resolve still holds the lock can still enter.
        /// </summary>
        private readonly object mutex = new object();
        /// <summary>
        /// Maps each TopicInfo list still waiting for a reply to its ResolutionInfo. List&lt;T&gt;
        /// does not override Equals, so keys match by reference and two batches holding the same
        /// topics are separate keys. HandleResolutionResult ignores any list that is no longer
        /// here, so removing a key is how late or cancelled replies get dropped.
        /// </summary>
        private readonly Dictionary<List<TopicInfo>, ResolutionInfo> pendingResolutionListsMap;
        private readonly Logger logger;

        public TopicManager(IServiceManager serviceManager,
                            IRequestProvider requestProvider,
                            IEventPublisher eventPublisher,
                            SubscriberManager subscriberManager,
                            TopicImplRegistry topicRegistry,
                            LoggerCreator loggerCreator)
        {
            logger = loggerCreator.Create(nameof(TopicManager));
            this.serviceManager = serviceManager;
            this.requestProvider = requestProvider;
            this.eventPublisher = eventPublisher;
            this.subscriberManager = subscriberManager;
            this.topicRegistry = topicRegistry;
            pendingResolutionListsMap = new Dictionary<List<TopicInfo>, ResolutionInfo>();
        }

        /// <summary>
        ///     Resolves topics which are listed in the <see cref="TopicListImpl"/> object.
        ///     Resolves or creates the user topics depending on whether <see cref="TopicListImpl"/>
        ///     needs to be resolved or not.
        /// </summary>
        public void Resolve(TopicListImpl resolutionList, bool autoRegisterServices,
            bool createTopics, bool isCompat33X, AbstractIdentity identity,
            TopicResolvedCallback topicResolvedCb)
        {
            // This ResolutionInfo is shared by every path below and by all later callbacks for
            // this call; its CountDone and TopicDoneList decide when the whole list is finished.
            var resolutionInfo = new ResolutionInfo(createTopics || isCompat33X, createTopics,
                                                    resolutionList, identity, topicResolvedCb);
            logger.Verbose("In {0}", "Resolve");

            // For any entry which need a bbgid (resolution request) to be sent us send request to the service.
            // First need to get the API service to send the request The service should been already loaded at
            // the time of topic creation. O.w fail topic resolution.
            var toBeRegistered = new Dictionary<string, List<TopicInfo>>();
            // Groups are keyed by resolution service name, by publisher resolution service id and,
            // in toBeRegistered, by the service name to register, so each group becomes one
            // request or one registration.
            var toBeResolvedName = new Dictionary<string, List<TopicInfo>>();
            var toBeResolvedId = new Dictionary<uint, List<TopicInfo>>();
            lock (mutex)
            {
                for (var i = 0; i < resolutionList.Size(); ++i)
                {
                    var entry = resolutionList.List[i];
                    //The topic info don't have resolved topic, service/.
                    var topicInfo = new TopicInfo(entry.Uts, entry.CorrelationId, entry.TopicId);
                    // An entry that needs no resolution starts as RESOLVED, but that alone does
                    // not finish it: its service must also turn out to be registered below.
                    if (!entry.NeedResolve)
                    {
                        topicInfo.Status = ResolutionStatus.RESOLVED;
                    }

                    // Default outcome: unless something below changes it, the entry fails as a bad
                    // service, for example when the service is unregistered and auto-registration
                    // is off.
                    var topicResolutionStatus = ResolutionStatus.RESOLUTION_FAILURE_BAD_SERVICE;
                    ServiceImpl service = null;
                    String serviceName = null;
                    // Reserved topic strings are refused with BAD_TOPIC and never reach the
                    // service manager.
                    if (!TopicString.Util.isTopicStringReserved(topicInfo.UserTopic))
                    {
                        // Any exception while reading the service name or fetching the service
                        // turns the entry into BAD_TOPIC; service then stays null, so the
                        // registered-service branch below is skipped.
                        try
                        {
                            serviceName =
                                TopicString.Util.getServiceName(topicInfo.UserTopic);
                            service = serviceManager.GetService(serviceName);
                            // Only an entry that needs no resolution and whose service is already
                            // registered counts as resolved at this point.
                            if (topicInfo.Status == ResolutionStatus.RESOLVED &&
                                service.IsRegistered)
                            {
                                topicResolutionStatus = ResolutionStatus.RESOLVED;
                            }
                        }
                        catch(Exception e)
                        {
                            logger.Warning("Failed to extract service name from the topic '{0}'",
                                    topicInfo.UserTopic, e);
                            topicResolutionStatus = ResolutionStatus.RESOLUTION_FAILURE_BAD_TOPIC;
                        }
                    }
                    else {
                        topicResolutionStatus = ResolutionStatus.RESOLUTION_FAILURE_BAD_TOPIC;
                        logger.Error("Using Talrotro Reserved TopicString '{0}'",
                                topicInfo.UserTopic);
                    }

                    //After this point, any changes in the statuses will happen in the response callback.
                    if (topicResolutionStatus == ResolutionStatus.RESOLVED)
                    {//No need to resolved the topic. We may be need to create the topic
                        //Mark the topic as resolved already.                        
                        SetResolutionMessage(topicInfo,
                                             DetailedResult.SUCCESS,
                                             new TopicString.Resolved(entry.Uts));
                        // Finished at once: the user string becomes the resolved topic, and if
                        // this was the last outstanding entry, this call already runs the
                        // completion pass, creation included.
                        OnResolutionCompletion(topicInfo, resolutionInfo);
                    }
                    else 
                    {//All the topics need to be resolved.
                        //See if the service has a resolution service associated with it. 
                        //Bad service within the topic modifies the final status as RESOLUTION_FAILURE_BAD_SERVICE.

                        if (service != null && service.IsRegistered)
                        {
                            // A publisher resolution service id takes priority over a named
                            // resolution service; topics with such an id are grouped per id into
                            // one API resolve request.
                            if(service.PublisherResolutionServiceId != null)
                            {//For API erules optimization.
                                AddIntoArrayInMap(toBeResolvedId, service.PublisherResolutionServiceId.Value,
                                    topicInfo);
                                topicResolutionStatus = ResolutionStatus.UNRESOLVED;
                            }
                            else if (service.HasResolutionService())
                            {
                                // The named resolution service must itself be known to the service
                                // manager; if it is not, the status keeps its BAD_SERVICE value
                                // and the entry fails below.
                                var resolutionServiceName = service.ResolutionServiceName;
                                // check that the service is available.
                                // Send the object id resolution request
                                if (serviceManager.GetService(resolutionServiceName) != null)
                                {
                                    AddIntoArrayInMap(toBeResolvedName, resolutionServiceName, topicInfo);
                                    topicResolutionStatus = ResolutionStatus.UNRESOLVED;
                                }
                            }
                            else {//It has registered already and doesn't need resolution.
                                topicResolutionStatus = ResolutionStatus.RESOLVED;
                            }
                        } //Not registered
                        else if (serviceName != null && autoRegisterServices) {
                            // Unregistered service with auto-registration on: the topics wait,
                            // grouped per service name, until the RegisterService callback reports
                            // the registration result.
                            List<TopicInfo> ptList;
                            if(!toBeRegistered.TryGetValue(serviceName, out ptList))
                            {
                                ptList = new List<TopicInfo>();
                                toBeRegistered[serviceName] = ptList;
                            }
                            ptList.Add(topicInfo);
                            topicResolutionStatus = ResolutionStatus.UNRESOLVED;
                        } else {
                            // Reached when the service is not registered and either
                            // auto-registration is off or no service name could be read; the
                            // status keeps its failure value.
                            logger.Warning("Service {0} has not been registered", serviceName);
                        }

                        // Any status other than UNRESOLVED is final here. A failure gets a
                        // DetailedResult whose code is the numeric status, while a registered
                        // service with no resolution service finishes as a success.
                        if(topicResolutionStatus != ResolutionStatus.UNRESOLVED) 
                        {
                            //Some error happened
                            topicInfo.Status = topicResolutionStatus;
                            DetailedResult result;
                            if (topicInfo.Status != ResolutionStatus.RESOLVED)
                            {
                                var msgText = "Resolution failure: ";
                                // For a user topic x rejected as a bad topic, the text becomes
                                // "Resolution failure: bad topic - x"; any other failure status
                                // only adds "other".
                                switch (topicInfo.Status)
                                {
                                    case ResolutionStatus.RESOLUTION_FAILURE_BAD_SERVICE:
                                        msgText = msgText + "bad service for topic - " +
                                               topicInfo.UserTopic;
                                        break;
                                    case ResolutionStatus.RESOLUTION_FAILURE_BAD_TOPIC:
                                        msgText = msgText + "bad topic - " +
                                               topicInfo.UserTopic;
                                        break;
                                    default:
                                        msgText += "other";
                                        break;
                                }
                                result = new DetailedResult((int)topicInfo.Status, msgText, Source);
                                logger.Warning(msgText);
                            }
                            else
                            {
                                result = DetailedResult.SUCCESS;
                            }
                            // Passing null as the resolved topic makes SetResolutionMessage echo
                            // the user topic on success; on failure only the failure message is
                            // stored.
                            SetResolutionMessage(topicInfo, result, null);
                            OnResolutionCompletion(topicInfo, resolutionInfo);
                        }
                    }
                }
                // process the to be resolved topics with object id resolution service name
                SendObjectIdResolutionRequests(toBeResolvedName, resolutionInfo);
                // process the to be resolved topics with object id
                SendApiResolutionRequests(toBeResolvedId, resolutionInfo);
                // process the to be registered topics
                SendRegistrationRequests(toBeRegistered, resolutionInfo, identity);
            }//lock (mutex)
        }

        /// <summary>
        /// Releases one creation reference for each given topic. Only topics whose count reaches
        /// zero are passed to the subscriber manager and announced with TopicDeleted, and nothing
        /// is published when none reach zero.
        /// </summary>
        public void DeleteTopics(IEnumerable<TopicImpl> topics)
        {
            lock (mutex)
            {
                // Only delete topics that are not used by other subscribers.
                List<TopicImpl> deleted;
                DecrementCreationCounts(out deleted, topics);
                if (deleted.Count == 0)
                {
                    return;
                }
                // Ask SubscriptionManager to update its subscription based on the new topic table.
                subscriberManager.DeleteTopics(deleted);

                // Send a TopicDeleted message to each subscriber.
                PublishTopicDeletedMessages(deleted);
            }
        }

        /// <summary>
        /// Registry lookup under the shared lock; whatever find returns for an unknown id is passed
        /// on unchanged.
        /// </summary>
        public TopicImpl GetTopic(long topicId)
        {
            lock (mutex)
            {
                return topicRegistry.find(topicId);
            }
        }

        /// <summary>
        /// Handles a service that goes away. It first cancels every pending resolution list tied to
        /// that service, then removes all registry topics of the service and announces the created
        /// ones as deleted in one TOPIC_STATUS event.
        /// </summary>
        public void RemoveTopics(ServiceImpl service)
        {
            lock (mutex)
            {
                logger.Info("Remove all topics on service {0}", service.Name);
                // Cancel pending user resolution requests
                var toRemove = new List<List<TopicInfo>>();
                // Enumerates a copy because FailTopicResolution can reach OnResolutionCompletion,
                // which removes keys from the live map during the loop.
                foreach (var entry in
                    new Dictionary<List<TopicInfo>, ResolutionInfo>(pendingResolutionListsMap))
                {
                    var topicList = entry.Key;
                    var resolutionInfo = entry.Value;
                    var remove = false;
                    // The first topic stands for its whole list: if a Service has been assigned it
                    // is compared by reference, otherwise the service name is read from that
                    // topic's user string.
                    if (topicList[0].Service != null)
                    {
                        if (topicList[0].Service == service)
                            remove = true;
                    }
                    else
                    {
                        var serviceName =
                            TopicString.Util.getServiceName(topicList[0].UserTopic);
                        remove = service.ServiceName.Equals(serviceName);
                    }
                    if (remove == false) continue;

                    // Document the user resolution failure
                    toRemove.Add(topicList);
                    // Code -2 with category CANCELLED marks these topics as cancelled; the lists
                    // are removed from the map after the loop through toRemove, not inside it.
                    FailTopicResolution(new DetailedResult(-2,
                                                           "Cancelled due to service deregistration",
                                                           Source,
                                                           AdminCatCancelled),
                                        topicList,
                                        resolutionInfo,
                                        null);
                }
                // Remove from the pending map.
                foreach (List<TopicInfo> topicList in toRemove)
                    pendingResolutionListsMap.Remove(topicList);

                // Find out and remove all topics on the service.
                // Create "TopicDelete" event

                var eventImpl =
                        new SimpleEventImpl(Event.EventType.TOPIC_STATUS,
                                            new List<MessageImpl>());

                // Find all topics that have been registered with the specified service
                foreach (var topic in topicRegistry.findTopics(service))
                {
                    // Every topic of the service leaves the registry, but only those where
                    // IsCreated holds produce a TopicDeleted message, each with a new correlation
                    // id.
                    topicRegistry.removeTopic(topic.TopicId);
                    if (topic.IsCreated())
                    {
                        eventImpl.appendMessage(
                                AdminEventsUtil.CreateTopicStatusMessage(GetAdminSchema(),
                                                                         TopicDeleted,
                                                                         new CorrelationID(),
                                                                         topic.TopicId,
                                                                         topic.UserTopic.ToString()));
                    }
                }

                // Publish
                if (!eventImpl.IsEmpty)
                {
                    // The event is published only if at least one created topic was removed.
                    logger.Verbose("Publishing event: {0}", eventImpl);
                    eventPublisher.PublishEvent(eventImpl);
                }
            }
        }

        /// <summary>
        /// Response handler for one RequestApiResolve call. It may run several times with
        /// PARTIAL_RESPONSE before FINAL_RESPONSE, and any other status fails the whole list.
        /// topicsMap maps each topic string to the positions in topicInfoList that asked for it.
        /// </summary>
        internal void ApiResolveResultCb(
                        PlatformProxy.RequestResult status,
                        MessageProlog prolog,
                        ByteBuffer payload,
                        List<TopicInfo> topicInfoList,
                        Dictionary<string, List<int>> topicsMap,
                        ResolutionInfo resolutionInfo,
                        RequestGuid guid)
        {
            lock (mutex)
            {
                logger.Verbose("In {0}", "ApiResolveResultCb");

                if (status != PlatformProxy.RequestResult.PARTIAL_RESPONSE &&
                    status != PlatformProxy.RequestResult.FINAL_RESPONSE)
                {
                    logger.Error("{0}, status = {1}, RequestId: {2}",
                                 "Topic resolution request failed", status, guid);
                    HandleResolutionResult(
                            new DetailedResult((int)status,
                                        "Topic resolution request failed",
                                        Source,
                                        "UNCLASSIFIED"),
                            topicInfoList,
                            resolutionInfo,
                            guid);
                    return;
                }
                var response = new ResolveResponse();
                var inputStream =
                        new ByteBufferInputStream(payload);
                try {
                    BerDecoderUtil.Decode(inputStream, response);
                }
                catch (System.IO.IOException e) {
                    logger.Warning("Failed to decode ResolveResponse with requestId '{0}'.", guid, e);

                    // A decode error on a partial response is only logged and does not return;
                    // only a final response with a decode error fails the list.
                    if (status == PlatformProxy.RequestResult.FINAL_RESPONSE)
                    {
                        HandleResolutionResult(
                               new DetailedResult((int) ResponseCode.Unclassified, "Failed to decode " +
                                   "ResolveRequest",
                                   Source, "IO_ERROR"),
                               topicInfoList,
                               resolutionInfo,
                               guid);
                        return;
                        // return from the function, because there's no point continuing for errors
                    }
                }
                foreach (var resolveResult in response.resolveResult())
                {
                    var responseCode = resolveResult.responseCode();
                    // Example: if the request sent a, b, a, then topicsMap holds a→[0,2] and
                    // b→[1], so one result for a completes positions 0 and 2 with the same
                    // outcome.
                    foreach (var index in topicsMap[resolveResult.topicString()])
                    {
                        // A non-success code gives a failure with no resolved topic.
                        // ToResolutionStatus later turns NotAuthorized into an authorization
                        // failure and every other code into BAD_TOPIC.
                        if (responseCode.result().toInt() !=
                            (int)ResponseCode.Success)
                        {
                            logger.Warning("Failed to resolve topic: {0}. Topic: {1}, CorrelationId: {2}," +
                                " RequestId: {3}",
                                responseCode, resolveResult.topicString(), topicInfoList[index].Cid, guid);
                            HandleSingleResolutionResult(topicInfoList[index],
                                                         new DetailedResult(responseCode),
                                                         null,
                                                         resolutionInfo,
                                                         guid);
                        }
                        else
                        {
                            // On success the unique topic string from the reply becomes the
                            // resolved topic.
                            HandleSingleResolutionResult(topicInfoList[index],
                                                         DetailedResult.SUCCESS,
                                                         new TopicString.Resolved(
                                                             resolveResult.uniqueTopicString()),
                                                         resolutionInfo,
                                                         guid);
                        }
                    }
                }
                if (status == PlatformProxy.RequestResult.FINAL_RESPONSE)
                {
                    // The final success pass completes only topics still UNRESOLVED, which are the
                    // ones no result mentioned, using their current ResolvedTopic. If the list has
                    // already left the pending map, it does nothing.
                    HandleResolutionResult(DetailedResult.SUCCESS,
                        topicInfoList,
                        resolutionInfo,
                        guid);
                }
            }
        }

        /// <summary>
        ///     Response to CMIDR ord bbgid resolution request. Result
        ///     may either be partial or final.
        /// </summary>
        /// <param name="status">Result type</param>
        /// <param name="prolog">Response prolog</param>
        /// <param name="payload">Response encoded payload</param>
        /// <param name="topicInfoList">List of topics to be resolved</param>
        /// <param name="resolutionInfo">Resolution operation</param>
        /// <param name="guid">RequestId of the RFA message</param>
        internal void ObjectIdResolveResultCb(
                        PlatformProxy.RequestResult status,
                        MessageProlog prolog,
                        ByteBuffer payload,
                        List<TopicInfo> topicInfoList,
                        ResolutionInfo resolutionInfo,
                        RequestGuid guid)
        {
            lock (mutex)
            {
                // Same structure as ApiResolveResultCb, but the reply is either one error for the
                // whole batch or per-topic results indexed by correlation id.
                logger.Verbose("Processing ObjectId resolve result.");

                if (status != PlatformProxy.RequestResult.PARTIAL_RESPONSE &&
                              status != PlatformProxy.RequestResult.FINAL_RESPONSE)
                {
                    logger.Error("{0}, status = '{1}', RequestId : {2}",
                                 "ObjectId resolution request failed", status, guid);
                    HandleResolutionResult(
                            new DetailedResult((int)status,
                                    "ObjectId resolution request failed",
                                    Source,
                                    "UNCLASSIFIED"),
                            topicInfoList,
                            resolutionInfo,
                            guid);
                    return;
                }
                var response = new ObjectIdResolveResponse();
                var inputStream =
                            new ByteBufferInputStream(payload);
                try
                {
                    BerDecoderUtil.Decode(inputStream, response);
                }
                catch (System.IO.IOException e) {
                    logger.Warning("Failed to decode ObjectIdResolveResponse from response with requestId '{0}'.", guid, e);

                    if(status == PlatformProxy.RequestResult.FINAL_RESPONSE)
                    {
                        // As in ApiResolveResultCb, only a final response with a decode error ends
                        // processing; after a partial one the code goes on to inspect the
                        // response.
                        HandleResolutionResult(
                                new DetailedResult((int)ResponseCode.Unclassified, "Failed to decode " +
                                    "ObjectIdResolveResponse",
                                    Source, "IO_ERROR"),
                                topicInfoList,
                                resolutionInfo,
                                guid);
                        return;
                        // return from the function, because there's no point continuing for errors
                    }
                }
                if (response.isResponseErrorValue()) {
                    //Request failed. Final result is already sent, no partial should be sent.
                    var error = response.responseError();
                    // The asserts expect an error body to carry a non-zero code and to arrive only
                    // as the final response.
                    System.Diagnostics.Trace.Assert(error.code() != 0);
                    System.Diagnostics.Trace.Assert(status == PlatformProxy.RequestResult.FINAL_RESPONSE);
                    logger.Info("Received error ObjectIdResolveResponse: {0}, RequestId: {1}", error, guid);
                    //  Report one resolution error, so all topics are resolved in the same way
                    HandleResolutionResult(
                            new DetailedResult(
                                error.code(),
                                error.message(),
                                error.source(),
                                error.category(),
                                error.subcategory()),
                            topicInfoList,
                            resolutionInfo,
                            guid);
                }
                else if (response.isObjectIdResolveResultValue()) {
                    var resultList = response.objectIdResolveResult();
                    foreach (var singleResult in resultList)
                    {
                        // The correlation id is a position inside this callback's batch list, set
                        // while the batch was built in RequestObjectIdResolve, not a position in
                        // the caller's full list.
                        var index = singleResult.correlationId();
                        if (singleResult.errorInfo() != null)
                        {
                            // Error details are copied field by field, so code, message, source,
                            // category and subcategory reach the topic's failure message
                            // unchanged.
                            var errorInfo = singleResult.errorInfo();
                            logger.Info("Failed to resolve topic: {0}, Topic: {1}, CorrelationId: {2}," +
                                " RequestId: {3}", errorInfo.message(), singleResult.topicString(),
                                topicInfoList[index].Cid, guid);
                            HandleSingleResolutionResult(topicInfoList[index],
                                                         new DetailedResult(
                                                             errorInfo.code(),
                                                             errorInfo.message(),
                                                             errorInfo.source(),
                                                             errorInfo.category(),
                                                             errorInfo.subcategory()),
                                                         null,
                                                         resolutionInfo,
                                                         guid);
                        }
                        else
                        {
                            HandleSingleResolutionResult(topicInfoList[index],
                                                         DetailedResult.SUCCESS,
                                                         new TopicString.Resolved(
                                                             singleResult.resolvedTopicString()),
                                                         resolutionInfo,
                                                         guid);
                        }
                    }
                    // As in ApiResolveResultCb, the final success pass finishes only the batch
                    // topics that no result reached.
                    if (status == PlatformProxy.RequestResult.FINAL_RESPONSE)
                    {
                        HandleResolutionResult(DetailedResult.SUCCESS,
                                               topicInfoList,
                                               resolutionInfo,
                                               guid);
                    }
                }
                else
                {
                    //Undefined !
                    logger.Error("{0}, RequestId: {1}", "Received undefined ObjectIdResolveResponse", guid);
                    // A response that is neither an error nor a result list fails the whole batch
                    // as UNCLASSIFIED, partial or final.
                    HandleResolutionResult(
                            new DetailedResult(
                                (int)ResponseCode.Unclassified,
                                "Received undefined ObjectIdResolveResponse",
                                Source,
                                "UNCLASSIFIED"),
                            topicInfoList,
                            resolutionInfo,
                            guid);
                }
            }
        }
        /// <summary>
        /// Appends v to the list stored under key and creates that list on first use, so topics
        /// with the same key end up in one group in input order.
        /// </summary>
        private static void AddIntoArrayInMap<TKey>(
            IDictionary<TKey, List<TopicInfo>> map, TKey key, TopicInfo v)
        {
            List<TopicInfo> list;
            if(!map.TryGetValue(key, out list))
            {
                list = new List<TopicInfo>();
                map.Add(key, list);
            }
            list.Add(v);

        }

        /// <summary>
        /// Maps a result to a topic status: a non-failure becomes RESOLVED, NotAuthorized becomes
        /// an authorization failure, and every other failure code becomes BAD_TOPIC. It never
        /// returns UNRESOLVED, which is what lets HandleResolutionResult skip topics that were
        /// already handled.
        /// </summary>
        private static ResolutionStatus ToResolutionStatus(DetailedResult result)
        {
            if (!result.isFailure()) return ResolutionStatus.RESOLVED;
            if(result.resultCode() == (int)ResponseCode.NotAuthorized)
            {
                return ResolutionStatus.RESOLUTION_FAILURE_SERVICE_AUTHORIZATION_FAILED;
            }
            return ResolutionStatus.RESOLUTION_FAILURE_BAD_TOPIC;
        }

        /// <summary>
        /// Looked up on every call; every admin message built in this class uses this schema.
        /// </summary>
        private static SchemaImpl GetAdminSchema()
        {
            return AdminEventsUtil.AdminServiceDefinition().Schema();
        }

        /// <summary>
        /// Called once for each finished topic. It counts completions and returns until CountDone
        /// equals the number of entries in ResolutionList. It then drops the operation's pending
        /// lists and walks every finished topic: it reports status, calls the callback, and
        /// collects successful topics for CreateTopics. Example: with three entries, one finished
        /// inside Resolve and two waiting for replies, only the third call does this work.
        /// </summary>
        private void OnResolutionCompletion(TopicInfo topic, ResolutionInfo resolutionInfo,
                RequestGuid guid = null)
        {
            // Callers must set a non-zero status on the topic before completing it.
            System.Diagnostics.Trace.Assert((uint)topic.Status != 0);
            resolutionInfo.TopicDoneList.Add(topic);
            if(resolutionInfo.CountDone.incrementAndGet() != resolutionInfo.ResolutionList.Size()) {
                return;
            }
            //All topics have been resolved. Remove from the list.
            foreach(var list in resolutionInfo.PendingLists) {
                pendingResolutionListsMap.Remove(list);
            }
            // Once its lists are gone from the map and PendingLists is cleared, replies still in
            // flight for this operation are ignored by HandleResolutionResult.
            resolutionInfo.PendingLists.Clear();

            System.Diagnostics.Trace.Assert(resolutionInfo.TopicDoneList.Count == resolutionInfo.ResolutionList.Size());

            //Send resolution status event for the ones who didn't need create.
            var createList = new List<TopicInfo>();
            var resolutionStatusMessages = new List<MessageImpl>();
            //All the one that needs creation will get the resolution
            //TOPIC_CREATED/NOTAUTHORIZED
            //UNSUBSCRIBED.

            //Create and prepare the create topics list.
            var adminStatusMsgs = new List<MessageImpl>();
            //Create the create list and resolution failure messages
            foreach (var topicInfo in resolutionInfo.TopicDoneList)
            {
                // Topics failed by FailTopicResolution already had their entry updated and their
                // events published there, so only the callback is left to call.
                if (topicInfo.FailureReported)
                {
                    if (resolutionInfo.ResolvedCb != null)
                    {
                        resolutionInfo.ResolvedCb(resolutionInfo.ResolutionList.GetIndex(topicInfo.Cid));
                    }
                    continue;
                }

                var topicIsCreated = IsTopicCreated(topicInfo.TopicId);
                // Status is reported here when creation is not requested, resolution failed, or
                // the topic already exists; every other topic is queued for creation.
                if ((!resolutionInfo.CreateTopics ||
                    topicInfo.Status != ResolutionStatus.RESOLVED) ||
                    topicIsCreated)
                {
                    //Resolution Status
                    //resolutionstatus or topic created.(Not to be created, needs only resolution).                    

                    //Those needed only resolution or for which resolution is failed and not need create.
                    var resolutionStatus = (int)topicInfo.Status;
                    var msgImpl = topicInfo.Msg;
                    // With creation results requested and resolution failed, the entry records
                    // TopicStatus.FAILURE and a creation-failure TOPIC_STATUS message, while the
                    // RESOLUTION_STATUS message below still uses topicInfo.Msg.
                    if (resolutionInfo.ReportCreateTopicResult && !topicIsCreated &&
                        topicInfo.Status != ResolutionStatus.RESOLVED)
                    {
                        //The user requested the create topic events as well to be sent
                        //for which the create didn't happen.
                        resolutionStatus = (int)TopicList.TopicStatus.FAILURE;
                        msgImpl = AdminEventsUtil.CreateTopicCreationFailureMessage(
                                                GetAdminSchema(),
                                                topicInfo.Cid,
                                                topicInfo.UserTopic.ToString(),
                                                new DetailedResult((int)ResponseCode.Unknown,
                                                    "Create Topic Failure due to Resolution Failure ",
                                                    Source, "UNCLASSIFIED"),
                                                guid);
                        // resolution_status == resolution_failure_topic_creation MessageType.Resolution_status
                        adminStatusMsgs.Add(msgImpl);
                    }

                    resolutionInfo.ResolutionList.UpdateEntry(topicInfo.Cid, resolutionStatus, msgImpl);
                    var index = resolutionInfo.ResolutionList.GetIndex(topicInfo.Cid);
                    // Only entries that asked for resolution get a RESOLUTION_STATUS message.
                    if (resolutionInfo.ResolutionList.List[index].NeedResolve) {
                        resolutionStatusMessages.Add(topicInfo.Msg);
                        // MessageType.Resolution_status
                    }

                    if (resolutionInfo.ResolvedCb != null)
                    {
                        resolutionInfo.ResolvedCb(index);
                    }
                }
                else {
                    //Resolution created.
                    //Those for which resolution has worked.
                    var serviceName = TopicString.Util.getServiceName(topicInfo.UserTopic);
                    // The service is looked up again from the user topic and stored on the
                    // TopicInfo, because CreateTopics reads its PublisherType.
                    var service = serviceManager.GetService(serviceName);
                    System.Diagnostics.Trace.Assert(service != null);
                    topicInfo.Service = service;
                    createList.Add(topicInfo);
                }
            }//foreach

            //Send resolution progress.
            if(resolutionStatusMessages.Count != 0) {
                // All resolution messages leave in one event, before any TOPIC_STATUS event from
                // this pass.
                var resolutionStatusEvent = EventFactory.createSimpleEvent(
                                Event.EventType.RESOLUTION_STATUS, resolutionStatusMessages);
                logger.Verbose("Publishing event: {0}", resolutionStatusEvent);
                eventPublisher.PublishEvent(resolutionStatusEvent);
            }

            //cReated topicstatus to be sent here, so that
            //All Resolution statuses are sent before the create statuses.
            if (adminStatusMsgs.Count != 0)
            {
                var topicStatusEvent = EventFactory.createSimpleEvent(
                                        Event.EventType.TOPIC_STATUS, adminStatusMsgs);
                logger.Verbose("Publishing event: {0}", topicStatusEvent);
                eventPublisher.PublishEvent(topicStatusEvent);
            }

            //Create those that needs to be created and for which resolution has Succeeded.
            //All not resolved, to be resolved, already created and resolved have been handled.
            //CreateList has resolution success topics
            if (createList.Count == 0) return;

            // The text is built only when Info logging is enabled; createList is added through its
            // own ToString.
            if(Logger.IsLoggable(TraceLevel.Info)) {
                var sbf = new StringBuilder();
                sbf.Append("Starting create Topics for [");
                sbf.Append(createList + ", ");
                sbf.Append(string.Format("] after response with requestId '{0}'.", guid));
                logger.Info(sbf.ToString());
            }
            // MessageType.Create_topics
            CreateTopics(createList, resolutionInfo.ResolutionList,
                         resolutionInfo.ReportCreateTopicResult, resolutionInfo.ResolvedCb, guid);
        }

        /// <summary>
        /// Creates or reuses a registry topic for each resolved TopicInfo. Events are published per
        /// topic, RESOLUTION_STATUS before TOPIC_STATUS. For a successful creation, the creation
        /// count is incremented and the subscriber manager notified before the callback gets the
        /// entry index.
        /// </summary>
        private void CreateTopics(IList<TopicInfo> topicList,
                                 TopicListImpl resolutionList,
                                 bool reportTopicCreationResult,
                                 TopicResolvedCallback callback,
                                 [CanBeNull] RequestGuid guid)
        {

            logger.Verbose("In {0} with requestId '{1}'.", "CreateTopics", guid);
            foreach (var curr in topicList)
            {
                //Nomalize the topics if it's appropriate.
                TopicString.Normalized normalizedTopicString;
                // RequestResponseContributor services use the legacy contribution normalization;
                // every other publisher type uses the standard one. Both the user topic and the
                // normalized string are passed to findOrAdd.
                if(curr.Service.PublisherType == PublisherType.RequestResponseContributor)
                {
                    normalizedTopicString =
                            TopicString.Util.nomalizeLegacyContributionTopic(curr.ResolvedTopic);
                }
                else
                {
                    normalizedTopicString =
                            TopicString.Util.normalizeTopicString(curr.ResolvedTopic);
                }
                var topicImpl = topicRegistry.findOrAdd(curr.UserTopic, normalizedTopicString);
                MessageImpl msgImpl;
                // A null result from findOrAdd means creation failed: a failure message with
                // DetailedResult.FAIL is built and no creation count changes for this topic.
                if (topicImpl == null) {
                    msgImpl = AdminEventsUtil.CreateTopicCreationFailureMessage(
                                                GetAdminSchema(),
                                                curr.Cid,
                                                curr.UserTopic.ToString(),
                                                DetailedResult.FAIL,
                                                guid);
                }
                else
                {
                    //Set the new resolved topic info.
                    topicImpl.UserTopic = curr.UserTopic;
                    topicImpl.ResolvedTopic = curr.ResolvedTopic;
                    // The registry topic's id is copied into the TopicInfo and its message, and
                    // from here on the TopicInfo uses the registry topic's Service.
                    var topicId = topicImpl.TopicId;
                    curr.TopicId = topicId;
                    curr.Msg.setTopicId(topicId);
                    curr.Service = topicImpl.Service;
                    msgImpl = AdminEventsUtil.CreateTopicStatusMessage(
                                                GetAdminSchema(),
                                                TopicCreated,
                                                curr.Cid,
                                                topicId,
                                                curr.UserTopic.ToString(),
                                                guid);
                }
                var index = resolutionList.GetIndex(curr.Cid);
                var entry = resolutionList.List[index];
                // With creation reporting, the entry shows the creation outcome and the admin
                // message; without it, the entry is set to RESOLVED with the resolution message
                // even when creation failed.
                if(reportTopicCreationResult)
                {
                    entry.Status = topicImpl != null ?
                                        (int)ResolutionStatus.RESOLVED :
                                        (int)TopicList.TopicStatus.FAILURE;
                    entry.Message = msgImpl;
                }
                else
                {
                    entry.Status = (int)ResolutionStatus.RESOLVED;
                    if (topicImpl != null)
                    {
                        curr.Msg.setTopicId(topicImpl.TopicId);
                    } 
                    entry.Message = curr.Msg;
                }

                // The resolution message is published after the id update above, so after a
                // successful creation it carries the new topic id.
                if (entry.NeedResolve) {
                    //Send this new message on resolution status.
                    var topicInfoMsg = curr.Msg;
                    var resolutionStatus = EventFactory.createSimpleEvent(
                                Event.EventType.RESOLUTION_STATUS, topicInfoMsg);
                    logger.Verbose("Publishing event: {0}", resolutionStatus);
                    eventPublisher.PublishEvent(resolutionStatus);
                }

                if(reportTopicCreationResult) {
                    //Send this new message on topic status, after(?) resolution message.
                    var adminStatusMsgs = new List<MessageImpl> { msgImpl };
                    var topicStatus = EventFactory.createSimpleEvent(
                                    Event.EventType.TOPIC_STATUS, adminStatusMsgs);
                    logger.Verbose("Publishing event: {0}", topicStatus);
                    eventPublisher.PublishEvent(topicStatus);
                }

                if(topicImpl != null)
                {
                    // Each successful creation adds one reference; DeleteTopics removes one per
                    // call and deletes the topic only when the count reaches zero.
                    topicImpl.IncrementCreationCount();
                    subscriberManager.OnTopicCreated(topicImpl);
                }

                if (callback != null)
                {
                    callback(index);
                }
            }//foreach
        }

        /// <summary>
        /// Builds topicInfo.Msg for a result and stores it. On failure, ResolvedTopic is left as it
        /// was; on success it is replaced by resolvedTopic, or by an echo of the user topic when
        /// that is null. The message carries a topic id only when the TopicInfo has one.
        /// </summary>
        private void SetResolutionMessage(TopicInfo topicInfo,
                                         DetailedResult result,
                                         TopicString.Resolved resolvedTopic,
                                         RequestGuid guid = null)
        {
            logger.Verbose("In {0} with requestId '{1}'.",
                           "SetResolutionMessage", guid);
            MessageImpl msg;
            if (result.isFailure())
            {
                msg = AdminEventsUtil.CreateResolutionFailureMessage(
                          GetAdminSchema(),
                          topicInfo.Cid,
                          result,
                          guid);
            }
            else
            {
                topicInfo.ResolvedTopic = resolvedTopic;
                if (resolvedTopic == null)
                {
                    //Presently for Mock tests, just echo the user provided
                    //topic as the resolved topic
                    topicInfo.ResolvedTopic =
                            TopicString.Util.resolveWithEcho(topicInfo.UserTopic);
                }
                msg = AdminEventsUtil.CreateResolutionSuccessMessage(
                          GetAdminSchema(),
                          topicInfo.Cid,
                          topicInfo.ResolvedTopic.ToString(), guid);
            }
            if (topicInfo.TopicId.HasValue)
            {
                msg.setTopicId(topicInfo.TopicId);
            }
            topicInfo.Msg = msg;
        }

        /// <summary>
        /// Finishes one topic: first its status, then its message, then OnResolutionCompletion. The
        /// order matters because the completion pass reads both.
        /// </summary>
        private void HandleSingleResolutionResult(TopicInfo topicInfo, DetailedResult result,
                                                 TopicString.Resolved resolvedTopic,
                                                 ResolutionInfo resolutionInfo,
                                                 [CanBeNull] RequestGuid guid)
        {
            logger.Verbose(
                    "In {0} with resolvedTopic '{1}' and requestId '{2}'", "HandleSingleResolutionResult",
                    resolvedTopic, guid);
            topicInfo.Status = ToResolutionStatus(result);
            SetResolutionMessage(topicInfo, result, resolvedTopic, guid);
            OnResolutionCompletion(topicInfo, resolutionInfo, guid);
        }

        /// <summary>
        /// Fails every topic in the list that is not yet done, all with the same result. The list
        /// is removed from PendingLists but not from pendingResolutionListsMap; callers remove it
        /// there themselves. Events are published after the loop, so if the last topic ends the
        /// operation, the completion pass and its callbacks run before these events go out.
        /// </summary>
        private void FailTopicResolution(DetailedResult result, List<TopicInfo> topicsToResolve,
                                        ResolutionInfo resolutionInfo, [CanBeNull] RequestGuid guid)
        {
            resolutionInfo.PendingLists.Remove(topicsToResolve);
            var statusList = new List<MessageImpl>();
            var adminStatusMessages = new List<MessageImpl>();
            // Topics that a partial response already completed are skipped, so each topic is
            // counted once.
            foreach (var topicInfo in topicsToResolve)
            {
                if (resolutionInfo.TopicDoneList.Contains(topicInfo)) continue;
                topicInfo.Status = ToResolutionStatus(result);
                // FailureReported tells OnResolutionCompletion that the entry and events are
                // handled here, so it only calls the callback for this topic.
                topicInfo.FailureReported = true;
                var msg = AdminEventsUtil.CreateResolutionFailureMessage(
                                GetAdminSchema(),
                                topicInfo.Cid,
                                result,
                                guid);
                statusList.Add(msg);
                // With creation reporting on, the entry gets FAILURE and the creation-failure
                // message; otherwise it gets the mapped resolution status and the
                // resolution-failure message.
                if(resolutionInfo.ReportCreateTopicResult)
                {
                    MessageImpl adminMsg = AdminEventsUtil.CreateTopicCreationFailureMessage(
                                                    GetAdminSchema(),
                                                    topicInfo.Cid,
                                                    topicInfo.UserTopic.ToString(),
                                                    result,
                                                    guid);
                    adminStatusMessages.Add(adminMsg);
                    resolutionInfo.ResolutionList.UpdateEntry(
                        topicInfo.Cid,
                        (int)TopicList.TopicStatus.FAILURE,
                        adminMsg);
                }
                else {
                    resolutionInfo.ResolutionList.UpdateEntry(
                      topicInfo.Cid,
                      (int)ToResolutionStatus(result),
                      msg);
                }
                OnResolutionCompletion(topicInfo, resolutionInfo, guid);
            }
            if (statusList.Count > 0) {
                var statusEvent = EventFactory.createSimpleEvent(Event.EventType.RESOLUTION_STATUS, statusList);
                logger.Verbose("Publishing event: {0}", statusEvent);
                eventPublisher.PublishEvent(statusEvent);
            }
            if (adminStatusMessages.Count > 0)
            {
                var statusEvent =
                        EventFactory.createSimpleEvent(Event.EventType.TOPIC_STATUS, adminStatusMessages);
                logger.Verbose("Publishing event: {0}", statusEvent);
                eventPublisher.PublishEvent(statusEvent);
            }
        }

        /// <summary>
        /// Applies one result to a whole list. Lists no longer pending are ignored, which drops
        /// replies for cancelled or finished operations. A failure removes the list and fails its
        /// remaining topics; a success finishes only topics still UNRESOLVED, using their current
        /// ResolvedTopic.
        /// </summary>
        private void HandleResolutionResult(
                        DetailedResult result,
                        List<TopicInfo> topicsToResolve,
                        ResolutionInfo resolutionInfo,
                        [CanBeNull] RequestGuid guid = null)
        {
            if(!(pendingResolutionListsMap.ContainsKey(topicsToResolve))) return;

            if (result.isFailure())
            {
                pendingResolutionListsMap.Remove(topicsToResolve);
                FailTopicResolution(result, topicsToResolve, resolutionInfo, guid);
                return;
            }
            foreach (var topicInfo in topicsToResolve)
            {
                if (topicInfo.Status == ResolutionStatus.UNRESOLVED)
                {
                    HandleSingleResolutionResult(topicInfo, result, topicInfo.ResolvedTopic, 
                                    resolutionInfo, guid);
                }
            }
        }
        
        /// <summary>
        /// Continues a list that was held back for auto-registration once RegisterService reports
        /// back. It follows the same order of preference as Resolve: publisher resolution id first,
        /// then a named resolution service, and otherwise the topics count as resolved.
        /// SendRegistrationRequests already put the list in the pending map under its own key.
        /// </summary>
        private void ProcessPostRegistrationResolveCb(DetailedResult registerServiceResult,
            ServiceImpl service, List<TopicInfo> topicsToResolve, ResolutionInfo resolutionInfo)
        {
            Precondition.ParameterNotNull(topicsToResolve, "topicsToResolve");
            logger.Verbose("Processing service registration with result '{0}'.", registerServiceResult);

            lock (mutex)
            {
                if (registerServiceResult.isFailure())
                {
                    // Any registration failure is reported with code NotAuthorized while keeping
                    // the registration's text, source and categories, so ToResolutionStatus marks
                    // each topic as an authorization failure.
                    var result = new DetailedResult(
                                (int)ResponseCode.NotAuthorized,
                                registerServiceResult.resultText(),
                                 registerServiceResult.source(),
                                registerServiceResult.category(),
                                registerServiceResult.subcategory());
                    HandleResolutionResult(result, topicsToResolve, resolutionInfo);
                    return;
                }
                if (service.PublisherResolutionServiceId != null)
                {
                    //Use AppId.
                    RequestApiResolve(
                            service.PublisherResolutionServiceId.Value, topicsToResolve, resolutionInfo);
                    return;
                }
                if (service.HasResolutionService())
                {
                    var resolutionServiceName = service.ResolutionServiceName;
                    var resolutionService = serviceManager.GetService(resolutionServiceName);
                    if (resolutionService != null)
                    {
                        RequestObjectIdResolve(resolutionService, topicsToResolve, resolutionInfo);
                        return;
                    }
                    // A resolution service that the service manager does not know is also reported
                    // as NotAuthorized, with this class as source.
                    var result = new DetailedResult(
                                    (int)ResponseCode.NotAuthorized,
                                    "Resolution Service is not ready",
                                    Source);
                    HandleResolutionResult(result, topicsToResolve, resolutionInfo);
                    return;
                }
                // since no resolution service is specified for the service,
                // topicString is already resolved to point to this service.
                if (!pendingResolutionListsMap.ContainsKey(topicsToResolve)) return;
                // iterate on the list of topics not yet resolved,
                // for each unresolved topic invoke resolvedCB to indicate
                // resolution result as successful and the resolved topic
                // being topic string
                foreach (var topicInfo in topicsToResolve)
                {
                    // Each topic completes with the successful registration result and its
                    // ResolvedTopic, which SetResolutionMessage echoes from the user topic when
                    // null.
                    HandleSingleResolutionResult(topicInfo, registerServiceResult,
                        topicInfo.ResolvedTopic, resolutionInfo, null);
                }
            }
        }

        /// <summary>
        ///     Builds the payload for the CMIDR OBJECTID resolution
        ///     request and calls sendForcedRequest to send the request
        ///     to the resolution service
        /// </summary>
        /// <param name="resolutionService">   - Service for sending the CMIDR OBJECTID request</param>
        /// <param name="topicInfoList">   - List of topics for which resolution is being sought</param>
        /// <param name="resolutionInfo"> the resolution object</param>
        private void RequestObjectIdResolve(ServiceImpl resolutionService, List<TopicInfo> topicInfoList,
                    ResolutionInfo resolutionInfo)
        {
            logger.Debug("In {0}", "RequestObjectIdResolve");
            OperationImpl operation;
            try
            {
                // A resolution service without the ObjectIdResolveRequest operation is not treated
                // as an error. The list is still in the pending map at this point, so the success
                // pass completes its topics with their current ResolvedTopic or an echo of the
                // user topic.
                operation = resolutionService.OperationImpl(ObjectIdResolveRequest);
            }
            catch (NotFoundException e)
            {
                if (Logger.IsLoggable(TraceLevel.Info))
                {
                    var sbfTopics = new StringBuilder();
                    for (var i = 0; i < topicInfoList.Count; ++i)
                    {
                        if (i != 0)
                        {
                            sbfTopics.Append(", ");
                        }
                        sbfTopics.Append(topicInfoList[i].UserTopic);
                    }
                    logger.Info("Skip topic resolution for " + sbfTopics + " - create " +
                        "request failed on " + resolutionService.Name, e);
                }
                HandleResolutionResult(DetailedResult.SUCCESS, topicInfoList, resolutionInfo);
                return;
            }
            //No need to have a different mechanism for sending appid based ordinal
            //resolutions, since they don't support bundles. Appid check can be done to send requests
            //as done in BDE-1.0. BDE-1.0 outsources addtional handling of the appid based resolutions too.
            //Bundling would have been enhanced to support bundling resolution requests, if there
            //were support for it.
            var serviceId = operation.ServiceId();

            // The operation limits how many topics one request may carry; zero is treated as no
            // limit.
            var maxPivotElementsPerRequest = (int)operation.MaxPivotElementsPerRequest();

            var numOfPivotElements = topicInfoList.Count;
            if (maxPivotElementsPerRequest == 0)
            {
                maxPivotElementsPerRequest = Int32.MaxValue;
                logger.Debug(
                            "Resolution service {0} maxPivotElementsPerRequest = 0. " +
                            "Topic resolution will not be done in batches.",
                            resolutionService.Name);
            }
            else {
                // Ceiling division: 5 topics with a limit of 2 give (5+2-1)/2 = 3 batches of 2, 2
                // and 1.
                var numOfElements =
                    (numOfPivotElements + maxPivotElementsPerRequest - 1) /
                        maxPivotElementsPerRequest;
                logger.Debug(
                            "Resolution service {0} maxPivotElementsPerRequest = {1}. " +
                            "Request for resolution of {2} topics will be split into {3} batches.",
                            resolutionService.Name, maxPivotElementsPerRequest, numOfPivotElements, numOfElements);
            }

            var requestList = new List<Pair<IEncodable, List<TopicInfo>>>();

            var entryIndex = 0;
            // numOfPivotElements drops by the full limit each round, so for 5 topics and a limit
            // of 2 it goes 5, 3, 1, -1 and the loop stops; with no limit, one round takes every
            // topic.
            while (numOfPivotElements > 0)
            {
                var numElementsInRequest = Math.Min(maxPivotElementsPerRequest, numOfPivotElements);

                var request = new ObjectIdResolveRequest();
                var batchedTopicInfoList = new List<TopicInfo>();
                for (var i = 0; i < numElementsInRequest; ++i, ++entryIndex)
                {
                    var topicInfo = topicInfoList[entryIndex];
                    var userTopic = topicInfo.UserTopic;
                    logger.Debug("Adding topic {0} for topic #{1}", userTopic, entryIndex);
                    var serviceName = TopicString.Util.getServiceName(userTopic);
                    var service = serviceManager.GetService(serviceName);
                    var pivotTopic = new ObjectIdTopic();
                    pivotTopic.setTopicString(userTopic.ToString());
                    // The pricing source comes from each topic's own service, found from its user
                    // string, not from the resolution service.
                    pivotTopic.setPricingSource(service.ContributionPricingSource);
                    // The correlation id restarts at 0 in each batch: with a limit of 2, topics 2
                    // and 3 of the list form the second batch and carry ids 0 and 1, matching
                    // their positions in batchedTopicInfoList.
                    pivotTopic.setCorrelationId(i);
                    request.list().Add(pivotTopic);
                    batchedTopicInfoList.Add(topicInfo);
                }
                requestList.Add(
                    new Pair<IEncodable, List<TopicInfo>>(request, batchedTopicInfoList));
                numOfPivotElements -= maxPivotElementsPerRequest;
            }

            // Remove from both lists - list of lists of resolution.
            pendingResolutionListsMap.Remove(topicInfoList);
            resolutionInfo.PendingLists.Remove(topicInfoList);

            // From here each batch list replaces the original list as a pending key, so replies
            // and failures are tracked per batch and a failed batch does not fail the others.
            foreach (var retval in requestList)
            {
                var request = retval.First;
                var batchedTopicInfoList = retval.Second;
                try
                {
                    var topicResolutionHandler = new DelegateResponseHandler(
                            (result, prolog, payload, guid) =>
                                ObjectIdResolveResultCb(result,
                                                        prolog,
                                                        payload,
                                                        batchedTopicInfoList,
                                                        resolutionInfo,
                                                        guid));

                    // The batch is registered before sending so that a reply or a synchronous
                    // failure finds it pending; the handler lambda captures this batch's own list.
                    pendingResolutionListsMap.Add(batchedTopicInfoList, resolutionInfo);
                    resolutionInfo.PendingLists.Add(batchedTopicInfoList);
                    requestProvider.SendForceRequest(topicResolutionHandler,
                        resolutionInfo.ProviderIdentity,
                        request,
                        new CorrelationID(),
                        MessageType.REQUEST,
                        serviceId,
                        null, //PassOn Options
                        null,//Addressstack
                        null, //return address
                        RequestRegistrationOptions.REGISTER_REQUEST,
                        //Register - needed for routing responses and validation.
                        RequestFailoverOptions.FailoverRequest);
                }
                catch (Exception e)
                {
                    if (Logger.IsLoggable(TraceLevel.Info))
                    {
                        logger.Info("Failed to send ObjectIdResolveRequest" +
                             string.Join(";",
                                new[] { PlainTextEncoderUtil.encodeToString(request) }), e);
                    }
                    // A send failure fails only this batch: it is already in the map, so
                    // HandleResolutionResult removes it and reports each of its topics.
                    HandleResolutionResult(new DetailedResult((int)ResponseCode.Unknown,
                        "Failed to send resolution request", Source, "IO_ERROR"),
                        batchedTopicInfoList, resolutionInfo);
                }
            }
        }

        /// <summary>
        /// Sends every topic of the list in one ResolveRequest to the service id, without splitting
        /// it into batches. Replies name topic strings instead of positions, so topicInfoMap links
        /// each string back to every position that used it.
        /// </summary>
        private void RequestApiResolve(
                uint resolutionServiceId,
                List<TopicInfo> topicInfoList,
                ResolutionInfo resolutionInfo)
        {
            //This map below is used, because the different senders are sharing the same CorrelationId
            //and replies with resolution systems are not endorsing it back.
            //Resolution systems also doesn't support batching.
            //Since no support for multi-threading, just maintain locally.
            //For multiple responses, will map to multiple input indexes.
            var topicInfoMap = new Dictionary<string, List<int>>();
            var request = new ResolveRequest();
            var entryIndex = 0;
            foreach(var topicInfo in topicInfoList)
            {
                var topicString = topicInfo.UserTopic.ToString();
                request.topicStringList().Add(topicString);
                //Add this for single topic string tagging.
                List<int> indexList;
                if(!topicInfoMap.TryGetValue(topicString, out indexList))
                {
                    indexList = new List<int>();
                    topicInfoMap[topicString] = indexList;
                }
                indexList.Add(entryIndex++);
            }

            // This CorrelationID appears only in log lines; the request itself is sent with a null
            // one.
            var correlationId = new CorrelationID();

            if (Logger.IsLoggable(TraceLevel.Info))
            {
                logger.Info(string.Format("Request (cid = {0}) = {1}", correlationId, request));
                logger.Info("ResolveRequest = " +
                PlainTextEncoderUtil.encodeToString(request));
            }

            try
            {
                var topicResolutionHandler = new DelegateResponseHandler(
                        (result, prolog, payload, guid) =>
                            ApiResolveResultCb(result,
                                                prolog,
                                                payload,
                                                topicInfoList,
                                                topicInfoMap,
                                                resolutionInfo,
                                                guid));
                requestProvider.SendForceRequest(topicResolutionHandler,
                    resolutionInfo.ProviderIdentity, request,
                    null, //Generate new cid
                    MessageType.RESOLVE_REQUEST, resolutionServiceId, null, null, null,
                    RequestRegistrationOptions.REGISTER_REQUEST,
                    //Register - needed for routing responses and validation.
                    RequestFailoverOptions.FailoverRequest);
            }
            catch (Exception e)
            {
                if (Logger.IsLoggable(TraceLevel.Info))
                {
                    logger.Info("Failed to send ObjectIdResolveRequest cid = {0} {1}", correlationId,
                                PlainTextEncoderUtil.encodeToString(request), e);
                }
                // The list was added to the pending map by SendApiResolutionRequests or
                // SendRegistrationRequests, so a send failure fails all of its topics.
                HandleResolutionResult(new DetailedResult((int)ResponseCode.Unknown,
                    "Failed to send resolution request", Source, "IO_ERROR"), topicInfoList, resolutionInfo);
            }
        }

        /// <summary>
        /// Topics missing from the registry or not created are skipped with a warning. Example: a
        /// topic created by two Resolve calls has count 2; one delete leaves 1 and does not list
        /// it, and a second delete brings it to 0 and lists it.
        /// </summary>
        private void DecrementCreationCounts(out List<TopicImpl> deleted, IEnumerable<TopicImpl> topics)
        {
            deleted = new List<TopicImpl>();

            foreach (var topic in topics)
            {
                if (topicRegistry.find(topic.TopicId) == null ||
                    !topic.IsCreated())
                {
                    logger.Warning("Attempting to delete topic {0} that is not created", topic.ResolvedTopic);
                    continue;
                }
                if (!topic.IsCreated()) continue;
                if (topic.DecrementCreationCount() == 0)
                {
                    deleted.Add(topic);
                }
            }
        }

        /// <summary>
        /// Puts one TopicDeleted message per topic, each with a new correlation id, into a single
        /// TOPIC_STATUS event; DeleteTopics calls this only with a non-empty list.
        /// </summary>
        private void PublishTopicDeletedMessages(IEnumerable<TopicImpl> topics)
        {
            var eventImpl =
                    new SimpleEventImpl(Event.EventType.TOPIC_STATUS,
                                        new List<MessageImpl>());
            foreach (var topic in topics)
            {
                eventImpl.appendMessage(
                    AdminEventsUtil.CreateTopicStatusMessage(GetAdminSchema(),
                                                             TopicDeleted,
                                                             new CorrelationID(),
                                                             topic.TopicId,
                                                             topic.UserTopic.ToString()));
            }

            logger.Verbose("Publishing event: {0}", eventImpl);
            eventPublisher.PublishEvent(eventImpl);
        }


        /// <summary>
        /// Returns false for a topic with no id yet, for an id that is not in the registry, and for
        /// a registry topic whose IsCreated is false.
        /// </summary>
        private bool IsTopicCreated(long? topicId)
        {
            if (topicId == null) return false;
            var topic = topicRegistry.find(topicId.Value);
            return topic != null && topic.IsCreated();
        }

        /// <summary>
        /// Each group is added to the pending map and to PendingLists before RequestObjectIdResolve
        /// runs; that method then replaces the group with its batch lists.
        /// </summary>
        private void SendObjectIdResolutionRequests(Dictionary<string, List<TopicInfo>> toBeResolvedName,
                                                    ResolutionInfo resolutionInfo)
        {
            foreach (var entry in toBeResolvedName)
            {
                var resolutionServiceName = entry.Key;
                var topicList = entry.Value;
                System.Diagnostics.Trace.Assert(topicList != null &&
                            topicList.Count != 0);
                pendingResolutionListsMap.Add(topicList, resolutionInfo);
                resolutionInfo.PendingLists.Add(topicList);
                RequestObjectIdResolve(serviceManager.GetService(resolutionServiceName),
                                                topicList, resolutionInfo);
            }
        }
        /// <summary>
        /// An id group stays the pending key for its whole reply stream, because RequestApiResolve
        /// sends it in one piece.
        /// </summary>
        private void SendApiResolutionRequests(Dictionary<uint, List<TopicInfo>> toBeResolvedId,
                                                    ResolutionInfo resolutionInfo)
        {
            foreach (var entry in toBeResolvedId)
            {
                var appId = entry.Key;
                var topicList = entry.Value;
                System.Diagnostics.Trace.Assert(topicList != null &&
                            topicList.Count != 0);
                pendingResolutionListsMap.Add(topicList, resolutionInfo);
                // also add as entry in resolutionInfo to be able to remove the entry for the service deregistration case.
                resolutionInfo.PendingLists.Add(topicList);
                RequestApiResolve(appId, topicList, resolutionInfo);
            }
        }

        /// <summary>
        /// Each registration callback captures its own topic list and ResolutionInfo. The list is
        /// pending before RegisterService runs, so a callback that fires at once still finds it,
        /// and if it fires on this thread, its lock on mutex re-enters because C# locks are
        /// reentrant.
        /// </summary>
        private void SendRegistrationRequests(Dictionary<string, List<TopicInfo>> toBeRegistered,
                                                    ResolutionInfo resolutionInfo, AbstractIdentity identity)
        {
            foreach (var entry in toBeRegistered)
            {
                var serviceName = entry.Key;
                var topicInfoList = entry.Value;
                System.Diagnostics.Trace.Assert(topicInfoList != null &&
                            topicInfoList.Count != 0);

                pendingResolutionListsMap.Add(topicInfoList, resolutionInfo);
                // also add as entry in resolutionInfo to be able to remove the entry for the service deregistration case.
                resolutionInfo.PendingLists.Add(topicInfoList);

                logger.Verbose("start AUTO_REGISTER_SERVICE: {0}", serviceName);
                // register service
                serviceManager.RegisterService(serviceName,
                    identity,
                    new CorrelationID(),
                    null,
                    (result, service) => ProcessPostRegistrationResolveCb(result,
                                                                        service,
                                                                        topicInfoList,
                                                                        resolutionInfo));
            }
        }

    }
}
