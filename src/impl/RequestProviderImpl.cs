/*
 * Sends requests through a PlatformProxy: each request is BER-encoded behind a MessageProlog, and
 * every part in flight is tracked so that responses, cancels, timeouts, resubmits and failover can
 * find it. A RequestHandle stands for one logical request and holds the RequestIds of all its
 * parts. d_pendingRequests maps each RequestId to the PendingRequest that was sent.
 * d_cidRequestMap maps a CorrelationID to its handle so that cancels can find it. processResponse
 * is the callback handed to the proxy with every send. It reports PARTIAL_RESPONSE until the last
 * part of a handle answers. d_lock guards both maps, and each RequestHandle guards its own id set
 * with its own lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.exception;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.util;
using ByteBuffer = Talrotrolp.Bravelor.impl.infr.io.ByteBuffer;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Tracks every request it sends until a final response, a cancel, a timeout or a failover
    /// resend settles it.
    /// </summary>
    internal class RequestProviderImpl : RequestProvider
    {
        /// <summary>
        /// The logger name carries the session id, so log lines from different sessions stay apart.
        /// </summary>
        public RequestProviderImpl(PlatformProxy platformProxy, int sessionId)
        {
            d_logger = Logger.getLogger("bravelor.Session.RequestProvider." + sessionId);
            d_platformProxy = platformProxy;
            // The map is sorted by RequestIdComparer, so failover walks the pending requests in
            // that order.
            d_pendingRequests = new SortedDictionary<RequestId, PendingRequest>(
                                    new RequestIdComparer());
            // The canceler keeps a reference back to this provider and routes cancels to
            // cancelRequest(IList).
            d_correlationCanceler = new AnonymousCorrelationCanceler(this);
            d_cidRequestMap = new Dictionary<CorrelationID, RequestHandle>();
            d_lock = new Object();
        }

        /// <summary>
        /// The handle gets no service and no operation, so the private sendRequest always sends
        /// this as one part, with forced buffering. A QueueOverflowException is caught here and
        /// dropped, so the caller gets no signal. The handle has already been cleared by
        /// sendRequestSinglePart before it rethrows.
        /// </summary>
        public override void sendForceRequest(ResponseHandler responseHandler,
                                      UserHandleImpl identity,
                                      Encodeable request,
                                      CorrelationID cid,
                                      short msgType,
                                      long serviceCode,
                                      MessageOptionAddressStack srcAddress,
                                      MessageOptionAddressStack destAddress,
                                      IList<MessageOption> userOptionsList,
                                      bool registerRequest,
                                      bool needFailover,
                                      long timeoutMillis)
        {
            try
            {
                RequestHandle handle = new RequestHandle(cid, userOptionsList, identity);

                sendRequest(responseHandler,
                            handle,
                            request,
                            msgType,
                            serviceCode,
                            srcAddress,
                            destAddress,
                            registerRequest,
                            true,
                            needFailover,
                            timeoutMillis);
            }
            catch (QueueOverflowException)
            {
            }
        }

        /// <summary>
        /// Same as the overload above, but the handle carries the service and the operation. That
        /// lets the private sendRequest split the request on the operation's pivot array.
        /// </summary>
        public override void sendForceRequest(ResponseHandler responseHandler,
                                      UserHandleImpl identity,
                                      Encodeable request,
                                      CorrelationID cid,
                                      ServiceImpl service,
                                      OperationImpl operation,
                                      short msgType,
                                      long serviceCode,
                                      MessageOptionAddressStack srcAddress,
                                      MessageOptionAddressStack destAddress,
                                      IList<MessageOption> userOptionsList,
                                      bool registerRequest,
                                      bool needFailover,
                                      long timeoutMillis)
        {
            try
            {
                RequestHandle handle = new RequestHandle(cid,
                                                         service,
                                                         userOptionsList,
                                                         identity,
                                                         operation);

                sendRequest(responseHandler,
                            handle,
                            request,
                            msgType,
                            serviceCode,
                            srcAddress,
                            destAddress,
                            registerRequest,
                            true,
                            needFailover,
                            timeoutMillis);
            }
            catch (QueueOverflowException)
            {
            }
        }

        /// <summary>
        /// Sends on the given ConnectionContext, which makes sendRequestSinglePart use the proxy
        /// overload that takes a connection. No addresses or user options are passed. The request
        /// is registered and buffering is forced. needFailover is false and the timeout is 0, so
        /// failover skips it and no timer is armed.
        /// </summary>
        public override void sendForceRequest(ResponseHandler responseHandler,
                              UserHandleImpl identity,
                              Encodeable request,
                              CorrelationID cid,
                              ServiceImpl service,
                              OperationImpl operation,
                              short msgType,
                              long serviceCode,
                              ConnectionContext ctx)
        {
            try {
                RequestHandle handle = new RequestHandle(cid,
                                                         service,
                                                         null,
                                                         identity,
                                                         operation,
                                                         ctx);

                sendRequest(responseHandler,
                            handle,
                            request,
                            msgType,
                            serviceCode,
                            null,
                            null,
                            true,
                            true,
                            false,
                            0);
            }
            catch (QueueOverflowException)
            {

            }
        }

        /// <summary>
        /// The only public path that does not force buffering. Unlike the sendForceRequest
        /// overloads it lets QueueOverflowException and EncodingErrorException reach the caller.
        /// </summary>
        public override void sendRequest(ResponseHandler responseHandler,
                                        UserHandleImpl identity,
                                        Encodeable request,
                                        CorrelationID cid,
                                        ServiceImpl service,
                                        OperationImpl operation,
                                        short msgType,
                                        long serviceCode,
                                        MessageOptionAddressStack srcAddress,
                                        MessageOptionAddressStack destAddress,
                                        IList<MessageOption> userOptionsList,
                                        bool registerRequest,
                                        bool needFailover,
                                        long timeoutMillis)
        {
            RequestHandle handle = new RequestHandle(cid,
                                                     service,
                                                     userOptionsList,
                                                     identity,
                                                     operation);

            sendRequest(responseHandler,
                        handle,
                        request,
                        msgType,
                        serviceCode,
                        srcAddress,
                        destAddress,
                        registerRequest,
                        false,
                        needFailover,
                        timeoutMillis);
        }

        /// <summary>
        /// Registers the correlation id, picks a single-part or split send, and arms the timeout
        /// only after all parts have gone out. requestInfo stays null unless the request is split,
        /// so a single part carries no request-info option.
        /// </summary>
        private void sendRequest(ResponseHandler responseHandler,
                                 RequestHandle handle,
                                 Encodeable request,
                                 short msgType,
                                 long serviceCode,
                                 MessageOptionAddressStack srcAddress,
                                 MessageOptionAddressStack destAddress,
                                 bool registerRequest,
                                 bool forceBuffering,
                                 bool needFailover,
                                 long timeoutMillis)
        {
            MessageOptionRequestInfo requestInfo = null;
            if (Logger.isLoggable(TraceLevel.Info)) {
                d_logger.info(" <-- Request handle " +  handle.GetHashCode());
            }
            // The handle is mapped before any part is sent, so a cancel by correlation id can find
            // it at once. Reusing a correlation id overwrites the earlier mapping.
            if (handle.CorrelationId != null) {
                lock (d_lock)
                {
                    d_cidRequestMap[handle.CorrelationId] = handle;
                }
            }

            // Only an ElementImpl request whose handle has an operation can be split. Any other
            // request is encoded whole.
            if (!(request is ElementImpl) || handle.Operation == null)
            {
                sendRequestSinglePart(responseHandler,
                                      handle,
                                      request,
                                      msgType,
                                      serviceCode,
                                      srcAddress,
                                      destAddress,
                                      requestInfo,
                                      registerRequest,
                                      forceBuffering,
                                      needFailover);
            }
            else
            {
                ElementImpl requestElement = (ElementImpl) request;
                OperationImpl operation = handle.Operation;
                string pivotElementName = operation.pivotElementName();
                ElementImplArray pivotElement = null;
                int windowSize = 0;
                int maxPivotElementsPerRequest = -1;
                bool splitRequest = false;
                // If the operation has no pivot name, or the lookup fails, windowSize stays 0 and
                // splitRequest stays false, so the request is sent whole. A
                // maxPivotElementsPerRequest of zero or less also means no split.
                if (null != pivotElementName)
                {
                    try
                    {
                        pivotElement =
                            (ElementImplArray) requestElement.GetElement(
                                pivotElementName);
                        maxPivotElementsPerRequest =
                            operation.maxPivotElementsPerRequest();
                        windowSize = pivotElement.NumValues;
                        if (maxPivotElementsPerRequest > 0 &&
                            windowSize > maxPivotElementsPerRequest)
                        {
                            splitRequest = true;
                        }
                    }
                    catch (NotFoundException)
                    {
                        d_logger.warning("Bad schema failed to lookup pivot element: " +
                                 pivotElementName + " for: " +
                                 operation.Name);
                    }
                    catch (InvalidCastException)
                    {
                        d_logger.warning("Bad schema pivot element: " +
                                 pivotElementName + " is  not an array for: " +
                                 operation.Name);
                    }
                }
                // When the handle has no correlation id, a new CorrelationID is passed, so the
                // secure log always receives one.
                SecureLoggingHelper.logCorrelationID(handle.Service.secureLogger(), handle.CorrelationId != null ? handle.CorrelationId : new CorrelationID(), request.ToString());
                if (splitRequest)
                {
                    int start = 0;
                    int requestOrigin = 0;
                    // Each window is [start, end) over the pivot array. For example, 25 values
                    // with a limit of 10 give parts [0,10), [10,20) and [20,25), with
                    // requestOrigin 0, 1 and 2.
                    // d_lock is held across all parts, so no response is processed before every
                    // part is registered.
                    lock (d_lock)
                    {
                    // C# lock is reentrant, so the d_lock taken again inside sendRequestSinglePart
                    // and removeRequest on this thread does not deadlock.
                    while (start < windowSize)
                    {
                        int end = start + maxPivotElementsPerRequest;
                        if (end > windowSize)
                        {
                            end = windowSize;
                        }
                        // The encoding window limits what BerEncoderUtil writes to the pivot
                        // values in [start, end). That is why each call to sendRequestSinglePart
                        // encodes only its own slice of the same request object.
                        pivotElement.setEncodingWindow(start, end);
                        // Each part carries a USER request-info option with its part index, the
                        // offset of its first pivot value and the total pivot count. For the
                        // 25-value example above, the third part gets index 2, offset 20 and total
                        // 25.
                        requestInfo = new MessageOptionRequestInfo(
                            MessageOptionRequestInfo.RequestOrigin.USER,
                            requestOrigin, start, windowSize);
                        sendRequestSinglePart(responseHandler,
                                              handle,
                                              request,
                                              msgType,
                                              serviceCode,
                                              srcAddress,
                                              destAddress,
                                              requestInfo,
                                              registerRequest,
                                              forceBuffering,
                                              needFailover);
                        start += maxPivotElementsPerRequest;
                        ++requestOrigin;
                    }
                    }
                } else {
                    sendRequestSinglePart(responseHandler,
                                          handle,
                                          request,
                                          msgType,
                                          serviceCode,
                                          srcAddress,
                                          destAddress,
                                          requestInfo,
                                          registerRequest,
                                          forceBuffering,
                                          needFailover);
                }
            }

            // The timer fires once after timeoutMillis, because the period is Timeout.Infinite. A
            // timeout of zero or less arms nothing.
            if (timeoutMillis > 0) {
                
                if (Logger.isLoggable(TraceLevel.Info))
                {
                    d_logger.info(String.Format("Set request timer {0} "
                    	+ "milliseconds for request handle {1}",
                    	timeoutMillis, handle.GetHashCode()));   
                }

                TimeoutCbData data = new TimeoutCbData(handle, responseHandler);
                // One timer covers the whole handle, however many parts were sent.
                handle.setTimer(new Timer(
                                          timerCallback, data, (int)timeoutMillis, Timeout.Infinite));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the handle's timer fires. cancelRequest returns true
        /// only if the handle still had outstanding part ids. In that case the handler gets TIMEOUT
        /// with a null prolog and a null payload. Otherwise a final response or an earlier cancel
        /// already completed the handle, and the handler is not called again.
        /// </summary>
        private void timerCallback(object state) {
            RequestHandle requestHandle
                = ((TimeoutCbData)state).RequestHandle;
            ResponseHandler responseHandler
                = ((TimeoutCbData)state).ResponseHandler;
            d_logger.warning("Request timed out for request handle "
            	+ requestHandle.GetHashCode());   

            // Clears the stored timer without disposing it, so a later resetTimer from
            // processResponse or cancelRequest finds nothing to dispose.
            requestHandle.setTimer(null);
            if (cancelRequest(requestHandle) && responseHandler != null) {
                d_logger.warning(String.Format("Cancelled request handle"
                + " {0} and Calling response handler",
                requestHandle.GetHashCode()));
                responseHandler.onResponse(
                                           PlatformProxy.RequestResult.TIMEOUT, null, null);
            }
            else {
           		d_logger.warning(String.Format("Timeout request {0} already got response",
           			requestHandle.GetHashCode()));
            }
        }

        /// <summary>
        /// Encodes one part, builds its prolog, sends it through the proxy and records it. Options
        /// are appended in a fixed order: source address, destination address, request info, then
        /// the user options.
        /// </summary>
        private void sendRequestSinglePart(ResponseHandler responseHandler,
                                           RequestHandle handle,
                                           Encodeable request,
                                           short msgType,
                                           long serviceCode,
                                           MessageOptionAddressStack srcAddress,
                                           MessageOptionAddressStack destAddress,
                                           MessageOptionRequestInfo requestInfo,
                                           bool registerRequest,
                                           bool forceBuffering,
                                           bool needFailover)
        {
            ByteBufferOutputStream oStream = new ByteBufferOutputStream();

            try {
                // If encoding fails, removeRequest clears the whole handle, including any parts of
                // a split request that were already sent. The failure is then rethrown as
                // EncodingErrorException.
                BerEncoderUtil.encode(oStream, request);
            }
            catch (Exception e) {
                removeRequest(handle);
                string message = String.Format("Error encoding request {0} [correlation: {1} msgType: {2} serviceCode: {3}]",
                    request, handle.CorrelationId, msgType, serviceCode);
                d_logger.log(TraceLevel.Error, message, e);
                throw new EncodingErrorException(message,e);
            }

            // The size is read before reset() hands the encoded buffers over, and it becomes the
            // payload length in the prolog.
            int      payloadSize     = oStream.size();
            ByteBuffer[] bufs            = oStream.reset();

            MessageProlog prolog =  new MessageProlog(1,
                    5, 
                    msgType, serviceCode);
            prolog.setPayloadNumBytes(payloadSize);
            prolog.setPayloadEncoding(Encoding.BER);

            // A source address stack also sets the build-address-stack flag. A destination stack
            // sets the source-route flag.
            if (srcAddress != null) {
                prolog.appendOption(srcAddress);
                prolog.setBuildAddressStackFlag(true);
            }

            if (destAddress != null) {
                prolog.appendOption(destAddress);
                prolog.setSourceRouteFlag(true);
            }

            if (requestInfo != null) {
                prolog.appendOption(requestInfo);
            }

            // The user options are shared by every part of the handle and by any resubmit. Null
            // entries are skipped.
            if (handle.UserOptions != null) {
                foreach (MessageOption option in handle.UserOptions)
                {
                    if (option != null)
                    {
                        prolog.appendOption(option);
                    }
                }
            }

            // The prolog and the encoded buffers are kept so that failover can rewind the same
            // bytes and send them again.
            PendingRequest pendingRequest = new PendingRequest(
                    prolog,
                    bufs,
                    needFailover,
                    handle,
                    responseHandler,
                    registerRequest,
                    forceBuffering);
            {
                RequestId requestId;
                // The proxy send and the recording of the id happen under d_lock. A response
                // callback on another thread therefore waits in processResponse until the id is in
                // d_pendingRequests and in the handle.
                lock (d_lock)
                {
                    try
                    {
                        if (null == handle.Connection)
                        {
                            requestId = d_platformProxy.sendRequest(
                                        prolog,
                                        bufs,
                                        handle.Identity,
                                        processResponse,
                                        registerRequest,
                                        forceBuffering);
                        }
                        else
                        {
                            requestId = d_platformProxy.sendRequest(
                                        prolog,
                                        bufs,
                                        handle.Identity,
                                        processResponse,
                                        registerRequest,
                                        forceBuffering,
                                        handle.Connection);
                        }
                    }
                    catch (QueueOverflowException e)
                    {
                        // On queue overflow the whole handle is unregistered before the exception
                        // goes up to the caller.
                        removeRequest(handle);
                        throw e;
                    }
                    d_pendingRequests[requestId] = pendingRequest;
                    // AddRequest ignores the id once the handle is complete, for example after a
                    // cancel, and then the handle does not count this part.
                    handle.AddRequest(requestId);
                }
            }
        }
        /// <summary>
        /// Unregisters the correlation id and drops every pending part of the handle without
        /// sending cancels to the proxy. If the handle was already complete, CompleteRequest
        /// returns null and no pending entries are touched.
        /// </summary>
        private void removeRequest(RequestHandle handle) {
            lock (d_lock) {
                if (handle.CorrelationId != null)
                {
                    d_cidRequestMap.Remove(handle.CorrelationId);
                }
                ICollection<RequestId> removedRequests = handle.CompleteRequest();
                if (removedRequests == null) {
                    return;
                }
                foreach (RequestId requestId in removedRequests)
                {
                    d_pendingRequests.Remove(requestId);
                }
            } 
        }
        /// <summary>
        /// The callback the proxy calls for every response to a request sent here. It returns false
        /// only when the response caused a resubmit. Every other case returns true, including
        /// IO_ERROR, which is not passed on to the response handler.
        /// </summary>
        private bool processResponse(PlatformProxy.RequestResult result,
                                     MessageProlog prolog,
                                     ByteBuffer payload,
                                     RequestId requestId)
        {
            PendingRequest pendingRequest = null;
            lock (d_lock)
            {
                if (result == PlatformProxy.RequestResult.IO_ERROR)
                {
                    return true;
                }
                // A partial response leaves the entry in place for more data. Any other result
                // takes the part out of d_pendingRequests.
                if (result == PlatformProxy.RequestResult.PARTIAL_RESPONSE)
                {
                    d_pendingRequests.TryGetValue(requestId, out pendingRequest);
                }
                else if (d_pendingRequests.TryGetValue(
                                                       requestId, out pendingRequest)) {
                    d_pendingRequests.Remove(requestId);
                }
                // An id that is not pending, for example after a cancel, a removeRequest or a
                // failover swap, is logged and dropped.
                if (pendingRequest == null) {
                    d_logger.warning(String.Format("Unknown request id: "
                    	+ "{0} prolog: {1}", requestId, prolog));
                    return true;
                }

                if (result != PlatformProxy.RequestResult.PARTIAL_RESPONSE)
                {
                    pendingRequest.Handle.RemoveRequest(requestId);
                }
                // A response prolog of message type 1225 is not delivered. Instead,
                // handleResubmitRequest sends its payload as a new request, still under d_lock.
                if (prolog != null && prolog.messageType() == 1225) {
                    handleResubmitRequest(pendingRequest,
                                          requestId,
                                          prolog,
                                          payload);
                    return false;
                }
                // While other parts are still outstanding, a SUCCESS is reported as
                // PARTIAL_RESPONSE. With three parts, the first SUCCESS leaves a count of 2 and
                // the second a count of 1, so both become PARTIAL_RESPONSE. The third leaves 0 and
                // goes through as SUCCESS.
                if (pendingRequest.Handle.RequestCount > 0 &&
                    result == PlatformProxy.RequestResult.SUCCESS)
                {
                    result = PlatformProxy.RequestResult.PARTIAL_RESPONSE;
                }
                // A final result unregisters the correlation id and stops the timer, so a later
                // timeout cannot fire for this handle.
                if (result != PlatformProxy.RequestResult.PARTIAL_RESPONSE)
                {
                    if (pendingRequest.Handle.CorrelationId != null)
                    {
                        d_cidRequestMap.Remove(pendingRequest.Handle.CorrelationId);
                    }
                    pendingRequest.Handle.resetTimer();
                    // A final result that is not SUCCESS completes the handle and cancels any
                    // sibling parts still pending on the proxy. An IOException from a cancel is
                    // ignored, so the remaining siblings are still tried.
                    if (result != PlatformProxy.RequestResult.SUCCESS) {
                        ICollection<RequestId> removedRequests 
                            = pendingRequest.Handle.CompleteRequest();
                        if (removedRequests != null)
                        {
                            foreach (RequestId reqToBeCancelledId in removedRequests)
                            {
                                if (d_pendingRequests.Remove(reqToBeCancelledId))
                                {
                                    try
                                    {
                                        d_platformProxy.cancelRequest(reqToBeCancelledId);
                                    }
                                    catch (IOException)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Logging and the handler call happen after d_lock is released, so the response
            // handler runs without the provider's lock. pendingRequest is non-null here, because
            // an unknown id returned earlier.
            d_logger.info(String.Format(" --> Response for requestId:"
            	+ " {0}, result: {1}, request handle: {2}",
            		requestId, result, pendingRequest.Handle.GetHashCode()));
            if (pendingRequest.ResponseHandler != null)
            {
                pendingRequest.ResponseHandler.onResponse(result, prolog, payload);
            }
            return true;
        }
        /// <summary>
        /// The whole list is cancelled under d_lock. Null ids and ids with no mapped handle are
        /// skipped.
        /// </summary>
        private void cancelRequest(IList<CorrelationID> correlators)
        {
            lock (d_lock)
            {
                foreach(CorrelationID cid in correlators) {
                    if (cid != null) { 
                        RequestHandle handle;
                        if (d_cidRequestMap.TryGetValue(cid, out handle)) {
                            cancelRequest(handle);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only if the handle still had part ids when it was completed. In that case
        /// its timer is stopped and a cancel goes to the proxy for every id still in
        /// d_pendingRequests. A handle that was already complete, or that had no ids, returns
        /// false, and its timer is left alone.
        /// </summary>
        private bool cancelRequest(RequestHandle handle)
        {
            // The secure log needs both a service and a correlation id, so handles built by the
            // first sendForceRequest overload skip it.
            if (handle.Service != null && handle.CorrelationId != null) {
               SecureLoggingHelper.logCorrelationID(handle.Service.secureLogger(), 
                                                    handle.CorrelationId, 
                                                    "Cancel request");
            }
            ICollection<RequestId> requestsToBeCancelled;
            lock (d_lock)
            {
                if (handle.CorrelationId != null)
                {
                    d_cidRequestMap.Remove(handle.CorrelationId);
                }
                // The handle is marked complete even if its id set is empty, so any later
                // AddRequest for it is ignored.
                requestsToBeCancelled = handle.CompleteRequest();
                if (null == requestsToBeCancelled || requestsToBeCancelled.Count == 0)
                {
                    return false;
                }
                handle.resetTimer();
                foreach (RequestId requestId in requestsToBeCancelled)
                {
                    if (d_pendingRequests.Remove(requestId))
                    {
                        try
                        {
                            d_platformProxy.cancelRequest(requestId);
                        }
                        catch (IOException)
                        {
                            d_logger.verbose("Sending cancellation request failed with IOException");
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the same canceler instance on every call.
        /// </summary>
        public override CorrelationCanceler correlationCanceler()
        {
            return d_correlationCanceler;
        }

        /// <summary>
        /// Called from processResponse while d_lock is held, which is what guards its writes to
        /// d_pendingRequests. The resume payload becomes the single buffer of a new request. That
        /// request has the old message type, the service code of the resume prolog, the option
        /// findOption(2) returns when present, an AUTO request-info option, and the handle's user
        /// options.
        /// </summary>
        private void handleResubmitRequest(PendingRequest oldRequest,
                                           RequestId oldRequestId,
                                           MessageProlog resumeProlog,
                                           ByteBuffer resumeReqPayload) {
            ByteBuffer[] newPayload = new ByteBuffer[1];
            newPayload[0] = resumeReqPayload;
            int newPayloadSize = resumeReqPayload.remaining();

            MessageProlog newProlog = new MessageProlog(oldRequest.Prolog.messageType(),
                    resumeProlog.serviceCode());
            newProlog.setPayloadNumBytes(newPayloadSize);
            newProlog.setPayloadEncoding(Encoding.BER);

            RawOption contextIdOption =
                resumeProlog.findOption(2);
            if (contextIdOption != null)
            {
                newProlog.appendOption(contextIdOption);
            }

            MessageOptionRequestInfo requestInfo =
                new MessageOptionRequestInfo(MessageOptionRequestInfo.RequestOrigin.AUTO);
            newProlog.appendOption(requestInfo);

            if (oldRequest.Handle.UserOptions != null) {
                foreach (MessageOption option in oldRequest.Handle.UserOptions) {
                    if (option != null) {
                        newProlog.appendOption(option);
                    }
                }
            }

            RequestId requestId;
            {
                // Always registered and buffered. On queue overflow it returns without notifying
                // the response handler.
                try {
                    requestId = d_platformProxy.sendRequest(
                                newProlog,
                                newPayload,
                                oldRequest.Handle.Identity,
                                processResponse,
                                true,
                                true);
                } catch (QueueOverflowException) {
                    return;
                }
                // The new id takes the old id's place in the map and in the handle. The same
                // PendingRequest is kept, so its response handler and failover flag carry over.
                d_pendingRequests[requestId] = oldRequest;
                oldRequest.Handle.RemoveRequest(oldRequestId);
                oldRequest.Handle.AddRequest(requestId);
            }
        }

        /// <summary>
        /// Swaps in an empty pending map under d_lock, then resends, with forced buffering, each
        /// request flagged NeedFailover. Each resend gets a new id in the new map and in its
        /// handle. Requests without the flag are simply left out, so their responses are treated as
        /// unknown ids. The loop stops at the first QueueOverflowException, and any entries not yet
        /// resent are left out of the new map.
        /// </summary>
        public override void failover()
        {
            lock (d_lock)
            {
                SortedDictionary<RequestId, PendingRequest> pendingRequests
                    = d_pendingRequests;

                d_pendingRequests = new SortedDictionary<RequestId, PendingRequest>(
                                        new RequestIdComparer());

                foreach (KeyValuePair<
                            RequestId,
                            PendingRequest> requestKvp in pendingRequests)
                {
                    PendingRequest pendingRequest = requestKvp.Value;
                    if (pendingRequest.NeedFailover)
                    {
                        // The buffers were read by the first send, so each one is rewound to send
                        // the same bytes again from the start.
                        foreach (ByteBuffer buf in pendingRequest.Payload)
                        {
                            buf.rewind();
                        }
                        RequestId requestId;
                        try{
                            requestId = d_platformProxy.sendRequest(
                            pendingRequest.Prolog,
                            pendingRequest.Payload,
                            pendingRequest.Handle.Identity,
                            processResponse,
                            pendingRequest.RegisterRequest,
                            true);
                        } catch (QueueOverflowException) {
                            return;
                        }
                        d_pendingRequests[requestId] = pendingRequest;
                        pendingRequest.Handle.RemoveRequest(requestKvp.Key);
                        pendingRequest.Handle.AddRequest(requestId);
                    }
                }
            }
        }

        /// <summary>
        /// One logical request: its correlation id, its send context and the set of RequestIds of
        /// its parts that are still outstanding. Once CompleteRequest has run, the set is null,
        /// AddRequest and RemoveRequest do nothing, and RequestCount reads 0.
        /// </summary>
        private class RequestHandle
        {
            public RequestHandle()
            {
                d_requestIds = new Dictionary<RequestId, RequestId>();
                d_lock = new Object();
                d_isComplete = false;
                d_timerHandle = null;
                d_ctx = null;
            }

            public RequestHandle(
                    CorrelationID correlationId,
                    IList<MessageOption> userOptions,
                    UserHandleImpl identity) : this()
            {
                d_correlationId = correlationId;
                d_userOptions = userOptions;
                d_identity = identity;
            }
            public RequestHandle(
                    CorrelationID correlationId,
                    ServiceImpl service,
                    IList<MessageOption> userOptions,
                    UserHandleImpl identity,
                    OperationImpl operation) : this()
            {
                d_correlationId = correlationId;
                d_service = service;
                d_userOptions = userOptions;
                d_identity = identity;
                d_operation = operation;
            }
            public RequestHandle(
                    CorrelationID correlationId,
                    ServiceImpl service,
                    IList<MessageOption> userOptions,
                    UserHandleImpl identity,
                    OperationImpl operation,
                    ConnectionContext ctx) : this()
            {
                d_correlationId = correlationId;
                d_service = service;
                d_userOptions = userOptions;
                d_identity = identity;
                d_operation = operation;
                d_ctx = ctx;
            }

            public CorrelationID CorrelationId {
                get { return d_correlationId; }
            }
            public UserHandleImpl Identity {
                get { return d_identity; }
            }
            public IList<MessageOption> UserOptions {
                get { return d_userOptions; }
            }
            public ServiceImpl Service {
                get { return d_service; }
            }
            public OperationImpl Operation {
                get { return d_operation; }
            }
            public bool IsComplete {
                get { return d_isComplete; }
            }
            public ConnectionContext Connection {
                get { return d_ctx; }
            }
            /// <summary>
            /// Only the first call returns the ids and marks the handle complete. Later calls
            /// return null. The returned Keys collection is a view of the dictionary, so it stays
            /// usable after the field is set to null.
            /// </summary>
            public ICollection<RequestId> CompleteRequest()
            {
                ICollection<RequestId> removedRequests = null;
                lock (d_lock)
                {
                    if (d_requestIds != null) {
                        removedRequests = d_requestIds.Keys;
                        d_requestIds = null;
                        d_isComplete = true;
                    }
                }
                return removedRequests;
            }

            /// <summary>
            /// Returns false and records nothing once the handle is complete.
            /// </summary>
            public bool AddRequest(RequestId requestId)
            {
                lock (d_lock)
                {
                    if (d_isComplete) {
                        return false;
                    }
                    d_requestIds[requestId] = requestId;
                }
                return true;
            }
            /// <summary>
            /// Does nothing once the handle is complete, because the set is already gone.
            /// </summary>
            public void RemoveRequest(RequestId requestId)
            {
                lock (d_lock)
                {
                    if (d_isComplete) {
                        return;
                    }
                    d_requestIds.Remove(requestId);
                }
            }

            /// <summary>
            /// processResponse reads this after removing the answered part, to decide whether a
            /// SUCCESS is only partial.
            /// </summary>
            public int RequestCount
            {
                get {
                    lock (d_lock)
                    {
                        if (!d_isComplete) {
                            return d_requestIds.Count;
                        } else {
                            return 0;
                        }
                    }
                }
            }
            /// <summary>
            /// Locks on the handle itself, not on d_lock, so timer changes do not contend with
            /// id-set changes. A previously stored timer is replaced without being disposed.
            /// </summary>
            public void setTimer(Timer timer) {
                lock (this) {
                    d_timerHandle = timer;
                }
            }

            /// <summary>
            /// Disposes and clears the stored timer. Calling it again, or with no timer set, does
            /// nothing.
            /// </summary>
            public void resetTimer() {
                lock (this) {
                    if (d_timerHandle != null) {
                        ((Timer)d_timerHandle).Dispose();
                        d_timerHandle = null;
                    }
                }
            }

            /// <summary>
            /// Used as a set: each RequestId is stored as both key and value.
            /// </summary>
            private Dictionary<
                RequestId,
                RequestId> d_requestIds;

            private CorrelationID d_correlationId;
            private ServiceImpl d_service;
            private OperationImpl d_operation;
            private IList<MessageOption> d_userOptions;
            private UserHandleImpl d_identity;
            private ConnectionContext d_ctx;
            /// <summary>
            /// Stored as Object and cast back to Timer in resetTimer.
            /// </summary>
            private Object d_timerHandle;
            private bool d_isComplete;
            private readonly Object d_lock;
        }

        /// <summary>
        /// One sent part as the proxy saw it: the prolog, the encoded buffers and the send flags
        /// needed to resend it on failover, plus the handle and the handler that receive its
        /// response. The forceBuffering argument is not stored.
        /// </summary>
        private class PendingRequest
        {
            private MessageProlog d_prolog;
            private ByteBuffer[] d_payload;
            private bool d_needFailover;
            private RequestHandle d_handle;
            private ResponseHandler d_responseHandler;
            private bool d_registerRequest;

            public PendingRequest(
                    MessageProlog prolog,
                    ByteBuffer[] payload,
                    bool needFailover,
                    RequestHandle handle,
                    ResponseHandler responseHandler,
                    bool registerRequest,
                    bool forceBuffering)
            {
                d_prolog = prolog;
                d_payload = payload;
                d_needFailover = needFailover;
                d_handle = handle;
                d_responseHandler = responseHandler;
                d_registerRequest = registerRequest;
            }

            public MessageProlog Prolog
            {
                get { return d_prolog;}
            }
            public ByteBuffer[] Payload
            {
                get { return d_payload;}
            }
            public bool NeedFailover 
            {
                get { return d_needFailover;}
            }
            public RequestHandle Handle
            {
                get { return d_handle;}
            }
            public ResponseHandler ResponseHandler
            {
                get { return d_responseHandler;}
            }
            public bool RegisterRequest
            {
                get { return d_registerRequest;}
            }
        }

        /// <summary>
        /// State object passed to the Timer so that timerCallback knows which handle timed out and
        /// whom to notify.
        /// </summary>
        private class TimeoutCbData
        {
            public TimeoutCbData(
                    RequestHandle requestHandle,
                    ResponseHandler responseHandler) {
                d_requestHandle = requestHandle;
                d_responseHandler = responseHandler;
            }   

            public RequestHandle RequestHandle {
                get { return d_requestHandle; }
            }

            public ResponseHandler ResponseHandler {
                get { return d_responseHandler; }
            }

            private readonly RequestHandle d_requestHandle;
            private readonly ResponseHandler d_responseHandler;
        }

        /// <summary>
        /// The CorrelationCanceler handed out by correlationCanceler(). It forwards the correlation
        /// ids to the provider's private cancelRequest(IList) and passes only the correlators on.
        /// </summary>
        private class AnonymousCorrelationCanceler : CorrelationCanceler {
            private RequestProviderImpl d_instance;
            public AnonymousCorrelationCanceler(RequestProviderImpl instance) {
                d_instance = instance;
            }
            public void cancel(IList<CorrelationID> correlators,
                        IList<MessageOption> userOptionsList)
            {
                d_instance.cancelRequest(correlators);
            }
        }

        private Logger d_logger;
        private readonly PlatformProxy d_platformProxy;
        /// <summary>
        /// Not readonly, because failover replaces the whole map. It is accessed only under d_lock.
        /// </summary>
        private SortedDictionary<
                RequestId,
                PendingRequest> d_pendingRequests;
        private readonly CorrelationCanceler d_correlationCanceler;
        /// <summary>
        /// Holds the latest handle registered for each correlation id. Entries are removed on a
        /// final response, on a cancel and on removeRequest.
        /// </summary>
        private readonly Dictionary<
                CorrelationID,
                RequestHandle> d_cidRequestMap;
        /// <summary>
        /// Guards d_pendingRequests and d_cidRequestMap. Each RequestHandle uses its own lock for
        /// its id set.
        /// </summary>
        private readonly Object d_lock;
    }
}
