/*
 * Tracks requests that arrive over platform connections until the application answers them. Each
 * incoming resolve (permission) or service request is stored under a new correlation ID and under
 * its connection-plus-contextId pair, then published as a REQUEST event. sendResponse later finds
 * the stored context by the response's correlation ID, encodes the reply with BER and sends it
 * back on the connection it came from. Outside the constructor, both maps hold the same context
 * objects and are only touched under d_mutex. An entry leaves both maps when a final response is
 * sent, when the request is cancelled, or when its connection goes down; the last two cases
 * publish RequestFailure events outside the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
internal class ResponseManagerImpl : ResponseManager
{
    /// <summary>
    /// Element names used to read the application's PermissionResponse messages; a root element
    /// named PermissionResponse is what sends a reply down the resolve path in sendResponse.
    /// </summary>
    private readonly Name       NAME_PermissionResponse = Name.GetName("PermissionResponse");
    private readonly Name       NAME_resolvedTopic = Name.GetName("resolvedTopic");
    private readonly Name       NAME_topic = Name.GetName("topic");
    private readonly Name       NAME_topics = Name.GetName("topics");
    private readonly Name       NAME_reason = Name.GetName("reason");
    private readonly Name       NAME_source = Name.GetName("source");
    private readonly Name       NAME_category = Name.GetName("category");
    private readonly Name       NAME_subcategory = Name.GetName("subcategory");
    private readonly Name       NAME_description = Name.GetName("description");
    private readonly Name       NAME_result = Name.GetName("result");
    private readonly Name       NAME_topicPermissions = Name.GetName("topicPermissions");
    private readonly Name       NAME_permissions = Name.GetName("permissions");
    private readonly Name       NAME_permissionService = Name.GetName("permissionService");
    private readonly Name       NAME_eids = Name.GetName("eids");
    /// <summary>
    /// Message name of the status events published when a request is cancelled or its connection is
    /// lost.
    /// </summary>
    private readonly Name       REQUEST_FAILURE = Name.GetName("RequestFailure");
    /// <summary>
    /// Reason categories compared case-insensitively in sendResolveResponse to pick a specific
    /// Result; any other category keeps INTERNAL_ERROR.
    /// </summary>
    private const string        CATEGORY_BAD_TOPIC = "BAD_TOPIC";
    private const string        CATEGORY_NOT_AUTHORIZED = "NOT_AUTHORIZED";

    public ResponseManagerImpl(EventPublisher eventPublisher,
                               SchemaImpl     adminSchema,
                               PlatformProxy  platform,
                               int            sessionId)
    {
        // The session ID in the logger name keeps each session's log lines apart.
        d_logger = Logger.getLogger("bravelor.Session.ResponseManager." + sessionId);
        d_mutex = new Object();
        d_cidToRequestMap = new Dictionary<CorrelationID, RequestContext>();
        // Ordered by Comparator rather than by IncomingRequestID's Equals/GetHashCode: keys sort
        // by platform ID, then connection ID, then contextId.
        d_contextToRequestMap =
            new SortedDictionary<IncomingRequestID, RequestContext>(new Comparator());
        d_eventPublisher = eventPublisher;
        d_adminSchema = adminSchema;
        d_platform = platform;
    }

    /// <summary>
    /// Turns a resolve request from a connection into a permission request message for the
    /// application. The topic list is kept in a PermissionRequestContext as per-topic counts, which
    /// later responses count down until every requested topic has been answered.
    /// </summary>
    public void handleResolveRequest(List<String>    topicStringList,
                                     int?            uuid,
                                     int?            applicationId,
                                     int?            seatType,
                                     String          userName,
                                     String          appName,
                                     String          serviceName,
                                     String          deviceAddress,
                                     long            contextId,
                                     ConnectionContext ctx)
    {
        // The log text is built only when Info logging is on, since building it walks the whole
        // topic list.
        if (Logger.isLoggable(System.Diagnostics.TraceLevel.Info)) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(ctx.ToString());
            sb.Append(" --> Resolve request ");
            sb.Append("topics=[");

            for (int i = 0; i < topicStringList.Count;i++) {
                sb.Append(topicStringList[i] + " ");
            }

            sb.Append("]");
            sb.Append(" uuid=" + uuid);
            sb.Append(" appliationId=" + applicationId);
            sb.Append(" seatType=" + seatType);
            sb.Append(" userName=" + userName);
            sb.Append(" appName=" + appName);
            sb.Append(" deviceAddress=" + deviceAddress);
            sb.Append(" contextId=" + contextId);
            d_logger.info(sb.ToString());
        }

        // A fresh correlation ID ties the published request to the application's response; the
        // response path looks the context up by it.
        CorrelationID cid = new CorrelationID();

        MessageImpl requestMessage = AdminEventsUtil.createPermissionRequestMessage(
                                                    d_adminSchema,
                                                    topicStringList,
                                                    uuid,
                                                    applicationId,
                                                    seatType,
                                                    userName,
                                                    appName,
                                                    serviceName,
                                                    deviceAddress,
                                               cid);

        ElementImpl topics = (ElementImpl) requestMessage.GetElement(NAME_topics);

        // Both map entries are added before the event is published, so a response to it can
        // already find its context. Dictionary.Add throws ArgumentException on a key already
        // present, for example a second request with the same connection and contextId, and then
        // nothing is published.
        lock (d_mutex) {
            RequestContext requestContext =
                new PermissionRequestContext(cid, contextId, ctx, topicStringList);

            d_cidToRequestMap.Add(cid, requestContext);
            d_contextToRequestMap.Add(new IncomingRequestID(ctx, contextId), requestContext);
        }

        d_eventPublisher.publishEvent(
               EventFactory.createSimpleEvent(Event.EventType.REQUEST, requestMessage));
    }

    /// <summary>
    /// Forwards a service request from a connection to the application as a REQUEST event. The
    /// operation is kept in the context so that sendServiceResponse can check that a reply belongs
    /// to that operation.
    /// </summary>
    public void handleServiceRequest(ElementImpl requestField,
                                     ServiceImpl service,
                                     OperationImpl operation,
                                     long contextId,
                                     ConnectionContext ctx)
    {
        if (Logger.isLoggable(System.Diagnostics.TraceLevel.Info)) {
           d_logger.info(string.Format("{0}  --> Service request (service={1} " +
                   "operation={2} contextId={3}) {4}",
                      ctx,
                      service.Name,
                      operation.Name,
                      contextId,
                      requestField.ToString()));
        }

        CorrelationID cid = new CorrelationID();

        // Registered under both keys before publishing, as in handleResolveRequest; a repeated
        // connection/contextId pair makes Add throw before any event goes out.
        lock (d_mutex) {
            RequestContext requestContext = new
                             ServiceRequestContext(cid, contextId, ctx, operation);

            d_cidToRequestMap.Add(cid, requestContext);
            d_contextToRequestMap.Add(new IncomingRequestID(ctx, contextId), requestContext);
        }

        MessageImpl requestMessage = new MessageImpl(requestField, cid, null, service);

        d_eventPublisher.publishEvent(
            EventFactory.createSimpleEvent(Event.EventType.REQUEST, requestMessage));
    }

    /// <summary>
    /// Entry point for application replies. Only OutResponseEventImpl events that report IsValid
    /// are accepted. A PermissionResponse root element goes to the resolve path and any other root
    /// goes to the service path. isPartialResponse true keeps the request open for further replies.
    /// </summary>
    public void sendResponse(EventImpl eventImpl, bool isPartialResponse)
    {
        if (!(eventImpl is OutResponseEventImpl)) {
            d_logger.error(
                   "Attempted to use sendResponse() for invalid event type");
            throw new ArgumentException(
                   "Attempted to use sendResponse() for invalid event type");
        }

        OutResponseEventImpl response = (OutResponseEventImpl) eventImpl;

        if (!response.IsValid) {
            throw new ArgumentException("Attempted to send empty response");
        }

        ElementImpl rootElement = (ElementImpl) response.message().AsElement;
        if (rootElement.Name.Equals(NAME_PermissionResponse)) {
            sendResolveResponse(response.message(), isPartialResponse);
        } else {
            sendServiceResponse(response, isPartialResponse);
        }
    }

    /// <summary>
    /// Sends one reply to a service request. The correlation ID must map to a ServiceRequestContext
    /// whose operation matches the response's operation; otherwise ArgumentException is thrown and
    /// nothing is sent. Encoding and sending both run under d_mutex.
    /// </summary>
    private void sendServiceResponse(OutResponseEventImpl response,
                                     bool                 isPartialResponse)
    {
        lock (d_mutex) {
            RequestContext context;
            bool found = d_cidToRequestMap.TryGetValue(
                                           response.message().CorrelationID,
                                           out context);

            if (!found || !(context is ServiceRequestContext)) {
                String msg = "No matching service requests for response ";
                d_logger.error(msg + response.message().CorrelationID);
                throw new ArgumentException(msg);
            }

            ServiceRequestContext serviceContext =
                                          (ServiceRequestContext) context;

            if (serviceContext.operation() != response.operation()) {
                String errorString =
                      "Invalid response event for service request";
                d_logger.error(errorString + response.message().CorrelationID);
                throw new ArgumentException(errorString);
            }

            infr.io.ByteBufferOutputStream bbos =
                new infr.io.ByteBufferOutputStream();

            // An IOException from encoding is logged and replaced by a new IOException carrying
            // only the message text, and the request stays registered.
            try {
                BerEncoderUtil.encode(
                    bbos,
                    (Encodeable) response.message().rootElement());
            } catch (System.IO.IOException) {
                string msg = "Error encoding SubscriptionResponse";
                d_logger.error(msg);
                throw new System.IO.IOException(msg);
            }

            // The byte count for the prolog is read from the stream before reset() hands back the
            // encoded buffers.
            int size = bbos.size();
            infr.io.ByteBuffer [] payload = bbos.reset();

            // The prolog carries the message type, BER encoding, payload length and the contextId
            // the remote side used for the request.
            MessageProlog prolog = new MessageProlog();
            prolog.setMessageType(1215);
            prolog.setPayloadEncoding(Encoding.BER);
            prolog.setPayloadNumBytes(size);
            prolog.setContextId(serviceContext.contextId());

            // Flag 1 is set only on partial replies; its absence marks the final one.
            if (isPartialResponse) {
                prolog.setFlags(1);
            }

            if (Logger.isLoggable(System.Diagnostics.TraceLevel.Info)) {
                d_logger.info(serviceContext.connection() + " <-- Service response " +
                    "(isPartial=" + isPartialResponse +
                    " contextId=" + serviceContext.contextId() + ") " +
                    response.message().rootElement());
            }

            d_platform.sendMessage(prolog, payload,
                                   serviceContext.connection());
            // Only a final reply removes the request from both maps, after which another response
            // with this correlation ID fails the lookup. If sendMessage throws, the entries stay.
            if (!isPartialResponse) {
                d_cidToRequestMap.Remove(response.message().CorrelationID);
                d_contextToRequestMap.Remove(
                    new IncomingRequestID(serviceContext.connection(),
                                          serviceContext.contextId()));
            }
        }
    }

    /// <summary>
    /// Undoes the countdown for every topic already placed in response by adding 1 back per
    /// ResolveResult, and re-adds a removed topic at count 1. Example: a request for A, A, B starts
    /// at {A:2, B:1}; after A and B are answered it is {A:1}, and rollback restores {A:2, B:1}.
    /// </summary>
    private void rollbackPreviouslyRemovedTopics(
                       ResolveResponse          response,
                       Dictionary<string, int>  subscribedTopics)
    {
        ArrayList resolveResultList = response.resolveResult();

        foreach (ResolveResult resolveResult in resolveResultList)
        {
            string topicString = resolveResult.topicString();

            if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
                d_logger.verbose("Rolling back for topic = " + topicString);
            }

            if (subscribedTopics.ContainsKey(topicString)) {
                subscribedTopics[topicString] = subscribedTopics[topicString] + 1;
            } else {
                subscribedTopics.Add(topicString, 1);
            }
        }
    }

    /// <summary>
    /// Converts the application's PermissionResponse into a ResolveResponse and sends it to the
    /// connection that asked. Each topicPermissions entry must name a topic still outstanding in
    /// the request's counts; that topic is counted down and turned into one ResolveResult.
    /// </summary>
    private void sendResolveResponse(MessageImpl   responseMessage,
                                     bool          isPartialResponse)
    {
        ElementImpl rootElement = responseMessage.rootElement();

        ElementImpl topicPermission =
            (ElementImpl) rootElement.GetElement(NAME_topicPermissions);

        ResolveResponse response = new ResolveResponse();

        // The conversion and the send run under d_mutex because the context's topic counts are
        // shared by every response to the same request.
        lock (d_mutex) {
            RequestContext context;
            bool found = d_cidToRequestMap.TryGetValue(
                                           responseMessage.CorrelationID,
                                           out context);

            // An unknown correlation ID, or one that belongs to a service request, throws
            // ArgumentException before any count changes.
            if (!found || !(context is PermissionRequestContext)) {
                String msg = "No matching permission requests for response ";
                d_logger.error(msg + responseMessage.CorrelationID.ToString());
                throw new ArgumentException(msg);
            }

            PermissionRequestContext permissionContext =
                                         (PermissionRequestContext) context;

            Dictionary<string, int> subscribedTopics =
                                         permissionContext.subscribedTopics();

            // Example: a request for [A, A, B] starts with {A:2, B:1}; a response carrying A
            // leaves {A:1, B:1}, and a later response carrying A and B empties the map.
            for (int i = 0; i < topicPermission.NumValues; i++) {
                ElementImpl topicPermissionI = topicPermission.valueAsFieldImpl(i);
                String      topic = topicPermissionI.GetElementAsString(NAME_topic);

                // Verify if topic exists in our outstanding request map of topic
                if (!subscribedTopics.ContainsKey(topic)) {
                    // Counts already taken by earlier entries of this response are restored before
                    // throwing; the current topic was never counted down, so nothing extra is
                    // added back for it.
                    rollbackPreviouslyRemovedTopics(response, subscribedTopics);
                    throw new ArgumentException(
                        "Invalid original topic specified" + topic);
                }

                // Remove topic from our outstanding request map of topic
                // if exists multiple entries reduce the count
                if (subscribedTopics[topic] == 1) {
                    subscribedTopics.Remove(topic);
                } else {
                       subscribedTopics[topic] = subscribedTopics[topic] - 1 ;
                }

                ResolveResult resolveResult = new ResolveResult();
                resolveResult.setTopicString(topic);
                // A result of 0 means success; any other value is handled as a failure, using
                // whatever reason details are present.
                bool success =
                      topicPermissionI.GetElementAsInt32(NAME_result) == 0;

                if (success) {
                    resolveResult.responseCode().setResult(Result.SUCCESS);
                    // Without resolvedTopic, the unique topic string is the requested topic
                    // itself.
                    if (topicPermissionI.HasElement(NAME_resolvedTopic)) {
                        resolveResult.setUniqueTopicString(
                                        topicPermissionI.GetElementAsString(NAME_resolvedTopic));
                    } else {
                        resolveResult.setUniqueTopicString(topic);
                    }

                     List<Entitlement> permissions = resolveResult.permissions();

                    // Each permissions entry becomes an Entitlement holding its permissionService
                    // and all of its eids in order. A success without permissions adds no
                    // entitlements.
                    if (topicPermissionI.HasElement(NAME_permissions)) {
                        ElementImpl permission =
                                        topicPermissionI.elementImpl(NAME_permissions);

                        for (int j = 0; j < permission.NumValues; j++) {
                            Entitlement entitlement = new Entitlement();
                            ElementImpl permission_j = permission.valueAsFieldImpl(j);
                            String      service =
                                      permission_j.GetElementAsString(NAME_permissionService);

                            entitlement.setPermissionService(service);
                            ElementImpl eids = permission_j.elementImpl(NAME_eids);
                            List<int>    entitlements =
                                        entitlement.eids();

                            for (int k = 0; k < eids.NumValues; k++) {
                                int eid = eids.GetValueAsInt32(k);
                                entitlements.Add(eid);
                            }

                            permissions.Add(entitlement);
                        }
                    }

                } else {
                    // Defaults used when no reason is given or its category is not recognised:
                    // category UNCLASSIFIED and Result INTERNAL_ERROR.
                    string     category = "UNCLASSIFIED";
                    Result     errorCode = Result.INTERNAL_ERROR;

                    if (topicPermissionI.HasElement(NAME_reason)) {
                        Element reason =
                                        topicPermissionI.GetElement(NAME_reason);

                        if (reason.HasElement(NAME_category)) {
                            category = reason.GetElementAsString(NAME_category);
                        }

                        // The match ignores case under the current culture, so bad_topic also
                        // selects INVALID_TOPIC_STRING; the category text is still stored exactly
                        // as received.
                        if (CATEGORY_BAD_TOPIC.Equals(category, StringComparison.CurrentCultureIgnoreCase)) {
                            errorCode = Result.INVALID_TOPIC_STRING;
                        } else if (CATEGORY_NOT_AUTHORIZED.Equals(category, StringComparison.CurrentCultureIgnoreCase)) {
                            errorCode = Result.NOT_AUTHORIZED;
                        }

                        // source, subcategory and description are each copied only when present;
                        // missing ones are not set on the response code.
                        if (reason.HasElement(NAME_source)) {
                            resolveResult.responseCode().setSourceId(
                                                  reason.GetElementAsString(NAME_source));
                        }

                        if (reason.HasElement(NAME_subcategory)) {
                            resolveResult.responseCode().setSubcategory(
                                                  reason.GetElementAsString(NAME_subcategory));
                        }

                        if (reason.HasElement(NAME_description)) {
                            resolveResult.responseCode().setResultText(
                                                  reason.GetElementAsString(NAME_description));
                        }
                    }

                    resolveResult.responseCode().setResult(errorCode);
                    resolveResult.responseCode().setCategory(category);
                }

                response.resolveResult().Add(resolveResult);
            }

            // The reply is partial only if the caller asked for partial and topics are still
            // outstanding. Example: if the caller says partial but the last topic was just
            // answered, the reply goes out final. If the caller says final while B is still
            // pending, the reply is final and the request is closed anyway.
            isPartialResponse &= subscribedTopics.Count != 0;

            if (Logger.isLoggable(System.Diagnostics.TraceLevel.Info)) {
                d_logger.info(
                    permissionContext.connection() +
                    " <-- ResolveResponse = " +
                    response.ToString() +
                    ", isPartial = " + isPartialResponse);
            }

            // On an IOException from encoding or sending, the counts are restored so the same
            // topics can be answered again, and the request stays in both maps.
            try {
                sendResolveResponse(response,
                                    permissionContext.contextId(),
                                    permissionContext.connection(),
                                    isPartialResponse);
            } catch (System.IO.IOException e) {
                rollbackPreviouslyRemovedTopics(response, subscribedTopics);
                throw e;
            }

            // A final reply drops the request from both maps; a partial one keeps it along with
            // its remaining counts.
            if (!isPartialResponse) {
                // remove key value pair from map
                if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
                    d_logger.verbose(
                          "Removing completed request with cid = " +
                          responseMessage.CorrelationID +
                          " from pendingPermissionRequests map.");
                }

                d_contextToRequestMap.Remove(new IncomingRequestID(
                                      permissionContext.connection(),
                                      permissionContext.contextId()));
                d_cidToRequestMap.Remove(
                                      permissionContext.cid());
            }
        }
    }

    /// <summary>
    /// Encodes a ResolveResponse with BER and sends it with a prolog that carries the original
    /// contextId, with flag 1 marking a partial reply. IOExceptions from encoding or sending are
    /// logged and rethrown so the caller can restore its topic counts.
    /// </summary>
    private void sendResolveResponse(
        ResolveResponse   response,
        long              contextId,
        ConnectionContext ctx,
        bool              isPartialResponse)
    {
        infr.io.ByteBufferOutputStream bufferStream =
            new infr.io.ByteBufferOutputStream();

        try {
            BerEncoderUtil.encode(bufferStream, (Encodeable) response);
        } catch (System.IO.IOException e) {
            d_logger.log(
                System.Diagnostics.TraceLevel.Error, "Error encoding SubscriptionResponse");
            throw e;
        }

        int size = bufferStream.size();
        infr.io.ByteBuffer [] payload = bufferStream.reset();

        MessageProlog prolog = new MessageProlog();
        prolog.setMessageType(1207);
        prolog.setPayloadEncoding(Encoding.BER);
        prolog.setPayloadNumBytes(size);
        prolog.setContextId(contextId);

        if (isPartialResponse) {
            prolog.setFlags(1);
        }

        try {
            d_platform.sendMessage(prolog, payload, ctx);
        } catch (System.IO.IOException e) {
            d_logger.log(System.Diagnostics.TraceLevel.Error, "Exception in sending resovle response: ", e);
            throw e;
        }
    }

    /// <summary>
    /// Handles the remote side cancelling a request identified by connection and contextId. The
    /// request is removed from both maps, and a RequestFailure event with category CANCELED is
    /// published under its correlation ID. An unknown pair, such as one already answered or
    /// cancelled, is only logged.
    /// </summary>
    public void handleRequestCancelled(
        long               contextId,
        ConnectionContext  ctx)
    {
        // Assigned inside the lock so the failure event can be built and published after the lock
        // is released.
        RequestContext requestContext = null;

        lock (d_mutex) {
            IncomingRequestID incReq = new IncomingRequestID(ctx, contextId);
            bool              found  = d_contextToRequestMap.ContainsKey(incReq);

            if (!found) {
                if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
                    d_logger.verbose(ctx +
                         "Request cancelled does not exist contextId=" + contextId);
                }

                return;
            }

            if (Logger.isLoggable(System.Diagnostics.TraceLevel.Info)) {
                d_logger.info(ctx + " --> Incoming request cancelled contextId="
                              + contextId);
            }

            requestContext = d_contextToRequestMap[incReq];
            d_contextToRequestMap.Remove(incReq);
            d_cidToRequestMap.Remove(requestContext.cid());
        }

        EventImpl requestFailureEvent =
            AdminEventsUtil.createRequestStatusEvent(
                d_adminSchema,
                REQUEST_FAILURE,
                "",
                0,
                "CANCELED",
                "Request is canceled",
                "",
                requestContext.cid(),
                null);

        d_eventPublisher.publishEvent(requestFailureEvent);
    }

    /// <summary>
    /// Cancels every request that arrived on a connection that went down and publishes one
    /// RequestFailure event per request. Matches are collected first because removing from
    /// d_contextToRequestMap while enumerating its keys would throw InvalidOperationException.
    /// </summary>
    public void connectionDown(ConnectionContext ctx)
    {
        Dictionary<IncomingRequestID, RequestContext> incomingRequests
                                        = new Dictionary<IncomingRequestID, RequestContext>();

        lock (d_mutex) {
            foreach (IncomingRequestID incReq in d_contextToRequestMap.Keys) {
                // Matching here uses ConnectionContext.Equals, while the sorted map itself locates
                // keys through Comparator by platform and connection IDs.
                if (incReq.d_connection.Equals(ctx)) {
                    incomingRequests.Add(incReq, d_contextToRequestMap[incReq]);
                }
            }

            if (incomingRequests.Count == 0) {
                return;
            }

            foreach (IncomingRequestID key in incomingRequests.Keys) {
                d_contextToRequestMap.Remove(key);
                d_cidToRequestMap.Remove(incomingRequests[key].cid());

                if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
                    d_logger.verbose(ctx +
                         " Incoming request cancelled contextId=" + key.d_contextId
                         + " due to lost conneciton");
                }
            }
        }

        // Events are published after the lock is released, from the copied contexts, one per
        // removed request.
        foreach (IncomingRequestID key in incomingRequests.Keys) {
            EventImpl requestFailureEvent =
                AdminEventsUtil.createRequestStatusEvent(
                    d_adminSchema,
                    REQUEST_FAILURE,
                    "",
                    -1,
                    "CANCELED",
                    "Request is canceled due to lost connection",
                    null,
                    incomingRequests[key].cid(),
                    null);
            d_eventPublisher.publishEvent(requestFailureEvent);
        }
    }

    /// <summary>
    /// State shared by both request kinds. The correlation ID is used toward the application, while
    /// the connection and contextId are used toward the remote side. Both are needed to remove an
    /// entry from both maps.
    /// </summary>
    private abstract class RequestContext
    {
        private CorrelationID     d_cid;
        private long              d_contextId;
        private ConnectionContext d_connection;

        public RequestContext(
                    CorrelationID     cid,
                    long              contextId,
                    ConnectionContext connection)
        {
            d_cid = cid;
            d_contextId = contextId;
            d_connection = connection;
        }

        public CorrelationID cid()
        {
            return d_cid;
        }

        public ConnectionContext connection()
        {
            return d_connection;
        }

        public long contextId()
        {
            return d_contextId;
        }
    }

    /// <summary>
    /// Adds the operation that sendServiceResponse compares against the response's operation.
    /// </summary>
    private class ServiceRequestContext : RequestContext
    {
        private OperationImpl d_operation;

        public ServiceRequestContext(
                    CorrelationID     cid,
                    long              contextId,
                    ConnectionContext connection,
                    OperationImpl     operation)
            : base (cid, contextId, connection)
        {
            d_operation = operation;
        }

        public OperationImpl operation()
        {
            return d_operation;
        }
    }

    /// <summary>
    /// Keeps the requested topics as counts, so a topic requested twice must be answered twice.
    /// Example: [A, B, A] gives {A:2, B:1}.
    /// </summary>
    private class PermissionRequestContext : RequestContext
    {
        Dictionary<String, int> d_subscribedTopics;

        public PermissionRequestContext(
                         CorrelationID     cid,
                         long              contextId,
                         ConnectionContext connection,
                         List<String>      topicStrings)
            : base (cid, contextId, connection)
        {
            d_subscribedTopics = new Dictionary<String, int>();

            foreach (String subRequest in topicStrings) {
                if (d_subscribedTopics.ContainsKey(subRequest)) {
                    d_subscribedTopics[subRequest] = d_subscribedTopics[subRequest] + 1;
                } else {
                    d_subscribedTopics.Add(subRequest, 1);
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy; sendResolveResponse and
        /// rollbackPreviouslyRemovedTopics change it in place.
        /// </summary>
        public Dictionary<String, int> subscribedTopics()
        {
            return d_subscribedTopics;
        }
    }

    /// <summary>
    /// Key for a request as seen from the remote side: the connection plus the contextId that side
    /// chose. Equals and GetHashCode serve the plain Dictionary in connectionDown, while the sorted
    /// map relies on Comparator.
    /// </summary>
    private class IncomingRequestID
    {
        public ConnectionContext d_connection;
        public long              d_contextId;

        public IncomingRequestID(
                    ConnectionContext connection,
                    long              contextId)
        {
            d_connection = connection;
            d_contextId = contextId;
        }

        /// <summary>
        /// Combines the connection's hash with the long contextId, folded to 32 bits by XORing its
        /// high half onto its low half. Example: contextId 5 with a connection hash of 7 gives
        /// 31*(31*1+7)+5 = 1183.
        /// </summary>
        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;
            result = prime * result + ((d_connection == null)
                                   ? 0 : d_connection.GetHashCode());
            result = prime * result +
                       (int) (d_contextId ^ (d_contextId >> 32));
            return result;
        }

        /// <summary>
        /// Two keys are equal when their connections are both null or Equals each other, and their
        /// contextIds match. An object of any other runtime type, including a subclass, never
        /// compares equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if ((Object) this == obj) {
                return true;
            }

            if (obj == null) {
                return false;
            }

            if (this.GetType() != obj.GetType()) {
                return false;
            }

            IncomingRequestID other = (IncomingRequestID) obj;

            if (d_connection == null) {
                if (other.d_connection != null) {
                    return false;
                }
            } else if (!d_connection.Equals(other.d_connection)) {
                return false;
            }

            if (d_contextId != other.d_contextId) {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Orders keys by platform ID, then connection ID, then contextId, and returns only 1, -1 or 0,
    /// so no difference is computed that could overflow. Keys equal in all three compare as 0,
    /// which is how Add and Remove on the sorted map find an entry.
    /// </summary>
    private class Comparator : IComparer<IncomingRequestID>
    {
        public int Compare(IncomingRequestID o1, IncomingRequestID o2)
        {
            if (o1.d_connection.platformId().id() != o2.d_connection.platformId().id()) {
                return (o1.d_connection.platformId().id() >= o2.d_connection.platformId()
                                .id()) ? 1 : -1;
            }
            if (o1.d_connection.connectionId() != o2.d_connection.connectionId()) {
                return (o1.d_connection.connectionId() >= o2.d_connection.connectionId())
                                ? 1 : -1;
            }
            if (o1.d_contextId != o2.d_contextId) {
                return (o1.d_contextId >= o2.d_contextId) ? 1 : -1;
            }
            return 0;
        }
    }

    private Logger                                   d_logger;
    /// <summary>
    /// Holds the same context objects as d_contextToRequestMap under a different key; entries are
    /// added to and removed from both maps in pairs while d_mutex is held.
    /// </summary>
    private Dictionary<CorrelationID,RequestContext> d_cidToRequestMap;
    private SortedDictionary<IncomingRequestID,RequestContext>
                                                     d_contextToRequestMap;
    private EventPublisher                           d_eventPublisher;
    private SchemaImpl                               d_adminSchema;
    private PlatformProxy                            d_platform;
    private Object                                   d_mutex;
}
}
