/*
 * Sends user requests to the request provider and turns each reply into an event for the caller.
 * SendRequest builds the message options and registers a RequestManagerResponseHandler that
 * carries the request's correlation ID, service, operation, event queue and completion callback.
 * It then hands the request's encoding root element to the provider. Each reply comes back through
 * that handler to HandleUserResponse: failures become a RequestFailure status event, while final
 * and partial responses become response events decoded according to the payload encoding. The
 * completion callback runs on a failure, on a final response, and when sending throws a queue
 * overflow or encoding error.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using JetBrains.Annotations;
using CloseEncoder = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement.Close;

namespace Talrotrolp.Bravelor.Internal {
    internal class RequestManager : IRequestManager {
        private const string Source = "RequestManager";
        /// <summary>
        /// Used only to build the RequestFailure status events in HandleUserResponse.
        /// </summary>
        private readonly SchemaImpl adminSchema;
        /// <summary>
        /// Receives events when the caller supplied no event queue.
        /// </summary>
        private readonly IEventPublisher eventPublisher;
        private readonly Logger logger;
        private readonly IRequestProvider requestProvider;

        public RequestManager(IRequestProvider requestProvider, SchemaImpl adminSchema,
            IEventPublisher eventPublisher, LoggerCreator loggerCreator) {
            this.requestProvider = requestProvider;
            this.adminSchema = adminSchema;
            this.eventPublisher = eventPublisher;

            logger = loggerCreator.Create(Source);
        }

        /// <summary>
        /// The request is sent as a MessageType.REQUEST with REGISTER_REQUEST and FailoverRequest.
        /// The reply context is bound into a new handler per call, so concurrent requests each keep
        /// their own correlation ID and callback.
        /// </summary>
        public void SendRequest(RequestImpl request, AbstractIdentity identity, IEventQueueImpl eventQueue,
            CorrelationID correlationId,
            string userOptions, RequestCompletionCallback completionCb) {

            OperationImpl operation = request.OperationImpl;

            logger.Verbose("Received: {0} for: {1}", operation.Name, request.Service.Name);
            // Logs the whole request through RequestImpl.ToString, which prints only the request
            // root.
            logger.Info(" <-- CID: {{{0}}} {1}", correlationId, request);

            ServiceImpl service = (ServiceImpl)request.Service;

            // User options are parsed first, and the operation's options are appended after them.
            List<MessageOption> options = OptionsHelper.getOptions(userOptions);
            int requestTimeout = operation.Timeout();
            // A timeout of 0 adds no option. For example, an operation whose Timeout() is 30 gets
            // MessageOptionTimeout(30) appended after the user options.
            if (requestTimeout != 0) {
                options.Add(new MessageOptionTimeout(requestTimeout));
            }

            MessageOptionServiceMetadata metadataOption = operation.ServiceMetadata;
            if (metadataOption != null) {
                options.Add(metadataOption);
            }

            try {
                // Passes EncodingRootElement, so a selection-based request is encoded with its
                // enclosing choice. The GUID may be null for requests created without one.
                requestProvider.SendRequest(
                    new RequestManagerResponseHandler(this, correlationId, service, identity, operation, eventQueue,
                        completionCb),
                    identity, request.EncodingRootElement, correlationId, service, operation, MessageType.REQUEST,
                    operation.ServiceId(), null, null, options,
                    RequestRegistrationOptions.REGISTER_REQUEST, RequestFailoverOptions.FailoverRequest,
                    request.RequestGuid);
            } catch (QueueOverflowException e) {
                // Completion is reported before the overflow is rethrown as
                // RequestQueueOverflowException, so the callback still sees this correlation ID
                // even though the request never reached the provider.
                completionCb.onCompletion(correlationId);
                throw new RequestQueueOverflowException(e.Message);
            } catch (EncodingErrorException) {
                // An encoding error is reported to the callback in the same way, then rethrown
                // unchanged.
                completionCb.onCompletion(correlationId);
                throw;
            }
        }

        [SuppressMessage("ReSharper", "NegativeEqualityExpression")]
        private ErrorInfo ExtractErrorCommErrorInfo(MessageProlog prolog, ErrorInfo errorInfo) {
            if (prolog.ServiceCode != 9u) {
                return errorInfo;
            }

            RawOption ackData = prolog.FindRawOption(2049);
            if (ackData == null) {
                return errorInfo;
            }

            try {
                var miscValue = new MessageOptionMiscValue(ackData);
                // Any other misc value leaves the error exactly as the caller built it.
                if (miscValue.miscValue() != -2199) {
                    return errorInfo;
                }

                // Once the three checks match, the error is marked TIMEOUT before the optional
                // decode. If that decode fails, the caller still gets this TIMEOUT form.
                errorInfo.setCategory("TIMEOUT");
                errorInfo.setMessage("Request timed out at backend");

                // If option 4108 is present, its bytes are decoded into a fresh ErrorInfo that
                // replaces the TIMEOUT values entirely.
                RawOption origData = prolog.FindRawOption(4108);
                if (origData != null) {
                    ByteBuffer errorInfoBuffer = ByteBuffer.Wrap(origData.data());
                    var codec = new EncodableCodec();
                    return codec.DecodeResponse<ErrorInfo>(errorInfoBuffer);
                }
            } catch (EncodingErrorException e) {
                // Decode failures are only logged at verbose level; control falls through to
                // return the TIMEOUT-marked error.
                logger.Verbose("Encoding error", e);
            } catch (IOException e) {
                logger.Verbose("Could not decode option:", e);
            }

            return errorInfo;
        }

        [SuppressMessage("ReSharper", "ReplaceWithStringIsNullOrEmpty")]
        private void HandleUserResponse(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload,
            CorrelationID correlationId, [CanBeNull] RequestGuid guid, ServiceImpl service,
            AbstractIdentity identity, OperationImpl operation,
            IEventQueueImpl eventQueue, RequestCompletionCallback completionCb) {

            logger.Info(" --> Response");

            var errorInfo = new ErrorInfo();
            errorInfo.setSource(Source);
            errorInfo.setCode(-1);
            errorInfo.setMessage("Unknown request error");
            errorInfo.setCategory("UNCLASSIFIED");

            switch (result) {
                case PlatformProxy.RequestResult.IO_ERROR:
                    errorInfo.setMessage("Request failed on lost connection");
                    errorInfo.setCategory("IO_ERROR");
                    break;
                case PlatformProxy.RequestResult.ERROR_COMM:
                    // ERROR_COMM may become TIMEOUT or a decoded backend error, or it may keep the
                    // defaults set above.
                    errorInfo = ExtractErrorCommErrorInfo(prolog, errorInfo);
                    break;
                case PlatformProxy.RequestResult.AUTH_FAILURE:
                    errorInfo.setMessage("Request cancelled due to authorization failure");
                    errorInfo.setCategory("CANCELLED");
                    break;
                // Both response kinds clear the error, so execution falls through to the
                // response-event path below.
                case PlatformProxy.RequestResult.FINAL_RESPONSE:
                case PlatformProxy.RequestResult.PARTIAL_RESPONSE:
                    // Not an error, do nothing
                    errorInfo = null;
                    break;
            }

            EventImpl eventObj = null;
            // Failure path. The error is logged, published as a RequestFailure status event
            // carrying this single correlation ID and GUID, and then the request is completed.
            if (errorInfo != null) {
                logger.Warning(
                    "Request failed. Service: {0}, Operation: {1}, CorrelationId: {2}, RequestId: {3}, ErrorInfo: {4}",
                    service.Name, operation.Name, correlationId, guid, errorInfo);
                // The GUID list holds one entry even when the GUID is null.
                eventObj = AdminEventsUtil.CreateRequestStatusEvent(adminSchema, Names.RequestFailure,
                    Event.EventType.REQUEST_STATUS,
                    errorInfo.source(),
                    errorInfo.code(),
                    errorInfo.category(),
                    errorInfo.message(),
                    errorInfo.subcategory(),
                    new List<CorrelationID> { correlationId },
                    new List<RequestGuid> { guid });
                if (eventObj == null) {
                    logger.Verbose("Failed to create service open failure event");
                } else {
                    ProcessEvent(eventObj, eventQueue);
                }

                // Returning here means a failed request never produces a response event.
                completionCb.onCompletion(correlationId);
                return;
            }

            // PARTIAL_RESPONSE maps to a PARTIAL_RESPONSE event and leaves the request open; only
            // FINAL_RESPONSE completes it below.
            bool gotFinalResponse = result == PlatformProxy.RequestResult.FINAL_RESPONSE;
            Event.EventType eventType = gotFinalResponse ? Event.EventType.RESPONSE : Event.EventType.PARTIAL_RESPONSE;

            // BER payloads are decoded with the operation's schema. Self-describing payloads are
            // decoded without an operation.
            switch (prolog.PayloadEncoding) {
                case Encoding.BER:
                    eventObj = EventFactory.createBerResponseEvent(eventType, correlationId, service,
                        payload, operation, guid);
                    break;
                case Encoding.API_SELF_DESCRIBING:
                    eventObj = EventFactory.createAdhocResponseEvent(eventType, correlationId, service,
                        payload, guid);
                    break;
                // With an unknown encoding, no event is produced, but a final response still
                // completes the request.
                default:
                    logger.Warning("Received response for: {0} with unknown encoding: {1}",
                        correlationId, prolog.PayloadEncoding);
                    break;
            }

            // Completion runs before the final response event is queued or published.
            if (gotFinalResponse) {
                completionCb.onCompletion(correlationId);
            }

            if (eventObj != null) {
                ProcessEvent(eventObj, eventQueue);
            }
        }

        /// <summary>
        /// Routes an event to the caller's queue when one was given, and otherwise to the
        /// session-level publisher.
        /// </summary>
        private void ProcessEvent(EventImpl eventObj, IEventQueueImpl eventQueue) {
            logger.Debug("Publishing message {0}", eventObj);

            // if eventQueue is null the handler will invoke to the session's default event publisher
            if (eventQueue != null) {
                eventQueue.PutEvent(eventObj);
            } else {
                eventPublisher.PublishEvent(eventObj);
            }
        }

        /// <summary>
        /// Binds the per-request context so that the provider's callback, which supplies only the
        /// result, prolog, payload and GUID, can be routed back to HandleUserResponse.
        /// </summary>
        private class RequestManagerResponseHandler : IResponseHandler {
            private readonly RequestManager instance;
            private readonly CorrelationID correlationId;
            private readonly ServiceImpl service;
            private readonly AbstractIdentity identity;
            private readonly OperationImpl operation;
            private readonly IEventQueueImpl eventQueue;
            private readonly RequestCompletionCallback completionCb;

            public RequestManagerResponseHandler(RequestManager instance, CorrelationID correlationId,
                ServiceImpl service,
                AbstractIdentity identity, OperationImpl operation, IEventQueueImpl eventQueue,
                RequestCompletionCallback completionCb) {
                this.instance = instance;
                this.correlationId = correlationId;
                this.service = service;
                this.identity = identity;
                this.operation = operation;
                this.eventQueue = eventQueue;
                this.completionCb = completionCb;
            }

            [SuppressMessage("ReSharper", "Equals")]
            public void OnResponse(PlatformProxy.RequestResult result, MessageProlog prolog,
                ByteBuffer payload, [CanBeNull] RequestGuid guid) {
                instance.HandleUserResponse(result, prolog, payload, correlationId, guid, service, identity, operation,
                    eventQueue, completionCb);
            }
        }
    }
}
