/*
 * Tracks one request made to a provider from creation until it is completed, failed or cancelled.
 * Callers build a handle with whichever identifiers, service, options and queue apply, and record
 * outgoing message state through the setters. While the request is open, they register server-side
 * request ids with addPendingServerRequest. completeRequest, reached directly or through
 * failRequest and cancelRequest, unregisters the correlation id from the event queue when both are
 * present, marks the handle complete, wakes threads in waitCompletion and hands back the pending
 * server ids. The subclasses only add the data each request kind needs, and reset reopens a
 * completed handle.
 */
using System;
using System.Collections;

using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;

namespace Talrotrolp.Bravelor.impl {
    // This class represents the request with the provider.
    internal class RequestHandle {
        /// <summary>
        /// Used when there is no correlation id, service, options or operation; every other field
        /// takes its default from the full constructor.
        /// </summary>
        public RequestHandle(Object reqFailureHandler)
            : this(null, reqFailureHandler, null, null, null) {
        }

        public RequestHandle(Object reqFailureHandler,
                             MessageOption[] authorizationOptions)
            : this(null, reqFailureHandler, null, authorizationOptions, null) {
        }

        /// <summary>
        /// Passes an explicit null event queue. completeRequest only unregisters when both the
        /// queue and the correlation id are non-null, so a handle built this way unregisters
        /// nothing unless setEventQueue is called first.
        /// </summary>
        public RequestHandle(CorrelationID correlationId,
                             Object reqFailureHandler)
            : this(correlationId, reqFailureHandler, null, null, null, null) {
        }

        public RequestHandle(CorrelationID correlationId,
                             Object reqFailureHandler,
                             ServiceImpl service,
                             MessageOption[] authorizationOptions,
                             OperationImpl operation)
            : this(correlationId, reqFailureHandler, service,
                   authorizationOptions, operation, null) {
        }

        /// <summary>
        /// d_lock is created here and guards d_isComplete and the pending server-id table from then
        /// on. d_msgType and d_serviceCode start at -1 and the error code at 0, keeping those
        /// values until a setter or failRequest replaces them.
        /// </summary>
        public RequestHandle(CorrelationID correlationId,
                             Object reqFailureHandler,
                             ServiceImpl service,
                             MessageOption[] authorizationOptions,
                             OperationImpl operation,
                             EventQueueImpl eventQueue) {
            d_outstandingServerRequestIds = new Hashtable();
            d_correlationId = correlationId;
            d_service = service;
            d_authorizationOptions = authorizationOptions;
            d_operation = operation;
            d_failureHandler = reqFailureHandler;
            d_prolog = null;  // The null value allows SEQ_NUM 0 to be used.
            d_payload = null;
            d_msgType = -1;
            d_serviceCode = -1;
            // Complete when cancelled or cancel recerved.
            d_isComplete = false;
            d_errorCode = 0;
            d_errorMsg = "";
            d_category = "";
            d_subcategory = null;
            d_eventQueue = eventQueue;
            d_lock = new Object();
        }

        public CorrelationID correlationId() {
            return d_correlationId;
        }

        public MessageProlog prolog() {
            return d_prolog;
        }

        public ByteBuffer[] payload() {
            return d_payload;
        }

        public MessageOption[] authorizationOptions() {
            return d_authorizationOptions;
        }

        public ServiceImpl service() {
            return d_service;
        }

        public OperationImpl operation() {
            return d_operation;
        }

        public Object failureHandler() {
            return d_failureHandler;
        }

        public EventQueueImpl eventQueue() {
            return d_eventQueue;
        }

        public int errorCode() {
            return d_errorCode;
        }

        public string errorMsg() {
            return d_errorMsg;
        }

        public string category() {
            return d_category;
        }

        public string subcategory() {
            return d_subcategory;
        }

        /// <summary>
        /// Reads the same flag as isComplete, so it is true after any completion, failRequest
        /// included.
        /// </summary>
        public bool isCancelled() {
            return d_isComplete;
        }

        public bool isComplete() {
            return d_isComplete;
        }

        public int msgType() {
            return d_msgType;
        }

        public long svcCode() {
            return d_serviceCode;
        }

        public void setPayload(ByteBuffer[] payload) {
            d_payload = payload;
        }

        public void setProlog(MessageProlog prolog) {
            d_prolog = prolog;
        }

        public void setMsgType(int msgType) {
            d_msgType = msgType;
        }

        public void setServiceCode(long serviceCode) {
            d_serviceCode = serviceCode;
        }

        public void setEventQueue(EventQueueImpl eventQueue) {
            d_eventQueue = eventQueue;
        }

        /// <summary>
        /// Returns true at once when the handle is already complete. Otherwise it waits once on
        /// d_lock, which the PulseAll in completeRequest releases, and then returns true, so the
        /// result is true either way.
        /// </summary>
        public bool waitCompletion() {
            lock (d_lock) {
                if (!d_isComplete) {
                    System.Threading.Monitor.Wait(d_lock);
                } else {
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Unregisters from the event queue before taking the lock. It then swaps out the
        /// pending-id table, sets the complete flag and wakes all waiters in one locked step, so no
        /// id can be added after the table is handed over. The caller receives the table of ids
        /// still pending; a second call finds the field already null and returns null.
        /// </summary>
        public Hashtable completeRequest() {
            if (d_eventQueue != null && d_correlationId != null) {
                d_eventQueue.unRegisterRequest(d_correlationId);
            }

            Hashtable outstCopy = null;
            lock (d_lock) {
                outstCopy = d_outstandingServerRequestIds;
                d_outstandingServerRequestIds = null;
                d_isComplete = true;
                System.Threading.Monitor.PulseAll(d_lock);
            }

            return outstCopy;
        }

        /// <summary>
        /// The error fields are written before completion, so they are already set when waiters are
        /// released; the return value is whatever completeRequest returns.
        /// </summary>
        public Hashtable failRequest(int errorCode, string errorMsg,
                                string category, string subcategory) {
            d_errorCode = errorCode;
            d_errorMsg = errorMsg;
            d_category = category;
            d_subcategory = subcategory;

            return completeRequest();
        }

        /// <summary>
        /// Completes without setting any error fields and returns the pending server-id table from
        /// completeRequest.
        /// </summary>
        public Hashtable cancelRequest() {
            return completeRequest();
        }

        // Add an outstanding request with the service provider.
        // Return true, if added, else false.
        public bool addPendingServerRequest(long requestId) {
            // Refuses once the handle is complete, so no id is recorded after completeRequest has
            // handed the table over. The id is both key and value, and a repeated id just
            // overwrites its own entry.
            lock (d_lock) {
                if (d_isComplete || d_outstandingServerRequestIds == null) {
                    return false;
                }

                d_outstandingServerRequestIds[requestId] = requestId;
            }

            return true;
        }

        public void removePendingServerRequest(long requestId) {
            // After completion this does nothing; removing an id that isn't pending does nothing
            // either.
            lock (d_lock) {
                if (d_isComplete || d_outstandingServerRequestIds == null) {
                    return;
                }

                d_outstandingServerRequestIds.Remove(requestId);
            }
        }

        /// <summary>
        /// Returns 0 once completion has cleared the table.
        /// </summary>
        public int numOutstandingServerRequests() {
            lock (d_lock) {
                if (d_outstandingServerRequestIds != null) {
                    return d_outstandingServerRequestIds.Count;
                }
            }

            return 0;
        }

        /// <summary>
        /// Allocates a fresh empty table and clears the flag, so a completed handle accepts pending
        /// ids again. Error fields, payload and prolog are left as they were.
        /// </summary>
        public void reset() {
            lock (d_lock) {
                d_outstandingServerRequestIds = new Hashtable();
                d_isComplete = false;
            }
        }

        protected CorrelationID d_correlationId;
        protected ServiceImpl d_service;
        protected OperationImpl d_operation;
        protected object d_failureHandler;
        protected MessageOption[] d_authorizationOptions;
        protected MessageProlog d_prolog;
        protected ByteBuffer[] d_payload;
        protected int d_msgType;
        protected long d_serviceCode;
        protected bool d_isComplete;
        protected int d_errorCode;
        protected string d_errorMsg;
        protected string d_category;
        protected string d_subcategory;
        protected EventQueueImpl d_eventQueue;
        /// <summary>
        /// Null only between completeRequest and reset; every access goes through d_lock.
        /// </summary>
        private Hashtable d_outstandingServerRequestIds;

        /// <summary>
        /// Monitor object shared by waitCompletion, completeRequest, reset and the pending-id
        /// methods.
        /// </summary>
        private readonly object d_lock;

    }

    // OpenServiceRequestHandle
    internal sealed class OpenServiceRequestHandle : RequestHandle {
        // This is what the createService callbacks registered with the flow
        // layer must implement.
        public interface OpenServiceCompletionHandler {
            void handleOpenServiceCompletion(int errorCode, string errorMsg,
                                             string category,
                                             string subcategory,
                                             bool publishEvents);
        }

        /// <summary>
        /// Uses the two-argument base constructor, so service, options, operation and event queue
        /// start null and completion unregisters nothing. SendEvent starts true.
        /// </summary>
        public OpenServiceRequestHandle(CorrelationID correlationId,
                                        Object reqFailureHandler,
                                        string serviceName,
                                        SvcDefinitionId svcDefinitionId,
                                        OpenServiceCompletionHandler
                                            openSvcCompletionHandler)
            : base(correlationId, reqFailureHandler) {
            d_serviceName = serviceName;
            d_svcDefinitionId = svcDefinitionId;
            d_openSvcCompletionHandler = openSvcCompletionHandler;
            d_sendEvent = true;
        }

        /// <summary>
        /// Leaves the service definition id null; setSvcDefinitionId can supply it later.
        /// </summary>
        public OpenServiceRequestHandle(CorrelationID correlationId,
                                        Object reqFailureHandler,
                                        string serviceName,
                                        OpenServiceCompletionHandler
                                            openSvcCompletionHandler)
            : base(correlationId, reqFailureHandler) {
            d_serviceName = serviceName;
            d_svcDefinitionId = null;
            d_openSvcCompletionHandler = openSvcCompletionHandler;
            d_sendEvent = true;
        }

        public bool SendEvent {
            get { return d_sendEvent; }
            set { d_sendEvent = value; }
        }

        public string serviceName() {
            return d_serviceName;
        }

        public SvcDefinitionId svcDefinitionId() {
            return d_svcDefinitionId;
        }

        public OpenServiceCompletionHandler openSvcCompletionHandler() {
            return d_openSvcCompletionHandler;
        }

        public void setServiceName(string name) {
            d_serviceName = name;
        }

        public void setSvcDefinitionId(SvcDefinitionId id) {
            d_svcDefinitionId = id;
        }

        private string d_serviceName;
        private SvcDefinitionId d_svcDefinitionId;
        private OpenServiceCompletionHandler d_openSvcCompletionHandler;
        private bool d_sendEvent;
    }

    // GenerateTokenRequestHandle
    internal sealed class GenerateTokenRequestHandle : RequestHandle {
        // This is what the generateToken callbacks registered with the flow
        // layer must implement.
        public interface GenerateTokenCompletionHandler {
            void handleGenerateTokenCompletion(int errorCode,
                                               string errorMsg,
                                               string category,
                                               string subcategory,
                                               bool publishEvents);
        }

        /// <summary>
        /// Passes the event queue through to the base, so completing this handle unregisters its
        /// correlation id whenever that id is non-null.
        /// </summary>
        public GenerateTokenRequestHandle(CorrelationID correlationId,
                                          Object reqFailureHandler,
                                          string serviceName,
                                          GenerateTokenCompletionHandler
                                            generateTokenCompletionHandler,
                                          EventQueueImpl eventQueue)
            : base(correlationId, reqFailureHandler,
                   null, null, null, eventQueue) {
            d_serviceName = serviceName;
            d_generateTokenCompletionHandler = generateTokenCompletionHandler;
        }

        public string serviceName() {
            return d_serviceName;
        }

        public GenerateTokenCompletionHandler generateTokenCompletionHandler() {
            return d_generateTokenCompletionHandler;
        }

        public void setServiceName(string name) {
            d_serviceName = name;
        }

        private string d_serviceName;
        private GenerateTokenCompletionHandler
            d_generateTokenCompletionHandler;
    }

    // SubscribeRequestHandle
    internal sealed class SubscribeRequestHandle : RequestHandle {

        /// <summary>
        /// Built through the base constructor that sets no correlation id, so completion never
        /// unregisters from an event queue. The pending-subscription map and the list are kept as
        /// the given references.
        /// </summary>
        public SubscribeRequestHandle(Object requestFailureHandler,
                                      MessageOption[] authorizationOptions,
                                      Hashtable pendingSubscriptionsMap,
                                      System.Collections.Generic.IList<Subscription> subscriptionList,
                                      long timeStamp)
            : base(requestFailureHandler, authorizationOptions) {
            d_timeStamp = timeStamp;
            d_pendingSubscriptionsMap = pendingSubscriptionsMap;
            d_subscriptionList = subscriptionList;
        }

        public Hashtable pendingSubscriptionsMap() {
            return d_pendingSubscriptionsMap;
        }

        public System.Collections.Generic.IList<Subscription> subscriptionList() {
            return d_subscriptionList;
        }

        public long requestTimestamp() {
            return d_timeStamp;
        }

        long d_timeStamp;
        Hashtable d_pendingSubscriptionsMap;
        System.Collections.Generic.IList<Subscription> d_subscriptionList;
    }

    internal class ResubscribeRequestHandle : RequestHandle {
        /// <summary>
        /// Like SubscribeRequestHandle, it carries no correlation id and keeps references to the
        /// given map and resubscribe list.
        /// </summary>
        public ResubscribeRequestHandle(Object requestFailureHandler,
                                        MessageOption[] authorizationOptions,
                                        Hashtable pendingSubscriptionsMap,
                                        ArrayList resubList)
            : base(requestFailureHandler, authorizationOptions) {
            d_pendingSubscriptionsMap = pendingSubscriptionsMap;
            d_resubscribeList = resubList;
        }

        public Hashtable pendingSubscriptionsMap() {
            return d_pendingSubscriptionsMap;
        }

        public ArrayList resubscribeList() {
            return d_resubscribeList;
        }

        private Hashtable d_pendingSubscriptionsMap;
        private ArrayList d_resubscribeList;
    }

    // AuthorizationRequestHandle
    internal sealed class AuthorizationRequestHandle : RequestHandle {
        /// <summary>
        /// Passes service, operation and event queue to the base with no authorization options; the
        /// identity is stored separately.
        /// </summary>
        public AuthorizationRequestHandle(CorrelationID correlationId,
                                          Object reqFailureHandler,
                                          UserHandleImpl identity,
                                          ServiceImpl service,
                                          OperationImpl operation,
                                          EventQueueImpl eventQueue)
            : base(correlationId, reqFailureHandler, service,
                   null, operation, eventQueue) {
            d_identity = identity;
        }

        public UserHandleImpl identity() {
            return d_identity;
        }

        private UserHandleImpl d_identity;
    }
}
