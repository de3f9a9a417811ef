/*
 * Manages one client connection to a platform server. It drives a session through start, connect,
 * negotiation and stop, and carries requests and responses over that session. Start queues a
 * connect job on the event dispatcher; the channel connector callback then asks the session
 * factory to negotiate, and the session creation callback installs the message callback and
 * reports EventConnected through the handler given to Start. Session state, the live session and
 * the server address are guarded by mutex, while the request registry is guarded by locking the
 * dictionary itself. Registered requests beyond maxOutstandingRequests wait in a pending queue and
 * go out one at a time as responses or cancellations free a slot. A generation counter, bumped by
 * each Start, lets message callbacks from an earlier start ignore their read failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using static Talrotrolp.Bravelor.Internal.Infrastructure.Messages.RouteMessage;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions.Negotiation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Implementation;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;
using JaltetraAtomicInteger = Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic.JaltetraAtomicInteger;

namespace Talrotrolp.Bravelor.Internal.Platform
{
    /// <summary>
    /// Callers must Start the connection before sending: SendMessage throws IOException until a
    /// negotiated session exists.
    /// </summary>
    internal class PlatformConnection : IPlatformConnection
    {
        /// <summary>
        /// Receives lifecycle notifications; errorInfo is left null by Stop, by successful
        /// connection and by read failures, and is filled only on some startup failures.
        /// </summary>
        public delegate void ConnectionEventHandler(
            PlatformConnectionEventType eventType,
            PlatformProxy.ConnectionResult reason,
            ErrorInfo errorInfo = null);

        /// <summary>
        /// Guards sessionState, apiCbSession, serverAddress and the connect-time fields; the
        /// request registry uses its own lock, so response handling does not contend with state
        /// changes.
        /// </summary>
        private readonly object mutex = new object();

        /// <summary>
        /// Delay in milliseconds before an outstanding request is logged when its prolog carries no
        /// timeout; see ComputeLogTimeout.
        /// </summary>
        public const int DefaultLogTimeoutMillis = 610000;
        /// <summary>
        /// Limit on the summed unread bytes of a payload; SendMessage rejects sizes equal to or
        /// above it.
        /// </summary>
        private const int MaxMessageSize = 12582912; // 12 * 1024 * 1024= 12 MB
        /// <summary>
        /// Capacity of the pending queue, also quoted in the overflow exception message.
        /// </summary>
        private readonly int maxPendingRequests;
        /// <summary>
        /// Once this many registered requests are on the network, further registered requests are
        /// queued instead of sent.
        /// </summary>
        private readonly int maxOutstandingRequests;
        /// <summary>
        /// Passed to each channel connector created, set on each connected channel and given to
        /// every sendMessage call.
        /// </summary>
        private readonly int writeHighWatermark;
        /// <summary>
        /// Negotiates an ApiSession over a connected channel; the default channel connector factory
        /// is also given it.
        /// </summary>
        private readonly SessionFactory clientSessionFactory;

        // Map requestId to RequestInfo
        private readonly Dictionary<RequestId, RequestInfo> requestRegistry;
        /// <summary>
        /// Holds registered requests waiting for an outstanding slot; SendNextPendingRequest pops
        /// them from the front.
        /// </summary>
        private readonly PendingRequestQueue pendingRequestQueue;
        /// <summary>
        /// Counts registered requests sent on the network and not yet finally answered, cancelled
        /// or failed; atomic because it is updated outside both locks.
        /// </summary>
        private readonly JaltetraAtomicInteger numOutstandingRequests;
        /// <summary>
        /// Gets the first look at every incoming message; messages it claims never reach the
        /// request registry.
        /// </summary>
        private readonly IOutOfBandMessageHandler outOfBandMsgHandler;
        /// <summary>
        /// Runs IO_ERROR callbacks for send failures off the sending thread.
        /// </summary>
        private readonly IAsyncDispatcher asyncDispatcher;
        private readonly ConnectionContext.PlatformIdentifier platformId;
        /// <summary>
        /// Runs the DoConnectJob queued by Start.
        /// </summary>
        private readonly IEventDispatcher eventDispatcher;
        private readonly Logger logger;
        private readonly ITimerEventManagerFactory timerEventManagerFactory;
        private readonly ICbChannelConnectorFactory channelFactory;

        /// <summary>
        /// Live session after successful negotiation; null before that, and cleared by Stop and by
        /// a read failure.
        /// </summary>
        private ApiCbSession apiCbSession;
        /// <summary>
        /// Cached from the last established session so GetSessionInfo still answers after the live
        /// session is cleared.
        /// </summary>
        private SessionInfo sessionInfo;
        /// <summary>
        /// Start moves Idle, Failed or Stopped to Starting; a created session moves Starting to
        /// Started. Stop moves Starting or Started to Stopping, which the connect callbacks or
        /// OnSessionStartupFailure turn into Stopped.
        /// </summary>
        private SessionState sessionState;
        private IPEndPoint localAddress;
        /// <summary>
        /// Handler given to Start; every lifecycle notification goes through it, and always outside
        /// mutex.
        /// </summary>
        private ConnectionEventHandler eventFilter;
        /// <summary>
        /// Point of presence reported by the session, or a name built from platformId when the
        /// session reports none.
        /// </summary>
        private PointOfPresenceId popId;
        /// <summary>
        /// Recreated by each Start; used in log output and passed to the out-of-band handler.
        /// </summary>
        private ConnectionContext connectionCtx;

        /// <summary>
        /// Used for invalidation within single platform connection's life-cycle.
        /// This allows asynchronous connection and channel related callbacks to
        /// invalidate themselves once this connection is stopped.
        /// </summary>
        private uint connectionGenerationCounter;
        /// <summary>
        /// Read and written only under mutex, through the ServerAddress property.
        /// </summary>
        private ServerAddressImpl serverAddress;

        /// <summary>
        /// Passes null for the plugin session factory, session factory and channel connector
        /// factory, so the main constructor builds default ones.
        /// </summary>
        public PlatformConnection(
            ConnectionConfig connectionConfig,
            ConnectionContext.PlatformIdentifier platformId,
            IEventDispatcher eventDispatcher,
            ITlsInitialHandshaker tlsInitialHandshaker,
            IAsyncDispatcher asyncDispatcher,
            ProductType productType,
            string feature,
            SessionOptions.ClientModeType clientMode,
            int maxPendingRequests,
            int maxOutstandingRequests,
            IOutOfBandMessageHandler outOfBandMsgHandler,
            [NotNull] ITimerEventManagerFactory timerEventManagerFactory,
            LoggerCreator loggerCreator)
            : this(
                connectionConfig,
                platformId,
                eventDispatcher,
                productType,
                feature,
                clientMode,
                maxPendingRequests,
                maxOutstandingRequests,
                outOfBandMsgHandler,
                null,
                null,
                null,
                tlsInitialHandshaker,
                asyncDispatcher,
                timerEventManagerFactory,
                loggerCreator)
        { }

        /// <summary>
        /// Any factory passed as null is replaced with a default; the client session factory is
        /// settled before the channel connector factory because the default connector is built with
        /// it.
        /// </summary>
        public PlatformConnection(
            ConnectionConfig connectionConfig,
            ConnectionContext.PlatformIdentifier platformId,
            IEventDispatcher eventDispatcher,
            ProductType productType,
            string feature,
            SessionOptions.ClientModeType clientMode,
            int maxPendingRequests,
            int maxOutstandingRequests,
            IOutOfBandMessageHandler outOfBandMsgHandler,
            PluginSessionFactory cbSessionFactory,
            SessionFactory sessionFactory,
            ICbChannelConnectorFactory cbChannelConnectorFactory,
            ITlsInitialHandshaker tlsInitialHandshaker,
            IAsyncDispatcher asyncDispatcher,
            [NotNull] ITimerEventManagerFactory timerEventManagerFactory,
            LoggerCreator loggerCreator)
        {
            // Only these three arguments are checked; the others are stored as given.
            Precondition.ParameterNotNull(outOfBandMsgHandler, nameof(outOfBandMsgHandler));
            Precondition.ParameterNotNull(timerEventManagerFactory, nameof(timerEventManagerFactory));
            Precondition.ParameterNotNull(loggerCreator, nameof(loggerCreator));

            // Logger name embeds the platform id and server address; sub-component loggers for the
            // factories are derived from the same name.
            string loggerName = $"{nameof(PlatformConnection)}<{platformId}><{connectionConfig.ServerAddress}>";
            logger = loggerCreator.Create(loggerName);

            this.maxPendingRequests = maxPendingRequests;
            this.maxOutstandingRequests = maxOutstandingRequests;
            writeHighWatermark = connectionConfig.WriteHighWatermark;
            this.timerEventManagerFactory = timerEventManagerFactory;

            // Keep-alive settings come from the connection configuration, with the inactivity
            // retry count fixed at one.
            if (cbSessionFactory == null)
            {
                var keepAliveInfo = new PluginCbSessionFactory.KeepAliveInfo()
                {
                    d_keepAliveEnabled = connectionConfig.KeepAliveEnabled,
                    d_kaSendIntervalSecs = connectionConfig.KeepAliveSendIntervalSecs,
                    d_kaRecvIntervalSecs = connectionConfig.KeepAliveRecvIntervalSecs,
                    d_kaInactivityTime = connectionConfig.KeepAliveInactivityTime,
                    d_kaAliveResponseTimeout = connectionConfig.KeepAliveResponseTimeout,
                    d_kaInactivityRetries = 1
                };

                cbSessionFactory = new PluginCbSessionFactory(
                    keepAliveInfo,
                    this.timerEventManagerFactory,
                    loggerCreator.NewForSubComponents(loggerName));
            }

            // A supplied sessionFactory is used as is; only the default client session factory is
            // given cbSessionFactory.
            clientSessionFactory =
                sessionFactory
                ?? new ApiClientSessionFactory(
                    cbSessionFactory,
                    new ApiClientSessionNegotiatorFactory(),
                    this.timerEventManagerFactory,
                    tlsInitialHandshaker,
                    asyncDispatcher,
                    VersionInfoImpl.versionNumber(),
                    productType,
                    feature,
                    loggerCreator.NewForSubComponents(loggerName));
            this.asyncDispatcher = asyncDispatcher;
            // Session-derived fields start null, so GetLocalAddress and GetSessionInfo return null
            // until the first session is established.
            localAddress = null;
            apiCbSession = null;
            sessionInfo = null;

            // The default connector factory receives the client mode and the session factory
            // chosen above.
            channelFactory = cbChannelConnectorFactory ?? new Infrastructure.Network.Implementation.CbChannelConnectorFactory(
                                 clientMode,
                                 clientSessionFactory,
                                 this.asyncDispatcher,
                                 this.timerEventManagerFactory,
                                 loggerCreator.NewForSubComponents(loggerName));

            // Assigned through the property so its null check applies; a null server address
            // throws here.
            ServerAddress = connectionConfig.ServerAddress;
            sessionState = SessionState.Idle;
            this.platformId = platformId;
            numOutstandingRequests = new JaltetraAtomicInteger(0);
            requestRegistry = new Dictionary<RequestId, RequestInfo>();
            // Queue capacity is maxPendingRequests; pushBack reports a nonzero result when it does
            // not accept a request.
            pendingRequestQueue = new PendingRequestQueue(this.maxPendingRequests);
            this.outOfBandMsgHandler = outOfBandMsgHandler;
            connectionCtx = null;
            eventFilter = null;
            this.eventDispatcher = eventDispatcher;
            connectionGenerationCounter = 0;
        }

        /// <summary>
        /// Read without locks; the count can change right after it is returned.
        /// </summary>
        public int NumOutstandingRequestsOnNetwork => numOutstandingRequests.get();

        public ServerAddressImpl ServerAddress
        {
            get
            {
                lock (mutex)
                {
                    return serverAddress;
                }
            }
            set
            {
                // Rejects null before taking the lock.
                Precondition.ParameterNotNull(value, nameof(value));
                lock (mutex)
                {
                    serverAddress = value;
                }
            }
        }

        /// <summary>
        /// Allowed only from Idle, Failed or Stopped. The connect itself runs later on the event
        /// dispatcher, so Success only means the job was queued; each accepted call bumps the
        /// generation counter and hands the new value to the job.
        /// </summary>
        public int Start(ConnectionEventHandler eventHandler, int connectionTimeoutMs)
        {
            // Stored before the state check, so even a rejected Start replaces the handler that
            // later callbacks use.
            eventFilter = eventHandler;

            lock (mutex)
            {
                // Starting, Started and Stopping are rejected with InvalidState and leave the
                // state unchanged.
                if (sessionState != SessionState.Stopped &&
                        sessionState != SessionState.Idle &&
                        sessionState != SessionState.Failed)
                {
                    logger.Warning("Starting Connection from an invalid state.");
                    return ErrorCode.InvalidState;
                }

                sessionState = SessionState.Starting;
                // A fresh context per start keeps the log lines of separate attempts apart.
                connectionCtx = new ConnectionContext(platformId);
                // Pre-increment: the first Start passes generation 1, and message callbacks later
                // compare their value with the counter's current value.
                eventDispatcher.dispatch(
                    new DoConnectJob(this, connectionTimeoutMs, ++connectionGenerationCounter));
                return ErrorCode.Success;
            }
        }

        /// <summary>
        /// Idle and Failed go straight to Stopped without notification; Stopped and Stopping return
        /// InvalidState. Starting or Started move to Stopping, and the handler receives
        /// EventTerminated with SESSION_TERMINATED outside mutex, so it can call back into this
        /// object.
        /// </summary>
        public int Stop()
        {
            bool wasConnected = false;
            lock (mutex)
            {
                if (sessionState == SessionState.Stopped || sessionState == SessionState.Stopping)
                {
                    logger.Warning("Stopping from an invalid state: {0}", sessionState);
                    return ErrorCode.InvalidState;
                }

                if (sessionState == SessionState.Idle || sessionState == SessionState.Failed)
                {
                    sessionState = SessionState.Stopped;
                    return ErrorCode.Success;
                }

                // A session exists only after negotiation; during Starting this is null and the
                // pending connect callbacks see Stopping instead.
                if (apiCbSession != null)
                {
                    apiCbSession.stop();
                }

                // Only Starting and Started lead to a termination notification below.
                switch (sessionState)
                {
                    case SessionState.Starting:
                    case SessionState.Started:
                        wasConnected = true;
                        break;
                }

                sessionState = SessionState.Stopping;
                // With the session cleared, SendMessage throws from here on.
                apiCbSession = null;
            }

            if (wasConnected)
            {
                eventFilter(
                    PlatformConnectionEventType.EventTerminated,
                    PlatformProxy.ConnectionResult.SESSION_TERMINATED);
            }

            return ErrorCode.Success;
        }

        /// <summary>
        /// Force to stop connection. There is no need to invoke eventHandler as we have already notified
        /// event handler once. Thus  we do not need to notify handler again.
        /// </summary>
        public void ForceStop()
        {
            // Only a Started session is stopped; the state and session field are left as they are,
            // so IsConnected still reports true afterwards.
            lock (mutex)
            {
                if (sessionState == SessionState.Started)
                {
                    logger.Verbose("Force stopping");
                    apiCbSession.stop();
                }
            }
        }

        /// <summary>
        /// Prefers the live session's info; without one it returns the copy cached when the last
        /// session was created, or null before any session.
        /// </summary>
        public SessionInfo GetSessionInfo()
        {
            if (apiCbSession == null)
            {
                return sessionInfo;
            }
            else
            {
                return apiCbSession.sessionInfo();
            }
        }

        public ConnectionContext ConnectionContext() => connectionCtx;

        /// <summary>
        /// Null until a session is established; Stop does not clear it, nor the point of presence
        /// below.
        /// </summary>
        public IPEndPoint GetLocalAddress() => localAddress;

        public PointOfPresenceId GetPointofPresenceId() => popId;

        /// <summary>
        /// Reads the state without mutex, so the answer may already be stale when used.
        /// </summary>
        public bool IsConnected() => sessionState == SessionState.Started;

        /// <summary>
        /// Started is up; a connection that was stopped is terminated; any other state is down.
        /// </summary>
        public PlatformControllerStatus GetStatus()
        {
            switch (sessionState)
            {
                case SessionState.Started:
                    return PlatformControllerStatus.CONNECTION_UP;
                case SessionState.Stopping:
                case SessionState.Stopped:
                    return PlatformControllerStatus.CONNECTION_TERMINATED;
                default:
                    return PlatformControllerStatus.CONNECTION_DOWN;
            }
        }

        /// <summary>
        /// Checks the size before touching session state, then sends outside mutex using the
        /// session captured under it. Throws IOException when there is no session or a Stop is in
        /// progress.
        /// </summary>
        public void SendMessage(MessageProlog prolog, ByteBuffer[] payload)
        {
            int totalPayloadSize = 0;
            // A null payload counts as zero bytes, as for cancel messages.
            if (payload != null)
            {
                // Only unread bytes count: buffers with Position 0 and Limit 4 MB plus Position 1
                // MB and Limit 9 MB total 12 MB, which equals MaxMessageSize and is rejected.
                totalPayloadSize += payload
                    .Sum(buffer => buffer.Limit - buffer.Position);
            }

            if (totalPayloadSize >= MaxMessageSize)
            {
                logger.Warning("Message is too large to send, size = {0} limit = {1}", totalPayloadSize, MaxMessageSize);
                throw new System.IO.IOException("Message is too large to send.");
            }

            ApiCbSession session;
            lock (mutex)
            {
                // Capturing the reference lets the send run without mutex even if Stop clears the
                // field meanwhile.
                session = apiCbSession;
                if (session == null || sessionState == SessionState.Stopping)
                {
                    throw new System.IO.IOException("Invalid session.");
                }
            }

            session.sendMessage(prolog, payload, writeHighWatermark);
        }

        public ConnectionContext.PlatformIdentifier PlatformId() => platformId;

        /// <summary>
        /// Writes the request id into the prolog as its context id so responses can be matched.
        /// Registered requests are recorded before sending and queued once the outstanding limit is
        /// reached; a full queue undoes the registration and throws QueueOverflowException.
        /// Unregistered requests are sent at once and are never counted or timed.
        /// </summary>
        public void SendRequest(
            MessageProlog prolog,
            ByteBuffer[] payload,
            PlatformProxy.ResponseCallback responseCallback,
            RequestId requestId,
            RequestRegistrationOptions registerRequest,
            RequestBufferingOptions forceBuffering)
        {
            prolog.SetContextId(requestId.Value);
            // The guid is taken from the prolog, created there if absent, and kept in RequestInfo
            // for matching responses.
            var requestGuid = prolog.EnsureRequestGuid();
            RequestInfo requestInfo = null;

            if (registerRequest == RequestRegistrationOptions.REGISTER_REQUEST)
            {
                requestInfo = new RequestInfo(requestId, requestGuid, responseCallback, prolog, payload);
                lock (requestRegistry)
                {
                    // Indexer assignment replaces an earlier entry with the same id instead of
                    // throwing.
                    requestRegistry[requestId] = requestInfo;
                }

                // With maxOutstandingRequests 2 and two requests on the network, a third is queued
                // here and goes out when SendNextPendingRequest pops it.
                if (numOutstandingRequests.get() >= maxOutstandingRequests)
                {
                    // Put request into pending requests queue
                    if (pendingRequestQueue.pushBack(
                                requestInfo,
                                forceBuffering == RequestBufferingOptions.FORCE_BUFFERING) !=
                        0)
                    {
                        logger.Warning("Reach the max of pending requests");
                        lock (requestRegistry)
                        {
                            // Disposed and unregistered before throwing, so a rejected request
                            // leaves no entry for responses or failures to find.
                            requestInfo.Dispose();
                            requestRegistry.Remove(requestId);
                        }

                        throw new QueueOverflowException(
                            "MaxOutstandingRequests reached: " + maxOutstandingRequests +
                            " and MaxPendingRequests reached: " + maxPendingRequests);
                    }

                    // A queued request is neither counted nor timed until SendNextPendingRequest
                    // sends it.
                    return;
                }
            }

            try
            {
                // The private overload logs and then delegates to SendMessage.
                SendRequest(prolog, payload, requestGuid);
                if (registerRequest == RequestRegistrationOptions.REGISTER_REQUEST)
                {
                    // Timer and count start only after a successful send; on IOException neither
                    // happens.
                    SetupLogTimeoutTimer(requestInfo);
                    numOutstandingRequests.incrementAndGet();
                }
            }
            catch (System.IO.IOException e)
            {
                logger.Warning(
                    "IO_ERROR sending Request for [correlation: " +
                    " msgType: {0} serviceCode: {1}]",
                    prolog.MessageType,
                    prolog.ServiceCode,
                    e);
                // The id is read back from the prolog set above; the entry is unregistered and
                // IO_ERROR reported asynchronously, and the exception is not rethrown. An
                // unregistered request has no entry, so no callback runs.
                OnSendRequestFailure(new RequestId(prolog.ContextIdAsLong()));
            }
        }

        /// <summary>
        /// Removes the registry entry first; an unknown id only logs. A request still queued is
        /// dropped without touching the network; otherwise a CANCEL is sent, the outstanding count
        /// is decremented and the freed slot goes to the next pending request.
        /// </summary>
        public void CancelRequest(RequestId requestId)
        {
            RequestInfo requestInfo = null;
            try
            {
                lock (requestRegistry)
                {
                    if (!requestRegistry.Remove(requestId, out requestInfo))
                    {
                        logger.Info("RequestId '{0}' not found in request registry.", requestId);
                        return;
                    }
                }
            }
            finally
            {
                // Disposes the removed entry; on the not-found path requestInfo is null and
                // nothing happens.
                requestInfo?.Dispose();
            }

            if (pendingRequestQueue.remove(requestId))
            {
                logger.Info("RequestId '{0}' found in pendingQueue and is removed.", requestId);
                return;
            }

            try
            {
                CancelRequestOnNetwork(requestId);
            }
            catch (System.IO.IOException e)
            {
                // A failed cancel send is only logged; the count is still decremented below.
                logger.Info("IO_ERROR cancelling Request for requestId: '{0}'", requestId, e);
            }

            numOutstandingRequests.decrementAndGet();
            SendNextPendingRequest();
        }

        /// <summary>
        /// Converts the prolog timeout in seconds to milliseconds with ten seconds of slack: 30 s
        /// gives (30 + 10) * 1000 = 40000 ms. Without a timeout it uses DefaultLogTimeoutMillis,
        /// 610000 ms.
        /// </summary>
        private static long ComputeLogTimeout(MessageProlog prolog)
        {
            const long MillisInSec = 1000;
            const long TimeoutThresholdSec = 10;
            int? secs = prolog.FindTimeout();
            long logTimeout = DefaultLogTimeoutMillis;
            if (secs.HasValue)
            {
                logTimeout = (secs.Value + TimeoutThresholdSec) * MillisInSec;
            }

            return logTimeout;
        }

        // Wait for a certain amount of time and get a log if didn't receive response.
        private void SetupLogTimeoutTimer(RequestInfo requestInfo)
        {
            // Arms a timer whose callback only logs; it neither cancels nor fails the request. The
            // timer manager is handed to RequestInfo to hold.
            long timeoutMillis = ComputeLogTimeout(requestInfo.Prolog);

            // Based on TimerEventManager implementation, this timeout used as period also, but a .net Timer
            // accepts only a limited period. Therefore here we check incoming timeoutMillis
            // and return if it is more than max allowed timeout.
            if (timeoutMillis > 4294967293L)
            {
                // Larger timeouts skip the timer entirely, so such requests are never logged as
                // outstanding.
                return;
            }

            logger.Verbose(
                "Setting log timeout for {0}ms. " + "ContextId: {1}, RequestId: {2}.",
                timeoutMillis,
                requestInfo.RequestId,
                requestInfo.RequestGuid);
            // Due time is timeoutMillis and the period is Timeout.Infinite, so the log line fires
            // at most once.
            requestInfo.SetLogTimeoutTimerEventManager(
                timerEventManagerFactory.TimerEventManager(
                    (state) =>
                    {
                        logger.Info(
                            "Request outstanding for {0}ms with context id: {1} message type: {2} request id: {3}",
                            timeoutMillis,
                            requestInfo.RequestId,
                            requestInfo.Prolog.MessageType,
                            requestInfo.RequestGuid);
                    },
                    null,
                    timeoutMillis,
                    System.Threading.Timeout.Infinite));
        }

        /// <summary>
        /// Runs on the event dispatcher after Start. A Stop in between leaves Stopping, which is
        /// reported as STARTING_FAILURE. OnSessionStartupFailure then marks Stopped.
        /// </summary>
        private void DoConnect(int connectionTimeout, uint generationCounter)
        {
            // Failures from the state checks and from channel creation or Connect all become
            // startup failures: IOException maps to CONNECTION_FAILURE and anything else to
            // STARTING_FAILURE.
            try
            {
                lock (mutex)
                {
                    if (sessionState == SessionState.Stopping)
                    {
                        throw new System.InvalidOperationException("Session is stopping!");
                    }

                    // Any state other than Starting fails the same way, with the state named in
                    // the message.
                    if (sessionState != SessionState.Starting)
                    {
                        throw new System.InvalidOperationException(
                            $"Session is in an unexpected state '{sessionState}'.");
                    }

                    logger.Info("Starting connection");
                    // Creation and Connect run under mutex; Connect returns before the outcome is
                    // known, which arrives in ChannelConnectionCallback along with the generation
                    // passed in by Start.
                    var startedConnectionInfo = channelFactory
                        .Create(ServerAddress, writeHighWatermark)
                        .Connect(
                            (status, channel, error) =>
                                ChannelConnectionCallback(status, channel, error, generationCounter),
                            connectionTimeout);

                    logger.Info(
                        "Started connection to {0}. Connection context: {1}",
                        startedConnectionInfo,
                        connectionCtx);
                }
            }
            catch (System.IO.IOException e)
            {
                var additionalInformation = "Failed to connect. " + e.Message;
                logger.Warning(additionalInformation);
                OnSessionStartupFailure(
                    PlatformProxy.ConnectionResult.CONNECTION_FAILURE,
                    AdminEvents.AdminEventsUtil.CreateIoErrorInfo(additionalInformation));
            }
            catch (System.Exception e)
            {
                var additionalInformation = "Failed to connect. " + e.Message;
                logger.Warning(additionalInformation);
                OnSessionStartupFailure(
                    PlatformProxy.ConnectionResult.STARTING_FAILURE,
                    AdminEvents.AdminEventsUtil.CreateIoErrorInfo(additionalInformation));
            }
        }

        /// <summary>
        /// Timeout maps to CONNECTION_TIMEOUT and any other non-success to CONNECTION_FAILURE. On
        /// success, a Stop that arrived meanwhile closes the channel and marks Stopped with no
        /// further notification; otherwise negotiation starts and its outcome comes back in
        /// SessionCreationCallback.
        /// </summary>
        private void ChannelConnectionCallback(
            CbChannelConnectorStatus status,
            ICbStreamChannel channel,
            ErrorInfo error,
            uint generationCounter)
        {
            if (status == CbChannelConnectorStatus.Timeout)
            {
                OnSessionStartupFailure(PlatformProxy.ConnectionResult.CONNECTION_TIMEOUT, error);
                return;
            }

            if (status != CbChannelConnectorStatus.Success)
            {
                OnSessionStartupFailure(PlatformProxy.ConnectionResult.CONNECTION_FAILURE, error);
                return;
            }

            // Checked only after both failure statuses have returned.
            Precondition.ParameterNotNull(channel, nameof(channel));
            // The watermark is applied again on the connected channel itself.
            channel.WriteHighWatermark = writeHighWatermark;

            bool bStop = false;
            lock (mutex)
            {
                if (sessionState == SessionState.Stopping)
                {
                    bStop = true;
                    sessionState = SessionState.Stopped;
                }
                else
                {
                    logger.Verbose("Connected to: {0}", ServerAddress);
                }
            }

            if (bStop)
            {
                logger.Info("Channel connection callback after {0} called", "Stop");
                channel.Close();
                return;
            }

            logger.Info(
                "TCP connection successfully established to {0}. " +
                "Connection context: {1}. Local address: {2}",
                channel.RemoteAddress(),
                connectionCtx,
                channel.LocalAddress());

            // A non-success return means negotiation could not begin; it is reported as
            // START_NEGOTIATION_FAILURE without error info.
            if (clientSessionFactory.createSession(
                        channel,
                        new AnonymousClassSessionCreationCb(this, generationCounter)) !=
                ErrorCode.Success)
            {
                OnSessionStartupFailure(PlatformProxy.ConnectionResult.START_NEGOTIATION_FAILURE);
            }
        }

        /// <summary>
        /// On success, installs a message callback tagged with the generation, starts the session
        /// and caches local address, session info and point of presence before switching to
        /// Started. A Stop during negotiation instead stops the new session, marks Stopped and
        /// reports EventTerminated.
        /// </summary>
        private void SessionCreationCallback(
            SessionFactory.SessionCreationStatus status,
            ApiSession apiSession,
            ErrorInfo errorInfo,
            uint generationCounter)
        {
            if (status != SessionFactory.SessionCreationStatus.SUCCESS)
            {
                OnSessionStartupFailure(PlatformProxy.ConnectionResult.NEGOTIATION_FAILURE, errorInfo);
                return;
            }

            bool bStop = false;
            lock (mutex)
            {
                if (sessionState == SessionState.Stopping)
                {
                    bStop = true;
                    sessionState = SessionState.Stopped;
                }
                else
                {
                    // The cast expects the factory to produce an ApiCbSession; any other type
                    // throws InvalidCastException.
                    apiCbSession = (ApiCbSession)apiSession;
                    // Installed before start, so messages read once the session runs already reach
                    // ApiMessageCb.
                    apiCbSession.setMessageCallback(new AnonymousClassMessageCallback(this, generationCounter));
                    apiCbSession.start();
                    ICbChannel channel = apiCbSession.channel();
                    localAddress = (IPEndPoint)channel.LocalAddress();
                    sessionInfo = apiCbSession.sessionInfo();
                    // Falls back to "Platform." followed by the platform id when the session
                    // reports no point-of-presence feature.
                    var pointOfPresenceId =
                        sessionInfo.GetSingleFeature(SessionInfo.ConnectionProperty.e_POINT_OF_PRESENCE_ID)
                        ?? $"Platform.{platformId}";
                    popId = new PointOfPresenceId(pointOfPresenceId);

                    logger.Info(
                        "Session established with {0} from {1} to {2}, compression used {3}",
                        ServerAddress,
                        localAddress,
                        channel.RemoteAddress(),
                        sessionInfo.compression);

                    sessionState = SessionState.Started;
                    // Wakes any thread waiting on mutex for the state change;
                    // OnSessionStartupFailure pulses as well, so waiters also wake on failure.
                    Monitor.PulseAll(mutex);
                }
            }

            if (bStop)
            {
                logger.Info("{0} called after {1} called", nameof(SessionCreationCallback), nameof(Stop));
                apiSession.stop();
                eventFilter(
                    PlatformConnectionEventType.EventTerminated,
                    PlatformProxy.ConnectionResult.SESSION_TERMINATED);
                return;
            }

            // Sent after the state is Started and outside mutex, so the handler can send requests
            // at once.
            eventFilter(PlatformConnectionEventType.EventConnected, PlatformProxy.ConnectionResult.SUCCESS);
        }

        /// <summary>
        /// The generation is compared only for read failures: a failure from the session of an
        /// earlier Start, or one after Stop, is ignored. Otherwise the connection becomes Stopped,
        /// the session is stopped, every registered request fails with IO_ERROR and the handler
        /// gets EventTerminated with SESSION_IO_ERROR.
        /// </summary>
        private void ApiMessageCb(
            ReadStatus status,
            MessageProlog prolog,
            ByteBuffer payload,
            uint generation)
        {
            if (status != ReadStatus.Success)
            {
                logger.Warning("Read failed, ReadStatus: {0}", status);
                ApiCbSession sessionToStop;
                lock (mutex)
                {
                    if (connectionGenerationCounter != generation)
                    {
                        // We stopped since this callback was created, so return
                        // without doing anything.
                        return;
                    }

                    if (sessionState == SessionState.Stopping || sessionState == SessionState.Stopped)
                    {
                        // We ignore errors that happen after the session has been
                        // Stopped or begun Stopping
                        return;
                    }

                    // Taking the session out under mutex ensures only one caller goes on to stop
                    // it.
                    sessionState = SessionState.Stopped;
                    sessionToStop = apiCbSession;
                    apiCbSession = null;
                }

                if (sessionToStop == null)
                {
                    return;
                }

                sessionToStop.stop();
                // Requests fail only after the session is stopped, and outside mutex because their
                // callbacks run inline.
                GenerateFailureOnAllPendingRequests();
                eventFilter(
                    PlatformConnectionEventType.EventTerminated,
                    PlatformProxy.ConnectionResult.SESSION_IO_ERROR);
                return;
            }

            logger.Verbose("Received message of type {0}", prolog.MessageType);
            // Successful reads go to request matching, whatever their generation.
            MessageCallback(status, prolog, payload);
        }

        /// <summary>
        /// CANCEL carries no payload, only the request id as context id; it goes through the
        /// unregistered path, so it is neither counted nor timed.
        /// </summary>
        private void CancelRequestOnNetwork(RequestId requestId)
        {
            logger.Info("Sending cancelRequest for requestId {0}.", requestId);
            var cancelMsgProlog = new MessageProlog()
            {
                MessageType = MessageType.CANCEL,
                ServiceCode = 0,
                PayloadNumBytes = 0
            };
            cancelMsgProlog.SetContextId(requestId.Value);
            SendRequest(cancelMsgProlog, null);
        }

        /// <summary>
        /// The guid defaults to null, as for cancel messages, and is used only in the verbose log
        /// line.
        /// </summary>
        private void SendRequest(MessageProlog prolog, ByteBuffer[] payload, RequestGuid requestGuid = null)
        {
            // Checked first so the formatting arguments are not evaluated when verbose logging is
            // off.
            if (Logger.IsLoggable(System.Diagnostics.TraceLevel.Verbose))
            {
                logger.Verbose(
                    "{0} <-- contextId: {1}, requestId: {2}, type: {3} ",
                    connectionCtx,
                    prolog.ContextIdAsLong(),
                    requestGuid,
                    prolog.MessageType);
            }

            SendMessage(prolog, payload);
        }

        // This function is called if it is failed to start session
        private void OnSessionStartupFailure(PlatformProxy.ConnectionResult reason, ErrorInfo errorInfo = null)
        {
            lock (mutex)
            {
                // A failure while Stopping completes the stop, because no later callback follows.
                // Otherwise the state becomes Failed, which Start accepts for a
                // retry.
                sessionState = sessionState == SessionState.Stopping
                    ? SessionState.Stopped
                    : SessionState.Failed;

                Monitor.PulseAll(mutex);
            }

            // Every startup failure reports EventFailed, including those after Stop, where the
            // state ends Stopped rather than Failed.
            eventFilter(PlatformConnectionEventType.EventFailed, reason, errorInfo);
        }

        // Pop the next pending request and send it
        private void SendNextPendingRequest()
        {
            // Runs after a slot frees, on cancel and on a response callback returning true; a null
            // means the queue is empty and nothing is sent.
            RequestInfo pendingRequest = pendingRequestQueue.popFront();
            if (pendingRequest != null)
            {
                var prolog = pendingRequest.Prolog;
                var payload = pendingRequest.Payload;
                var requestId = pendingRequest.RequestId;
                prolog.SetContextId(requestId.Value);
                logger.Verbose(
                    "{0} <-- contextId: {1}, requestId: {2}, type: {3} ",
                    connectionCtx,
                    requestId,
                    pendingRequest.RequestGuid,
                    prolog.MessageType);

                try
                {
                    // Calls SendMessage directly; success arms the log timer and takes the freed
                    // slot.
                    SendMessage(prolog, payload);
                    SetupLogTimeoutTimer(pendingRequest);
                    numOutstandingRequests.incrementAndGet();
                }
                catch (System.IO.IOException e)
                {
                    logger.Warning(
                        "IO_ERROR sending Request for [correlation: " +
                        "msgType: {0} serviceCode: {1}]",
                        prolog.MessageType,
                        prolog.ServiceCode,
                        e);
                    // Only this request is failed; the next queued request stays queued until
                    // another slot frees.
                    OnSendRequestFailure(new RequestId(prolog.ContextIdAsLong()));
                }
            }
        }

        /// <summary>
        /// Unregisters the request if still present and reports IO_ERROR; an id with no entry
        /// yields no callback.
        /// </summary>
        private void OnSendRequestFailure(RequestId requestId)
        {
            RequestInfo requestInfo;
            lock (requestRegistry)
            {
                if (requestRegistry.TryGetValue(requestId, out requestInfo))
                {
                    requestRegistry.Remove(requestId);
                }
            }

            DispatchSendRequestFailure(requestInfo);
        }

        private void DispatchSendRequestFailure(RequestInfo requestInfo)
        {
            if (requestInfo?.ResponseCallback == null)
            {
                return;
            }

            // The entry is disposed before the callback runs on the async dispatcher; the callback
            // gets the id and guid with null prolog and payload.
            requestInfo.Dispose();
            asyncDispatcher.Dispatch(
                () =>
                {
                    requestInfo.ResponseCallback(
                        PlatformProxy.RequestResult.IO_ERROR,
                        null,
                        null,
                        requestInfo.RequestId,
                        requestInfo.RequestGuid);
                });
        }

        // Response callbacks are invoked without holding the request registry lock
        private void GenerateFailureOnAllPendingRequests()
        {
            Dictionary<RequestId, RequestInfo> savedRequests;
            lock (requestRegistry)
            {
                // Snapshot then clear, so responses arriving meanwhile find no entry and are
                // logged as unknown.
                savedRequests = new Dictionary<RequestId, RequestInfo>(requestRegistry);
                requestRegistry.Clear();
            }

            foreach (var current in savedRequests)
            {
                var requestId = current.Key;
                // An entry still in the pending queue was never counted; only entries already on
                // the network decrement the outstanding count.
                if (!pendingRequestQueue.remove(requestId))
                {
                    numOutstandingRequests.decrementAndGet();
                }

                var requestInfo = current.Value;
                requestInfo.Dispose();
                // Unlike DispatchSendRequestFailure, callbacks run inline on the caller's thread;
                // a null callback is skipped.
                requestInfo.ResponseCallback?.Invoke(
                    PlatformProxy.RequestResult.IO_ERROR,
                    null,
                    null,
                    requestId,
                    requestInfo.RequestGuid);
            }
        }

        /// <summary>
        /// The out-of-band handler gets every message first. Otherwise the context id selects the
        /// request: a final response unregisters and disposes it and frees an outstanding slot,
        /// while a partial response leaves it registered. When the callback returns true, the next
        /// pending request is sent.
        /// </summary>
        private void MessageCallback(ReadStatus status, MessageProlog prolog, ByteBuffer payload)
        {
            logger.Verbose("Read Status received: {0}", status);

            bool handled = outOfBandMsgHandler.HandleOutOfBandMessage(prolog, payload, connectionCtx);

            // Handled messages are out-of-band. Nothing to do.
            if (handled)
                return;

            var requestId = new RequestId(prolog.ContextIdAsLong());

            // DOWNSTREAM_SESSION_MSG is treated as partial even without the flag, so such messages
            // never complete a request.
            bool isPartialResponse = prolog.IsPartialResponse
                                     || prolog.MessageType == MessageType.DOWNSTREAM_SESSION_MSG;

            RequestInfo requestInfo;
            lock (requestRegistry)
            {
                // A response for an unknown id leaves requestInfo null and is dropped below,
                // partial or not.
                if (requestRegistry.TryGetValue(requestId, out requestInfo) && !isPartialResponse)
                {
                    requestRegistry.Remove(requestId);
                    // Disposed before the callback; the callback receives the response's prolog
                    // and payload, not the stored request.
                    requestInfo.Dispose();
                }
            }

            var requestGuid = prolog.GetRequestGuid();
            if (requestInfo == null)
            {
                logger.Warning(
                    "Received message for unknown contextId: {0}, requestId: {1}, msgType: {2}",
                    requestId,
                    requestGuid,
                    prolog.MessageType);
                return;
            }

            logger.Verbose(
                "{0} --> response for request {1}, requestId: {2}, type: {3}",
                connectionCtx,
                requestInfo.RequestId,
                requestGuid,
                prolog.MessageType);

            var resRequestGuid = requestInfo.RequestGuid;
            // A differing non-null response guid wins: request guid A with response guid B
            // delivers B, while a response without a guid keeps A.
            if (requestGuid != requestInfo.RequestGuid && requestGuid != null)
            {
                logger.Info(
                    "Request Guid {0} does not match response Guid {1}.",
                    requestInfo.RequestGuid,
                    requestGuid);
                resRequestGuid = requestGuid;
            }

            if (!isPartialResponse)
            {
                numOutstandingRequests.decrementAndGet();
            }

            var responseCallback = requestInfo.ResponseCallback;
            var result = isPartialResponse ? PlatformProxy.RequestResult.PARTIAL_RESPONSE : PlatformProxy.RequestResult.FINAL_RESPONSE;
            // ERRORCOMM overrides the partial or final result and also triggers a warning log.
            if (prolog.MessageType == MessageType.ERRORCOMM)
            {
                result = PlatformProxy.RequestResult.ERROR_COMM;
                LogErrorComm(prolog, payload);
            }

            // Issue responseCallback with lock NOT held.
            if (responseCallback(result, prolog, payload, requestId, resRequestGuid))
            {
                // The callback's return value decides whether this response frees room for a
                // queued request; a false return leaves the queue untouched even after a final
                // response.
                SendNextPendingRequest();
            }
        }

        /// <summary>
        /// Logs only messages with ErrorCommServiceCode, and only when warnings are enabled. The
        /// misc option tells apart backend timeout, route change with per-service status read from
        /// the payload, and other values; a decode IOException is logged, and the prolog summary is
        /// still written.
        /// </summary>
        private void LogErrorComm(MessageProlog prolog, ByteBuffer payload)
        {
            const uint ErrorCommServiceCode = 9;
            const int MiscOptionType = 2049;
            const int BackendTimeoutMiscValue = -2199;
            const int RouteChangeMiscValue = -2189;
            const int RouteStatusUp = 1;
            const int RouteStatusDown = 0;

            if (prolog.ServiceCode != ErrorCommServiceCode || !Logger.IsLoggable(System.Diagnostics.TraceLevel.Warning))
            {
                return;
            }

            // Without the misc option only the prolog and connection context are logged.
            var opt = prolog.FindRawOption(MiscOptionType);
            var stringBuilder = new System.Text.StringBuilder();
            if (opt != null)
            {
                try
                {
                    var miscOpt = new MessageOptionMiscValue(opt);
                    var miscValue = miscOpt.miscValue();
                    stringBuilder.Append("ErrorComm received for request ");
                    stringBuilder.Append($"[ContextId: {prolog.ContextIdAsLong()}] ");
                    if (miscValue == BackendTimeoutMiscValue)
                    {
                        stringBuilder.Append("BACKEND.TIMEOUT\n");
                    }
                    else if (miscValue == RouteChangeMiscValue)
                    {
                        stringBuilder.Append("ROUTE.CHANGE\n");
                        // The payload is read entry by entry, one line per service code; statuses
                        // other than up or down print no status text.
                        var itr = new RouteMessageIterator(new ByteBufferInputStream(payload));
                        while (itr.next())
                        {
                            stringBuilder.Append($"serviceCode: {itr.serviceCode()}");
                            int status = itr.routeStatus();
                            if (status == RouteStatusUp)
                            {
                                stringBuilder.Append(" Status: UP");
                            }
                            else if (status == RouteStatusDown)
                            {
                                stringBuilder.Append(" Status: DOWN");
                            }

                            stringBuilder.Append("\n");
                        }
                    }
                    else
                    {
                        stringBuilder.Append($"(MessageOptionMiscValue: {miscValue}) ");
                    }
                }
                catch (System.IO.IOException)
                {
                    logger.Warning("Service Status Message Could not be decoded");
                }
            }

            stringBuilder.Append($".prolog: {prolog} ctx: {connectionCtx}");
            logger.Warning(stringBuilder.ToString());
        }

        #region Anonymous/Subclass
        /// <summary>
        /// Job queued by Start that carries the connect timeout and the generation into DoConnect.
        /// </summary>
        private class DoConnectJob : ThrowableJob
        {
            private readonly uint generationCounter;
            private readonly PlatformConnection enclosingInstance;
            private readonly int connectionTimeout;

            public DoConnectJob(PlatformConnection enclosingInstance, int connectionTimeout, uint generationCounter)
            {
                this.enclosingInstance = enclosingInstance;
                this.connectionTimeout = connectionTimeout;
                this.generationCounter = generationCounter;
            }

            public void run() => enclosingInstance.DoConnect(connectionTimeout, generationCounter);
        }

        /// <summary>
        /// Adapts the session factory's callback interface to SessionCreationCallback, carrying the
        /// generation of the Start that created it.
        /// </summary>
        private class AnonymousClassSessionCreationCb : SessionFactory.SessionCreationCb
        {
            private readonly uint generationCounter;
            private readonly PlatformConnection enclosingInstance;

            public AnonymousClassSessionCreationCb(PlatformConnection enclosingInstance, uint generationCounter)
            {
                this.enclosingInstance = enclosingInstance;
                this.generationCounter = generationCounter;
            }

            public void handleSessionCreationStatus(
                SessionFactory.SessionCreationStatus status,
                ApiSession session,
                ErrorInfo errorInfo)
                => enclosingInstance.SessionCreationCallback(status, session, errorInfo, generationCounter);
        }

        /// <summary>
        /// Adapts session message delivery to ApiMessageCb with the generation it was created
        /// under, which ApiMessageCb compares on read failures.
        /// </summary>
        private class AnonymousClassMessageCallback : ApiCbSession.MessageCallback
        {
            private readonly uint generationCounter;
            private readonly PlatformConnection enclosingInstance;

            public AnonymousClassMessageCallback(PlatformConnection enclosingInstance, uint generationCounter)
            {
                this.enclosingInstance = enclosingInstance;
                this.generationCounter = generationCounter;
            }

            public void handleMessage(ReadStatus readStatus, MessageProlog prolog, ByteBuffer payload) => enclosingInstance
                .ApiMessageCb(readStatus, prolog, payload, generationCounter);
        }
        #endregion
    }
}
