/*
 * Tracks each incoming service request and permission (resolve) request until a final response, a
 * cancel, a lost connection or service removal ends it. Every request gets a new CorrelationID and
 * a RequestContext, stored under the mutex in two maps: one keyed by that id, one keyed by
 * connection plus context id. Incoming requests are published as REQUEST events. Responses passed
 * to SendResponse are found by correlation id, BER-encoded behind a prolog that echoes the
 * request's context id and request guid, and sent through the platform. Cancellations remove the
 * context from both maps and publish a REQUEST_STATUS event naming its correlation id and request
 * guid.
 */
using System;
using System.Diagnostics;
using System.Text;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using JetBrains.Annotations;

using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal
{
    using static TopicString.Util;
    using static Event.EventType;
    using static Infrastructure.Messages.MessageType;
    using static Infrastructure.Messages.Encoding;

    class ResponseManagerImpl : ResponseManager
    {
        /// <summary>
        /// Category names that FillResultCodeOnTopicPermissionDenied matches case-insensitively
        /// (ordinal) to choose a result when a denial reason carries no error code.
        /// </summary>
        public const string CategoryBadTopic = "BAD_TOPIC";
        public const string CategoryNotAuthorized = "NOT_AUTHORIZED";

        /// <summary>
        /// Guards both request maps. Every add, lookup and remove on them happens while holding
        /// this lock, so the two maps change together.
        /// </summary>
        private readonly object mutex = new object();
        private readonly Logger logger;

        /// <summary>
        /// A mapping from CorrelationID to RequestContext for pending requests
        /// </summary>
        private Dictionary<CorrelationID, RequestContext> cidToRequestMap;

        /// <summary>
        /// An ordered collection of RequestContext for pending request indexed by incoming requests Ids
        /// </summary>
        private SortedDictionary<IncomingRequestID, RequestContext> contextToRequestMap;

        /// <summary>
        /// Used both to find the partially registered name that decides whether a resolve request
        /// is deferred, and to look up the service for a resolve request by its service code.
        /// </summary>
        private IServiceManager serviceManager;
        private IEventPublisher eventPublisher;
        /// <summary>
        /// Schema used to build the permission request messages and the cancellation status events.
        /// </summary>
        private SchemaImpl adminSchema;
        private IDeferredRequestManager deferredRequestManager;
        private PlatformProxy platform;

        /// <summary>
        /// Only stores its collaborators and creates empty maps; no request is tracked until one of
        /// the Handle methods is called.
        /// </summary>
        public ResponseManagerImpl(
            IServiceManager serviceManager,
            IEventPublisher eventPublisher,
            SchemaImpl adminSchema,
            IDeferredRequestManager deferredRequestManager,
            PlatformProxy platform,
            LoggerCreator loggerCreator)
        {
            // All log lines from this class, including the per-request traces, go through this
            // "ResponseManager" logger.
            logger = loggerCreator.Create("ResponseManager");

            // Every pending request is put into this map and into contextToRequestMap at the same
            // time, and removed from both at the same time. IsRequestPending relies on finding it
            // in both.
            cidToRequestMap = new Dictionary<CorrelationID, RequestContext>();
            // The comparer used for sorting contextToRequestMap. This comparer sorts
            // based on ConnectionContext first, and then contextId.
            contextToRequestMap =
                new SortedDictionary<IncomingRequestID, RequestContext>(new Comparator());

            this.serviceManager = serviceManager;
            this.eventPublisher = eventPublisher;
            this.adminSchema = adminSchema;
            this.deferredRequestManager = deferredRequestManager;
            this.platform = platform;
        }

        /// <summary>
        /// Entry point for a resolve (permission) request; the actual work is done in
        /// HandleResolveRequestImpl.
        /// </summary>
        public void HandleResolveRequest([NotNull] MessageProlog prolog, List<String> topicStringList, ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(prolog, nameof(prolog));

            // A non-null name means the request is not processed now: a closure over the same
            // arguments is handed to the deferred request manager together with that name and
            // connection.
            var serviceName = serviceManager.PartialRegisteredName(prolog.ServiceCode, ctx);
            if (serviceName != null)
            {
                deferredRequestManager.ExecuteOnRegistration(() =>
                    HandleResolveRequestImpl(prolog, topicStringList, ctx), serviceName, ctx);
            }
            else
            {
                // With no such name, the request is handled at once on the calling thread.
                HandleResolveRequestImpl(prolog, topicStringList, ctx);
            }
        }

        /// <summary>
        /// Records a service request and publishes it as a REQUEST event so a handler can answer it
        /// later through SendResponse.
        /// </summary>
        public void HandleServiceRequest([NotNull] MessageProlog prolog, [NotNull] ElementImpl requestField,
            [NotNull] ServiceImpl service, [NotNull] OperationImpl operation, [NotNull] ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(prolog, nameof(prolog));
            Precondition.ParameterNotNull(requestField, nameof(requestField));
            Precondition.ParameterNotNull(service, nameof(service));
            Precondition.ParameterNotNull(operation, nameof(operation));
            Precondition.ParameterNotNull(ctx, nameof(ctx));

            // The context id ties the response and any later cancel to this request on this
            // connection. The request guid may be absent and is filled in below.
            var contextId = prolog.ContextIdAsLong();
            var requestId = prolog.GetRequestGuid();

            logger.Info("{0}  --> Service request (service={1} operation={2} contextId={3}) requestId={4} {5}",
                ctx, service.Name, operation.Name, contextId, requestId, requestField);

            // Created before taking the lock. It is used both as the key in cidToRequestMap and as
            // the correlation id on the published message, which lets SendResponse find the
            // context again.
            var cid = new CorrelationID();

            lock (mutex)
            {
                // A request for a service that is no longer registered is dropped with only a log
                // line: nothing is stored, no event is published and no response is sent.
                if (!service.IsRegistered)
                {
                    logger.Info("Ignore request on deregistered service");
                    return;
                }

                // A missing request guid is replaced by a new one so the response prolog and
                // cancel events always have a guid to carry.
                if (requestId == null)
                {
                    requestId = RequestGuid.NewRequestGuid();
                    logger.Warning("Assigning a new requestId {0} to the service request: (correlationId={1}, contextId={2}", requestId, cid, contextId);
                }

                var serviceRequestContext = new ServiceRequestContext(cid, prolog, ctx, operation, service, requestId);

                // Both maps are filled before the event is published, so a response arriving right
                // away from the handler already finds its context. Dictionary.Add and
                // SortedDictionary.Add throw if the key is already present; for the second map,
                // equal platform id, connection id and context id count as the same key.
                cidToRequestMap.Add(cid, serviceRequestContext);
                contextToRequestMap.Add(new IncomingRequestID(ctx, contextId), serviceRequestContext);

                // The message carries the new correlation id and the request guid as a string,
                // which is how the handler's response is routed back here.
                var message = new MessageImpl(requestField, cid, requestId.ToString(), "", service);
                eventPublisher.PublishEvent(EventFactory.createSimpleEvent(Event.EventType.REQUEST, message));
            }
        }

        /// <summary>
        /// Single path for outgoing responses. The event must be an OutResponseEventImpl whose
        /// message is valid. The root element name then picks the route: a PermissionResponse root
        /// goes to resolve handling, and any other root is treated as a service response.
        /// </summary>
        public void SendResponse(EventImpl eventImpl, bool isPartialResponse)
        {
            if (!(eventImpl is OutResponseEventImpl))
            {
                const string msg = "Attempted to use SendResponse for invalid event type";
                logger.Error(msg);
                throw new ArgumentException(msg);
            }

            var response = (OutResponseEventImpl)eventImpl;

            // An invalid response is rejected before any lookup, so the pending request stays in
            // both maps.
            if (!response.IsValid)
            {
                throw new ArgumentException("Attempted to send empty response");
            }

            if (((ElementImpl) response.Message.AsElement).Name.Equals(Names.PermissionResponse))
            {
                SendResolveResponse(response.Message, isPartialResponse);
            }
            else
            {
                SendServiceResponse(response, isPartialResponse);
            }
        }

        /// <summary>
        /// Handles a cancel sent by the client for one request, found by connection and context id.
        /// An unknown id only logs at verbose level, so a repeated cancel or one after the final
        /// response is harmless.
        /// </summary>
        public void HandleRequestCancelled(long contextId, ConnectionContext ctx)
        {
            var requestContext = (RequestContext)null;

            lock (mutex)
            {
                var requestId = new IncomingRequestID(ctx, contextId);

                if (!contextToRequestMap.TryGetValue(requestId, out requestContext))
                {
                    logger.Verbose("{0} Request cancelled does not exist contextId= {1}", ctx, contextId);
                    return;
                }

                // If the owning service was deregistered, the request is left in the maps and no
                // event is published. RemoveRequests is the method that clears and reports
                // requests of a removed service.
                if (!requestContext.Service.IsRegistered)
                {
                    logger.Debug("Ignore out-of-band CANCEL received after the service deregistered, ctx:{0} , contextId:{1}", ctx, contextId);
                    return;
                }

                logger.Info("{0} --> Incoming request cancelled contextId={1}, requestId={2}", ctx, contextId, requestContext.RequestGuid);

                // Removed from both maps under the lock, so a response sent after this point fails
                // its lookup in SendResponse with an ArgumentException.
                contextToRequestMap.Remove(requestId);
                cidToRequestMap.Remove(requestContext.Cid);
            }

            // Published after the lock is released. requestContext is still set here because every
            // path that left it unset returned earlier.
            PublishRequestCancelledEvent(requestContext, "Request is cancelled");
        }

        /// <summary>
        /// Cancels every pending request on a connection that went down. Matching requests are
        /// gathered first and removed under the lock; the cancel events are published after the
        /// lock is released.
        /// </summary>
        public void ConnectionDown(ConnectionContext ctx)
        {
            var canceledRequests = new Dictionary<IncomingRequestID, RequestContext>();

            lock (mutex)
            {
                // Only Connection.Equals is used to match, so requests on other connections of the
                // same platform are untouched.
                foreach (var key in contextToRequestMap.Keys)
                {
                    if (key.Connection.Equals(ctx))
                    {
                        // Copied into a separate dictionary because removing from
                        // contextToRequestMap while enumerating its keys would throw
                        // InvalidOperationException.
                        canceledRequests.Add(key, contextToRequestMap[key]);
                    }
                }

                if (canceledRequests.Count == 0)
                {
                    return;
                }

                foreach (var kvp in canceledRequests)
                {
                    var key = kvp.Key;
                    contextToRequestMap.Remove(key);
                    cidToRequestMap.Remove(canceledRequests[key].Cid);
                    logger.Verbose("{0} Incoming request cancelled contextId={1}, requestId={2} due to lost connection",
                        ctx, key.ContextId, kvp.Value.RequestGuid);
                }
            }

            // One REQUEST_STATUS event per cancelled request. Each event names that request's
            // correlation id and guid, so subscribers can match it with the REQUEST event they
            // got.
            foreach (var key in canceledRequests.Keys)
            {
                PublishRequestCancelledEvent(canceledRequests[key], "Request is cancelled due to lost connection");
            }
        }

        /// <summary>
        /// Drops every pending request that belongs to a service and publishes a cancel event for
        /// each. Unlike ConnectionDown, the events are published while the lock is held.
        /// </summary>
        public void RemoveRequests(ServiceImpl service)
        {
            lock (mutex)
            {
                logger.Info("Remove all requests on service {0}", service.Name);

                var requestsToRemove = new List<IncomingRequestID>();

                foreach (var kvp in contextToRequestMap)
                {
                    var requestContext = kvp.Value;

                    // Services are compared by reference, so only requests holding this exact
                    // ServiceImpl instance are removed.
                    if (requestContext.Service == service)
                    {
                        requestsToRemove.Add(kvp.Key);

                        // cidToRequestMap can be changed during the loop because the loop
                        // enumerates contextToRequestMap. Keys for contextToRequestMap are
                        // collected and removed after the loop, since removing them during
                        // enumeration would throw.
                        cidToRequestMap.Remove(requestContext.Cid);

                        PublishRequestCancelledEvent(requestContext, "Request is cancelled due to service deregistered");
                    }
                }

                foreach (var requestId in requestsToRemove)
                {
                    contextToRequestMap.Remove(requestId);
                }
            }
        }

        /// <summary>
        /// True only when the connection and context id map to a context whose correlation id is
        /// also still in cidToRequestMap, meaning neither half of the pair has been removed.
        /// </summary>
        public bool IsRequestPending(long contextId, ConnectionContext ctx)
        {
            lock (mutex)
            {
                var id = new IncomingRequestID(ctx, contextId);

                return contextToRequestMap.TryGetValue(id, out var rc)
                        && cidToRequestMap.ContainsKey(rc.Cid);
            }
        }

        /// <summary>
        /// Copies the forwarded-request-id tail option from the original request prolog onto the
        /// response prolog, so a forwarded request gets its id back. Without that option the
        /// response prolog is left unchanged.
        /// </summary>
        private static void AppendRequestInfoOption([NotNull] MessageProlog responseProlog, [NotNull] RequestContext requestContext)
        {
            Precondition.ParameterNotNull(responseProlog, nameof(responseProlog));
            Precondition.ParameterNotNull(requestContext, nameof(requestContext));

            var option = requestContext.RequestProlog.FindRawOption(MessageOptionType.TAIL_OPTION_FORWARDED_REQUEST_ID);

            if (option != null)
            {
                responseProlog.AppendOption(option);
            }
        }

        /// <summary>
        /// Validates topics, identifies the user, stores a PermissionRequestContext and publishes
        /// the permission request built from the admin schema as a REQUEST event.
        /// </summary>
        private void HandleResolveRequestImpl([NotNull] MessageProlog prolog, List<String> topicStringList, ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(prolog, nameof(prolog));

            var contextId = prolog.ContextIdAsLong();
            var requestId = prolog.GetRequestGuid();

            // The user fields come from the prolog options; any that cannot be found stay null and
            // are passed through as null.
            ExtractUserIdentification(prolog, out var uuid, out var applicationId, out var seatType,
                out var userName, out var appName, out var serviceName, out var deviceAddress);

            // The long trace line is built only when Info is enabled, to skip the string work
            // otherwise.
            if (Logger.IsLoggable(TraceLevel.Info))
            {
                var message = new StringBuilder();

                message.Append(ctx);
                message.Append(" --> Resolve request ");
                message.Append("topics=[");
                for (var i = 0; i < topicStringList.Count; ++i)
                {
                    message.Append(topicStringList[i]).Append(" ");
                }

                message.Append("]");
                message.Append(" uuid=").Append(uuid);
                message.Append(" appliationId=").Append(applicationId);
                message.Append(" seatType=").Append(seatType);
                message.Append(" userName=").Append(userName);
                message.Append(" appName=").Append(appName);
                message.Append(" deviceAddress=").Append(deviceAddress);
                message.Append(" contextId=").Append(contextId);
                message.Append(" requestId=").Append(requestId);

                logger.Info(message.ToString());
            }

            // Badly formed topics are left out one by one. For example, with topics ["good",
            // "bad"] only "good" is requested and answered, and "bad" only produces a warning.
            var topicStrings = new List<TopicString.FromUser>();

            foreach (var topic in topicStringList)
            {
                if (!isWellFormedTopic(topic))
                {
                    logger.Warning("Ignoring invalid resolve(permission) request because of bad topic: {0}", topic);
                    continue;
                }

                topicStrings.Add(new TopicString.FromUser(topic));
            }

            // If all the topic strings in request are bad or null
            // return without any response.
            if (topicStrings.Count == 0)
            {
                return;
            }

            // The service is looked up again under the lock, so a service removed after the
            // request arrived gets no context and no event.
            lock (mutex)
            {
                var service = serviceManager.GetService(prolog.ServiceCode);

                if (service == null || !service.IsRegistered)
                {
                    logger.Warning("Ignoring resolve(permission) request on unregistered service.");
                    return;
                }

                // A new correlation id keys this request in cidToRequestMap and is placed in the
                // permission request message, so SendResolveResponse can find the context again.
                var cid = new CorrelationID();

                if (requestId == null)
                {
                    requestId = RequestGuid.NewRequestGuid();
                    logger.Warning("Assigning a new requestId {0} to the permission request: (correlationId={1}, contextId={2}", requestId, cid, contextId);
                }

                MessageImpl message = AdminEventsUtil.CreatePermissionRequestMessage(adminSchema, topicStrings, uuid, applicationId, seatType, userName,
                    appName, serviceName, deviceAddress, cid, requestId);

                _ = (ElementImpl)message.GetElement(AdminEventNames.Topics);

                // The context keeps the accepted topics. SendResolveResponse checks each answered
                // topic against this record and removes it as it is answered.
                RequestContext rc = new PermissionRequestContext(cid, prolog, ctx, topicStrings, service, requestId);
                cidToRequestMap.Add(cid, rc);
                // Same key rule as for service requests: a second request with the same connection
                // and context id makes Add throw.
                contextToRequestMap.Add(new IncomingRequestID(ctx, contextId), rc);

                logger.Verbose("Publishing message: {0}", message);
                eventPublisher.PublishEvent(EventFactory.createSimpleEvent(Event.EventType.REQUEST, message));
            }
        }

        /// <summary>
        /// Fills the identity fields from the prolog. The auth-user-info option is tried first and
        /// can supply all seven fields. Failing that, the api-ident option supplies only uuid and
        /// applicationId. With neither option, everything stays null.
        /// </summary>
        private void ExtractUserIdentification([NotNull] MessageProlog prolog, out int? uuid, out int? applicationId, out int? seatType,
            out string userName, out string appName, out string serviceName, out string deviceAddress)
        {
            Precondition.ParameterNotNull(prolog, nameof(prolog));

            // All outputs start as null so every path that skips an option or finds an unreadable
            // one still returns defined values.
            uuid = null;
            applicationId = null;
            seatType = null;
            userName = null;
            appName = null;
            serviceName = null;
            deviceAddress = null;

            var option = prolog.FindRawOption(MessageOptionType.PROTOCOL_OPTION_AUTH_USER_INFO);

            if (option != null)
            {
                logger.Verbose("Received ResolveRequest with " +
                    nameof(MessageOptionType.PROTOCOL_OPTION_AUTH_USER_INFO) + ".");

                // A null buffer from Bpuid.load leaves every field null. The raw option bytes are
                // then logged as UTF-8 text at Info level.
                var buffer = Bpuid.load(option);

                if (buffer != null)
                {
                    uuid = buffer.uuid();
                    applicationId = buffer.guid();
                    seatType = buffer.seatType();
                    userName = buffer.userName();
                    appName = buffer.appName();
                    serviceName = buffer.serviceName();
                    deviceAddress = buffer.deviceAddress();
                }
                else if (Logger.IsLoggable(TraceLevel.Info))
                {
                    logger.Info("Invalid " + nameof(MessageOptionType.PROTOCOL_OPTION_AUTH_USER_INFO) 
                        + " received: " + System.Text.Encoding.UTF8.GetString(option.data()));
                }
            }
            else
            {
                // The fallback is only tried when no auth-user-info option exists at all, not when
                // one exists but fails to load.
                option = prolog.FindRawOption(MessageOptionType.TAIL_OPTION_API_IDENT);

                if (option != null)
                {
                    logger.Verbose("Received ResolveRequest with " + 
                        nameof(MessageOptionType.TAIL_OPTION_API_IDENT) + ".");

                    // The option bytes are wrapped in a stream and read into a
                    // MessageOptionApiIdent by streamIn.
                    var buffer = new ByteBufferInputStream(ByteBuffer.Wrap(option.data()));
                    var apiIdent = new MessageOptionApiIdent();

                    try
                    {
                        apiIdent.streamIn(buffer);
                    }
                    catch (System.IO.IOException e)
                    {
                        logger.Error("Failed to read " + nameof(MessageOptionType.TAIL_OPTION_API_IDENT), e);
                    }

                    // These getters are read whether or not streamIn succeeded; the IOException
                    // above is only logged.
                    uuid = apiIdent.getUuid();
                    applicationId = apiIdent.getApplicationId();
                }
                else
                {
                    logger.Warning("Cant extract uuid, applicationId and seatType from ResolveRequest");
                }
            }
        }

        /// <summary>
        /// Sends the answer to a service request. The correlation id must map to a
        /// ServiceRequestContext whose operation matches the response's operation; otherwise
        /// ArgumentException is thrown and the maps are unchanged.
        /// </summary>
        private void SendServiceResponse(OutResponseEventImpl response, bool isPartialResponse)
        {
            lock (mutex)
            {
                RequestContext requestContext;

                if (!cidToRequestMap.TryGetValue(response.Message.CorrelationID, out requestContext) ||
                    !(requestContext is ServiceRequestContext))
                {
                    logger.Error("No matching service requests for response {0}", response.Message.CorrelationID);
                    throw new ArgumentException("No matching service requests for response");
                }

                var serviceRequestContext = (ServiceRequestContext)requestContext;

                if (serviceRequestContext.Operation != response.Operation)
                {
                    logger.Error("Invalid response event for service request {0}", response.Message.CorrelationID);
                    throw new ArgumentException("Invalid response event for service request");
                }

                // The root element is BER-encoded into a buffer. Its size, taken before Reset,
                // becomes PayloadNumBytes in the prolog.
                var os = new ByteBufferOutputStream();
                try
                {
                    BerEncoderUtil.Encode(os, response.Message.rootElement());
                }
                catch (System.IO.IOException)
                {
                    var msg = "Error encoding SubscriptionResponse";
                    logger.Error(msg);
                    throw new System.IO.IOException(msg);
                }

                var payloadLength = os.Size;
                var responseBuffer = os.Reset();

                var prolog = new MessageProlog();

                // The prolog echoes the request's context id and request guid so the receiver can
                // match this RESPONSE to its request.
                prolog.MessageType = Infrastructure.Messages.MessageType.RESPONSE;
                prolog.PayloadEncoding = BER;
                prolog.PayloadNumBytes = payloadLength;
                prolog.SetContextId(serviceRequestContext.ContextId);
                prolog.SetRequestGuid(requestContext.RequestGuid);

                if (isPartialResponse)
                {
                    // Flags = 1 marks a partial response; a final response keeps the default
                    // flags.
                    prolog.Flags = 1;
                }

                AppendRequestInfoOption(prolog, serviceRequestContext);

                logger.Info("{0} <-- Service response (isPartial={1} contextId={2} requestId={3}) {4}",
                    serviceRequestContext.Connection, isPartialResponse, serviceRequestContext.ContextId,
                    requestContext.RequestGuid, response.Message.rootElement());

                // An IoErrorException from the platform is swallowed, so the caller gets no error
                // and the bookkeeping below still runs.
                try
                {
                    platform.SendMessage(prolog, responseBuffer, serviceRequestContext.Connection);
                }
                catch (IoErrorException)
                {
                    // Ignore exception to keep same behavior as Java API
                }

                // Only a final response ends the request. After a partial one, both entries stay
                // so further responses with the same correlation id still match.
                if (!isPartialResponse)
                {
                    cidToRequestMap.Remove(response.Message.CorrelationID);
                    contextToRequestMap.Remove(new IncomingRequestID(
                        serviceRequestContext.Connection, serviceRequestContext.ContextId));
                }
            }
        }

        /// <summary>
        /// Undoes the count decrements for every result already added to the response. Each topic
        /// in the response gets 1 added back, or is re-inserted with 1 if it had been removed. For
        /// example, if "/a" had count 2 and the response holds one "/a" result, the count returns
        /// from 1 to 2.
        /// </summary>
        private void RollbackPreviouslyRemovedTopics(Infrastructure.Messages.ResolveResponse response,
            Dictionary<string, int> subscribedTopics)
        {
            foreach (var result in response.resolveResult())
            {
                var topic = result.topicString();

                logger.Verbose("Rolling back for topic = {0}", topic);

                if (subscribedTopics.ContainsKey(topic))
                {
                    subscribedTopics[topic] += 1;
                }
                else
                {
                    subscribedTopics.Add(topic, 1);
                }
            }
        }

        /// <summary>
        /// Turns a PermissionResponse message into a ResolveResponse and sends it. Each
        /// TopicPermissions entry must name a topic still pending on the request. If any entry is
        /// rejected, every count already taken for this response is rolled back before
        /// ArgumentException is thrown, so the caller can retry with a corrected response.
        /// </summary>
        private void SendResolveResponse(MessageImpl responseMessage, bool isPartialResponse)
        {
            var topicPermissions = (ElementImpl)responseMessage.rootElement()
                .GetElement(AdminEventNames.TopicPermissions);
            var response = new Infrastructure.Messages.ResolveResponse();

            lock (mutex)
            {
                RequestContext requestContext;

                // Like the service path, the correlation id must map to a context of the matching
                // kind, here a PermissionRequestContext.
                if (!cidToRequestMap.TryGetValue(responseMessage.CorrelationID, out requestContext)
                    || !(requestContext is PermissionRequestContext))
                {
                    var errorMessage = "No matching permission requests for response with " +
                        $"{nameof(CorrelationID)} = '{responseMessage.CorrelationID}' " +
                        $"and message body = '{responseMessage}'";

                    logger.Error(errorMessage);

                    throw new ArgumentException(errorMessage);
                }

                var permissionRequestContext = (PermissionRequestContext)requestContext;
                // Maps each pending topic to how many answers it still needs; entries are
                // decremented or removed as the loop answers them.
                var subscribedTopics = permissionRequestContext.SubscribedTopics;

                for (var i = 0; i < topicPermissions.NumValues; ++i)
                {
                    var topicAndPermission = topicPermissions.valueAsFieldImpl(i);
                    var originalTopic = topicAndPermission.GetElementAsString(AdminEventNames.Topic);

                    // A topic that was never requested, or that already got all its answers,
                    // rejects the whole response. Only the results added to the response so far
                    // are rolled back, which covers exactly the counts this loop already took.
                    if (!subscribedTopics.ContainsKey(originalTopic))
                    {
                        RollbackPreviouslyRemovedTopics(response, subscribedTopics);
                        throw new ArgumentException("Invalid original topic specified" + originalTopic);
                    }

                    // Counting works like this: a count of 1 removes the topic, so a later answer
                    // for it fails the check above. A count of 2 drops to 1 and allows one more
                    // answer.
                    if (subscribedTopics[originalTopic] == 1)
                    {
                        subscribedTopics.Remove(originalTopic);
                    }
                    else
                    {
                        subscribedTopics[originalTopic] -= 1;
                    }

                    var resolveResult = new Infrastructure.Messages.ResolveResult();
                    resolveResult.setTopicString(originalTopic);
                    var result = topicAndPermission.GetElementAsInt32(AdminEventNames.Result);

                    // A result of 0 is success. Any other value is a denial, and the code is
                    // filled from the reason element instead.
                    if (result == 0)
                    {
                        resolveResult.responseCode().setResult(Result.SUCCESS);

                        // the resolved topic is not present if the topic does not get changed by the server.
                        if (topicAndPermission.HasElement(AdminEventNames.ResolvedTopic))
                        {
                            resolveResult.setUniqueTopicString(
                                topicAndPermission.GetElementAsString(AdminEventNames.ResolvedTopic));
                        }
                        else
                        {
                            resolveResult.setUniqueTopicString(originalTopic);
                        }

                        if (topicAndPermission.HasElement(AdminEventNames.SubServiceCode))
                        {
                            // The subservice code is appended as a query parameter. For example,
                            // "/t" with code 5 becomes "/t?API::SSC=5", and "/t?x=1" becomes
                            // "/t?x=1&API::SSC=5".
                            var sscode = topicAndPermission.GetElementAsInt32(AdminEventNames.SubServiceCode);

                            // A negative subservice code rejects the response. This topic's result
                            // is added first so the rollback also restores its decremented count.
                            if (sscode < 0)
                            {
                                response.resolveResult().Add(resolveResult);
                                RollbackPreviouslyRemovedTopics(response, subscribedTopics);
                                throw new ArgumentException(
                                        $"Invalid subservice code {sscode} specified " +
                                        "for topic " + originalTopic);
                            }

                            var uniqueTopicStringWithSSC = new StringBuilder(resolveResult.uniqueTopicString());

                            if (resolveResult.uniqueTopicString().ContainsInvariant("?"))
                            {
                                uniqueTopicStringWithSSC.Append("&API::SSC=");
                            }
                            else
                            {
                                uniqueTopicStringWithSSC.Append("?API::SSC=");
                            }

                            uniqueTopicStringWithSSC.Append(sscode);
                            resolveResult.setUniqueTopicString(uniqueTopicStringWithSSC.ToString());
                        }

                        var entitlements = resolveResult.permissions();

                        if (topicAndPermission.HasElement(AdminEventNames.Permissions))
                        {
                            var permissions = topicAndPermission.elementImpl(AdminEventNames.Permissions);

                            // For each Permission sequence insert an Entitlement
                            for (var j = 0; j < permissions.NumValues; ++j)
                            {
                                var entitlement = new Infrastructure.Messages.Entitlement();
                                var permission = permissions.valueAsFieldImpl(j);
                                var permissionService = permission.GetElementAsString(AdminEventNames.PermissionService);

                                entitlement.setPermissionService(permissionService);

                                var eids = permission.elementImpl(AdminEventNames.Eids);
                                var eidList = entitlement.eids();

                                for (var k = 0; k < eids.NumValues; ++k)
                                {
                                    var eid = eids.GetValueAsInt32(k);
                                    eidList.Add(eid);
                                }
                                entitlements.Add(entitlement);
                            }
                        }
                    }
                    else
                    {
                        // Denied topics still appear in the response, with a result code built
                        // from the reason, and they still use up their pending count.
                        FillResultCodeOnTopicPermissionDenied(resolveResult.responseCode(), topicAndPermission);
                    }

                    response.resolveResult().Add(resolveResult);
                }

                // It is possible that all of the topics are invalid and
                // the response did not contained any resolve result.
                isPartialResponse &= subscribedTopics.Count != 0;

                logger.Info("{0} <-- {1} = '{2}', isPartial = '{3}'", permissionRequestContext.Connection, "ResolveResponse", response, isPartialResponse);

                try
                {
                    // An IOException while encoding or sending rolls back this response's counts
                    // and is rethrown, so the same topics can be answered again. An
                    // IoErrorException is swallowed inside and counts as sent.
                    SendResolveResponse(response, permissionRequestContext, isPartialResponse);
                }
                catch (System.IO.IOException)
                {
                    RollbackPreviouslyRemovedTopics(response, subscribedTopics);
                    throw;
                }

                // Removed from both maps only after a final send; a partial response leaves the
                // context pending for the remaining topics.
                if (!isPartialResponse)
                {
                    logger.Verbose("Removing completed request with cid = {0} from pendingPermissionRequests map.", responseMessage.CorrelationID);
                    contextToRequestMap.Remove(new IncomingRequestID(permissionRequestContext.Connection, permissionRequestContext.ContextId));
                    cidToRequestMap.Remove(permissionRequestContext.Cid);
                }
            }
        }

        /// <summary>
        /// Encodes the ResolveResponse in BER and sends it as RESOLVE_RESPONSE, with a prolog that
        /// echoes the request's context id and guid and sets Flags = 1 when partial. An IOException
        /// from encoding or sending is logged and rethrown to the caller, which does the rollback.
        /// An IoErrorException from the platform is ignored.
        /// </summary>
        private void SendResolveResponse(Infrastructure.Messages.ResolveResponse response, 
            [NotNull] PermissionRequestContext requestContext, bool isPartialResponse)
        {
            Precondition.ParameterNotNull(requestContext, nameof(requestContext));

            var os = new ByteBufferOutputStream();

            try
            {
                BerEncoderUtil.Encode(os, response);
            }
            catch (System.IO.IOException e)
            {
                logger.Error("Error encoding SubscriptionResponse", e);
                throw;
            }

            var payloadLength = os.Size;
            var responseBuffer = os.Reset();

            var prolog = new MessageProlog();

            prolog.MessageType = RESOLVE_RESPONSE;
            prolog.PayloadEncoding = BER;
            prolog.PayloadNumBytes = payloadLength;
            prolog.SetContextId(requestContext.ContextId);
            prolog.SetRequestGuid(requestContext.RequestGuid);

            if (isPartialResponse)
            {
                prolog.Flags = 1;
            }

            try
            {
                platform.SendMessage(prolog, responseBuffer, requestContext.Connection);
            }
            catch (System.IO.IOException e)
            {
                logger.Error("Exception in sending resolve response: ", e);
                throw;
            }
            catch (IoErrorException)
            {
                // Ignore exception to keep same behavior as Java API
            }
        }

        /// <summary>
        /// Builds a REQUEST_STATUS event named RequestFailure that carries "CANCELLED", the given
        /// message, and a single-entry list each of correlation id and request guid, then publishes
        /// it.
        /// </summary>
        private void PublishRequestCancelledEvent(RequestContext requestContext, string errorMsg)
        {
            var cancelEvent = AdminEventsUtil.CreateRequestStatusEvent(
                adminSchema,
                Names.RequestFailure,
                Event.EventType.REQUEST_STATUS,
                "",
                0,
                "CANCELLED",
                errorMsg,
                string.Empty,
                new List<CorrelationID> { requestContext.Cid },
                new List<RequestGuid> { requestContext.RequestGuid });

            logger.Verbose("Publishing event: {0}", cancelEvent);

            eventPublisher.PublishEvent(cancelEvent);
        }

        /// <summary>
        /// Fills the response code for a denied topic. Category starts as UNCLASSIFIED and result
        /// as INTERNAL_ERROR; a missing Reason keeps both defaults, with the code set to
        /// INTERNAL_ERROR's int. Optional source, subcategory and description are copied when
        /// present.
        /// </summary>
        private void FillResultCodeOnTopicPermissionDenied(ResultCode responseCode, Element topicPermission)
        {
            var category = "UNCLASSIFIED";
            var result = Result.INTERNAL_ERROR;

            if (!topicPermission.HasElement(AdminEventNames.Reason, true))
            {
                // the reason is absent, populate result with default value.
                responseCode.setCategory(category);
                responseCode.setResult(result);
                responseCode.setResultCode(result.toInt());
                return;
            }

            var reason = topicPermission.GetElement(AdminEventNames.Reason);

            if (reason.HasElement(AdminEventNames.Category))
            {
                category = reason.GetElementAsString(AdminEventNames.Category);
            }

            responseCode.setCategory(category);

            // An explicit error code wins over the category. If Result.fromInt gives
            // UNKNOWN_ERROR, the result stays INTERNAL_ERROR, yet the raw errorCode is still
            // stored as the numeric code.
            if (reason.HasElement(AdminEventNames.ErrorCode, true))
            {
                var errorCode = reason.GetElementAsInt32(AdminEventNames.ErrorCode);

                var parsed = Result.fromInt(errorCode);

                if (Result.UNKNOWN_ERROR.Equals(parsed))
                {
                    logger.Warning("An out-of-range result is provided: {0}, default to {1}", errorCode, result);
                }
                else
                {
                    result = parsed;
                }

                responseCode.setResult(result);
                responseCode.setResultCode(errorCode);
            }
            else
            {
                // With no error code, the category picks the result: BAD_TOPIC gives
                // INVALID_TOPIC_STRING, NOT_AUTHORIZED gives NOT_AUTHORIZED, and anything else
                // keeps INTERNAL_ERROR.
                if (CategoryBadTopic.EqualsOrdinalIgnoreCase(category))
                {
                    result = Result.INVALID_TOPIC_STRING;
                }
                else if (CategoryNotAuthorized.EqualsOrdinalIgnoreCase(category))
                {
                    result = Result.NOT_AUTHORIZED;
                }

                responseCode.setResult(result);
                responseCode.setResultCode(result.toInt());
            }

            if (reason.HasElement(AdminEventNames.Source))
            {
                responseCode.setSourceId(reason.GetElementAsString(AdminEventNames.Source));
            }

            if (reason.HasElement(AdminEventNames.Subcategory))
            {
                responseCode.setSubcategory(reason.GetElementAsString(AdminEventNames.Subcategory));
            }

            if (reason.HasElement(AdminEventNames.Description))
            {
                responseCode.setResultText(reason.GetElementAsString(AdminEventNames.Description));
            }
        }

        // Compare by platform Id > connectionId > request Id
        class Comparator : IComparer<IncomingRequestID>
        {
            /// <summary>
            /// Orders keys by platform id, then connection id, then context id, returning -1, 1 or
            /// 0. Keys are equal only when all three match, so requests on one connection sort next
            /// to each other. For example, (p1, c2, 7) sorts before (p1, c3, 1).
            /// </summary>
            public int Compare(IncomingRequestID o1, IncomingRequestID o2)
            {
                if (o1.Connection.PlatformId.Id != o2.Connection.PlatformId.Id)
                {
                    return o1.Connection.PlatformId.Id < o2.Connection.PlatformId.Id ? -1 : 1;
                }

                if (o1.Connection.ConnectionId != o2.Connection.ConnectionId)
                {
                    return o1.Connection.ConnectionId < o2.Connection.ConnectionId ? -1 : 1;
                }

                if (o1.ContextId != o2.ContextId)
                {
                    return o1.ContextId < o2.ContextId ? -1 : 1;
                }

                return 0;
            }
        }
    }
}
