/*
 * Registers a service with the platform over one session's connection and reports each outcome
 * through a ServiceManagerCommCallback. Each public register call builds a request body and a
 * small handler object that captures the call's context. It then passes both to sendRequest, which
 * BER-encodes the body, builds a MessageProlog carrying the agent-info options and hands the
 * message to the PlatformProxy. When a response arrives, the handler forwards it to a handle
 * method that checks the send status, the response message type and the decoded result code before
 * invoking the caller's callback. registerSubscriptionRequestService chains these steps: it
 * registers the subscription service first, then the request service codes, and deregisters what
 * had already succeeded when a later step fails.
 */
namespace Talrotrolp.Bravelor.impl {
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.util;

using BerEncodedValue = Talrotrolp.Bravelor.impl.infr.io.ByteBuffer;

/// <summary>
/// The class keeps no per-request fields; everything a registration needs once its response arrives
/// is held in the handler objects created for that call.
/// </summary>
internal class ServiceManagerCommV3 : ServiceManagerComm {
    //
    // Routines for registering a MiCO Service
    //

    private const String s_source = "ServiceManagerCommV3";

    /// <summary>
    /// Every request, including deregistration, goes out through this proxy.
    /// </summary>
    private PlatformProxy d_platformProxy;
    private Logger d_logger;

    // constructor
    public ServiceManagerCommV3(PlatformProxy platformProxy, int sessionId) {
        // Appending the session id to the logger name lets the log output of each session be told
        // apart.
        d_logger = Logger.getLogger("bravelor.Session.ServiceManagerCommV3." +
                                    sessionId);
        d_platformProxy = platformProxy;
    }

    /// <summary>
    /// Returns -1 if encoding fails, in which case nothing is sent and the callback is never
    /// invoked. Otherwise it returns 0 once the message is handed to the proxy. A 0 therefore only
    /// means the request went out; the registration outcome arrives later through the callback.
    /// </summary>
    private int sendRequest(UserHandleImpl identity, Encodeable request,
            short msgType, long serviceCode,
            PlatformProxy.ResponseCallback callback, ConnectionContext connectionContext) {
        MessageOptionAddressStack addressOption = null;
        MessageOptionAddressStack routingOption = null;
        // The agent-info options are attached to every request sent from here; null entries in the
        // list are skipped further down.
        List<MessageOption> userOption = SessionUtil.AGENT_INFO_OPTION;

        // encode request
        if (Logger.isLoggable(TraceLevel.Info)) {
            // The guard means the plain-text rendering of the request is only built when Info
            // tracing is enabled.
            d_logger.log(TraceLevel.Info,
                    connectionContext + " <-- " + request.GetType().Name + " = "
                            + PlainTextEncoderUtil.encodeToString(request));
        }
        ByteBufferOutputStream encodedRequest = new ByteBufferOutputStream();
        try {
            BerEncoderUtil.encode(encodedRequest, request);
        } catch (Exception e) {
            String errmsg = String.Format(
                    "Error encoding request {0} [msgType: {1} serviceCode: {2}]",
                    request, msgType, serviceCode);
            d_logger.log(TraceLevel.Error, errmsg, e);
            // Callers pass this -1 straight back, which is how a nonzero return reaches
            // registerSubscriptionServiceCb and toRegisterRequestService.
            return -1;
        }
        // The byte count is read before reset() hands the written buffers over as the payload,
        // because the prolog has to declare the payload size.
        int payloadSize = encodedRequest.size();
        ByteBuffer[] payload = encodedRequest.reset();

        // create request msg
        MessageProlog prolog = new MessageProlog(1,
                5, msgType, serviceCode);
        prolog.setPayloadNumBytes(payloadSize);
        // Declaring BER tells the receiver how to decode the payload.
        prolog.setPayloadEncoding(Encoding.BER);

        if (addressOption != null) {
            prolog.appendOption(addressOption);
            prolog.setBuildAddressStackFlag(true);
        }
        if (routingOption != null) {
            prolog.appendOption(routingOption);
            prolog.setSourceRouteFlag(true);
        }
        // Options are appended in list order after any address or routing option.
        if (userOption != null) {
            foreach (MessageOption option in userOption) {
                if (option != null) {
                    prolog.appendOption(option);
                }
            }
        }

        d_platformProxy.sendForceRequest(prolog, payload,
                identity, callback, true, connectionContext);

        // 0 is returned whether or not the proxy later reports success; send failures are reported
        // to the response callback as a non-SUCCESS RequestResult instead.
        return 0;
    }

    /// <summary>
    /// Sends a subscription-service registration for the service's name and id, together with the
    /// priority and group taken from the options. Returns sendRequest's code. The response is
    /// routed through RegistrationResponseHandler to handleRegisterSubscriptionResponseCb, which
    /// invokes the callback.
    /// </summary>
    public int registerSubscriptionService(ServiceImpl service,
            UserHandleImpl identity, ServiceRegistrationOptionsImpl registrationOptions,
            ServiceManagerCommCallback callback, ConnectionContext connectionContext)
    {
        d_logger.log(TraceLevel.Verbose, "In registerSubscriptionService");

        // create request
        RegisterSubscriptionServiceRequest request =
                                new RegisterSubscriptionServiceRequest();
        request.setServiceName(service.Name);
        // The request body gets the id narrowed to int, while the prolog below receives the full
        // serviceId() value as its service code.
        request.setServiceCode((int)service.serviceId());
        request.setPriority(registrationOptions.servicePriority());
        request.setGroup(registrationOptions.groupId());

        // setup callback
        RegistrationResponseHandler responseHandler =
            new RegistrationResponseHandler(connectionContext,
                    registrationOptions, service, identity, callback, this);

        // The handler for this request accepts only a response of message type 1275.
        return sendRequest(identity, request,
                1274,
                service.serviceId(),
                new PlatformProxy.ResponseCallback(
                                responseHandler.onSubscriptionServiceRegisterResponse),
                connectionContext);
    }

    /// <summary>
    /// Registers the given code as the resolve service. The prolog service code is 0 and the code
    /// travels in the request body. The short handler constructor is enough here because the
    /// resolve path never reads options or service.
    /// </summary>
    public int registerResolveService(int subscriberResolutionService,
            UserHandleImpl identity,
            ServiceManagerCommCallback callback, ConnectionContext connectionContext)
    {
        d_logger.log(TraceLevel.Verbose, "In registerResolveService");
        // create request
        RegisterResolveServiceRequest request = new RegisterResolveServiceRequest();
        request.setServiceCode(subscriberResolutionService);

        // setup callback
        RegistrationResponseHandler responseHandler =
            new RegistrationResponseHandler(connectionContext, callback, this);

        return sendRequest(identity, request,
                            1276,
                            0,
                new PlatformProxy.ResponseCallback(
                                responseHandler.onResolveServiceRegisterResponse),
                connectionContext);
    }

    private Logger getLogger() {
        return d_logger;
    }

    /// <summary>
    /// Turns the response to a subscription-service registration into exactly one callback
    /// invocation, and none if resultCallback is null. The checks run in a fixed order: a
    /// non-SUCCESS proxy result gives FAILED_TO_SEND, a message type other than 1275 gives
    /// INVALID_RESPONSE_TYPE, an IOException while decoding gives DECODING_FAILED, and a nonzero
    /// server result code gives REQUEST_FAILED carrying the server's result. Anything else yields
    /// SUCCESS.
    /// </summary>
    private void handleRegisterSubscriptionResponseCb(
            PlatformProxy.RequestResult requestResult,
            MessageProlog prolog,
            ByteBuffer payload,
            ConnectionContext ctx,
            String groupId, int priority,
            ServiceImpl service, UserHandleImpl providerIdentity,
            ServiceManagerCommCallback resultCallback) {
        d_logger.log(TraceLevel.Verbose,
                "In handleRegistrationResponseCb");

        // check whether we failed to get a response (e.g. send failed)
        if (requestResult != PlatformProxy.RequestResult.SUCCESS) {
            d_logger.log(TraceLevel.Info,
                    "RegisterPreSubscriptionServiceRequest failed ("
                            + requestResult + ")");
            // failed to send request
            if (resultCallback != null) {
                // The proxy gave no usable response, so no payload is decoded and the method
                // returns early.
                DetailedResult result = new DetailedResult(DetailedResult.Category.FAILED_TO_SEND,
                                                           "Failed to send RegisterServiceRequest",
                                                           s_source);
                resultCallback.Invoke(ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND, result);
            }
            return;
        }

        // decode the response payload
        if (prolog.messageType() != 1275) {
            getLogger().warning(
                    "Invalid response type for RegisterSubscriptionServiceRequest");
            // invalid response type
            if (resultCallback != null) {
                DetailedResult result = new DetailedResult(DetailedResult.Category.INVALID_RESPONSE_TYPE,
                                                           "Invalid response type for RegisterSubscriptionServiceRequest",
                                                           s_source);
                resultCallback.Invoke(ServiceManagerComm_Type.ResultTypes.INVALID_RESPONSE_TYPE, result);
            }
            return;
        }

        // These start out as success and are overwritten only by a decoding failure or a nonzero
        // server result code below.
        DetailedResult result1 = DetailedResult.SUCCESS;
        ServiceManagerComm_Type.ResultTypes commResult = ServiceManagerComm_Type.ResultTypes.SUCCESS;

        //
        // decode message payload
        RegisterSubscriptionServiceResponse rsspRegisterServiceRsp = null;
        try {
            ByteBufferInputStream istream = new ByteBufferInputStream(payload);
            rsspRegisterServiceRsp = new RegisterSubscriptionServiceResponse();
            BerDecoderUtil.decode(istream, rsspRegisterServiceRsp);
            if (Logger.isLoggable(TraceLevel.Info)) {
                d_logger.log(TraceLevel.Info, ctx + " --> RegisterSubscriptionServiceResponse = "+
                        PlainTextEncoderUtil.encodeToString(rsspRegisterServiceRsp));
            }
        } catch (IOException e) {
            getLogger().log(TraceLevel.Warning,
                    "RegisterSubscriptionServiceResponse decoding failed, " +
                            e);
            // Nulling the response makes the result-code check below skip, so the decoding failure
            // is what gets reported.
            rsspRegisterServiceRsp = null;

            result1 = new DetailedResult(DetailedResult.Category.DECODING_FAILED,
                                        "RegisterSubscriptionServiceResponse decoding failed",
                                        s_source);
            commResult =
                ServiceManagerComm_Type.ResultTypes.DECODING_FAILED;
        }

        if (rsspRegisterServiceRsp != null) {
            ResultCode result = rsspRegisterServiceRsp.resultCode();
            // Only 0 counts as success; for example, a result code of 3 sets REQUEST_FAILED and
            // passes the server's ResultCode on inside the DetailedResult.
            int ret = result.result().toInt();

            if (ret == 0) {
                getLogger().info("Service " + service.Name + " Registration successful!");
            }
            else {
                d_logger.log(TraceLevel.Info,
                        "Service " + service.Name + " registration failed with error: " + result);
                // Building the result from the server's ResultCode passes the server's own details
                // on to the caller, rather than a message composed here.
                result1 = new DetailedResult(result);
                commResult = ServiceManagerComm_Type.ResultTypes.REQUEST_FAILED;
            }
        }

        if (resultCallback != null) {
            resultCallback.Invoke(commResult, result1);
        }
    }

    /// <summary>
    /// Handles the response to a resolve-service registration with the same send-status and
    /// message-type checks, expecting type 1277. The callback receives at most one invocation and
    /// is skipped if null.
    /// </summary>
    private void handleRegisterResolveServiceResponse(
            PlatformProxy.RequestResult requestResult,
            MessageProlog prolog,
            ByteBuffer payload,
            ConnectionContext ctx,
            ServiceManagerCommCallback resultCallback) {
        // check whether we failed to get a response (e.g. send failed)
        if (requestResult != PlatformProxy.RequestResult.SUCCESS) {
            d_logger.log(TraceLevel.Info,
                    "RegisterPreSubscriptionServiceRequest failed ("
                            + requestResult + ")");
            // failed to send request
            if (resultCallback != null) {
                DetailedResult result = new DetailedResult(DetailedResult.Category.FAILED_TO_SEND,
                                                           "Failed to send RegisterServiceRequest",
                                                           s_source);
                resultCallback.Invoke(ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND, result);
            }
            return;
        }

        // decode the response payload
        if (prolog.messageType() !=
                1277) {
            getLogger().warning(
                    "Invalid response type " + prolog.messageType() +
                    " for RegisterResolveServiceRequest");
            // invalid response type
            if (resultCallback != null) {
                DetailedResult result = new DetailedResult(DetailedResult.Category.INVALID_RESPONSE_TYPE,
                                                           "Invalid response type for RegisterResolveServiceRequest",
                                                           s_source);
                resultCallback.Invoke(ServiceManagerComm_Type.ResultTypes.INVALID_RESPONSE_TYPE, result);
            }
            return;
        }

        DetailedResult result1 = DetailedResult.SUCCESS;
        ServiceManagerComm_Type.ResultTypes commResult = ServiceManagerComm_Type.ResultTypes.SUCCESS;

        try {
            ByteBufferInputStream istream =
                new ByteBufferInputStream(payload);
            RegisterResolveServiceResponse rrsRsp = new RegisterResolveServiceResponse();
            BerDecoderUtil.decode(istream, rrsRsp);
            if (Logger.isLoggable(TraceLevel.Info)) {
                getLogger().log(TraceLevel.Info,
                        ctx + "--> RegisterResolveServiceResponse = " +
                        PlainTextEncoderUtil.encodeToString(rrsRsp));
            }
            // The result is taken from the server's result code in every decoded case, so a
            // successful response also reaches the callback as the server's own result rather than
            // DetailedResult.SUCCESS.
            result1 = new DetailedResult(rrsRsp.resultCode());
            if (result1.isFailure()) {
                d_logger.log(TraceLevel.Info,
                        "RegisterResolveServiceRequest returned error from server, " +
                        result1);
                commResult =
                    ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND;
            }
        } catch (IOException e) {
            getLogger().warning(
                    "Failed decoding response for RegisterResolveServiceRequest " +
                    "(RegisterResolveServiceResponse), " + e);
            result1 = new DetailedResult(DetailedResult.Category.DECODING_FAILED,
                                         "RegisterResolveServiceResponse decoding failed",
                                         s_source);
            commResult =
                ServiceManagerComm_Type.ResultTypes.DECODING_FAILED;
        }

        if (resultCallback != null) {
            resultCallback.Invoke(commResult, result1);
        }
    }

    /// <summary>
    /// Sends one entry per service code, in list order. The handler keeps the same list because
    /// response entries are matched to the codes by position. The outcome arrives in
    /// handleRegisterRequestServiceCb.
    /// </summary>
    public int registerRequestService(IList<int> serviceCodes,
            ServiceImpl service,
            UserHandleImpl identity,
            ServiceManagerCommCallback callback, ConnectionContext ctx) {
        //
        // msg payload
        //
        RegisterRequestServiceRequest request = new RegisterRequestServiceRequest();
        for (int i = 0; i < serviceCodes.Count; ++i) {
            RegisterRequestServiceRequestEntry entry =
                new RegisterRequestServiceRequestEntry();
            entry.setServiceCode(serviceCodes[i]);
            // Entry order must follow serviceCodes, because the response handler indexes
            // serviceCodes with the position of each response entry.
            request.list().Add(entry);
        }

        // setup callback
        RequestServiceRegistrationResponseHandler responseHandler =
                new RequestServiceRegistrationResponseHandler(ctx, service, serviceCodes, identity, callback, this);

        return sendRequest(identity, request,
                1278,
                0,
                new PlatformProxy.ResponseCallback(responseHandler.onRequestServiceRegisterResponse),
                ctx
                );
    }

    /// <summary>
    /// Finishes a request-service registration. Send failures, an unexpected message type (anything
    /// but 1279) and decoding failures are each reported once and end the method. Otherwise every
    /// per-code result is checked. Full success records the provider identity and reports SUCCESS.
    /// Any failure deregisters the codes that did succeed and reports the first error.
    /// </summary>
    private void handleRegisterRequestServiceCb(
            PlatformProxy.RequestResult result,
            MessageProlog prolog,
            ByteBuffer payload,
            ConnectionContext ctx,
            ServiceImpl service,
            IList<int> serviceCodes,
            UserHandleImpl identity,
            ServiceManagerCommCallback resultCallback) {
        if (result != PlatformProxy.RequestResult.SUCCESS) {
            d_logger.log(TraceLevel.Error,
                    "Failed to send RegisterRequestService (status = " +
                    result + ")");
            if (resultCallback != null) {
                resultCallback.Invoke(
                    ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND,
                    new DetailedResult(DetailedResult.Category.FAILED_TO_SEND,
                                       "Failed to send RegisterRequestService",
                                       s_source));
            }
            return;
        }
        if (prolog.messageType() !=
                1279) {
            d_logger.log(TraceLevel.Error,
                    "Invalid response type for RegisterRequestServiceRequest");
            if (resultCallback != null) {
                resultCallback.Invoke(
                    ServiceManagerComm_Type.ResultTypes.INVALID_RESPONSE_TYPE,
                    new DetailedResult(DetailedResult.Category.INVALID_RESPONSE_TYPE,
                                       "Invalid response type for RegisterRequestServiceRequest",
                                       s_source));
            }
            return;
        }

        RegisterRequestServiceResponse rsp = null;
        // decode message payload
        try {
            ByteBufferInputStream istream = new ByteBufferInputStream(payload);
            rsp = new RegisterRequestServiceResponse();
            BerDecoderUtil.decode(istream, rsp);
            if (Logger.isLoggable(TraceLevel.Info)) {
                getLogger().log(TraceLevel.Info,
                        ctx + " --> RegisterRequestServiceResponse = " +
                        PlainTextEncoderUtil.encodeToString(rsp));
            }
        } catch (IOException e) {
            // On a decoding failure nothing is deregistered, because it is unknown which codes the
            // server accepted.
            d_logger.log(TraceLevel.Error,
                    "RegisterSubscriptionServiceResponse decoding failed, " +
                    e);
            if (resultCallback != null) {
                resultCallback.Invoke(
                    ServiceManagerComm_Type.ResultTypes.DECODING_FAILED,
                    new DetailedResult(
                            DetailedResult.Category.DECODING_FAILED,
                            "RegisterSubscriptionServiceResponse decoding failed",
                            s_source,
                            "IO_ERROR",
                            ""));
            }
            return;
        }

        // This relies on the response having at most as many entries as codes were sent, since
        // serviceCodes[i] would throw for an entry beyond the end of that list.
        List<RegisterRequestServiceResponseEntry> responseEntries =
                                                                rsp.list();
        // The flag also guards the error field, so only the details of the first failed entry are
        // kept.
        bool allInitialRegistrationSucceeded = true;
        List<int> succeededSvcCodes = new List<int>();
        DetailedResult error = null;

        for (int i = 0; i < responseEntries.Count; ++i) {
            ResultCode rc = responseEntries[i].resultCode();
            int ret = rc.result().toInt();
            // For example, codes [10, 20, 30] with result codes [0, 5, 0] collect [10, 30] as
            // succeeded, and the error is built from the entry for 20.
            if (ret == 0) {
                succeededSvcCodes.Add(serviceCodes[i]);
            }
            else {
                d_logger.log(TraceLevel.Error,
                        "Request service registration for serviceCode=" +
                                serviceCodes[i] +
                                " failed with error: " + rc.result());
                if (allInitialRegistrationSucceeded) {
                    allInitialRegistrationSucceeded = false;
                    error = new DetailedResult(
                            DetailedResult.Category.REQUEST_FAILED,
                            rc.resultText(),
                            rc.sourceId(),
                            rc.category(),
                            rc.subcategory());
                }
            }
        }

        if (allInitialRegistrationSucceeded) {
            d_logger.info("Request service registration successful!");
            // The provider identity is set on the service only when every code registered.
            service.setProviderIdentity(identity);
            if (resultCallback != null) {
                resultCallback.Invoke(
                     ServiceManagerComm_Type.ResultTypes.SUCCESS,
                     DetailedResult.SUCCESS);
            }
        }
        else {
            // Failed to register request service.  Deregister
            // the successfully registered request service.
            deregisterService(succeededSvcCodes, identity, ctx);

            // The deregistration is sent without waiting for its response, and the callback then
            // gets REQUEST_FAILED with the first entry's error.
            if (resultCallback != null) {
                resultCallback.Invoke(
                    ServiceManagerComm_Type.ResultTypes.REQUEST_FAILED,
                    error);
            }
        }
    }

    // --------------------------------
    // Start of requests orchestration

    public int registerSubscriptionRequestService(ServiceImpl service,
            UserHandleImpl identity,
            ServiceRegistrationOptionsImpl registrationOptionsImpl,
            ServiceManagerCommCallback callback,
            ConnectionContext connectionContext) {
        // Entry point for a full registration. A service with event definitions first registers
        // its subscription service; the response goes through SubscriptionServiceRegistrationCb to
        // registerSubscriptionServiceCb, which goes on to the request services. A service without
        // event definitions goes straight to request registration with a SUCCESS result and no
        // subscription code, so a later failure on that path has no subscription to deregister.
        if (service.NumEventDefinitions > 0) {
          int subscriptionSvcCode = service.serviceId();
          SubscriptionServiceRegistrationCb callb =
              new SubscriptionServiceRegistrationCb(
                  service, subscriptionSvcCode, connectionContext, identity,
                  callback, this);
          // A nonzero return means the subscription request was never sent, and no callback
          // follows for it.
          return registerSubscriptionService(
              service, identity, registrationOptionsImpl,
              new ServiceManagerCommCallback(
                  callb.onSubscriptionServiceRegisterResponse),
              connectionContext);
        }
        else {
            return toRegisterRequestService(
                ServiceManagerComm_Type.ResultTypes.SUCCESS,
                DetailedResult.SUCCESS, service, null, connectionContext,
                identity, callback);
        }
    }

    /// <summary>
    /// Second stage, invoked with the subscription registration's outcome. On failure the outcome
    /// is passed through unchanged, since nothing was registered. On success it continues to
    /// request registration. callback is invoked without a null check here, so it must be non-null
    /// on this path.
    /// </summary>
    public void registerSubscriptionServiceCb(
                                ServiceManagerComm_Type.ResultTypes commResult,
                                DetailedResult result,
                                ServiceImpl service,
                                int? subscriptionSvcCode,
                                ConnectionContext ctx,
                                UserHandleImpl identity,
                                ServiceManagerCommCallback callback)
    {
        if (result.isFailure()) {
            callback.Invoke(commResult, result);
            return;
        }
        int rc = toRegisterRequestService(commResult, result,
            service, subscriptionSvcCode, ctx, identity,
            callback);
        // A nonzero rc means the request registration was not sent. handleRequestResultCb then
        // reports FAILED_TO_SEND and deregisters the subscription service code that had already
        // succeeded.
        if (rc != 0) {
            DetailedResult tmpResult =
                new DetailedResult(DetailedResult.Category.FAILED_TO_SEND, "Failed to send RegisterSubscriptionService", s_source);

            handleRequestResultCb(
                    ServiceManagerComm_Type.ResultTypes.FAILED_TO_SEND,
                    tmpResult,
                    subscriptionSvcCode,
                    ctx,
                    identity,
                    callback);
        }
    }

    /// <summary>
    /// Collects the distinct service codes of the service's operations in first-seen order; for
    /// example, operation codes 7, 9, 7 give [7, 9]. With at least one code it registers them and
    /// returns that call's code. With none it passes commResult and result straight to callback and
    /// returns 0; those two arguments matter only in that case.
    /// </summary>
    public int toRegisterRequestService(ServiceManagerComm_Type.ResultTypes commResult,
                              DetailedResult result,
                              ServiceImpl service,
                              int? subscriptionSvcCode,
                              ConnectionContext ctx,
                              UserHandleImpl identity,
                              ServiceManagerCommCallback callback)
    {
        Dictionary<int, int> serviceCodeMap = new Dictionary<int, int>();
        List<int> serviceCodes = new List<int>();
        for (int i = 0; i < service.NumOperations; ++i) {
            int svcCode = ((OperationImpl)service.GetOperation(i)).serviceId();
            // The dictionary serves only as a seen-set for removing duplicates; its values are
            // unused placeholders.
            if (!serviceCodeMap.ContainsKey(svcCode)) {
                serviceCodes.Add(svcCode);
                serviceCodeMap.Add(svcCode, 0);
            }
        }
        if (serviceCodes.Count > 0) {
          // The response to this stage ends in handleRequestResultCb, which also removes the
          // subscription registration if this stage fails.
          RequestServiceRegistrationCb reqSvcRegCb =
              new RequestServiceRegistrationCb(
                  service, subscriptionSvcCode, ctx, identity, callback, this);
          int rc = registerRequestService(
              serviceCodes, service, identity,
              new ServiceManagerCommCallback(
                  reqSvcRegCb.onRequestServiceRegisterResponse),
              ctx);
          if (rc != 0) {
              serviceCodeMap.Clear();
              return rc;
          }
          else {
              return 0;
          }
        }
        else {
            callback.Invoke(commResult, result);
            return 0;
        }
    }

    /// <summary>
    /// Final stage. On a failed result it sends a deregistration for the subscription service code,
    /// if one was registered, and then invokes callback with the outcome in every case. callback
    /// must be non-null.
    /// </summary>
    private void handleRequestResultCb(ServiceManagerComm_Type.ResultTypes commResult,
                                       DetailedResult result,
                                       int? subscriptionSvcCode,
                                       ConnectionContext ctx,
                                       UserHandleImpl identity,
                                       ServiceManagerCommCallback callback)
    {
        if (result.isFailure()) {
            if (subscriptionSvcCode != null) {
                List<int> codes = new List<int>();
                codes.Add(subscriptionSvcCode.Value);
                deregisterService(codes, identity, ctx);
            }
        }
        callback.Invoke(commResult, result);
    }

    /// <summary>
    /// Receives the response to a deregistration and discards it; no outcome of a deregistration
    /// reaches any caller.
    /// </summary>
    private bool deregisterServiceResponseCallback(
                       PlatformProxy.RequestResult result,
                       MessageProlog prolog,
                       ByteBuffer payload,
                       RequestProvider.RequestId requestId) {
        return false;
    }

    /// <summary>
    /// An empty list returns without sending anything. Otherwise one entry is sent per code.
    /// sendRequest's return value is not checked here, so an encoding failure of this request is
    /// only logged.
    /// </summary>
    public void deregisterService(IList<int> serviceCodes,
                              UserHandleImpl identity,
                              ConnectionContext connectionContext) {
        if (serviceCodes.Count == 0) {
            return;
        }
        DeregisterService request = new DeregisterService();
        foreach (int serviceCode in serviceCodes) {
            DeregisterServiceEntry entry = new DeregisterServiceEntry();
            entry.setServiceCode(serviceCode);
            request.list().Add(entry);
        }

        sendRequest(identity, request,
                    1264,
                    0,
                    new PlatformProxy.ResponseCallback(
                        deregisterServiceResponseCallback),
                    connectionContext);
    }

    /// <summary>
    /// Keeps a registration's context so that the proxy's four-argument ResponseCallback can reach
    /// the matching handle method with it. The full constructor serves subscription registration.
    /// The short one leaves options, service and identity null and must only be paired with
    /// onResolveServiceRegisterResponse, since onSubscriptionServiceRegisterResponse reads
    /// registrationOptions.
    /// </summary>
    private class RegistrationResponseHandler {
        private ServiceRegistrationOptionsImpl registrationOptions;
        private ServiceImpl service;
        private UserHandleImpl providerIdentity;
        private ServiceManagerCommCallback callback;
        private ConnectionContext ctx;
        private readonly ServiceManagerCommV3 enclosingInstance;

        public RegistrationResponseHandler(
                                    ConnectionContext ctx,
                                    ServiceRegistrationOptionsImpl registrationOptions,
                                    ServiceImpl service,
                                    UserHandleImpl providerIdentity,
                                    ServiceManagerCommCallback callback,
                                    ServiceManagerCommV3 enclosingInstance) {
            this.ctx = ctx;
            this.registrationOptions = registrationOptions;
            this.service = service;
            this.providerIdentity = providerIdentity;
            this.callback = callback;
            this.enclosingInstance = enclosingInstance;
        }

        public RegistrationResponseHandler(
                                    ConnectionContext ctx,
                                    ServiceManagerCommCallback callback,
                                    ServiceManagerCommV3 enclosingInstance) {
            this.ctx = ctx;
            this.callback = callback;
            this.enclosingInstance = enclosingInstance;
        }

        /// <summary>
        /// Group id and priority are read from the options when the response arrives, not when the
        /// request was sent.
        /// </summary>
        public bool onSubscriptionServiceRegisterResponse(
                            PlatformProxy.RequestResult result,
                            MessageProlog prolog,
                            ByteBuffer payload,
                            RequestProvider.RequestId requestId)
        {
            this.enclosingInstance.handleRegisterSubscriptionResponseCb(
                        result,
                        prolog,
                        payload,
                        ctx,
                        registrationOptions.groupId(),
                        registrationOptions.servicePriority(),
                        service,
                        providerIdentity,
                        callback);
            return true;
        }

        public bool onResolveServiceRegisterResponse(
                          PlatformProxy.RequestResult result,
                          MessageProlog prolog,
                          ByteBuffer payload,
                          RequestProvider.RequestId requestId)
        {
            this.enclosingInstance.handleRegisterResolveServiceResponse(
                result, prolog, payload, ctx, callback);
            return true;
        }
    }

    /// <summary>
    /// Keeps a reference to the same code list that built the request, so response entries can be
    /// matched to codes by position; a change to that list before the response arrives would change
    /// the matching.
    /// </summary>
    private class RequestServiceRegistrationResponseHandler {
        private ConnectionContext d_ctx;
        private ServiceImpl d_service;
        private IList<int> d_serviceCodes;
        private UserHandleImpl d_identity;
        private ServiceManagerCommCallback d_callback;
        private readonly ServiceManagerCommV3 d_enclosingInstance;

        public RequestServiceRegistrationResponseHandler(
                        ConnectionContext ctx,
                        ServiceImpl service,
                        IList<int> serviceCodes,
                        UserHandleImpl identity,
                        ServiceManagerCommCallback callback,
                        ServiceManagerCommV3 enclosingInstance) {
            this.d_ctx = ctx;
            this.d_service = service;
            this.d_serviceCodes = serviceCodes;
            this.d_identity = identity;
            this.d_callback = callback;
            this.d_enclosingInstance = enclosingInstance;
        }

        public bool onRequestServiceRegisterResponse(
                            PlatformProxy.RequestResult result,
                            MessageProlog prolog,
                            ByteBuffer payload,
                            RequestProvider.RequestId requestId)
        {
            this.d_enclosingInstance.handleRegisterRequestServiceCb(
                    result, prolog, payload, d_ctx, d_service, d_serviceCodes,
                    d_identity, d_callback);
            return true;
        }
    }

    /// <summary>
    /// Adapts the two-argument ServiceManagerCommCallback to registerSubscriptionServiceCb,
    /// carrying along the context the next stage needs. d_subscriptionSvcCode is the service's own
    /// id, kept so it can be deregistered if request registration later fails.
    /// </summary>
    private class SubscriptionServiceRegistrationCb {
        private ServiceImpl d_service;
        private int? d_subscriptionSvcCode;
        private ConnectionContext d_ctx;
        private UserHandleImpl d_identity;
        private ServiceManagerCommCallback d_callback;
        private ServiceManagerCommV3 d_enclosingInstance;

        public SubscriptionServiceRegistrationCb(
            ServiceImpl service, int? subscriptionSvcCode, ConnectionContext ctx,
            UserHandleImpl identity, ServiceManagerCommCallback callback,
            ServiceManagerCommV3 enclosingInstance)
        {
            this.d_service = service;
            this.d_subscriptionSvcCode = subscriptionSvcCode;
            this.d_ctx = ctx;
            this.d_identity = identity;
            this.d_callback = callback;
            this.d_enclosingInstance = enclosingInstance;
        }

        public void onSubscriptionServiceRegisterResponse(
           ServiceManagerComm_Type.ResultTypes commResult,
           DetailedResult result)
        {
            d_enclosingInstance.registerSubscriptionServiceCb(
                commResult, result, d_service,
                d_subscriptionSvcCode, d_ctx,
                d_identity, d_callback);
        }
    }

    /// <summary>
    /// Routes the request-registration outcome to handleRequestResultCb. d_subscriptionSvcCode is
    /// null when no subscription service was registered, in which case a failure deregisters
    /// nothing extra.
    /// </summary>
    private class RequestServiceRegistrationCb {
        private ServiceImpl d_service;
        private int? d_subscriptionSvcCode;
        private ConnectionContext d_ctx;
        private UserHandleImpl d_identity;
        private ServiceManagerCommCallback d_callback;
        private ServiceManagerCommV3 d_enclosingInstance;

        public RequestServiceRegistrationCb(
            ServiceImpl service, int? subscriptionSvcCode, ConnectionContext ctx,
            UserHandleImpl identity, ServiceManagerCommCallback callback,
            ServiceManagerCommV3 enclosingInstance)
        {
            this.d_service = service;
            this.d_subscriptionSvcCode = subscriptionSvcCode;
            this.d_ctx = ctx;
            this.d_identity = identity;
            this.d_callback = callback;
            this.d_enclosingInstance = enclosingInstance;
        }

        public void onRequestServiceRegisterResponse(
           ServiceManagerComm_Type.ResultTypes commResult,
           DetailedResult result)
        {
            d_enclosingInstance.handleRequestResultCb(
                commResult, result, d_subscriptionSvcCode, d_ctx,
                d_identity, d_callback);
        }
    }

}
}
