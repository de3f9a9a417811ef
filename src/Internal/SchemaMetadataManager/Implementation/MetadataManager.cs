/*
 * Serves asynchronous requests for service metadata by name. Each request is registered in
 * requestMap under the caller's request ID, and a resolve request is sent to find the service's
 * schema ID. The schema is then taken from the shared service definition manager or downloaded,
 * and the caller's callback is told the result. ResolveCallback and DownloadSchemaCallback run as
 * responses arrive, and both drop a response whose request is no longer in the map.
 * InvokePendingHandle removes the entry and notifies the caller, so whichever of completion or
 * CancelRequest removes it first is the one that reports. A download may arrive in several parts,
 * tracked by a context ID on the handle, which cancellation and failure use to clear the partial
 * download.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.SchemaMetadataManager.Implementation
{
    internal class MetadataManager : IMetadataManager
    {
        /// <summary>
        /// Serves as the logger name and as the source of every DetailedResult built here.
        /// </summary>
        private const string Source = "MetadataManager";

        // Essential services
        private readonly DownloadServiceHelper downloadServiceHelper;
        private readonly IRequestProvider requestProvider;
        /// <summary>
        /// Timeout in milliseconds for resolve requests. The next field is the timeout for schema
        /// download requests.
        /// </summary>
        private readonly int serviceCheckTimeoutMillisecs;
        private readonly int serviceDownloadTimeoutMillisecs;

        // Derivatives
        private readonly Logger logger;
        /// <summary>
        /// Element names read from an error response to build the DetailedResult reported to the
        /// caller.
        /// </summary>
        private readonly Name errorResponseErrorCode = Name.GetName("errorCode");
        private readonly Name errorResponseErrorMessage = Name.GetName("errorMessage");
        /// <summary>
        /// Shared cache of service definitions keyed by schema ID. DownloadSchemaLocked reads it
        /// before downloading, and a successful download adds to it.
        /// </summary>
        private readonly ServiceDefinitionManager serviceDefinitionManager = ServiceDefinitionManager.getInstance();

        // State
        private readonly ConcurrentDictionary<int, MetadataRequestHandle> requestMap =
            new ConcurrentDictionary<int, MetadataRequestHandle>();

        /// <summary>
        /// requestMap is a concurrent dictionary, but every check and change on it here is done
        /// under this lock. This keeps a lookup and the work that follows it consistent with
        /// cancellation and completion on other threads.
        /// </summary>
        private readonly object requestMutex = new object();

        public MetadataManager(
            DownloadServiceHelper serviceDefinitionDownloadServiceHelper, IRequestProvider requestProvider,
            int serviceCheckTimeoutMillisecs, int serviceDownloadTimeoutMillisecs,
            LoggerCreator loggerCreator)
        {
            logger = loggerCreator.Create(Source);
            this.requestProvider = requestProvider;
            downloadServiceHelper = serviceDefinitionDownloadServiceHelper;
            this.serviceCheckTimeoutMillisecs = serviceCheckTimeoutMillisecs;
            this.serviceDownloadTimeoutMillisecs = serviceDownloadTimeoutMillisecs;
        }

        #region IMetadataManager Methods

        /// <summary>
        /// Returns 1 when no request with this ID is pending. Otherwise it cancels the outstanding
        /// network request by its correlation ID, clears any partial download under the handle's
        /// context ID, and reports code 6 to the caller through InvokePendingHandle, returning that
        /// method's result. If a response completes the request after the lock is released but
        /// before that call, the removal fails there and 1 is returned without a second
        /// notification.
        /// </summary>
        public int CancelRequest(int requestId)
        {
            MetadataRequestHandle requestHandle;
            lock (requestMutex)
            {
                if (!requestMap.TryGetValue(requestId, out requestHandle))
                {
                    return 1;
                }

                List<CorrelationID> correlationIds = new List<CorrelationID> { requestHandle.CorrelationId };
                requestProvider.CorrelationCanceler().Cancel(correlationIds, userOptionsList: null);
                // ContextId is set when a download response arrives and reset once the download
                // completes, so a value here means buffered download state may still exist for it.
                if (requestHandle.ContextId.HasValue)
                {
                    long contextId = requestHandle.ContextId.Value;
                    downloadServiceHelper.clearDownloadResponse(contextId);
                }
            }

            DetailedResult cancelResult = new DetailedResult(6, "Cancel called on the request",
                Source);
            return InvokePendingHandle(cancelResult, null, null, requestHandle, null);
        }

        /// <summary>
        /// Returns 0 once the resolve request is sent. Returns 1 when the request ID is already
        /// pending; in that case the caller's callback is invoked synchronously with code 5 and the
        /// existing request is left untouched. Each new request gets a fresh CorrelationID, which
        /// is used both for sending and for cancelling.
        /// </summary>
        public int RequestMetadata(string serviceName, int requestId, IMetadataManagerCallback completionCallback)
        {
            lock (requestMutex)
            {
                MetadataRequestHandle handle = new MetadataRequestHandle(serviceName, completionCallback,
                    new CorrelationID(), requestId);

                if (!requestMap.TryAdd(handle.RequestId, handle))
                {
                    string text = string.Format("Request Pending with request ID = {0} for service {1}", requestId,
                        serviceName);
                    logger.Info(text, ex: null);

                    completionCallback.OnComplete(
                        new DetailedResult(5, text, Source), null, null, null,
                        serviceName, null);
                    return 1;
                }

                // Note that the 'completionCallback' passed in will be wrapped by additional layers - one for
                // specific service definition retrieval which wraps handling of download requests and a second
                //  for schema download requests which wraps around the detail that the schema ID will be resolved
                //  only in the case a service definition is not locally available.

                IMetadataManagerCallback finalHandler = new FinalMetadataManagerCallback(InvokePendingHandle, handle);

                // Covers handling of responses for requests for the fetching of schemas, including the extra layer
                //  for the service resolution request, and finally completes to the service specific download callback
                SchemaDownloadCallback handler = new SchemaDownloadCallback(DownloadSchemaCallback,
                    serviceDefinitionManager.addServiceDefinition, finalHandler, handle);
                // The send happens while the lock is held, so a response handled on another thread
                // waits until the handle is fully registered.
                ResolveServiceImplLocked(handle, serviceName, handler);
            }

            return 0;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Completes a request at most once. Only the call that removes the entry from requestMap
        /// returns 0 and invokes the user callback, and later calls for the same request ID return
        /// 1 without notifying. The callback runs after this method's own lock block, but callers
        /// that already hold requestMutex still hold it during the callback.
        /// </summary>
        private int InvokePendingHandle(DetailedResult result, ServiceDefinition serviceDefinition,
            ServiceDefinitionId serviceDefinitionId, MetadataRequestHandle handle, [CanBeNull] RequestGuid guid)
        {
            MetadataRequestHandle pendingHandle;

            lock (requestMutex)
            {
                if (!requestMap.TryRemove(handle.RequestId, out pendingHandle))
                {
                    return 1;
                }
            }

            // Request has been handled and removed from map but may be unsuccessful. Notify whether success or not
            pendingHandle?.UserCallback.OnComplete(result, serviceDefinition, serviceDefinitionId,
                handle.ServiceCatalogId, pendingHandle.ObjectName, guid);
            return 0;
        }

        /// <summary>
        /// Called with requestMutex held. Sends a resolve-by-name request under the handle's
        /// correlation ID with the service-check timeout. The lambda captures the handle, service
        /// name and schema callback and routes the response to ResolveCallback.
        /// </summary>
        private void ResolveServiceImplLocked(MetadataRequestHandle handle, string serviceName,
            SchemaDownloadCallback completionCallback)
        {
            logger.Info("Resolve service by name: {0}", serviceName, ex: null);

            IEncodable request = downloadServiceHelper.createResolveServiceRequest(serviceName);
            IResponseHandler handler = new DelegateResponseHandler((result, prolog, payload, guid) =>
                                                                       {
                                                                           ResolveCallback(handle, result, prolog,
                                                                               payload, serviceName,
                                                                               completionCallback, guid);
                                                                       });
            SendEncodableHelper(request, handler, handle.CorrelationId, serviceCheckTimeoutMillisecs);
        }

        /// <summary>
        /// Turns the resolve response into a schema lookup or download through
        /// DownloadSchemaLocked, or into an error passed to callback.OnError, which goes straight
        /// to the final callback. Result codes are: timeout 1; IO error, communication failure and
        /// partial response 2; undecodable response 1008; missing schema ID or unknown message type
        /// 1009. An error response is reported with its own errorCode and errorMessage.
        /// </summary>
        private void ResolveCallback(MetadataRequestHandle handle, PlatformProxy.RequestResult requestResult,
            MessageProlog prolog, ByteBuffer payload, string serviceName, SchemaDownloadCallback callback,
            [CanBeNull] RequestGuid guid)
        {
            logger.Info("Processing Resolve response with requestId {0}", guid, ex: null);

            lock (requestMutex)
            {
                // A cancelled or already completed request has been removed from the map, so a
                // late response is dropped without notifying anyone.
                if (!requestMap.ContainsKey(handle.RequestId))
                {
                    // Metadata client call request no longer present, ignore response
                    return;
                }

                // Snag a few status codes that may be sent to us
                if (requestResult == PlatformProxy.RequestResult.TIMEOUT)
                {
                    logger.Error("Resolved Request timed out for {0}", serviceName, ex: null);
                    DetailedResult errorResult = new DetailedResult(1,
                        "Resolve request timed out", Source);
                    callback.OnError(errorResult, serviceName, guid);
                    return;
                }

                if (requestResult == PlatformProxy.RequestResult.IO_ERROR)
                {
                    logger.Error("Resolved Request: IOError for {0}", serviceName, ex: null);

                    DetailedResult errorResult = new DetailedResult(2,
                        "IO Error when Resolving request", Source, "IO_ERROR");
                    callback.OnError(errorResult, serviceName, guid);
                    return;
                }

                if (requestResult == PlatformProxy.RequestResult.ERROR_COMM)
                {
                    logger.Error("Resolved Request: Failed for {0} with requestId {1}.", serviceName, guid,
                        ex: null);

                    DetailedResult errorResult = new DetailedResult(2, "Failed Resolving", Source);
                    callback.OnError(errorResult, serviceName, guid);
                    return;
                }

                // But bugger out for any other not good for us requestResult
                if (requestResult == PlatformProxy.RequestResult.PARTIAL_RESPONSE)
                {
                    logger.Error("Partial Response received for resolve for {0} with requestId {1}.", serviceName, guid,
                        ex: null);
                    DetailedResult errorResult = new DetailedResult(2,
                        "Failed Resolving: Unknown Partial", Source);
                    callback.OnError(errorResult, serviceName, guid);
                    return;
                }

                ElementImpl response = null;
                // parseResponse may throw IOException. That case and a null first element both
                // lead to the 1008 error below.
                try
                {
                    response = downloadServiceHelper.parseResponse(prolog, payload).elementImplAt(0);
                }
                catch (IOException e)
                {
                    logger.Warning("Failed to parse ResolveResponse with requestId {0}.", guid, e);
                }

                if (null == response)
                {
                    logger.Warning("Failed to parse ResolveResponse, RequestId: {0}.", guid, ex: null);
                    DetailedResult badResponseResult = new DetailedResult(1008,
                        "Failed to Decode ResolveResponse", Source);
                    callback.OnError(badResponseResult, serviceName, guid);
                    return;
                }

                logger.Info("{0}", response, ex: null);

                Name messageType = response.Name;

                if (messageType.Equals(DownloadServiceHelper.RESOLVE_RESPONSE))
                {
                    // processResolveResponse yields the schema ID and an optional service catalog
                    // ID, and a null tuple or null ID is treated as a bad response.
                    Tuple<ServiceDefinitionId, uint?> parsedResponse =
                        downloadServiceHelper.processResolveResponse(response);
                    ServiceDefinitionId serviceDefinitionId = parsedResponse?.Item1;

                    logger.Info("Resolved: {0}", serviceDefinitionId, ex: null);
                    if (serviceDefinitionId != null)
                    {
                        // The catalog ID is stored on the handle so that every later completion of
                        // this request, success or failure, reports it to the caller.
                        handle.ServiceCatalogId = parsedResponse.Item2;
                        DownloadSchemaLocked(handle, serviceDefinitionId, serviceName, callback);
                    }
                    else
                    {
                        logger.Info("Bad response with requestId {0}.", guid, ex: null);
                        // Bad Response
                        DetailedResult badResponseResult = new DetailedResult(1009,
                            "Bad Response", Source);
                        callback.OnError(badResponseResult, serviceName, guid);
                    }
                }
                else if (messageType.Equals(DownloadServiceHelper.ERROR_RESPONSE))
                {
                    // Erm. There was an error
                    int errorCode = response.GetElementAsInt32(errorResponseErrorCode);
                    string errorMessage = response.GetElementAsString(errorResponseErrorMessage);

                    DetailedResult resolutionError = new DetailedResult(errorCode, errorMessage, Source);
                    logger.Warning("Resolve request for service {0} failed: {1} with requestId {2}.", serviceName,
                        resolutionError, guid, ex: null);
                    callback.OnError(resolutionError, serviceName, guid);
                }
                else
                {
                    logger.Error("Received unknown response to resolve request with requestId {0}!", guid,
                        ex: null);
                    DetailedResult badResponseResult = new DetailedResult(1009,
                        "Unknown response to resolve request", Source);
                    callback.OnError(badResponseResult, serviceName, guid);
                }
            }
        }

        /// <summary>
        /// Handles each response to a schema download. Timeout maps to code 3, IO error and
        /// communication failure to 4, an undecodable response to 1008, a bad schema or unknown
        /// message to 1009, and an error response to its own code. processDownloadResponse returns
        /// 0 when the multi-part download is complete, a negative value on error, and a positive
        /// value when more parts are due; in the last case this method returns without calling
        /// back. Every other path ends in one callback.OnComplete call.
        /// </summary>
        private void DownloadSchemaCallback(MetadataRequestHandle handle, PlatformProxy.RequestResult requestResult,
            MessageProlog prolog, ByteBuffer payload, [CanBeNull] RequestGuid guid, string serviceName,
            ServiceDefinitionId schemaId, IMetadataManagerCallback callback)
        {
            logger.Info("Processing Download response for: {0}", schemaId, ex: null);

            lock (requestMutex)
            {
                // The request may have been removed by CancelRequest or by an earlier completion,
                // and the response is then ignored.
                if (!requestMap.ContainsKey(handle.RequestId))
                {
                    logger.Error("Handle for metadataRequestId {0}, object {1} not found with requestId {2}.",
                        handle.RequestId, handle.ObjectName, guid, ex: null);
                    return;
                }

                DetailedResult finalResult = null;
                ServiceDefinition serviceDefinition = null;
                ServiceDefinitionId serviceDefinitionId = null;

                if (requestResult == PlatformProxy.RequestResult.TIMEOUT)
                {
                    logger.Error("Download Request timed out for {0} with requestId {1}", serviceName, guid,
                        ex: null);
                    finalResult = new DetailedResult(3, "Download request timed out", Source,
                        "IO_ERROR");
                }
                else if (requestResult == PlatformProxy.RequestResult.IO_ERROR)
                {
                    logger.Error("Download Request: IOError for {0} with requestId {1}", serviceName, guid,
                        ex: null);
                    finalResult = new DetailedResult(4, "IO Error when downloading request",
                        Source,
                        "IO_ERROR");
                }
                else if (requestResult == PlatformProxy.RequestResult.ERROR_COMM)
                {
                    logger.Error("Download Request: Failed for {0} with requestId {1}", serviceName, guid,
                        ex: null);
                    finalResult = new DetailedResult(4, "Failed Downloading", Source,
                        "IO_ERROR");
                }
                else
                {
                    ElementImpl response = null;
                    try
                    {
                        response = downloadServiceHelper.parseResponse(prolog, payload).elementImplAt(0);
                    }
                    catch (IOException e)
                    {
                        logger.Warning("Failed to parse DownloadResponse with requestId {0}", guid, e);
                    }

                    if (null == response)
                    {
                        logger.Warning("Failed to parse DownloadResponse, RequestId: {0}.", guid, ex: null);
                        finalResult = new DetailedResult(1008,
                            "Failed to decode DownloadResponse", Source);
                    }
                    else
                    {
                        Name messageType = response.Name;

                        if (messageType.Equals(DownloadServiceHelper.DOWNLOAD_RESPONSE))
                        {
                            // The context ID is recorded before processing so that CancelRequest
                            // and the failure cleanup below can clear a partial download. The
                            // setter asserts that later parts carry the same context ID.
                            handle.ContextId = prolog.ContextIdAsLong();
                            int result =
                                downloadServiceHelper.processDownloadResponse(prolog.ContextIdAsLong(), response);

                            if (result == 0)
                            {
                                ServiceDefinition parsedServiceDefinition =
                                    downloadServiceHelper.completeDownloadResponse(prolog.ContextIdAsLong());
                                // Reset once the download is completed, so the cleanup at the end
                                // does not clear this context again, even if the schema then turns
                                // out to be bad.
                                handle.ResetContextId();

                                // Note that the service definition is optionally supplied based on the success of the
                                // underlying response handling which does processing in the delegate methods whether it
                                // be Enums or Types or Operations or SchemaOperations etc.

                                if (parsedServiceDefinition != null &&
                                    parsedServiceDefinition.serviceExists(serviceName))
                                {
                                    // Cached under the schema ID, so a later request that resolves
                                    // to the same ID and service is served by DownloadSchemaLocked
                                    // without downloading.
                                    serviceDefinitionManager.addServiceDefinition(schemaId, parsedServiceDefinition);
                                    finalResult = DetailedResult.SUCCESS;
                                    serviceDefinition = parsedServiceDefinition;
                                    serviceDefinitionId = schemaId;
                                }
                                else
                                {
                                    logger.Warning("Bad Schema for service {0} RequestId: {1}", serviceName, guid,
                                        ex: null);
                                    finalResult = new DetailedResult(1009,
                                        "Bad Response: Error Downloading", Source);
                                }
                            }
                            else if (result < 0)
                            {
                                logger.Error("Error Downloading {0} RequestId: {1}", serviceName, guid, ex: null);
                                finalResult = new DetailedResult(1009,
                                    "Bad Response: Error Downloading", Source);
                            }
                            else // Pending result of a successful first response, more coming. Continue.
                            {
                                logger.Info("Download is pending", ex: null);
                                // No callback and no cleanup: the request stays in requestMap with
                                // its context ID set, waiting for the next part.
                                return;
                            }
                        }
                        else if (messageType.Equals(DownloadServiceHelper.ERROR_RESPONSE))
                        {
                            // Erm. There was an error.
                            int errorCode = response.GetElementAsInt32(errorResponseErrorCode);
                            string errorMessage = response.GetElementAsString(errorResponseErrorMessage);

                            finalResult = new DetailedResult(errorCode, errorMessage, Source);
                            logger.Warning("Schema download for service {0} failed: {1} RequestId: {2}", serviceName,
                                finalResult, guid, ex: null);
                        }
                        else
                        {
                            logger.Error("Received unknown response to download request! RequestId: {0}", guid,
                                ex: null);
                            finalResult = new DetailedResult(1009,
                                "Unknown response to download request", Source);
                        }
                    }
                }

                // Every path above that reaches here assigns finalResult, so this only guards the
                // callback against a null result.
                if (finalResult == null)
                {
                    finalResult = DetailedResult.FAIL;
                }

                long? contextId = handle.ContextId;
                if (finalResult.isFailure() && contextId.HasValue)
                {
                    // If this was a final response for the download request but there is a failure, the:
                    // 1) response object would have been marked as complete but will not have been removed
                    // 2) the download of the response for this servicez would not have completed to delete the object
                    //    as it would not have parsed a valid response. Finalise this metadata request.
                    int failureResult = finalResult.resultCode();
                    string failureText = finalResult.resultText();
                    logger.Info("Exiting with failure: {0} RequestId: {1} - {2}", failureResult, guid, failureText,
                        ex: null);

                    downloadServiceHelper.clearDownloadResponse(contextId.Value);
                }

                // callback is the final handler passed in through SchemaDownloadCallback, and it
                // is invoked while requestMutex is still held.
                callback.OnComplete(finalResult, serviceDefinition, serviceDefinitionId, handle.ServiceCatalogId,
                    serviceName, guid);
            }
        }

        /// <summary>
        /// Called from ResolveCallback with requestMutex held. If the cached definition for this
        /// schema ID exists and contains the requested service, the request completes at once with
        /// SUCCESS through OnSchemaPresent. Otherwise a download request is sent with the download
        /// timeout, and its response goes through callback.OnComplete to DownloadSchemaCallback.
        /// </summary>
        private void DownloadSchemaLocked(MetadataRequestHandle handle, ServiceDefinitionId schemaId,
            string serviceName, SchemaDownloadCallback callback)
        {
            logger.Verbose("In {0}", nameof(DownloadSchemaLocked), ex: null);

            ServiceDefinition definition = serviceDefinitionManager.getServiceDefinition(schemaId);
            if (null != definition && definition.serviceExists(serviceName))
            {
                logger.Verbose("Schema Already Present", ex: null);
                OnSchemaPresent(handle, definition, schemaId);
            }
            else
            {
                IEncodable request = downloadServiceHelper.createDownloadSchemaRequest(schemaId);

                logger.Info("Sending download request for: {0}", schemaId, ex: null);
                IResponseHandler handler = new DelegateResponseHandler((result, prolog, payload, guid) =>
                                                                           {
                                                                               callback.OnComplete(result, prolog,
                                                                                   payload, guid, serviceName, schemaId);
                                                                           });
                SendEncodableHelper(request, handler, handle.CorrelationId, serviceDownloadTimeoutMillisecs);
            }
        }

        /// <summary>
        /// BER-encodes the request into a buffer and wraps it in a REQUEST prolog carrying the
        /// agent info options and a new request GUID. It then hands both to the request provider
        /// with the given correlation ID and timeout. An encoding failure is logged and rethrown as
        /// EncodingErrorException, so nothing is sent and the exception reaches the caller while
        /// that caller still holds its lock.
        /// </summary>
        private void SendEncodableHelper(IEncodable request, IResponseHandler handler, CorrelationID cid, int timeout)
        {
            // What follows looks pretty gnar, but basically what it is doing is transforming the outbound request
            // in to a ByteBuffer with an associated message prolog for sending down the socket. Unfortunately encoding
            // is not a one liner as this must be streamed out there and blindly encoded into something sensible.

            ByteBufferOutputStream outstream = new ByteBufferOutputStream();

            // Encode the payload.
            try
            {
                BerEncoderUtil.Encode(outstream, request);
            }
            catch (Exception e)
            {
                string failureReason = string.Format("Failed to encode request {0} ", request) +
                                       string.Format("[correlation: {0}]", cid);
                logger.Error(failureReason, e);

                throw new EncodingErrorException(failureReason, e);
            }

            // Same prolog is used for all message protocols

            MessageProlog msgProlog = new MessageProlog(1 /* head words*/, 5 /* protocol */, MessageType.REQUEST,
                90u /* function code */);
            // The payload size is read from the stream after encoding, so it covers the whole
            // encoded request.
            msgProlog.PayloadNumBytes = outstream.Size;
            msgProlog.PayloadEncoding = Encoding.BER;

            foreach (MessageOption option in
                SessionUtil.AGENT_INFO_OPTION)
            {
                msgProlog.AppendOption(option);
            }

            // Each send gets its own request GUID. The correlation ID, by contrast, is shared by
            // the resolve and download requests of one metadata request, which is what lets
            // CancelRequest reach whichever one is outstanding.
            msgProlog.SetRequestGuid(RequestGuid.NewRequestGuid());
            requestProvider.SendRequestWithTimeout(handler, msgProlog, outstream, cid, timeout);
        }


        /// <summary>
        /// Completes a request whose schema is already cached. The result of InvokePendingHandle is
        /// ignored, so a request that has already been removed is simply not notified again.
        /// </summary>
        private void OnSchemaPresent(MetadataRequestHandle handle, ServiceDefinition serviceDefinition,
            ServiceDefinitionId serviceDefinitionId)
        {
            InvokePendingHandle(DetailedResult.SUCCESS, serviceDefinition, serviceDefinitionId, handle, null);
        }

        #endregion
    }
}
