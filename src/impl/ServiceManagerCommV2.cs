/*
 * Registers services with the platform by sending encoded requests through a PlatformProxy and
 * reporting each outcome through a ServiceManagerCommCallback. Each public register method builds
 * a request payload and wraps the call's state in a RegistrationResponseHandler. It then passes
 * both to sendRequest, which BER-encodes the payload, builds a MessageProlog with the agent info
 * options and forwards them to the proxy. When the reply arrives, the handler routes it into one
 * of two private response handlers. These check the send result and message type, decode a
 * RegisterServiceResponse and call back with a result type and DetailedResult. Request-service
 * registration is answered at once with a failure and sends nothing.
 */
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.util;
using JaltetraInternal = Talrotrolp.Bravelor.impl.infr;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Class to communicate information about registration to the Publisher.
    /// </summary>
    /// <exclude/>
    internal class ServiceManagerCommV2 : ServiceManagerComm
    {
        /// <summary>
        /// Proxy that carries every outgoing request; it is set once in the constructor.
        /// </summary>
        private PlatformProxy d_platformProxy;
        private Logger d_logger;

        public ServiceManagerCommV2(PlatformProxy platformProxy, int sessionId)
        {
            // The session id is appended to the logger name, so each session logs under its own
            // name.
            d_logger = Logger.getLogger("bravelor.Session.ServiceManagerCommV2." + sessionId);
            d_platformProxy = platformProxy;
        }

        /// <summary>
        /// Returns -1 when encoding fails; in that case nothing is sent and callback is never
        /// invoked. Otherwise it returns 0 after handing the request to the proxy, and the real
        /// outcome arrives later through callback. msgType and serviceCode are written into the
        /// prolog unchanged.
        /// </summary>
        private int sendRequest(
                        UserHandleImpl identity,
                        Encodeable request,
                        int msgType,
                        long serviceCode,
                        PlatformProxy.ResponseCallback callback)
        {
            MessageOptionAddressStack buildAddressStackRequest = null;
            MessageOptionAddressStack sourceRouteRequest = null;
            // Agent info options come from a shared SessionUtil list and are appended to every
            // request this class sends.
            List<JaltetraInternal.msg.options.MessageOption> agentInfoOption = SessionUtil.AGENT_INFO_OPTION;

            ByteBufferOutputStream byteBufferOutputStream = new ByteBufferOutputStream();
            string exception;
            try
            {
                // Any exception from encoding is caught here, logged with the message type and
                // service code, and turned into the -1 return.
                BerEncoderUtil.encode(byteBufferOutputStream, request);
            }
            catch (Exception e)
            {
                exception = String.Format("Error encoding request {0} [msgType: {1} serviceCode: {2}]", request, msgType, serviceCode);
                d_logger.log(System.Diagnostics.TraceLevel.Error,
                             exception, e);
                return -1;
            }

            // The byte count is taken first and recorded below as the prolog's payload length;
            // reset then supplies the buffers that are sent with the prolog.
            int numBytesForRequest = byteBufferOutputStream.size();
            ByteBuffer[] byteBufferArrForRequest = byteBufferOutputStream.reset();

            MessageProlog proReq = new MessageProlog((short)1, // versionMajor
                                                     (short)5, // versionMinor
                                                     msgType,
                                                     serviceCode);
            proReq.setPayloadNumBytes(numBytesForRequest);
            proReq.setPayloadEncoding(Encoding.BER);

            if(buildAddressStackRequest != null)
            {
                proReq.appendOption(buildAddressStackRequest);
                proReq.setBuildAddressStackFlag(true);
            }
            if (sourceRouteRequest != null)
            {
                proReq.appendOption(sourceRouteRequest);
                proReq.setSourceRouteFlag(true);
            }

            // A null list adds nothing and null entries inside it are skipped, so the prolog
            // carries the remaining options in list order.
            if (agentInfoOption != null)
            {
                foreach (JaltetraInternal.msg.options.MessageOption option in agentInfoOption)
                {
                    if (option != null)
                    {
                        proReq.appendOption(option);
                    }
                }
            }
            // The proxy receives the prolog, the encoded payload buffers, the identity and the
            // callback. Its return value is not looked at, so the 0 below only means the request
            // was handed over.
            d_platformProxy.sendForceRequest(
                                            proReq,
                                            byteBufferArrForRequest,
                                            identity,
                                            callback,
                                            true);
            return 0;
        }

        /// <summary>
        /// Turns the reply to a subscription registration into one callback call. The checks run in
        /// order: a failed request result gives FAILED_TO_SEND, and a message type other than 1263
        /// gives INVALID_RESPONSE_TYPE. A payload that fails to decode gives DECODING_FAILED.
        /// Otherwise the response's result code picks SUCCESS for 0 or REQUEST_FAILED for any other
        /// value, and each early exit returns so at most one outcome is reported.
        /// </summary>
        private void handleRegisterSubscriptionResponseCb(
            PlatformProxy.RequestResult requestResult,
            MessageProlog prolog,
            ByteBuffer payload,
            ConnectionContext ctx,
            string groupId,
            int priority,
            ServiceImpl service,
            UserHandleImpl providerIdentity,
            ServiceManagerCommCallback resultCallback)
        {
            DetailedResult detailedResult;
            d_logger.verbose("In handleRegisterSubscriptionResponseCb");
            if (requestResult !=
                PlatformProxy.RequestResult.REQUEST_SUCCESS)
            {
                d_logger.log(TraceLevel.Info, "RegisterPreSubscriptionServiceRequest failed (" + requestResult + ")");
                if (resultCallback != null)
                {
                    detailedResult = new DetailedResult(1, "Failed to send RegisterServiceRequest", s_source);
                    resultCallback(ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND, detailedResult);
                }
                return;
            }


            // The type is checked before any decoding, so a payload of the wrong kind is never
            // passed to the decoder.
            if (prolog.messageType() != 1263)
            {
                d_logger.log(TraceLevel.Warning, "Invalid response type for RegisterServiceRequest");
                if (resultCallback != null)
                {
                    detailedResult = new DetailedResult(3, "Invalid response type for RegisterServiceRequest", s_source);
                    resultCallback(ServiceManagerComm_Type.ResultTypes.INVALID_RESPONSE_TYPE, detailedResult);
                }
                return;
            }
            DetailedResult result           = null;
            RegisterServiceResponse response = null;
            ByteBufferInputStream inputStream;
            // Only IOException is caught; any other exception from decoding or from building the
            // log text leaves this method.
            try
            {
                inputStream = new ByteBufferInputStream(payload);
                response = new RegisterServiceResponse();
                BerDecoderUtil.decode(inputStream, response);
                if(Logger.isLoggable(System.Diagnostics.TraceLevel.Info))
                {
                    d_logger.log(TraceLevel.Info,                              
                                 ctx + " --> RegisterServiceResponse = " + PlainTextEncoderUtil.encodeToString(response));
                }
            }
            catch (IOException e)
            {
                d_logger.log(TraceLevel.Warning, "RegisterServiceResponse decoding failed, " + e);
                result = new DetailedResult(4,
                                            "RegisterServiceResponse decoding failed", s_source);
                resultCallback(ServiceManagerComm_Type.ResultTypes.DECODING_FAILED, result);
                return;
            }

            // A result code of 0 reports SUCCESS with the shared DetailedResult.SUCCESS. A code of
            // 5, for example, reports REQUEST_FAILED with a DetailedResult built from that
            // ResultCode.
            ResultCode resultCode = response.resultCode();
            int code = resultCode.result().toInt();
            if(0 == code)
            {
                d_logger.log(TraceLevel.Info, "Service " + service.Name + " Registration successful!");
                result = DetailedResult.SUCCESS;

                if(resultCallback != null)
                {
                    resultCallback(ServiceManagerComm_Type.ResultTypes.SUCCESS, result);
                }
            }
            else
            {
                d_logger.log(TraceLevel.Info, "Service " + service.Name + 
                             " registration failed with error: " + code);
                result = new DetailedResult(resultCode);
                if (resultCallback != null)
                {
                    resultCallback(ServiceManagerComm_Type.ResultTypes.REQUEST_FAILED, result);
                }
            }

        }

        /// <summary>
        /// Builds a RegisterServiceRequest from the service's id, cast to int for the payload but
        /// sent as a long service code in the prolog, and from the priority and group in
        /// registrationOptions. Returns whatever sendRequest returns: -1 if encoding fails,
        /// otherwise 0.
        /// </summary>
        public int registerSubscriptionService(
            ServiceImpl service,
            UserHandleImpl identity,
            ServiceRegistrationOptionsImpl registrationOptions,
            ServiceManagerCommCallback callback,
            ConnectionContext connectionContext)
        {
            d_logger.verbose("In registerSubscriptionService");
            RegisterServiceRequest requestPayload = new RegisterServiceRequest();
            requestPayload.setServiceCode((int)service.serviceId());
            requestPayload.setPriority(registrationOptions.servicePriority());
            requestPayload.setGroup(registrationOptions.groupId());

            // The plain-text form of the payload is built only when Info logging is enabled.
            if (Logger.isLoggable(TraceLevel.Info))
            {
                d_logger.log(TraceLevel.Info,
                             connectionContext + " <-- " +
                             requestPayload.GetType().Name + " = " + PlainTextEncoderUtil.encodeToString(requestPayload));
            }

            // The handler keeps the options, service, identity, callback and context until the
            // reply arrives, because the proxy callback itself only carries the result, prolog,
            // payload and request id.
            RegistrationResponseHandler responseHandler =
                new RegistrationResponseHandler(registrationOptions, service,
                                                identity, callback, connectionContext,
                                                this);
            return sendRequest(
                                 identity,
                                 requestPayload,
                                 1262,
                                 (long)service.serviceId(),
                                 responseHandler.onSubscriptionServiceRegisterResponse);
        }

        public int registerSubscriptionRequestService(ServiceImpl service,
                                 UserHandleImpl identity,
                                 ServiceRegistrationOptionsImpl registrationOptions,
                                 ServiceManagerCommCallback callback,
                                 ConnectionContext connectionContext)
        {
            // The warning does not stop the call: a service with zero event definitions is still
            // sent through registerSubscriptionService, and that method's return value is passed
            // back.
            if (service.NumEventDefinitions == 0)
            {
                d_logger.log(TraceLevel.Warning, "Non-subscription" +
                             " service can not be registered on V2 platform");
                
            }
            return registerSubscriptionService(service, identity, registrationOptions,
                                callback, connectionContext);
            
        }

        /// <summary>
        /// Registers a subscriber resolution service by its code. The code goes into the payload,
        /// while the prolog carries message type 1271 and service code 0.
        /// </summary>
        public int registerResolveService(
            int subscriberResolutionService,
            UserHandleImpl identity,
            ServiceManagerCommCallback callback,
            ConnectionContext connectionContext)
        {
            d_logger.log(TraceLevel.Verbose, "In registerResolveService");
            RegisterPreSubscriptionServiceRequest requestPayload = new RegisterPreSubscriptionServiceRequest();
            requestPayload.setServiceCode((int)subscriberResolutionService);

            if (Logger.isLoggable(TraceLevel.Info))
            {
                d_logger.log(TraceLevel.Info,
                             connectionContext + " <-- " +
                             requestPayload.GetType().Name + " = " +
                             PlainTextEncoderUtil.encodeToString(requestPayload));
            }
            // The short constructor leaves the handler's options, service and identity null, so
            // only onResolveServiceRegisterResponse may be used with it.
            // onSubscriptionServiceRegisterResponse would dereference the null options.
            RegistrationResponseHandler responseHandler = new RegistrationResponseHandler(callback, connectionContext, this);
            return sendRequest(
                                 identity,
                                 requestPayload,
                                 1271,
                                 0,
                                 responseHandler.onResolveServiceRegisterResponse);
        }

        /// <summary>
        /// Handles the resolve registration reply with the same first two checks as the
        /// subscription handler, then decodes the response. Unlike that handler, it builds the
        /// DetailedResult from the server's result code whether or not it failed. It switches the
        /// result type to REQUEST_FAILED only when that result reports failure, and all outcomes
        /// after the type check meet at one null-checked callback at the end.
        /// </summary>
        private void handleRegisterResolveServiceResponse(
            PlatformProxy.RequestResult requestResult,
            MessageProlog prolog,
            ByteBuffer payload,
            ConnectionContext ctx,
            RequestProvider.RequestId requestId,
            ServiceManagerCommCallback resultCallback)
        {
            DetailedResult detailedResult;
            if (requestResult !=
                PlatformProxy.RequestResult.REQUEST_SUCCESS)
            {
                d_logger.log(TraceLevel.Info, "RegisterPreSubscriptionServiceRequest failed (" + requestResult + ")");
                if (resultCallback != null)
                {
                    detailedResult = new DetailedResult(1, "Failed to send RegisterServiceRequest", s_source);
                    resultCallback(ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND, detailedResult);
                }
                return;
            }

            if (prolog.messageType() != 1263)
            {
                d_logger.log(TraceLevel.Warning, "Invalid response type for RegisterServiceRequest");
                if (resultCallback != null)
                {
                    detailedResult = new DetailedResult(3, "Invalid response type for RegisterServiceRequest", s_source);
                    resultCallback(ServiceManagerComm_Type.ResultTypes.INVALID_RESPONSE_TYPE, detailedResult);
                }
                return;
            }

            DetailedResult result          = null;
            // Starts as SUCCESS and is overwritten only on a failed result code or a decoding
            // error.
            ServiceManagerComm_Type.ResultTypes resultType = ServiceManagerComm_Type.ResultTypes.SUCCESS;
            try
            {
                ByteBufferInputStream inputStream = new ByteBufferInputStream(payload);
                RegisterServiceResponse response = new RegisterServiceResponse();
                BerDecoderUtil.decode(inputStream, response);
                if (Logger.isLoggable(System.Diagnostics.TraceLevel.Info))
                {
                    d_logger.log(System.Diagnostics.TraceLevel.Info,
                                  ctx + " --> RegisterServiceResponse = " + PlainTextEncoderUtil.encodeToString(response));
                }

                result = new DetailedResult(response.resultCode());
                if (result.isFailure())
                {
                    d_logger.log(TraceLevel.Info,
                                 "RegisterPreSubscriptionServiceRequest returned error from server, " + result);
                    resultType = ServiceManagerComm_Type.ResultTypes.REQUEST_FAILED;
                }
            }
            catch (IOException e)
            {
                d_logger.log(TraceLevel.Warning,
                             "Failed decoding response for RegisterPreSubscriptionServiceRequest (RegisterServiceResponse), " +
                             e);
                // A decoding error reports DECODING_FAILED with a locally built DetailedResult,
                // since no server result is available.
                resultType = ServiceManagerComm_Type.ResultTypes.DECODING_FAILED;
                result = new DetailedResult(4,
                                            "RegisterServiceResponse decoding failed", s_source);
            }

            if (resultCallback != null)
            {
                resultCallback(resultType, result);
            }
        }

        /// <summary>
        /// Sends nothing. The callback, if given, is called at once, before this method returns,
        /// with REQUEST_FAILED and a DetailedResult from a new default ResultCode, and 0 is still
        /// returned.
        /// </summary>
        public int registerRequestService(IList<int> serviceCodes, ServiceImpl service,
                                          UserHandleImpl identity,
                                          ServiceManagerCommCallback callback,
                                          ConnectionContext connectionContext)
        {
            d_logger.log(TraceLevel.Warning, "Ignore request service registration on V2 platform");
            if (callback != null)
            {
                callback(ServiceManagerComm_Type.ResultTypes.REQUEST_FAILED, new DetailedResult(new ResultCode()));
            }
            return 0;
        }

        private int registerRequestService(
                int serviceCode,
                UserHandleImpl identity,
                ServiceManagerCommCallback callback,
                ConnectionContext connectionContext)
        {
            throw new System.NotSupportedException("Not supported yet."); 
        }

        public void deregisterService( IList<int> serviceCodes, UserHandleImpl identity, ConnectionContext connectionContext)
        {
           
        }

        /// <summary>
        /// Source name attached to each DetailedResult this class builds itself, as opposed to
        /// those built from a server ResultCode.
        /// </summary>
        private static readonly String s_source = "ServiceManagerCommV2";
        /// <summary>
        /// Holds the state of one registration call and exposes methods matching the proxy's
        /// response callback. Each forwards to the matching private handler of the enclosing
        /// ServiceManagerCommV2 and then returns true.
        /// </summary>
        class RegistrationResponseHandler
        {
            private ServiceRegistrationOptionsImpl registrationOptions;
            private ServiceImpl service;
            private UserHandleImpl providerIdentity;
            private ServiceManagerCommCallback callback;
            private ConnectionContext ctx;
            private ServiceManagerCommV2 enclosingInstance;
            public RegistrationResponseHandler(ServiceRegistrationOptionsImpl registrationOptions, ServiceImpl service, UserHandleImpl providerIdentity, ServiceManagerCommCallback callback, ConnectionContext ctx, ServiceManagerCommV2 enclosingInstance)
            {
                this.registrationOptions = registrationOptions;
                this.service = service;
                this.providerIdentity = providerIdentity;
                this.callback = callback;
                this.ctx = ctx;
                this.enclosingInstance = enclosingInstance;
            }
            public RegistrationResponseHandler(ServiceManagerCommCallback callback, ConnectionContext ctx, ServiceManagerCommV2 enclosingInstance)
            {
                this.callback = callback;
                this.ctx = ctx;
                this.enclosingInstance = enclosingInstance;
            }
            public bool onSubscriptionServiceRegisterResponse(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload, RequestProvider.RequestId requestId)
            {
                // Group id and priority are read from the options when the reply arrives and
                // passed along with the service and identity.
                enclosingInstance.handleRegisterSubscriptionResponseCb(result, prolog, payload, ctx, registrationOptions.groupId(), registrationOptions.servicePriority(), service, providerIdentity, callback);
                return true;
            }
            public bool onResolveServiceRegisterResponse(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload, RequestProvider.RequestId requestId)
            {
                // The request id from the proxy is passed to the resolve handler together with the
                // stored context and callback.
                enclosingInstance.handleRegisterResolveServiceResponse(result, prolog, payload, ctx, requestId, callback);
                return true;
            }
        }
    }
}
