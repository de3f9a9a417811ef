/*
 * Sends user requests through a request provider and turns the provider's later responses into
 * events. sendRequest builds message options from the user option string and the operation's
 * timeout, then wraps the per-request context in a RequestManagerResponseHandler and passes
 * everything to the provider. When the provider calls the handler's onResponse, handleUserResponse
 * turns a failure into a RequestFailure admin status event and a success into a partial or final
 * response event, chosen by payload encoding. processEvent logs each event through the service's
 * secure logger and delivers it to the caller's queue or to the shared publisher. The completion
 * callback runs when sending throws, when the request fails, or when the final response arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.exception;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
    class RequestManager
    {
        /// <summary>
        /// Source name written into the request-failure status events built in handleUserResponse.
        /// </summary>
        readonly String              s_source         = "RequestManager";
        /// <summary>
        /// Message type name given to the admin status event created when a request fails.
        /// </summary>
        readonly Name                REQUEST_FAILURE = Name.GetName("RequestFailure");

        // private daata members
        private Logger d_logger;

        /// <summary>
        /// Carries outgoing requests and later calls back the response handler created for each
        /// one.
        /// </summary>
        private RequestProvider d_requestProvider;
        /// <summary>
        /// Schema used to build the admin status event for a failed request.
        /// </summary>
        private SchemaImpl d_adminSchema;
        /// <summary>
        /// Destination for events whose request was sent without its own event queue.
        /// </summary>
        private EventPublisher d_eventPublisher;

        public RequestManager(RequestProvider requestProvider, SchemaImpl adminSchema,
                              EventPublisher eventPublisher, int sessionId) 
        {
            d_requestProvider = requestProvider;
            d_adminSchema = adminSchema;
            d_eventPublisher = eventPublisher;
            // The session id in the logger name keeps each session's request logging separate.
            d_logger = Logger.getLogger("bravelor.Session.RequestManager." + sessionId);
        }

        /// <summary>
        /// eventQueue may be null, in which case response events go to the shared publisher;
        /// completionCb runs here only if sending throws.
        /// </summary>
        public void sendRequest(RequestImpl request, UserHandleImpl identity, IEventQueue eventQueue,
                       CorrelationID correlationId, String userOptions, RequestCompletionCallback completionCb)
        {
            OperationImpl operation = request.operationImpl();

            // Level checks skip building log strings that would be discarded.
            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                d_logger.verbose("Received: " + operation.Name + " for: " + request.service().Name);
            }

            if (Logger.isLoggable(TraceLevel.Info))
            {
                d_logger.log(TraceLevel.Info, " <-- " + request);
            }

            ServiceImpl service = (ServiceImpl)request.service();

            // A timeout option is appended only when the operation's timeout is nonzero, so zero
            // adds no timeout option.
            List<MessageOption> messageOptions = OptionsHelper.getOptions(userOptions);
            int timeout = operation.timeout();
            if (timeout != 0)
            {
                messageOptions.Add(new MessageOptionTimeout(timeout));
            }
            try
            {
                // The handler captures the correlation ID, service, identity, operation, queue and
                // callback, so the response, which arrives later on the provider's side, can be
                // turned into events without any lookup.
                d_requestProvider.sendRequest(
                    new RequestManagerResponseHandler(this, correlationId, service, identity, operation, 
                                                              eventQueue, completionCb),
                    identity,
                    request.encodingRootElement(),
                    correlationId,
                    service,
                    operation,
                    1214,
                    operation.serviceId(),
                    null,
                    null,
                    messageOptions,
                    true,
                    true,
                    0);
            }
            catch (QueueOverflowException e)
            {
                // The callback runs before rethrowing, so the caller's completion handling still
                // happens even though this request ends with an exception.
                completionCb.onCompletion(correlationId);
                // The overflow is rethrown as RequestQueueOverflowException, keeping only the
                // original message.
                throw new RequestQueueOverflowException(e.Message);
            }
            catch (EncodingErrorException e)
            {
                completionCb.onCompletion(correlationId);
                throw e;
            }
        }


        /// <summary>
        /// Holds one request's context and passes it with each provider response back to the owning
        /// RequestManager.
        /// </summary>
        private class RequestManagerResponseHandler : RequestProvider.ResponseHandler 
        {
            private RequestManager d_instance;
            private CorrelationID d_correlationId;
            private ServiceImpl d_service;
            private UserHandleImpl d_identity;
            private OperationImpl d_operation;
            private IEventQueue d_eventQueue;
            private RequestCompletionCallback d_completionCb;
            
            public RequestManagerResponseHandler(RequestManager instance, 
                                                       CorrelationID correlationId, ServiceImpl service,
                                                       UserHandleImpl identity, OperationImpl operation,
                                                       IEventQueue eventQueue, RequestCompletionCallback completionCb)
            {
                d_instance      = instance;
                d_correlationId = correlationId;
                d_service       = service;
                d_identity      = identity;
                d_operation     = operation;
                d_eventQueue    = eventQueue;
                d_completionCb  = completionCb;
            }

            public void onResponse(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload)
            {
                d_instance.handleUserResponse(result, prolog, payload, d_correlationId, d_service, d_identity,
                    d_operation, d_eventQueue, d_completionCb);
            }
        }

        private void handleUserResponse(PlatformProxy.RequestResult result, MessageProlog prolog,
                ByteBuffer payload, CorrelationID correlationId,
                ServiceImpl service, UserHandleImpl identity,
                OperationImpl operation, IEventQueue eventQueue,
                RequestCompletionCallback completionCb) 
        {
            // Stays null when the payload encoding is not recognised, and then no event is
            // delivered.
            impl.intf.EventImpl eventObj= null;

            if (Logger.isLoggable(TraceLevel.Info)) {
                d_logger.log(TraceLevel.Info, " --> Response");
            }

            if (result == PlatformProxy.RequestResult.FAILED) 
            {
                // These defaults are reported unless option 2049 decodes with the specific value
                // checked below.
                String description  = "Unknown request error";
                String category     = "UNCLASSIFIED";

                // When the option is present, its misc value of -2199 turns the report into a
                // TIMEOUT category; if decoding throws IOException the defaults are kept and only
                // a verbose message is logged.
                RawOption rawOption = prolog.findOption(2049);
                if (rawOption != null)
                {
                    try 
                    {
                        MessageOptionMiscValue options = new MessageOptionMiscValue(rawOption);
                        if (options.miscValue() == -2199) 
                        {
                            description = "Request timed out at backend";
                            category    = "TIMEOUT";
                        } 
                    } 
                    catch (IOException)
                    {
                        d_logger.verbose("Could not decode option");
                    }
                }
                
                d_logger.warning(String.Format("Request failed. Service: {0} Operation: {1}  Category: {2} Description: {3}", 
                    service.Name, operation.Name, category, description));
                
                // Builds the failure event from the admin schema, carrying the chosen category,
                // description and the request's correlation ID.
                eventObj= AdminEventsUtil.createRequestStatusEvent(d_adminSchema,
                                                                REQUEST_FAILURE,
                                                                s_source,
                                                                -1,
                                                                category,
                                                                description,
                                                                (String)null,
                                                                correlationId,
                                                                (String)null);
                // A null event means nothing is delivered, but the completion callback below still
                // runs.
                if (eventObj == null) {
                    d_logger.verbose("Failed to create service open failure event");
                }
                else {
                    processEvent(eventObj, service, eventQueue);
                }
                // A failed request is finished, so completion runs and the response-decoding path
                // is skipped.
                completionCb.onCompletion(correlationId);
                return;
            }

            // Every non-failed result other than FINAL_RESPONSE is treated as a partial response.
            bool isFinalResponse = (result == PlatformProxy.RequestResult.FINAL_RESPONSE);
            Event.EventType  eventType  = (Event.EventType)(isFinalResponse ? 
                        Event.EventType.RESPONSE 
                      : Event.EventType.PARTIAL_RESPONSE);

            // The prolog's encoding picks the event factory; only the BER path also receives the
            // operation.
            switch (prolog.payloadEncoding()) 
            {
                case Encoding.API_SELF_DESCRIBING: 
                {
                    eventObj= EventFactory.createAdhocResponseEvent(eventType,
                                                                                     correlationId,
                                                                                     service,
                                                                                     payload);
                } break;
                case Encoding.BER: 
                {
                    eventObj= EventFactory.createBerResponseEvent(eventType,
                                                                              correlationId,
                                                                              service,
                                                                              payload,
                                                                              operation);
                } break;
                // An unknown encoding is only logged; if the result was final, completion still
                // runs below.
                default:
                {
                    d_logger.warning(String.Format("Received response for: {0} with unknown encoding: {1}", 
                        correlationId, prolog.payloadEncoding()));
                } break;
            }

            if (eventObj != null) {
                processEvent(eventObj, service, eventQueue);
            }
            // Partial responses leave the request open; only the final one completes it.
            if (isFinalResponse) {
                completionCb.onCompletion(correlationId);
            }
            return;
        }

        private void processEvent(impl.intf.EventImpl eventObj,
                        ServiceImpl service,
                        IEventQueue eventQueue) 
        {
            // With no service the helper receives a null secure logger.
            SecureLogger secureLogger = (service == null) ? null : service.secureLogger();
            SecureLoggingHelper.logEvent(secureLogger, eventObj);
            
            // A per-request queue takes precedence; otherwise the event goes to the shared
            // publisher.
            if (eventQueue != null) {
                eventQueue.PutEvent(eventObj);
            }
            else {
                d_eventPublisher.publishEvent(eventObj);
            }
        }
    }
}
