/*
 * Registers a service with the service manager over the platform connection in up to four parts,
 * chained one after another: subscription, subscriber resolution, publisher resolution and request
 * operations. RegisterService starts at the first part set in the options bitmask, and each
 * response handler either reports failure or reports PARTIAL_SUCCESS and sends the next part
 * through SendNextRegistrationPart. When a later part fails, the parts already registered are
 * rolled back with a DeregisterService request. Every outgoing message is BER-encoded by
 * PreparePayload, framed by PrepareProlog and passed to the PlatformProxy, either as a one-way
 * message or as a request whose response comes back through a callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Api;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation
{
    /// <summary>
    /// Version 3 of the service manager exchange; its only state is the proxy and logger set in the
    /// constructor, so every registration's progress travels in the closures and arguments of its
    /// callbacks.
    /// </summary>
    class ServiceManagerCommV3 : ServiceManagerComm
    {
        /// <summary>
        /// Used both as the logger name and as the source of locally built DetailedResult errors,
        /// so failures raised here can be told apart from server-side ones.
        /// </summary>
        const string Source = nameof(ServiceManagerCommV3);

        /// <summary>
        /// Bit flags for the registration parts carried in PartsToRegister; they are combined with
        /// | and removed with &amp; ~, so each must stay a distinct power of two.
        /// </summary>
        private const int SubscriptionPart = 2;
        private const int RequestsPart = 4;
        private const int SubscriberResolutionPart = 8;
        private const int PublisherResolutionPart = 16;

        /// <summary>
        /// Local error codes placed in DetailedResult when a failure is found on this side (send,
        /// response type, decoding) rather than reported by the server.
        /// </summary>
        private const int ErrorFailedToSend = 1;
        private const int ErrorRequestFailed = 2;
        private const int ErrorInvalidResponseType = 3;
        private const int ErrorDecodingFailed = 4;

        /// <summary>
        /// A server result code whose integer value equals this is a success; any other value is a
        /// failure.
        /// </summary>
        private const int ResultCodeSuccess = 0;

        private readonly PlatformProxy platformProxy;
        private readonly Logger logger;

        /// <summary>
        /// The logger is created from the creator at construction and reused for every message, so
        /// log lines all carry the Source name.
        /// </summary>
        public ServiceManagerCommV3(PlatformProxy platformProxy, LoggerCreator loggerCreator)
        {
            logger = loggerCreator.Create(Source);
            this.platformProxy = platformProxy;
        }

        /// <summary>
        /// Sends one RegisterResolveService request for a single resolution service id; used for
        /// both subscriber and publisher resolution, and the outcome is reported to callback with a
        /// registering-parts value of 0.
        /// </summary>
        public int RegisterResolveService(uint resolutionServiceId, ServiceImpl service, AbstractIdentity identity, ServiceManagerCommCallback callback, ConnectionContext connectionContext)
        {
            logger.Verbose("In {0}", nameof(RegisterResolveService));
            // The uint id is cast to int for the message field, so ids above int.MaxValue become
            // negative values on the wire.
            var message = new RegisterResolveServiceRequest
            {
                ServiceCode = (int)resolutionServiceId,
                ServiceName = service.Name
            };
            // Adapts the proxy's response callback to the handler; it returns true, as the other
            // registration callbacks do, while the deregistration callback returns false.
            bool Callback(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload, RequestId requestId, RequestGuid guid)
            {
                HandleRegisterResolveServiceResponse(result, prolog, payload, guid, connectionContext, callback);
                return true;
            }
            // The prolog service code is 0 here; the resolution id travels only inside the message
            // body.
            return SendRequest(identity, message, MessageType.REGISTER_RESOLVE_SERVICE_REQUEST, 0, Callback, connectionContext);
        }

        /// <summary>
        /// Registers every code in serviceCodes in one request; the response handler matches result
        /// entries back to these codes by position, so the list order must not change while the
        /// request is in flight.
        /// </summary>
        public int RegisterRequestService(IList<uint> serviceCodes, ServiceImpl service, AbstractIdentity identity, ServiceManagerCommCallback callback, ConnectionContext ctx, ServiceRegistrationOptionsImpl registrationOptions)
        {
            var registerRequestServiceRequest = new RegisterRequestServiceRequest
            {
                priority = registrationOptions.OperationsPriority,
                ServiceName = service.Name
            };

            // One entry per code, in list order; an empty list still sends a request with no
            // entries.
            foreach (var serviceCode in serviceCodes)
            {
                var entry = new RegisterRequestServiceRequestEntry();
                entry.setServiceCode(serviceCode);
                registerRequestServiceRequest.list.Add(entry);
            }

            return SendRequest(identity, registerRequestServiceRequest, MessageType.REGISTER_REQUEST_SERVICE_REQUEST, 0, RequestResultCallback, ctx);

            // A local function declared after the return; C# allows it, and it captures
            // serviceCodes, service and identity so the handler can roll back and record the
            // provider identity.
            bool RequestResultCallback(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload, RequestId requestId, RequestGuid guid)
            {
                HandleRegisterRequestServiceCb(result, prolog, payload, guid, ctx, service, serviceCodes, identity,callback);
                return true;
            }
        }

        /// <summary>
        /// Starts the registration chain at the first requested part, checked in the order
        /// subscription, subscriber resolution, publisher resolution, requests; later parts are
        /// sent from the response handlers. Example: PartsToRegister 14 (2|8|4) sends the
        /// subscription request first, then subscriber resolution, then requests. Returns -1 when
        /// no known bit is set and nothing is sent.
        /// </summary>
        public int RegisterService(ServiceImpl service, AbstractIdentity identity, ServiceRegistrationOptionsImpl registrationOptionsImpl, ServiceManagerCommCallback callback, ConnectionContext connectionContext)
        {
            var remainingParts = registrationOptionsImpl.PartsToRegister;

            if ((remainingParts & SubscriptionPart) != 0)
            {
                // Only the subscription step needs an extra adapter: RegisterSubscriptionServiceCb
                // decides whether to continue the chain, while the other starters already route to
                // handlers that do.
                return RegisterSubscriptionService(service, identity, registrationOptionsImpl,
                    (commResult, result, registeringParts, guid) => RegisterSubscriptionServiceCb(commResult, result, service, identity,
                        registrationOptionsImpl, callback, connectionContext, guid), connectionContext);
            }

            if ((remainingParts & SubscriberResolutionPart) != 0)
            {
                return ToRegisterSubscriberResolutionService(service, identity, registrationOptionsImpl, callback, connectionContext);
            }

            if ((remainingParts & PublisherResolutionPart) != 0)
            {
                return ToRegisterPublisherResolutionService(service, identity, registrationOptionsImpl, callback, connectionContext);
            }

            if ((remainingParts & RequestsPart) != 0)
            {
                return ToRegisterRequestService(service, identity, registrationOptionsImpl, callback, connectionContext);
            }
             
            return -1;
        }

        /// <summary>
        /// Builds the set of service codes for the given parts and sends one deregistration
        /// request; a null service does nothing.
        /// </summary>
        public void DeregisterService(ServiceImpl service, AbstractIdentity identity, int registrationParts, ConnectionContext connectionContext)
        {
            if (service == null) return;

            // Used as a set: only Keys are read, so a code reached through several parts (for
            // example equal subscriber and publisher resolution ids, or two operations sharing a
            // code) is deregistered only once.
            Dictionary<uint, int> serviceCodes = new Dictionary<uint, int>();
            if ((registrationParts & SubscriptionPart) != 0)
            {
                serviceCodes[service.GetServiceId()] = 0;
            }
            if ((registrationParts & RequestsPart) != 0)
            {
                int operationsCount = service.NumOperations;
                for (int i = 0; i < operationsCount; i++)
                {
                    // Each operation's code comes from casting the operation to OperationImpl,
                    // which throws InvalidCastException for any other operation type.
                    serviceCodes[((OperationImpl)service.GetOperation(i)).ServiceId()] = 0;
                }
            }

            if ((registrationParts & SubscriberResolutionPart) != 0)
            {
                // A resolution part whose id is unset adds nothing instead of failing, unlike the
                // registration path, which reads .Value directly.
                if (service.SubscriberResolutionServiceId.HasValue)
                {
                    serviceCodes[service.SubscriberResolutionServiceId.Value] = 0;
                }
            }

            if ((registrationParts & PublisherResolutionPart) != 0)
            {
                if (service.PublisherResolutionServiceId.HasValue)
                {
                    serviceCodes[service.PublisherResolutionServiceId.Value] = 0;
                }
            }

            // An empty set ends in the private overload without sending any message.
            DeregisterService(serviceCodes.Keys, identity, connectionContext);
        }

        /// <summary>
        /// Sends a one-way status update for one service code: active sub-service codes become good
        /// ranges with priority and inactive ones become bad ranges, all in a single entry.
        /// </summary>
        public void sendSubServiceCodeStatus(uint serviceCode, SubServiceCodeUpdate sscUpdate, ConnectionContext ctx)
        {
            // create message
            SubServiceCodeStatus subServiceCodeStatusMessage = new SubServiceCodeStatus();
            SubServiceCodeStatusEntry entry = new SubServiceCodeStatusEntry();
            entry.setServiceCode(serviceCode);
            // Either list may be null; that side is then left empty rather than treated as an
            // error.
            if (sscUpdate.GetActiveCodes() != null)
            {
                foreach (var ssc in sscUpdate.GetActiveCodes())
                {
                    entry.goodRanges().Add(ssc.AsSubServiceCodeRangePriority());
                }
            }
            if (sscUpdate.GetInactiveCodes() != null)
            {
                foreach (var ssc in sscUpdate.GetInactiveCodes())
                {
                    entry.badRanges().Add(ssc.AsSubServiceCodeRange());
                }
            }
            subServiceCodeStatusMessage.list().Add(entry);
            // The level check avoids building the plain-text encoding of the message when verbose
            // logging is off.
            if (Logger.IsLoggable(TraceLevel.Verbose))
            {
                logger.Verbose($"{ctx} <-- SubServiceCodeStatus = " + PlainTextEncoderUtil.encodeToString(subServiceCodeStatusMessage));
            }
            // Sent without a request id or callback, so no response is awaited and no result is
            // reported.
            this.SendMessage(subServiceCodeStatusMessage, MessageType.SUB_SERVICE_CODE_STATUS, 0, ctx);
        }

        /// <summary>
        /// Builds the header for a payload of payloadSize bytes, marks the body as BER and appends
        /// each non-null option from SessionUtil.AGENT_INFO_OPTION; a null option list adds
        /// nothing.
        /// </summary>
        private static MessageProlog PrepareProlog(MessageType msgType, uint serviceCode, long payloadSize)
        {
            var options = SessionUtil.AGENT_INFO_OPTION;
            var prolog = new MessageProlog(1, 5, msgType, serviceCode)
            {
                PayloadNumBytes = payloadSize,
                PayloadEncoding = Encoding.BER
            };

            if (options != null)
            {
                foreach (var option in options)
                {
                    if (option != null)
                    {
                        prolog.AppendOption(option);
                    }
                }
            }

            return prolog;
        }

        /// <summary>
        /// Encodes request into a growable stream and returns its buffers, with the byte count
        /// written to payloadSize.
        /// </summary>
        private ByteBuffer[] PreparePayload(out int payloadSize, IEncodable request, MessageType msgType, uint serviceCode)
        {
            var payloadBuffer = new ByteBufferOutputStream();
            try
            {
                BerEncoderUtil.Encode(payloadBuffer, request);
            }
            catch (Exception e)
            {
                // Logs and rethrows unchanged; both callers then log again and wrap the exception
                // in an IOException.
                logger.Error("Error encoding request {0} [msgType: {1} serviceCode: {2}]", request, msgType, serviceCode, e);
                throw;
            }

            // Size is read before Reset because Reset hands over the buffers, after which the
            // stream's size is not used.
            payloadSize = payloadBuffer.Size;
            return payloadBuffer.Reset();
        }

        /// <summary>
        /// One-way send: encode, frame and pass to the proxy with no response handling.
        /// </summary>
        private int SendMessage(IEncodable request, MessageType msgType, uint serviceCode, ConnectionContext connectionContext)
        {
            if (Logger.IsLoggable(TraceLevel.Info))
            {
                logger.Info($"{connectionContext} <-- {request.GetType().Name} = " + PlainTextEncoderUtil.encodeToString(request));
            }

            ByteBuffer[] payloadBuffer;
            int payloadSize;
            try
            {
                payloadBuffer = PreparePayload(out payloadSize, request, msgType, serviceCode);
            }
            catch (Exception e)
            {
                var msg = $"Error encoding Message {request} " + $"[msgType: {msgType} serviceCode: {serviceCode}]";
                logger.Error(msg, e);
                // Encoding errors reach the caller as IOException with the original as inner
                // exception.
                throw new IOException(msg, e);
            }

            var prolog = PrepareProlog(msgType, serviceCode, payloadSize);
            try
            {
                // An IoErrorException from the proxy is caught and dropped, so the method returns
                // 0 whether or not the send went through.
                platformProxy.SendMessage(prolog, payloadBuffer, connectionContext);
            }
            catch (IoErrorException)
            {
            }
            return 0;
        }

        /// <summary>
        /// Request path: like SendMessage, but with a fresh request id from the proxy and a
        /// callback that receives the outcome, including a non-SUCCESS RequestResult when no valid
        /// response arrives.
        /// </summary>
        private int SendRequest(AbstractIdentity identity, IEncodable request, MessageType msgType, uint serviceCode, PlatformProxy.ResponseCallback callback, ConnectionContext connectionContext)
        {
            if (Logger.IsLoggable(TraceLevel.Info))
            {
                logger.Info($"{connectionContext} <-- {request.GetType().Name} = " + PlainTextEncoderUtil.encodeToString(request));
            }

            ByteBuffer[] payloadBuffer;
            int payloadSize;
            try
            {
                payloadBuffer = PreparePayload(out payloadSize, request, msgType, serviceCode);
            }
            catch (Exception e)
            {
                var msg = $"Error encoding request {request} " + $"[msgType: {msgType} serviceCode: {serviceCode}]";
                logger.Error(msg, e);
                throw new IOException(msg, e);
            }

            var prolog = PrepareProlog(msgType, serviceCode, payloadSize);

            var requestId = platformProxy.GenerateRequestId();
            try
            {
                // Sent with REGISTER_REQUEST registration options; an IoErrorException here is
                // swallowed just as in SendMessage, so the return value is 0 either way.
                platformProxy.SendForceRequest(requestId, prolog, payloadBuffer, identity, callback, RequestRegistrationOptions.REGISTER_REQUEST, connectionContext);
            }
            catch (IoErrorException)
            {
            }
            return 0;
        }

        /// <summary>
        /// Sends the subscription part; the prolog carries the service's own id, and sub-service
        /// code ranges are attached only when the options hold active ranges.
        /// </summary>
        private int RegisterSubscriptionService(ServiceImpl service, AbstractIdentity identity, ServiceRegistrationOptionsImpl registrationOptions, ServiceManagerCommCallback callback, ConnectionContext connectionContext)
        {
            logger.Verbose("In {0}", nameof(RegisterSubscriptionService));

            RegisterSubscriptionServiceRequest message = new RegisterSubscriptionServiceRequest();
            message.setServiceName(service.Name);
            message.setServiceCode(service.GetServiceId());
            message.setPriority(registrationOptions.PublishingPriority);
            message.setGroup(registrationOptions.GroupId);
            if (registrationOptions.HasActiveSubServiceCodeRanges())
            {
                var scrList = new SubServiceCodeRegistrationEntry();

                // Active ranges are converted to the priority form and sent as good ranges; no bad
                // ranges are sent at registration.
                var subServiceCodes = new List<SubServiceCodeRangePriority>();
                foreach (var ssc in registrationOptions.ActiveSubServiceCodeRanges())
                {
                    subServiceCodes.Add(ssc.AsSubServiceCodeRangePriority());
                }
                scrList.setGoodRanges(subServiceCodes);
                message.setSubServiceCodes(scrList);
            }

            // Captures service and callback so the handler can log the service name and report
            // with SubscriptionPart.
            bool Callback(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload, RequestId requestId, RequestGuid guid)
            {
                HandleRegisterSubscriptionResponseCb(result, prolog, payload, guid, connectionContext, service, callback);
                return true;
            }

            return SendRequest(identity, message, MessageType.REGISTER_SUBSCRIPTION_SERVICE_REQUEST, service.GetServiceId(), Callback, connectionContext);
        }

        /// <summary>
        /// Checks in three stages, transport result, response type, then decoding; each of the
        /// first two reports its own error and returns, and each reaches resultCallback at most
        /// once with SubscriptionPart.
        /// </summary>
        private void HandleRegisterSubscriptionResponseCb(PlatformProxy.RequestResult requestResult, MessageProlog prolog, ByteBuffer payload, [CanBeNull] RequestGuid guid, ConnectionContext ctx, ServiceImpl service, ServiceManagerCommCallback resultCallback)
        {
            logger.Verbose("In {0} with requestId {1}.", nameof(HandleRegisterSubscriptionResponseCb), guid);

            if (requestResult != PlatformProxy.RequestResult.SUCCESS)
            {
                logger.Info("RegisterPreSubscriptionServiceRequest failed ({0}) with requestId {1}.", requestResult, guid);
                resultCallback?.Invoke(ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND, new DetailedResult(ErrorFailedToSend, "Failed to send RegisterServiceRequest", Source), SubscriptionPart, guid);
                return;
            }

            if (prolog.MessageType != MessageType.REGISTER_SUBSCRIPTION_SERVICE_RESPONSE)
            {
                logger.Warning("Invalid response type for RegisterSubscriptionServiceRequest with requestId {0}.", guid);
                resultCallback?.Invoke(ServiceManagerComm_Type.ResultTypes.INVALID_RESPONSE_TYPE, new
                    DetailedResult(ErrorInvalidResponseType, "Invalid response type for RegisterSubscriptionServiceRequest", Source), SubscriptionPart, guid);
                return;
            }

            // Assumes success until decoding or the server's result code says otherwise.
            var result = DetailedResult.SUCCESS;
            var commResult = ServiceManagerComm_Type.ResultTypes.SUCCESS;

            RegisterSubscriptionServiceResponse response = null;
            try
            {
                var payloadBuffer = new ByteBufferInputStream(payload);
                response = new RegisterSubscriptionServiceResponse();
                BerDecoderUtil.Decode(payloadBuffer, response);
                if (Logger.IsLoggable(TraceLevel.Info))
                {
                    logger.Info($"{ctx} --> RegisterSubscriptionServiceResponse with requestId {guid} " + PlainTextEncoderUtil.encodeToString(response));
                }
            }
            catch (IOException e)
            {
                // On a decode failure response is nulled, so the result-code check below is
                // skipped and DECODING_FAILED is reported.
                logger.Warning("RegisterSubscriptionServiceResponse decoding failed", e);
                response = null;
                result = new DetailedResult(ErrorDecodingFailed, "RegisterSubscriptionServiceResponse decoding failed", Source);
                commResult = ServiceManagerComm_Type.ResultTypes.DECODING_FAILED;
            }

            if (response != null)
            {
                var resultCode = response.resultCode();

                // Any non-zero server result becomes REQUEST_FAILED, with the server's result code
                // wrapped in the DetailedResult.
                if (resultCode.result().toInt() == ResultCodeSuccess)
                {
                    logger.Info("Service {0} registration successful!", service.Name);
                }
                else
                {
                    logger.Info("Service {0} registration failed with error: {1} and requestId {2}.", service.Name, resultCode, guid);
                    result = new DetailedResult(resultCode);
                    commResult = ServiceManagerComm_Type.ResultTypes.REQUEST_FAILED;
                }
            }

            resultCallback?.Invoke(commResult, result, SubscriptionPart, guid);
        }

        /// <summary>
        /// Handles a resolution registration response in the same three stages as the subscription
        /// handler, but reports 0 as the part; the caller's lambda decides which resolution part it
        /// was.
        /// </summary>
        private void HandleRegisterResolveServiceResponse(PlatformProxy.RequestResult requestResult, MessageProlog prolog, ByteBuffer payload, [CanBeNull] RequestGuid guid, ConnectionContext ctx, ServiceManagerCommCallback resultCallback)
        {
            if (requestResult != PlatformProxy.RequestResult.SUCCESS)
            {
                logger.Info("RegisterPreSubscriptionServiceRequest failed ({0}) with requestId {1}.", requestResult, guid);
                resultCallback?.Invoke(ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND, new DetailedResult(ErrorFailedToSend, "Failed to send RegisterServiceRequest", Source), 0, guid);
                return;
            }

            if (prolog.MessageType != MessageType.REGISTER_RESOLVE_SERVICE_RESPONSE)
            {
                logger.Warning("Invalid response type {0} for RegisterResolveServiceRequest with requestId {1}", prolog.MessageType, guid);
                resultCallback?.Invoke(ServiceManagerComm_Type.ResultTypes.INVALID_RESPONSE_TYPE, new DetailedResult(ErrorInvalidResponseType, "Invalid response type for RegisterResolveServiceRequest", Source), 0, guid);
                return;
            }

            var commResult = ServiceManagerComm_Type.ResultTypes.SUCCESS;
            DetailedResult result;
            try
            {
                var payloadBuffer = new ByteBufferInputStream(payload);
                var response = new RegisterResolveServiceResponse();
                BerDecoderUtil.Decode(payloadBuffer, response);
                if (Logger.IsLoggable(TraceLevel.Info))
                {
                    logger.Info($"{ctx} --> RegisterResolveServiceResponse with requestId {guid} = " + PlainTextEncoderUtil.encodeToString(response));
                }

                // The server's result code is always wrapped, so on success the callback gets that
                // result rather than DetailedResult.SUCCESS; isFailure decides the commResult.
                result = new DetailedResult(response.resultCode());
                if (result.isFailure())
                {
                    logger.Info("RegisterResolveServiceRequest returned error from server {0} with requestId {1}", result, guid);
                    commResult = ServiceManagerComm_Type.ResultTypes.REQUEST_FAILED;
                }
            }
            catch (IOException e)
            {
                logger.Warning("Failed decoding response for RegisterResolveServiceRequest with requestId {0}", guid, e);
                result = new DetailedResult(ErrorDecodingFailed, "RegisterResolveServiceResponse decoding failed", Source);
                commResult = ServiceManagerComm_Type.ResultTypes.DECODING_FAILED;
            }
            resultCallback?.Invoke(commResult, result, 0, guid);
        }

        /// <summary>
        /// Handles the request-service response: entry i of the response is taken as the result for
        /// serviceCodes[i]. Any failed entry rolls back the codes that succeeded and reports the
        /// first failure; if all succeed, identity is stored as the service's provider identity.
        /// </summary>
        private void HandleRegisterRequestServiceCb(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload, [CanBeNull] RequestGuid guid, ConnectionContext ctx, ServiceImpl service, IList<uint> serviceCodes, AbstractIdentity identity, ServiceManagerCommCallback resultCallback)
        {
            if (result != PlatformProxy.RequestResult.SUCCESS)
            {
                logger.Error("Failed to send RegisterRequestService (status = {0}) with requestId {1}.", result, guid);
                if (resultCallback != null)
                {
                    resultCallback.Invoke(ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND, new DetailedResult(ErrorFailedToSend, "Failed to send RegisterRequestService", Source), RequestsPart, guid);
                    return;
                }
            }
            if (prolog.MessageType != MessageType.REGISTER_REQUEST_SERVICE_RESPONSE)
            {
                logger.Error("Invalid response type {0} for RegisterRequestServiceRequest with requestId {1}", prolog.MessageType, guid);
                if (resultCallback != null)
                {
                    resultCallback.Invoke(ServiceManagerComm_Type.ResultTypes.INVALID_RESPONSE_TYPE, new DetailedResult(ErrorInvalidResponseType, "Invalid response type for RegisterRequestServiceRequest", Source), RequestsPart, guid);
                    return;
                }
            }

            RegisterRequestServiceResponse response = null;
            try
            {
                var payloadBuffer = new ByteBufferInputStream(payload);
                response = new RegisterRequestServiceResponse();
                BerDecoderUtil.Decode(payloadBuffer, response);
                if (Logger.IsLoggable(TraceLevel.Info))
                {
                    logger.Info($"{ctx} --> RegisterRequestServiceResponse with requestId {guid} = " + PlainTextEncoderUtil.encodeToString(response));
                }
            }
            catch (IOException e)
            {
                logger.Error("RegisterSubscriptionServiceResponse decoding failed with requestId {0}", guid, e);
                // A decoding failure returns at once with DECODING_FAILED; nothing has been
                // registered from this request, so no rollback is sent.
                resultCallback?.Invoke(ServiceManagerComm_Type.ResultTypes.DECODING_FAILED, new DetailedResult(ErrorDecodingFailed, "RegisterSubscriptionServiceResponse decoding failed", Source, "IO_ERROR", string.Empty), RequestsPart, guid);
                return;
            }

            var responseEntries = response.list();
            // Holds true until the first failed entry, which is the one recorded in
            // detailedResult; later failures are only logged.
            var successCounter = true;
            var requestServiceCodes = new List<uint>();
            DetailedResult detailedResult = null;
            // An empty response list leaves the flag true, so it counts as full success. Example:
            // codes [7, 9, 11] with entry 1 failed gives requestServiceCodes [7, 11] and the error
            // from entry 1.
            for (int i = 0; i < responseEntries.Count; i++)
            {
                var resultCode = responseEntries[i].resultCode();
                if (resultCode.result().toInt() == ResultCodeSuccess)
                {
                    requestServiceCodes.Add(serviceCodes[i]);
                }
                else
                {
                    logger.Error("Request service registration for serviceCode = {0} failed with error: {1} and with requestId {2}.", serviceCodes[i], resultCode.result(), guid);
                    if (successCounter)
                    {
                        successCounter = false;
                        // Tagged with ErrorRequestFailed but keeps the server's text, source,
                        // category and subcategory.
                        detailedResult = new DetailedResult(ErrorRequestFailed, resultCode.resultText(), resultCode.sourceId(), resultCode.category(), resultCode.subcategory());
                    }
                }
            }

            if (successCounter)
            {
                logger.Info("Request service registration successful with requestId {0}.", guid);
                service.ProviderIdentity = identity;
                resultCallback?.Invoke(ServiceManagerComm_Type.ResultTypes.SUCCESS, DetailedResult.SUCCESS, RequestsPart, guid);
            }
            else
            {
                // Partial success is undone: only the codes the server accepted are deregistered,
                // and then the failure is reported.
                DeregisterService(requestServiceCodes, identity, ctx);
                resultCallback?.Invoke(ServiceManagerComm_Type.ResultTypes.REQUEST_FAILED, detailedResult, RequestsPart, guid);
            }
        }

        /// <summary>
        /// Sends exactly one next part, picked in the order subscriber resolution, publisher
        /// resolution, requests, from remainingParts (the parts not yet done). A nonzero return
        /// from a starter is treated as a send failure and routed through that part's handler with
        /// a null guid, so rollback and the final callback follow the same path as a failed
        /// response.
        /// </summary>
        private void SendNextRegistrationPart(ServiceImpl service, AbstractIdentity identity, ServiceRegistrationOptionsImpl options, int remainingParts, ServiceManagerCommCallback callback, ConnectionContext ctx)
        {
            if ((remainingParts & SubscriberResolutionPart) != 0)
            {
                if (ToRegisterSubscriberResolutionService(service, identity, options, callback, ctx) != 0)
                {
                    var errorResult = new DetailedResult(ErrorFailedToSend, "Failed to send RegisterSubscriberResolveService", Source);
                    HandleRegSubResolveResultCb(ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND, errorResult, service,
                        identity, options, callback, ctx, null);
                }
            }
            else if ((remainingParts & PublisherResolutionPart) != 0)
            {
                if (ToRegisterPublisherResolutionService(service, identity, options, callback, ctx) != 0)
                {
                    var errorResult = new DetailedResult(ErrorFailedToSend, "Failed to send RegisterPublisherResolveService", Source);
                    HandleRegPubResolveResultCb(ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND, errorResult, service,
                        identity, options, callback, ctx, null);
                }
            }
            else if ((remainingParts & RequestsPart) != 0)
            {
                if (ToRegisterRequestService(service, identity, options, callback, ctx) != 0)
                {
                    var errorResult = new DetailedResult(ErrorFailedToSend, "Failed to send RegisterRequestService", Source);
                    // The request handler is given the full PartsToRegister so its rollback can
                    // include every earlier part.
                    HandleRequestResultCb(ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND, errorResult, service,
                        identity, options.PartsToRegister, callback, ctx, null);
                }
            }
        }

        /// <summary>
        /// Continues after the subscription step: a failure is reported as is (nothing to roll
        /// back), otherwise PARTIAL_SUCCESS is reported for SubscriptionPart before the next part
        /// is sent. callback is invoked without a null check, so it must not be null on this path.
        /// </summary>
        private void RegisterSubscriptionServiceCb(ServiceManagerComm_Type.ResultTypes commResult, DetailedResult result, ServiceImpl service, AbstractIdentity identity, ServiceRegistrationOptionsImpl options, ServiceManagerCommCallback callback, ConnectionContext ctx, [CanBeNull] RequestGuid guid)
        {
            if (result.isFailure())
            {
                callback.Invoke(commResult, result, SubscriptionPart, guid);
                return;
            }

            // Example: PartsToRegister 14 leaves 12, so subscriber resolution is sent next.
            var remainingParts = options.PartsToRegister & (~SubscriptionPart);
            if (remainingParts != 0)
            {
                callback.Invoke(ServiceManagerComm_Type.ResultTypes.PARTIAL_SUCCESS, DetailedResult.SUCCESS, SubscriptionPart, guid);
                SendNextRegistrationPart(service, identity, options, remainingParts, callback, ctx);
                return;
            }

            // Reached only when subscription was the sole part, so its result is the final one.
            callback.Invoke(commResult, result, SubscriptionPart, guid);
        }

        /// <summary>
        /// Reads SubscriberResolutionServiceId.Value, which throws InvalidOperationException if the
        /// part was requested but the id is unset.
        /// </summary>
        private int ToRegisterSubscriberResolutionService(ServiceImpl service, AbstractIdentity identity, ServiceRegistrationOptionsImpl options, ServiceManagerCommCallback callback, ConnectionContext ctx)
        {
            return RegisterResolveService(service.SubscriberResolutionServiceId.Value, service, identity,
                (commResult, result, registeringParts, guid) => HandleRegSubResolveResultCb(commResult, result, service, identity,
                    options, callback, ctx, guid), ctx);
        }

        /// <summary>
        /// On failure rolls back the subscription part if it was requested, then reports with
        /// SubscriberResolutionPart; otherwise decides whether publisher resolution still needs its
        /// own request.
        /// </summary>
        private void HandleRegSubResolveResultCb(ServiceManagerComm_Type.ResultTypes commResult, DetailedResult result, ServiceImpl service, AbstractIdentity identity, ServiceRegistrationOptionsImpl options, ServiceManagerCommCallback callback, ConnectionContext ctx, [CanBeNull] RequestGuid guid)
        {
            if (result.isFailure())
            {
                DeregisterService(service, identity, options.PartsToRegister & SubscriptionPart, ctx);
                callback.Invoke(commResult, result, SubscriberResolutionPart, guid);
                return;
            }

            var remainingParts = options.PartsToRegister & (~(SubscriptionPart | SubscriberResolutionPart));
            if ((remainingParts & PublisherResolutionPart) != 0)
            {
                // Equal ids mean the resolution code is already registered, so the publisher part
                // is skipped. Example: both ids 42 with parts 8|16 leaves remaining 0, and the
                // chain ends here.
                if (service.PublisherResolutionServiceId.Equals(service.SubscriberResolutionServiceId))
                {
                    remainingParts &= (~PublisherResolutionPart);
                }
            }

            if (remainingParts != 0)
            {
                callback.Invoke(ServiceManagerComm_Type.ResultTypes.PARTIAL_SUCCESS, DetailedResult.SUCCESS, SubscriberResolutionPart, guid);
                SendNextRegistrationPart(service, identity, options, remainingParts, callback, ctx);
                return;
            }

            // The final success callback carries the whole PartsToRegister mask rather than this
            // step's bit.
            callback.Invoke(commResult, result, options.PartsToRegister, guid);
        }

        /// <summary>
        /// Like the subscriber starter, reads PublisherResolutionServiceId.Value and throws if it
        /// is unset.
        /// </summary>
        private int ToRegisterPublisherResolutionService(ServiceImpl service, AbstractIdentity identity, ServiceRegistrationOptionsImpl options, ServiceManagerCommCallback callback, ConnectionContext ctx)
        {
            return RegisterResolveService(service.PublisherResolutionServiceId.Value, service, identity,
                (commResult, result, registeringParts, guid) =>
                HandleRegPubResolveResultCb(commResult, result, service, identity, options, callback, ctx, guid), ctx);
        }

        /// <summary>
        /// On failure rolls back the subscription and subscriber resolution parts that were
        /// requested, then reports with PublisherResolutionPart; on success only the requests part
        /// can remain.
        /// </summary>
        private void HandleRegPubResolveResultCb(ServiceManagerComm_Type.ResultTypes commResult, DetailedResult result, ServiceImpl service, AbstractIdentity identity, ServiceRegistrationOptionsImpl options, ServiceManagerCommCallback callback, ConnectionContext ctx, [CanBeNull] RequestGuid guid)
        {
            if (result.isFailure())
            {
                DeregisterService(service, identity, options.PartsToRegister & (SubscriptionPart | SubscriberResolutionPart), ctx);
                callback.Invoke(commResult, result, PublisherResolutionPart, guid);
                return;
            }

            var remainingParts = options.PartsToRegister & (~(SubscriptionPart | SubscriberResolutionPart | PublisherResolutionPart));
            if (remainingParts != 0)
            {
                callback.Invoke(ServiceManagerComm_Type.ResultTypes.PARTIAL_SUCCESS, DetailedResult.SUCCESS, PublisherResolutionPart, guid);
                SendNextRegistrationPart(service, identity, options, remainingParts, callback, ctx);
                return;
            }

            callback.Invoke(commResult, result, options.PartsToRegister, guid);
        }

        /// <summary>
        /// Collects the operations' service codes once each, in first-seen order, and registers
        /// them in one request. Example: operations with codes 7, 9, 7 give the list [7, 9].
        /// </summary>
        private int ToRegisterRequestService(ServiceImpl service, AbstractIdentity identity, ServiceRegistrationOptionsImpl options, ServiceManagerCommCallback callback, ConnectionContext ctx)
        {
            Dictionary<uint, int> operationsDictionary = new Dictionary<uint, int>();
            List<uint> serviceCodes = new List<uint>();

            for (int i = 0; i < service.NumOperations; i++)
            {
                uint operationCode = ((OperationImpl)service.GetOperation(i)).ServiceId();
                if (!operationsDictionary.ContainsKey(operationCode))
                {
                    serviceCodes.Add(operationCode);
                    operationsDictionary.Add(operationCode, 0);
                }
            }

            // The result handler gets only PartsToRegister, not the options, because requests is
            // the last part and only the rollback mask is needed.
            return RegisterRequestService(serviceCodes, service, identity,
                (commResult, result, registeringParts, guid) => HandleRequestResultCb(commResult, result, service,
                    identity, options.PartsToRegister, callback, ctx, guid), ctx, options);
        }

        /// <summary>
        /// Last step of the chain: a failure rolls back every earlier part that was requested;
        /// success or failure, the callback then gets the full partsToRegister mask.
        /// </summary>
        private void HandleRequestResultCb(ServiceManagerComm_Type.ResultTypes commResult, DetailedResult result, ServiceImpl service, AbstractIdentity identity, int partsToRegister, ServiceManagerCommCallback callback, ConnectionContext ctx, [CanBeNull] RequestGuid guid)
        {
            if (result.isFailure())
            {
                // DeregisterService turns the mask into a set of codes, so a resolution id shared
                // by both resolution parts is sent once.
                DeregisterService(service, identity, partsToRegister & (SubscriptionPart | SubscriberResolutionPart | PublisherResolutionPart), ctx);
            }

            callback.Invoke(commResult, result, partsToRegister, guid);
        }

        /// <summary>
        /// Receives the deregistration outcome without inspecting it; its false return differs from
        /// the true returned by the registration callbacks.
        /// </summary>
        private bool DeregisterServiceResponseCallback(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload, RequestId requestId, [CanBeNull] RequestGuid guid)
        {
            return false;
        }

        /// <summary>
        /// Sends one DEREGISTER_SERVICE request listing each code; nothing is sent for an empty
        /// collection.
        /// </summary>
        private void DeregisterService(ICollection<uint> serviceCodes, AbstractIdentity identity, ConnectionContext connectionContext)
        {
            if (serviceCodes.Count == 0)
                return;

            DeregisterService message = new DeregisterService();
            foreach (var serviceCode in serviceCodes)
            {
                // Codes are cast to int for the entry, as in the resolution registration message.
                int tempServiceCode = (int)serviceCode;
                DeregisterServiceEntry entry = new DeregisterServiceEntry();
                entry.setServiceCode(tempServiceCode);
                message.list().Add(entry);
            }

            // Fire and forget: the return value and the eventual response are both ignored, so a
            // rollback failure never reaches the registration callback.
            SendRequest(identity, message, MessageType.DEREGISTER_SERVICE, 0, DeregisterServiceResponseCallback, connectionContext);
        }
    }
}
