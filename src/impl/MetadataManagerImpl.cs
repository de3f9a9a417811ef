/*
 * Resolves a service name to a versioned schema id, then gets that schema, and completes each
 * caller request at most once through its callback. A request is stored in a pending map keyed by
 * request id, and a resolve request is sent. resolveCallback handles the resolve response: it
 * either finds the definition already held by the service definition manager or sends a download
 * request, whose chunked responses downloadSchemaCallback assembles. Both stages share the
 * request's correlation id and run under d_requestMutex, and every outcome passes through
 * FinalMetadataManagerCallback to invokePendingHandle, which removes the handle and calls the user
 * callback. Responses that arrive after a request was finished or cancelled find no matching
 * handle and are dropped. If a downloaded schema lacks the requested service, the name is resolved
 * once more with "/PREVIOUS" appended.
 */
using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.util;
using Encodeable = Talrotrolp.Bravelor.impl.infr.codec.encodeable.Encodeable;
using Logger = Talrotrolp.Bravelor.impl.infr.util.Logger;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;

namespace  Talrotrolp.Bravelor.impl
{

    /// <summary>
    /// Identifies a schema by name plus version; equality and hashing use both parts, so two ids
    /// match as dictionary keys only when both strings match exactly. Both parts must be non-null,
    /// since Equals, compareVersion and GetHashCode call methods on them without checks.
    /// </summary>
    internal class ServiceDefinitionId
    {
        private string d_svcDefinitionName;
        private string d_svcDefinitionVersion;

        public ServiceDefinitionId(string svcDefinitionName,
                                string svcDefinitionVersion)
        {
            d_svcDefinitionName = svcDefinitionName;
            d_svcDefinitionVersion = svcDefinitionVersion;
        }

        public string svcDefinitionName()
        {
            return d_svcDefinitionName;
        }

        public string svcDefinitionVersion()
        {
            return d_svcDefinitionVersion;
        }

        /// <summary>
        /// Any object that is not a ServiceDefinitionId, null included, is unequal; string.Equals
        /// is ordinal here, so case matters in both name and version.
        /// </summary>
        override public bool Equals(object other)
        {
            if (other is ServiceDefinitionId)
            {
                ServiceDefinitionId otherId = (ServiceDefinitionId)other;
                return d_svcDefinitionName.Equals(otherId.d_svcDefinitionName) &&
                        d_svcDefinitionVersion.Equals(otherId.d_svcDefinitionVersion);
            }
            return false;
        }

        /// <summary>
        /// Only ids with the same name can be ordered; a different name throws ArgumentException.
        /// Versions are compared as strings, not numbers, so "10" orders before "9" because '1'
        /// precedes '9'; the sign of the result follows string.CompareTo.
        /// </summary>
        public int compareVersion(ServiceDefinitionId other)
        {
            if (0 != d_svcDefinitionName.CompareTo(other.d_svcDefinitionName))
            {
                throw new System.ArgumentException("incomparable ServiceDefinitionId");
            }

            return d_svcDefinitionVersion.CompareTo(other.d_svcDefinitionVersion);
        }

        /// <summary>
        /// Sums the two string hashes, which fits Equals because equal ids have equal parts; the
        /// sum wraps around in C#'s default unchecked arithmetic rather than throwing.
        /// </summary>
        public override int GetHashCode()
        {
            return d_svcDefinitionName.GetHashCode() +
                   d_svcDefinitionVersion.GetHashCode();
        }

        /// <summary>
        /// Bracketed name and version joined by an underscore, e.g. name "svc" and version "3" give
        /// "[svc_3]"; this is the form that appears in the log messages below.
        /// </summary>
        public override string ToString()
        {
            return "[" + d_svcDefinitionName + "_" + d_svcDefinitionVersion + "]";
        }
    }


    /// <summary>
    /// Handles metadata requests for one session. All changes to the pending map and every response
    /// handler body run under d_requestMutex. Handlers call back into invokePendingHandle while
    /// still holding it, which works because C# locks are reentrant.
    /// </summary>
    internal class MetadataManagerImpl : MetadataManager
    {
        /// <summary>
        /// Passed as the last argument to sendForceRequest: the resolve stage gets the shorter
        /// limit and the download stage, which may span several response chunks, the longer one.
        /// </summary>
        private const int TIMEOUT_FOR_RESOLVE = 60000; // 60 seconds
        private const int TIMEOUT_FOR_DOWNLOAD = 120000; // 2 minutes
        /// <summary>
        /// Cast to int for DetailedResult codes, so each value is its declaration position: SUCCESS
        /// is 0, RESOLVE_TIMEOUT 1, and so on up to REQUEST_CANCELED at 6.
        /// </summary>
        internal enum Result
        {
            SUCCESS,
            RESOLVE_TIMEOUT,
            RESOLVE_FAILURE,
            DOWNLOAD_TIMEOUT,
            DOWNLOAD_FAILURE,
            INTERNAL_ERROR,
            REQUEST_CANCELED
        }

        /// <summary>
        /// Source tag attached to every DetailedResult built in this class.
        /// </summary>
        private static readonly string s_source = "MetadataManager";

        /// <summary>
        /// State for one outstanding request: the caller's name and callback, the request id used
        /// as the map key, and a fresh correlation id that tags both the resolve and the download
        /// messages.
        /// </summary>
        private class MetadataRequestHandle
        {
            private int d_requestId;
            private string d_objectName;
            private MetadataManagerCallback d_userCallback;
            private CorrelationID d_correlationId;
            /// <summary>
            /// Null until the first download chunk is processed; it then holds the context id of
            /// the partly assembled download, so cancelRequest can discard it.
            /// </summary>
            private long? d_contextId = null;

            public MetadataRequestHandle(string objectName,
                                        MetadataManagerCallback callback,
                                        CorrelationID correlationId,
                                        int requestId)
            {
                d_objectName = objectName;
                d_requestId = requestId;
                d_userCallback = callback;
                d_correlationId = correlationId;
            }

            public CorrelationID correlationId()
            {
                return d_correlationId;
            }

            public string objectName()
            {
                return d_objectName;
            }

            public int requestId()
            {
                return d_requestId;
            }

            public MetadataManagerCallback userCallback()
            {
                return d_userCallback;
            }

            /// <summary>
            /// The first call records the id; later calls, one per further chunk, must carry the
            /// same id or Trace.Assert fires, so all chunks of one download share a single context.
            /// </summary>
            public void setContextId(long contextId)
            {
                if (null == d_contextId)
                {
                    d_contextId = contextId;
                }
                else
                {
                    System.Diagnostics.Trace.Assert(((long)d_contextId) == contextId);
                }
            }

            public long? contextId()
            {
                return d_contextId;
            }

            /// <summary>
            /// Called once the download is fully assembled, so a later cancel skips
            /// clearDownloadResponse for that context.
            /// </summary>
            public void resetContextId()
            {
                d_contextId = null;
            }
        }

        /// <summary>
        /// Dictionary from request id to handle, guarded by its own lock. Each method is atomic by
        /// itself; callers pair hasHandle with deleteAndGetHandle under d_requestMutex so that
        /// check and removal form one step. The inner lock is only taken inside these methods, so
        /// the lock order is always d_requestMutex first, then this one.
        /// </summary>
        private class LockablePendingHandleMap
        {
            private System.Collections.Generic.Dictionary<int, MetadataRequestHandle> d_pendingRequests;
            private object d_lock;

            public LockablePendingHandleMap()
            {
                d_pendingRequests = new System.Collections.Generic.Dictionary<int, MetadataRequestHandle>();
                d_lock = new object();
            }

            //
            // # addHandle returns
            //  0  if the handle was successfully added to the pending requests
            //  >0 if a request with the same request id is already present
            public int addHandle(int requestId, MetadataRequestHandle handle)
            {
                MetadataRequestHandle existingHandle = null;
                lock (d_lock)
                {
                    // A duplicate id leaves the existing handle in place and the new handle is not
                    // stored; requestMetadata turns the 1 into an INTERNAL_ERROR result.
                    if (d_pendingRequests.TryGetValue(requestId, out existingHandle))
                    {
                        return 1;
                    }
                    d_pendingRequests.Add(requestId, handle);
                    return 0;
                }
            }

            /// <summary>
            /// Returns null when the id is absent, and removes the entry only when it is found.
            /// </summary>
            public MetadataRequestHandle deleteAndGetHandle(int requestId)
            {
                MetadataRequestHandle pendingHandle = null;
                lock (d_lock)
                {
                    if (d_pendingRequests.TryGetValue(requestId, out pendingHandle))
                    {
                        d_pendingRequests.Remove(requestId);
                    }
                    return pendingHandle;
                }
            }

            /// <summary>
            /// Matches by reference, not just by id. If the id has been reused by a newer request,
            /// a late response carrying the old handle gets false and is ignored.
            /// </summary>
            public bool hasHandle(MetadataRequestHandle handle)
            {
                MetadataRequestHandle pendingHandle = null;
                lock (d_lock)
                {
                    if (d_pendingRequests.ContainsKey(handle.requestId()))
                    {
                        pendingHandle = d_pendingRequests[handle.requestId()];
                        if (handle == pendingHandle)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Looks up without removing; returns null for an unknown id.
            /// </summary>
            public MetadataRequestHandle getHandle(int requestId)
            {
                MetadataRequestHandle pendingHandle = null;
                lock (d_lock)
                {
                    d_pendingRequests.TryGetValue(requestId, out pendingHandle);
                    return pendingHandle;
                }
            }
        }

        private DownloadServiceHelper d_downloadServiceHelper;
        private ServiceDefinitionManager d_svcDefinitionManager;
        private RequestProvider d_requestProvider;
        private LockablePendingHandleMap d_requestMap;
        /// <summary>
        /// Serialises request registration, cancellation and response handling across threads.
        /// </summary>
        private object d_requestMutex = new object();
        private Logger d_logger;

        /// <summary>
        /// Field names read from ERROR_RESPONSE elements in both the resolve and the download
        /// stage.
        /// </summary>
        private readonly Name ERROR_RESPONSE_ERROR_CODE = Name.GetName("errorCode");
        private readonly Name ERROR_RESPONSE_ERROR_MESSAGE = Name.GetName("errorMessage");

        /// <summary>
        /// Carries the originally requested service name across both stages and passes results to
        /// d_callback. A fallback retry builds a second instance with that same original name, so
        /// results are always reported under the name the caller asked for.
        /// </summary>
        private class SchemaDownloadCallback
        {
            private MetadataManagerImpl d_instance;
            private string d_serviceName;
            private MetadataManagerCallback d_callback;
            private MetadataRequestHandle d_handle;

            public SchemaDownloadCallback(MetadataManagerImpl instance,
                                        string serviceName,
                                        MetadataManagerCallback callback,
                                        MetadataRequestHandle handle)
            {
                d_instance = instance;
                d_serviceName = serviceName;
                d_callback = callback;
                d_handle = handle;
            }

            /// <summary>
            /// Called for each download response; the retry flag is true only when the response
            /// belongs to the name this callback was built with. Example: for a request "svc" the
            /// first download passes "svc" and allows a fallback; the fallback download passes
            /// "svc/PREVIOUS", which differs, so a second bad schema ends in an error instead of
            /// another retry.
            /// </summary>
            public void onComplete(PlatformProxy.RequestResult result,
                                    MessageProlog prolog,
                                    ByteBuffer payload,
                                    string serviceName,
                                    ServiceDefinitionId schemaId)
            {
                d_instance.downloadSchemaCallback(d_handle,
                                            result,
                                            prolog,
                                            payload,
                                            d_serviceName,
                                            schemaId,
                                            serviceName.Equals(d_serviceName),
                                            d_callback);
            }

            /// <summary>
            /// Used on a cache hit. addSchemaToSchemaManager lets the caller skip re-adding a
            /// definition the manager already holds, and success is reported under d_serviceName.
            /// </summary>
            public void onSchemaPresent(ServiceDefinition svcDefinition,
                                        bool addSchemaToSchemaManager,
                                        ServiceDefinitionId svcDefinitionId,
                                        string serviceName)
            {
                if (addSchemaToSchemaManager)
                {
                    d_instance.d_svcDefinitionManager.addServiceDefinition(
                        svcDefinitionId, svcDefinition);
                }
                d_callback.onComplete(DetailedResult.SUCCESS,
                                svcDefinition,
                                svcDefinitionId,
                                d_serviceName);
            }

            /// <summary>
            /// Failures are also reported under d_serviceName, not the name passed in, which may be
            /// the "/PREVIOUS" form.
            /// </summary>
            public void onError(DetailedResult result, string serviceName)
            {
                d_callback.onComplete(result, null, null, d_serviceName);
            }
        }

        /// <summary>
        /// Last link of every success or failure path: it ignores its serviceName argument and
        /// hands the outcome to invokePendingHandle, which reports under the handle's own object
        /// name.
        /// </summary>
        private class FinalMetadataManagerCallback : MetadataManagerCallback
        {
            private MetadataManagerImpl d_instance;
            private MetadataRequestHandle d_handle;

            public FinalMetadataManagerCallback(MetadataManagerImpl instance,
                                                MetadataRequestHandle handle)
            {
                d_instance = instance;
                d_handle = handle;
            }

            public void onComplete(DetailedResult result,
                                    ServiceDefinition svcDefinition,
                                    ServiceDefinitionId svcDefinitionId,
                                    string serviceName)
            {
                d_instance.invokePendingHandle(result, svcDefinition, svcDefinitionId, d_handle);
            }
        }

        /// <summary>
        /// The logger name carries the session id, so log lines from different sessions can be told
        /// apart.
        /// </summary>
        public MetadataManagerImpl(DownloadServiceHelper svcDefinitionDownloadSvcHelper,
                                    RequestProvider requestProvider,
                                    int sessionId)
        {
            d_logger = Logger.getLogger("bravelor.Session.MetadataManager." + sessionId.ToString());
            d_requestProvider = requestProvider;
            d_svcDefinitionManager = ServiceDefinitionManager.getInstance();
            d_downloadServiceHelper = svcDefinitionDownloadSvcHelper;
            d_requestMap = new LockablePendingHandleMap();
        }

        /// <summary>
        /// Returns 1 when no request with this id is pending. Otherwise it cancels the in-flight
        /// message, drops any partly assembled download, and then completes the handle with
        /// REQUEST_CANCELED.
        /// </summary>
        public int cancelRequest(int requestId)
        {
            MetadataRequestHandle handle;
            lock (d_requestMutex)
            {
                handle = d_requestMap.getHandle(requestId);
                if (null == handle)
                {
                    return 1;
                }

                System.Collections.Generic.IList<CorrelationID> correlationIds =
                                    new System.Collections.Generic.List<CorrelationID>();
                correlationIds.Add(handle.correlationId());
                // Resolve and download are both sent under this one correlation id, so a single
                // cancel covers whichever stage is outstanding.
                d_requestProvider.correlationCanceler().cancel(correlationIds, null);

                // Set only while a download is between chunks; clearing it discards the partial
                // response the helper holds for that context.
                if (null != handle.contextId())
                {
                    long contextId = (long)(handle.contextId());
                    d_downloadServiceHelper.clearDownloadResponse(contextId);
                }
            }

            DetailedResult result = new DetailedResult(
                    (int)Result.REQUEST_CANCELED, "Cancel called on the request", s_source);
            // Runs after the lock is released. If a response handler gets the mutex first and
            // completes the handle, this returns 1 and the caller sees that response's result
            // instead of the cancellation.
            return invokePendingHandle(result, null, null, handle);
        }

        /// <summary>
        /// Makes the user callback run at most once per handle: the identity check and the removal
        /// happen together under d_requestMutex, so a second completion for the same handle returns
        /// 1 and does nothing. The callback runs after this method's own lock block, but callers
        /// that already hold the mutex still hold it at that point.
        /// </summary>
        private int invokePendingHandle(DetailedResult result,
                                    ServiceDefinition svcDefinition,
                                    ServiceDefinitionId svcDefinitionId,
                                    MetadataRequestHandle handle)
        {
            MetadataRequestHandle foundHandle;
            lock (d_requestMutex)
            {
                if (!d_requestMap.hasHandle(handle))
                {
                    return 1;
                }
                foundHandle = d_requestMap.deleteAndGetHandle(handle.requestId());
            }
            if (null != foundHandle)
            {
                foundHandle.userCallback().onComplete(
                    result, svcDefinition, svcDefinitionId, foundHandle.objectName());
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 and reports INTERNAL_ERROR straight to the caller when the request id is
        /// already pending; the earlier request is left untouched. Otherwise it stores the handle
        /// and sends the resolve request while still holding the mutex, so the response handler,
        /// which also takes the mutex, waits until this method returns. The 0 result only means the
        /// request was sent; the outcome arrives through the callback.
        /// </summary>
        public int requestMetadata(string serviceName,
                                    int requestId,
                                    MetadataManagerCallback completionCallback)
        {
            lock (d_requestMutex)
            {
                MetadataRequestHandle handle = new MetadataRequestHandle(
                        serviceName, completionCallback, new CorrelationID(), requestId);

                if (0 != d_requestMap.addHandle(handle.requestId(), handle))
                {
                    string message = string.Format(
                            "Request Pending with request ID = {0} for service {1}",
                            requestId, serviceName);
                    d_logger.info(message);

                    completionCallback.onComplete(
                            new DetailedResult((int)Result.INTERNAL_ERROR, message, s_source),
                            null, null, serviceName);
                    return 1;
                }

                // The completion chain runs from SchemaDownloadCallback to
                // FinalMetadataManagerCallback, then to invokePendingHandle, and finally to the
                // caller's completionCallback.
                SchemaDownloadCallback schemaCompletionCb =
                    new SchemaDownloadCallback(this, serviceName, new FinalMetadataManagerCallback(this, handle), handle);

                resolveServiceImplLocked(handle, serviceName, schemaCompletionCb);
            }

            return 0;
        }

        /// <summary>
        /// Caller must hold d_requestMutex. It sends the resolve request under the handle's
        /// correlation id; the response goes to AnonymousResponseHandler and from there to
        /// resolveCallback. It always returns 0.
        /// </summary>
        private int resolveServiceImplLocked(MetadataRequestHandle handle,
                                            string serviceName,
                                            SchemaDownloadCallback completionCallback)
        {
            d_logger.info(string.Format("Resolve service by name: {0}", serviceName));
            Encodeable resolveRequest = d_downloadServiceHelper.createResolveServiceRequest(serviceName);

            RequestProvider.ResponseHandler responseHandler = new AnonymousResponseHandler(this,
                    serviceName, completionCallback, handle);

            // The literal arguments here are the same as in downloadSchemaLocked; only the timeout
            // differs.
            d_requestProvider.sendForceRequest(
                    responseHandler,
                    (UserHandleImpl)null,
                    resolveRequest,
                    handle.correlationId(),
                    (short)1214,
                    90L,
                    (MessageOptionAddressStack)null,
                    (MessageOptionAddressStack)null,
                    SessionUtil.AGENT_INFO_OPTION,
                    true,
                    true,
                    TIMEOUT_FOR_RESOLVE);

            return 0;
        }

        /// <summary>
        /// Handles the resolve response under d_requestMutex. It ignores responses for handles that
        /// are no longer pending, maps each transport failure to a DetailedResult, then parses the
        /// payload and branches on the first element's name. A resolved id moves the request on to
        /// the download stage. Every failure goes through callback.onError, which completes the
        /// handle, and AnonymousResponseHandler discards the int returned.
        /// </summary>
        private int resolveCallback(MetadataRequestHandle handle,
                                    PlatformProxy.RequestResult reqResult,
                                    MessageProlog prolog,
                                    ByteBuffer payload,
                                    string serviceName,
                                    SchemaDownloadCallback callback)
        {
            d_logger.info("Processing Resolve request response");
            DetailedResult result = null;

            lock (d_requestMutex)
            {
                // Returning 0 here drops a late response for a request that was cancelled or
                // already finished.
                if (!d_requestMap.hasHandle(handle))
                {
                    return 0;
                }

                if (PlatformProxy.RequestResult.TIMEOUT == reqResult)
                {
                    d_logger.error(string.Format(
                                "Resolved Request TimedOut for {0}", serviceName));
                    result = new DetailedResult((int)Result.RESOLVE_TIMEOUT,
                            "Resolve request timed out",
                            s_source);
                    callback.onError(result, serviceName);
                    return (int)Result.RESOLVE_TIMEOUT;
                }

                if (PlatformProxy.RequestResult.IO_ERROR == reqResult)
                {
                    d_logger.error(string.Format(
                                "Download Request: IOError for {0}", serviceName));
                    result = new DetailedResult((int)Result.RESOLVE_FAILURE,
                            "IO Error when Resolving request",
                            s_source,
                            "IO_ERROR",
                            null);

                    callback.onError(result, serviceName);
                    return (int)Result.RESOLVE_FAILURE;
                }

                if (PlatformProxy.RequestResult.FAILED ==reqResult)
                {
                    d_logger.error(string.Format(
                                "Download Request: Failed for {0}", serviceName));
                    result = new DetailedResult((int)Result.RESOLVE_FAILURE,
                                "Failed Resolving",
                                s_source);
                    callback.onError(result, serviceName);
                    return (int)Result.RESOLVE_FAILURE;
                }

                // A partial resolve response is treated as a failure rather than waited on.
                if (PlatformProxy.RequestResult.PARTIAL_RESPONSE == reqResult)
                {
                    d_logger.error(string.Format(
                                "Parital Response recieved for resolve for {0}", serviceName));
                    result = new DetailedResult((int)Result.RESOLVE_FAILURE,
                                "Failed Resolving: Unknown Paritial",
                                s_source);
                    callback.onError(result, serviceName);
                    return (int)Result.RESOLVE_FAILURE;
                }

                Encodeable encodeable = null;
                try
                {
                    encodeable = d_downloadServiceHelper.parseResponse(prolog, payload);
                }
                catch (System.IO.IOException e)
                {
                    // A decode failure completes the request with ERR_SCHEMA_DOWNLOAD_DECODE_IOE.
                    d_logger.log(System.Diagnostics.TraceLevel.Warning,
                            "Failed to parse schema download service response", e);

                    result = new DetailedResult(SessionUtil.ERR_SCHEMA_DOWNLOAD_DECODE_IOE,
                                "Failed to Decode Response",
                                s_source);
                    callback.onError(result, serviceName);
                    return SessionUtil.ERR_SCHEMA_DOWNLOAD_DECODE_IOE;
                }

                ElementImpl response = null;
                // Only the first element is examined, and its name selects the branch below.
                response = encodeable.elementImplAt(0);

                Name name = response.Name;
                if (name.Equals(DownloadServiceHelper.RESOLVE_RESPONSE))
                {
                    // A null id means the resolve response gave no usable schema id, and it is
                    // reported as a bad response.
                    ServiceDefinitionId newSvcDefinitionId = d_downloadServiceHelper.processResolveResponse(response);
                    d_logger.info(string.Format("Resolved: {0}", newSvcDefinitionId));
                    if (null != newSvcDefinitionId)
                    {
                        // Stays under the lock while moving to the download stage, which may
                        // complete at once if the definition is already cached.
                        return downloadSchemaLocked(handle, newSvcDefinitionId, serviceName, callback);
                    }
                    result = new DetailedResult(SessionUtil.ERR_SCHEMA_DOWNLOAD_BAD_RESPONSE,
                            "Bad Response",
                            s_source);

                    callback.onError(result, serviceName);
                    return SessionUtil.ERR_SCHEMA_DOWNLOAD_BAD_RESPONSE;
                }
                else if (name.Equals(DownloadServiceHelper.ERROR_RESPONSE))
                {
                    // The server's own error code and message are passed to the caller unchanged.
                    int errorCode = response.GetElementAsInt32(ERROR_RESPONSE_ERROR_CODE);
                    string errorMessage = response.GetElementAsString(ERROR_RESPONSE_ERROR_MESSAGE);
                    result = new DetailedResult(errorCode, errorMessage, s_source);

                    d_logger.warning(string.Format(
                                "Resolve request for service {0} failed: {1}",
                                serviceName, result));
                    callback.onError(result, serviceName);
                }
                else
                {
                    d_logger.error("Received unknown response to resolve request!");
                    result = new DetailedResult(SessionUtil.ERR_SCHEMA_DOWNLOAD_BAD_RESPONSE,
                                "Unknown response to resolve request",
                                s_source);
                    callback.onError(result, serviceName);
                }

                // Both the error-response branch and the unknown-name branch fall through to this
                // return.
                return SessionUtil.ERR_SCHEMA_DOWNLOAD_BAD_RESPONSE;
            } // End Lock
        }

        /// <summary>
        /// Processes one download response under d_requestMutex; a download may arrive in several
        /// chunks, and each one calls here. Transport failures and decode errors set a failure
        /// result. A DOWNLOAD_RESPONSE chunk is fed to the helper, which answers 0 when assembly is
        /// complete, a negative value on error and a positive value when more chunks are due. Each
        /// path that sets a result ends in one call to callback, and the callers discard the int
        /// returned.
        /// </summary>
        private int downloadSchemaCallback(MetadataRequestHandle handle,
                                            PlatformProxy.RequestResult reqResult,
                                            MessageProlog prolog,
                                            ByteBuffer payload,
                                            string serviceName,
                                            ServiceDefinitionId schemaId,
                                            bool downloadPreviousVersionOnFailure, 
                                            MetadataManagerCallback callback)
        {
            d_logger.info(string.Format(
                        "Processing Download response for: {0}", schemaId));

            lock (d_requestMutex)
            {
                // Also stops chunk handling once the request is cancelled, before any further
                // chunk reaches the helper's cache.
                if (!d_requestMap.hasHandle(handle))
                {
                    return 0;
                }

                DetailedResult result = null;
                ServiceDefinition svcDefinition = null;
                ServiceDefinitionId svcDefinitionId = null;

                if (PlatformProxy.RequestResult.TIMEOUT == reqResult)
                {
                    d_logger.error(string.Format(
                                "Download Request TimedOut for {0}", serviceName));
                    result = new DetailedResult((int)Result.DOWNLOAD_TIMEOUT,
                            "Download request timed out",
                            s_source,
                            "IO_ERROR",
                            null);
                }

                else if (PlatformProxy.RequestResult.IO_ERROR == reqResult)
                {
                    d_logger.error(string.Format(
                                "Download Request: IOError for {0}", serviceName));
                    result = new DetailedResult((int)Result.DOWNLOAD_FAILURE,
                            "IO Error when downloading request",
                            s_source,
                            "IO_ERROR",
                            null);
                }

                else if (PlatformProxy.RequestResult.FAILED == reqResult)
                {
                    d_logger.error(string.Format(
                                "Download Request: Failed for {0}", serviceName));
                    result = new DetailedResult((int)Result.DOWNLOAD_FAILURE,
                            "Failed Downloading",
                            s_source,
                            "IO_ERROR",
                            null);
                }

                else
                {
                    // Any other transport result, partial responses included, is parsed as a
                    // chunk.
                    Encodeable encodeable = null;
                    try
                    {
                        encodeable = d_downloadServiceHelper.parseResponse(prolog, payload);
                    }
                    catch (System.IO.IOException e)
                    {
                        d_logger.log(System.Diagnostics.TraceLevel.Warning,
                            "Failed to parse schema download service response", e);

                        result = new DetailedResult(SessionUtil.ERR_SCHEMA_DOWNLOAD_DECODE_IOE,
                            "Failed to decode Response", s_source);
                    }

                    // Null here means decoding failed and result already holds the error.
                    if (null != encodeable)
                    {
                        ElementImpl response = encodeable.elementImplAt(0);
                        Name name = response.Name;

                        if (name.Equals(DownloadServiceHelper.DOWNLOAD_RESPONSE))
                        {

                            // save context-id in the handle so that if
                            // we need to cancel it in the future we can
                            // clean the download response cache
                            handle.setContextId(prolog.contextIdAsLong());
                            int returnValue = d_downloadServiceHelper.processDownloadResponse(
                                            prolog.contextIdAsLong(), response);

                            if (0 == returnValue)
                            {
                                // The assembled definition is accepted only if it describes
                                // serviceName, which is always the originally requested name; a
                                // definition without it counts as a bad schema.
                                svcDefinition = d_downloadServiceHelper.completeDownloadResponse(prolog.contextIdAsLong());

                                // Reset the context-id on the handle
                                handle.resetContextId();

                                if ((null != svcDefinition) &&
                                    (null != svcDefinition.serviceInformation(serviceName)))
                                {
                                    // Cached under the resolved id, so a later request that
                                    // resolves to the same id is answered in downloadSchemaLocked
                                    // without another download.
                                    d_svcDefinitionManager.addServiceDefinition(schemaId, svcDefinition);
                                    result = DetailedResult.SUCCESS;
                                    svcDefinitionId = schemaId;
                                }
                                else
                                {
                                    /// if we got this from alias and we couldn't
                                    /// find the service then lets try to download the
                                    /// schema that is marked previous

                                    d_logger.warning(string.Format(
                                                "Bad Schema for service {0}", serviceName));

                                    
                                    if (downloadPreviousVersionOnFailure)
                                    {
                                        // Example: a request for "svc" whose schema lacks "svc"
                                        // resolves "svc/PREVIOUS" next, reusing the same handle
                                        // and correlation id; the new callback keeps "svc" as its
                                        // name, so this branch cannot trigger a second time.
                                        string prevVersionServiceName = serviceName + "/PREVIOUS";
                                        d_logger.verbose("Trying to openService " + prevVersionServiceName);

                                        SchemaDownloadCallback schemaCompletionCb = new SchemaDownloadCallback(
                                                                this, serviceName, callback, handle);
                                        resolveServiceImplLocked(handle, prevVersionServiceName, schemaCompletionCb);
                                        // Returns without calling callback, so the request stays
                                        // pending while the retry runs.
                                        return 0;
                                    }

                                    result = new DetailedResult(SessionUtil.ERR_SCHEMA_DOWNLOAD_BAD_RESPONSE,
                                                "Bad Response: Error Downloading", s_source);
                                }
                            }
                            else if (0 > returnValue)
                            {
                                /**
                                 * This is an erroneous condition. We must have 
                                 * received a bad message or missed the very first
                                 * message in the response set.
                                 */
                                d_logger.error("Error Downloading " + serviceName);
                                result = new DetailedResult(SessionUtil.ERR_SCHEMA_DOWNLOAD_BAD_RESPONSE,
                                        "Bad Response: Error Downloading", s_source);
                            }
                            else
                            {
                                // We don't need to do anything for a 1 result
                                // We return and leave this function and the RequestProvider
                                // will send this back the next chunk
                                return 0;
                            }

                        }

                        else if (name.Equals(DownloadServiceHelper.ERROR_RESPONSE))
                        {
                            // As in resolveCallback, the error response's code and message become
                            // the result.
                            int errorCode = response.GetElementAsInt32(ERROR_RESPONSE_ERROR_CODE);
                            string errorMessage = response.GetElementAsString(ERROR_RESPONSE_ERROR_MESSAGE);
                            result = new DetailedResult(errorCode, errorMessage, s_source);

                            d_logger.warning(string.Format(
                                        "Schema download for service {0} failed: {1}",
                                        serviceName, result));

                        }
                        else
                        {
                            d_logger.error("Received unknown response to download request!");
                            result = new DetailedResult(SessionUtil.ERR_SCHEMA_DOWNLOAD_BAD_RESPONSE,
                                        "Unknown response to download request", s_source);
                        }
                    }
                }

                // result is non-null on every path that reaches here. On failure, any chunks
                // already stored for this context are discarded.
                if (result.isFailure())
                {
                    d_downloadServiceHelper.clearDownloadResponse(
                            (long)prolog.contextIdAsLong());
                }

                // callback is always a FinalMetadataManagerCallback, whose invokePendingHandle
                // takes d_requestMutex again; C# locks are reentrant, so this nested call does not
                // block.
                callback.onComplete(result, svcDefinition, svcDefinitionId, serviceName);
                return result.resultCode();
            }
        }

        /// <summary>
        /// Routes each download response chunk to the SchemaDownloadCallback, together with the
        /// name the download was sent for and the schema id being fetched.
        /// </summary>
        private class ResponseHandler_downloadSchema : RequestProvider.ResponseHandler
        {
            private MetadataManagerImpl d_instance;
            private string d_serviceName;
            private ServiceDefinitionId d_schemaId;
            private SchemaDownloadCallback d_callback;

            public ResponseHandler_downloadSchema(MetadataManagerImpl instance, 
                                            string serviceName, 
                                            ServiceDefinitionId schemaId, 
                                            SchemaDownloadCallback callback)
            {
                d_instance = instance;
                d_serviceName = serviceName;
                d_schemaId = schemaId;
                d_callback = callback;
            }

            public void onResponse(PlatformProxy.RequestResult result,
                                    MessageProlog prolog,
                                    ByteBuffer payload)
            {
                d_callback.onComplete(
                            result,
                            prolog,
                            payload,
                            d_serviceName,
                            d_schemaId);
            }
        }

        /// <summary>
        /// Caller must hold d_requestMutex. If the manager already has a definition for schemaId
        /// that describes serviceName, the request completes at once with success. Otherwise a
        /// download request is sent under the same correlation id with the longer download timeout.
        /// It returns 0 in both cases.
        /// </summary>
        private int downloadSchemaLocked(MetadataRequestHandle handle,
                                        ServiceDefinitionId schemaId,
                                        string serviceName,
                                        SchemaDownloadCallback callback)
        {
            d_logger.verbose("In downloadSchema");


            ServiceDefinition svcDefinition = d_svcDefinitionManager.getServiceDefinition(schemaId);
            if (null != svcDefinition
                && null != svcDefinition.serviceInformation(serviceName))
            {
                bool addSchemaToSchemaManager = false;
                d_logger.verbose("Schema Already Present");
                callback.onSchemaPresent(svcDefinition,
                                        addSchemaToSchemaManager,
                                        schemaId,
                                        serviceName);
                return 0;
            }

            Encodeable downloadRequest = d_downloadServiceHelper.createDownloadSchemaRequest(schemaId);

            d_logger.info(string.Format("Sending download request for: {0}", schemaId));

            RequestProvider.ResponseHandler responseHandler = new ResponseHandler_downloadSchema(this, serviceName, schemaId, callback);

            // The response handler carries serviceName so that SchemaDownloadCallback can tell a
            // first download from a "/PREVIOUS" fallback.
            d_requestProvider.sendForceRequest(
                    responseHandler,
                    (UserHandleImpl)null,
                    downloadRequest,
                    handle.correlationId(),
                    (short)1214,
                    90L,
                    (MessageOptionAddressStack)null,
                    (MessageOptionAddressStack)null,
                    SessionUtil.AGENT_INFO_OPTION,
                    true,
                    true,
                    TIMEOUT_FOR_DOWNLOAD);

            return 0;
        }

        /// <summary>
        /// Passes the resolve response to resolveCallback along with the handle and the name that
        /// was resolved, which is the "/PREVIOUS" form during a fallback.
        /// </summary>
        private class AnonymousResponseHandler : RequestProvider.ResponseHandler
        {
            private MetadataManagerImpl d_instance;
            private string d_serviceName;
            private SchemaDownloadCallback d_completionCb;
            private MetadataRequestHandle d_handle;

            public AnonymousResponseHandler(MetadataManagerImpl instance,
                                        string serviceName,
                                        SchemaDownloadCallback completionCb,
                                        MetadataRequestHandle handle)
            {
                d_instance = instance;
                d_serviceName = serviceName;
                d_completionCb = completionCb;
                d_handle = handle;
            }

            public void onResponse(PlatformProxy.RequestResult result,
                                    MessageProlog prolog,
                                    ByteBuffer payload)
            {
                d_instance.resolveCallback(d_handle,
                            result,
                            prolog,
                            payload,
                            d_serviceName,
                            d_completionCb);
            }
        }
    }

}
