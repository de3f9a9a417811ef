/*
 * Runs one client connection to a platform server and routes the requests and responses that
 * travel over it. start() moves the state to STARTING and hands a DoConnectJob to the event
 * dispatcher. That job resolves the host, connects a channel, and the chained callbacks
 * channelConnectionCb and sessionCreationCb install an ApiCbSession and report EVENT_CONNECTED.
 * Incoming messages pass through apiMessageCb to messageCallback, which offers each to the
 * out-of-band callbacks before matching its context id against the request registry. Registered
 * requests beyond the outstanding limit wait in a PendingRequestQueue and go out one at a time as
 * responses finish or requests are cancelled. Where both locks are taken, d_startStopCondition
 * (which guards the state) is always taken before `this` (which guards d_apiCbSession).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Threading;

using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic;
using Talrotrolp.Bravelor.impl.infr.exception;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.nio;
using Talrotrolp.Bravelor.impl.infr.nio.intf;
using Talrotrolp.Bravelor.impl.infr.sm;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
internal class PlatformConnection: IPlatformConnection {

    /// <summary>
    /// Receives connection lifecycle events. Every caller in this class invokes it after releasing
    /// d_startStopCondition, except the startup failure raised from inside doConnect, where the
    /// lock is still held.
    /// </summary>
    public delegate void ConnectionEventHandler(ConnectionEventType eventType, PlatformProxy.ConnFailureReason reason);

    public enum ConnectionEventType
    {
        EVENT_CONNECTED = 0,
        EVENT_FAILED = 1,
        EVENT_TERMINATED = 2
    }

    internal interface ApiMessageHandler
    {
        void handleApiMessage(CbChannel.ReadStatus status, MessageProlog prolog,
            ByteBuffer payload);
    }

    /// <summary>
    /// Life cycle: start() moves IDLE, STOPPED or FAILED to STARTING. sessionCreationCb moves
    /// STARTING to STARTED. stop() moves STARTING or STARTED to STOPPING, and a connect or session
    /// callback that arrives during STOPPING completes it to STOPPED. A failed startup sets FAILED,
    /// and a read failure sets STOPPED.
    /// </summary>
    private enum SessionState
    {
        IDLE = 0,
        STARTING = 1,
        STARTED = 2,
        STOPPING = 3,
        STOPPED = 4,
        FAILED = 5
    }

    /// <summary>
    /// Passes null for all three factories, so the main constructor builds its default session and
    /// channel factories.
    /// </summary>
    public PlatformConnection(
            ConnectionConfig connectionConfig,
            ConnectionContext.PlatformId platformId,
            IEventDispatcher eventDispatcher,
            ProductType productType,
            String feature,
            SessionOptions.ClientModeType clientMode,
            int maxPendingRequests,
            int maxOutstandingRequests,
            PlatformProxy.OutOfBandMsgCallback outOfBandMsgCallback,
            int sessionId)
            : this(
                  connectionConfig,
                  platformId,
                  eventDispatcher,
                  productType,
                  feature,
                  clientMode,
                  maxPendingRequests,
                  maxOutstandingRequests,
                  outOfBandMsgCallback,
                  null,
                  null,
                  null,
                  sessionId)
    {
    }

    /// <summary>
    /// Each factory argument that is null is replaced with a default. The logger name combines the
    /// session id, ".Platform." and the platform id. For example, session id 3 yields a name
    /// starting "bravelor.PlatformConnection.3.Platform.". No network work happens here; the state
    /// starts at IDLE.
    /// </summary>
    public PlatformConnection(
        ConnectionConfig connectionConfig,
        ConnectionContext.PlatformId platformId,
        IEventDispatcher eventDispatcher,
        ProductType productType,
        string feature,
        SessionOptions.ClientModeType clientMode,
        int maxPendingRequests,
        int maxOutstandingRequests,
        PlatformProxy.OutOfBandMsgCallback outOfBandMsgCallback,
        PluginSessionFactory cbSessionFactory,
        SessionFactory sessionFactory,
        CbChannelConnectorFactory cbChannelConnectorFactory,
        int sessionId)
    {
        string logPrefix = sessionId + ".Platform." + platformId;
        d_logger = Logger.getLogger("bravelor.PlatformConnection." + logPrefix);
        d_clientMode = clientMode;
        d_maxPendingRequests = maxPendingRequests;
        d_maxOutstandingRequests = maxOutstandingRequests;
        d_writeHighWatermark = connectionConfig.WriteHighWatermark;
        if (null == cbSessionFactory) {
            PluginCbSessionFactory.KeepAliveInfo kai =
                new PluginCbSessionFactory.KeepAliveInfo();

            kai.d_kaSendIntervalSecs = connectionConfig.KeepAliveSendIntervalSecs;
            kai.d_kaRecvIntervalSecs = connectionConfig.KeepAliveRecvIntervalSecs;
            kai.d_kaInactivityTime = connectionConfig.KeepAliveInactivityTime;
            kai.d_kaAliveResponseTimeout =
                connectionConfig.KeepAliveResponseTimeout;
            // The inactivity retry count is fixed at 1 rather than read from the config.
            kai.d_kaInactivityRetries = 1;
            cbSessionFactory = new PluginCbSessionFactory(kai);
        }
        if (null == sessionFactory) {
            sessionFactory = new ApiClientSessionFactory(
                    cbSessionFactory,
                    VersionInfoImpl.versionNumber(),
                    productType,
                    feature,
                    logPrefix);
        }
        d_clientSessionFactory = sessionFactory;

        // Both d_localAddress and d_currentServer are filled in only during connection, and
        // addDefaultOptions dereferences both of them.
        d_localAddress = null;
        if (null == cbChannelConnectorFactory) {
            cbChannelConnectorFactory =
                new AnonymousCbChannelConnectorFactory();
        }
        d_cbChannelConnector = cbChannelConnectorFactory.create();

        d_apiCbSession = null;
        d_sessionState = SessionState.IDLE;
        d_startStopCondition = new object();
        d_serverAddress = connectionConfig.ServerAddress;
        d_platformId = platformId;
        d_numOutstandingRequests = new JaltetraAtomicInteger(0);
        d_requestRegistry = new Dictionary<RequestProvider.RequestId, PendingRequestQueue.RequestInfo>();
        // The queue holds at most maxPendingRequests entries. A push beyond that is refused unless
        // forced, which sendRequest then reports as QueueOverflowException.
        d_pendingRequestQueue = new PendingRequestQueue(d_maxPendingRequests);
        d_outOfBandMsgCb = outOfBandMsgCallback;
        d_providerOutofBandMsgCb = null;

        d_connectionCtx = null;
        d_eventFilter = null;
        d_eventDispatcher = eventDispatcher;
    }

    /// <summary>
    /// Returns 1002 without changing anything if a start or stop is already under way or the
    /// session is up. Otherwise it creates a fresh ConnectionContext for this attempt and schedules
    /// doConnect asynchronously. SUCCESS therefore means only that the attempt was scheduled; the
    /// outcome arrives later through eventHandler. The handler is stored before the state check, so
    /// even a rejected call replaces it.
    /// </summary>
    public int start(ConnectionEventHandler eventHandler, int timeoutMS)
    {
        d_eventFilter = eventHandler;
        lock (d_startStopCondition)
        {
            if (d_sessionState != SessionState.STOPPED &&
                d_sessionState != SessionState.IDLE &&
                d_sessionState != SessionState.FAILED)
            {
                d_logger.warning("Starting Connection from an invalid state.");
                return 1002;
            }

            d_sessionState = SessionState.STARTING;
            d_connectionCtx =
                new ConnectionContext(d_platformId);
            d_logger.log(TraceLevel.Info, "Starting " + d_serverAddress
                         + " on " + d_connectionCtx);
            d_eventDispatcher.dispatch(
                new DoConnectJob(this, d_serverAddress, timeoutMS));
        }
        return ResultCode.SUCCESS;
    }

    /// <summary>
    /// IDLE and FAILED go straight to STOPPED with no event. STARTING becomes STOPPING, and the
    /// pending connect or session callback finishes the transition. STARTED stops the session,
    /// becomes STOPPING, and raises EVENT_TERMINATED. Calling stop() again while STOPPING or
    /// STOPPED returns 1002.
    /// </summary>
    public int stop()
    {
        bool eventNeeded = false;
        lock (d_startStopCondition)
        {
            if (d_sessionState == SessionState.STOPPED ||
                d_sessionState == SessionState.STOPPING)
            {
                return 1002;
            }

            if (d_sessionState == SessionState.IDLE ||
                d_sessionState == SessionState.FAILED)
            {
                d_sessionState = SessionState.STOPPED;
                return ResultCode.SUCCESS;
            }

            // The session is detached under `this` so that sendMessage, which reads it under the
            // same lock, sees null from here on.
            lock (this)
            {
                if (d_apiCbSession != null) {
                    Trace.Assert(SessionState.STARTED == d_sessionState);
                    d_apiCbSession.stop();
                    d_apiCbSession = null;
                }
            }

            // Only a fully started session produces EVENT_TERMINATED. Stopping during STARTING
            // reports nothing here.
            if (SessionState.STARTED == d_sessionState) {
                eventNeeded = true;
            }

            d_sessionState = SessionState.STOPPING;
        }

        if (eventNeeded) {
            d_eventFilter(
                ConnectionEventType.EVENT_TERMINATED,
                PlatformProxy.ConnFailureReason.SESSION_TERMINATED);
        }
        return ResultCode.SUCCESS;
    }

    /// <summary>
    /// Asserts the code access permissions used below, namely TCP connect to loopback, unmanaged
    /// code, reading the Path variable and DNS, so callers up the stack need not hold them. The
    /// method runs on the dispatcher thread. It does all of its work, including DNS resolution,
    /// under d_startStopCondition, so stop() blocks until the connect call has been issued.
    /// </summary>
    [SocketPermission(SecurityAction.Assert,
                      Host="127.0.0.1", Transport = "Tcp",
                      Port = "All", Access="Connect")]
    [SecurityPermission(SecurityAction.Assert, UnmanagedCode = true,
                        ControlEvidence = true)]
    [EnvironmentPermission(SecurityAction.Assert, Read = "Path")]
    [DnsPermission(SecurityAction.Assert, Unrestricted = true)]
    private void doConnect(SessionOptions.ServerAddress address,
            int connectionTimeout)
    {
        try
        {
            lock (d_startStopCondition)
            {
                // Only start() (STARTING) or a stop() that raced ahead of this job (STOPPING) can
                // precede it. Stopping is turned into an exception here.
                Trace.Assert(d_sessionState == SessionState.STARTING ||
                             d_sessionState == SessionState.STOPPING);
                if (d_sessionState == SessionState.STOPPING) {
                    throw new InvalidOperationException("Session is stopping!");
                }

                d_currentServer = null;

                try {
                    IPAddress[] allIpAddresses =
                        Dns.GetHostAddresses(address.Host);
                    foreach (IPAddress ipAddress in allIpAddresses)
                    {
                        if (ipAddress.AddressFamily ==
                                AddressFamily.InterNetwork)
                        {
                            d_currentServer = new IPEndPoint(
                                ipAddress,
                                address.Port);
                            break;
                        }
                    }
                }
                catch (SocketException e)
                {
                    d_logger.warning("Unable to resolve host: "
                                     + address.Host + " with exception "
                                     + e.Message + e.StackTrace);
                    // SocketException does not derive from IOException, so a resolution failure
                    // reaches the general catch below and is reported as STARTING_FAILURE, not
                    // CONNECTION_FAILURE.
                    throw e;
                }

                if (null == d_currentServer) {
                    d_logger.warning("Unable to resolve ipv4 host "
                                     + address.Host);
                    // Monitor locks are reentrant, so the nested lock on d_startStopCondition
                    // inside onSessionStartupFailure succeeds on this thread.
                    onSessionStartupFailure(
                        PlatformProxy.ConnFailureReason.CONNECTION_FAILURE);
                    return;
                }

                // The endpoint actually connected to comes from DapiSupAdapter, which is given the
                // client mode and the resolved server. d_currentServer keeps the resolved address
                // for logging and address options.
                IPEndPoint connectAddress =
                    DapiSupAdapter.startBbcommIfNeeded(d_clientMode,
                                                       d_currentServer);

                // stop() cannot change the state while this lock is held, so this second check
                // sees the same state as the first.
                if (SessionState.STOPPING == d_sessionState) {
                    throw new InvalidOperationException("Session is stopping!");
                }

                // The session factory learns the timeout before the connect is issued. The connect
                // result arrives later through AnonymousClassConnectStatusCallback.
                d_clientSessionFactory.onConnectStart(connectionTimeout);

                d_cbChannelConnector.connect(connectAddress,
                                        d_writeHighWatermark,
                                        new AnonymousClassConnectStatusCallback(this, d_writeHighWatermark),
                                        connectionTimeout);
            }
        }
        catch (IOException e)
        {
            d_logger.warning("Failed to connect with exception " + e.Message
                             + e.StackTrace);
            onSessionStartupFailure(
                    PlatformProxy.ConnFailureReason.CONNECTION_FAILURE);
        }
        catch (Exception e)
        {
            d_logger.warning("Failed to connect with exception " + e.Message
                             + e.StackTrace);
            onSessionStartupFailure(
                PlatformProxy.ConnFailureReason.STARTING_FAILURE);
        }
    }

    /// <summary>
    /// Adapter from the connector's callback interface to channelConnectionCb. On success it
    /// applies the configured write watermark to the new channel before handing it on. Every status
    /// is forwarded, including failures with a null channel.
    /// </summary>
    class AnonymousClassConnectStatusCallback : CbChannelConnector.ConnectStatusCallback {

        public AnonymousClassConnectStatusCallback(PlatformConnection enclosingInstance, int writeHighWatermark)
        {
            InitBlock(enclosingInstance, writeHighWatermark);
        }
        private void InitBlock(PlatformConnection enclosingInstance, int writeHighWatermark)
        {
            d_enclosingInstance = enclosingInstance;
            d_writeHighWatermark = writeHighWatermark;
        }
        private PlatformConnection d_enclosingInstance;
        private int d_writeHighWatermark;

        public void handleConnectStatus(CbChannelConnector.Status status,
                                        CbChannel channel)
        {
            if (CbChannelConnector.Status.SUCCESS == status &&
                null != channel) {
                channel.WriteHighWatermark = d_writeHighWatermark;
            }
            d_enclosingInstance.channelConnectionCb(channel, status);
        }
    }

    /// <summary>
    /// Handles the connect result. If stop() arrived meanwhile, it completes the stop and closes
    /// any channel that was opened. A timeout maps to CONNECTION_TIMEOUT and any other non-success
    /// status to CONNECTION_FAILURE. On success the channel is passed to the session factory, whose
    /// result comes back through sessionCreationCb.
    /// </summary>
    private void channelConnectionCb(CbChannel channel,
            CbChannelConnector.Status status)
    {
        bool isStopping = false;
        lock (d_startStopCondition) {
            if (SessionState.STOPPING == d_sessionState) {
                isStopping = true;
                d_sessionState = SessionState.STOPPED;
            }
        }

        if (isStopping) {
            d_logger.info(
                "channel connection callback after stop() called");
            if (null != channel) {
                channel.close();
            }
        } else if (CbChannelConnector.Status.TIMEOUT == status) {
            onSessionStartupFailure(PlatformProxy.ConnFailureReason.CONNECTION_TIMEOUT);
        } else if (CbChannelConnector.Status.SUCCESS != status) {
            onSessionStartupFailure(PlatformProxy.ConnFailureReason.CONNECTION_FAILURE);
        } else {
            if (Logger.isLoggable(TraceLevel.Info)) {
                d_logger.info("connected to: " + d_currentServer);
            }
            int ret = d_clientSessionFactory.createSession(channel,
                    new AnonymousClassSessionCreationCb(this));
            if (ret != ResultCode.SUCCESS) {
                onSessionStartupFailure(
                    PlatformProxy.ConnFailureReason.START_NEGOTIATION_FAILURE);
            }
        }
    }

    /// <summary>
    /// Adapter that forwards the session factory's result to sessionCreationCb.
    /// </summary>
    class AnonymousClassSessionCreationCb : SessionFactory.SessionCreationCb {
        public AnonymousClassSessionCreationCb(PlatformConnection enclosingInstance)
        {
            InitBlock(enclosingInstance);
        }
        private void InitBlock(PlatformConnection enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        private PlatformConnection enclosingInstance;
        public PlatformConnection Enclosing_Instance => enclosingInstance;

        public void handleSessionCreationStatus(
                SessionFactory.SessionCreationStatus status,
                infr.sm.Session session)
        {
            Enclosing_Instance.sessionCreationCb(status, session);
        }
    }

    /// <summary>
    /// Final step of startup. A session created after stop() is stopped immediately and the state
    /// becomes STOPPED. A failed negotiation reports NEGOTIATION_FAILURE. On success the session is
    /// installed and EVENT_CONNECTED is raised after the locks are released.
    /// </summary>
    private void sessionCreationCb(SessionFactory.SessionCreationStatus status,
            infr.sm.Session apiSession)
    {
        bool isStopping = false;
        lock (d_startStopCondition) {
            if (SessionState.STOPPING == d_sessionState) {
                isStopping = true;
                d_sessionState = SessionState.STOPPED;
            }
        }

        if (isStopping) {
            d_logger.info(
                "sessionCreationCb called after stop() called");
            apiSession.stop();
        } else if (SessionFactory.SessionCreationStatus.SUCCESS != status) {
            onSessionStartupFailure(
                PlatformProxy.ConnFailureReason.NEGOTIATION_FAILURE);
        } else {
            // Takes the locks in the same order as stop(), d_startStopCondition then `this`, so
            // the two cannot deadlock against each other.
            lock (d_startStopCondition) {
                lock (this) {
                    d_apiCbSession = (ApiCbSession)apiSession;
                    // The message callback is set before start() is called, so messages read once
                    // the session runs reach apiMessageCb.
                    d_apiCbSession.setMessageCallback(new AnonymousClassMessageCallback(this));
                    d_apiCbSession.start();
                    d_localAddress =
                        (IPEndPoint)d_apiCbSession.channel().localAddress();
                }

                d_logger.info(
                        "Session established with: " + d_currentServer);
                d_sessionState = SessionState.STARTED;
                // Wakes any thread waiting on d_startStopCondition for the state change.
                Monitor.PulseAll(d_startStopCondition);
            }
            d_eventFilter(
                ConnectionEventType.EVENT_CONNECTED,
                PlatformProxy.ConnFailureReason.SUCCESS);
        }
    }

    /// <summary>
    /// Adapter that forwards each message the session reads to apiMessageCb.
    /// </summary>
    class AnonymousClassMessageCallback : ApiCbSession.MessageCallback {

        public AnonymousClassMessageCallback(PlatformConnection enclosingInstance)
        {
            InitBlock(enclosingInstance);
        }
        private void InitBlock(PlatformConnection enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        private PlatformConnection enclosingInstance;
        public PlatformConnection Enclosing_Instance => enclosingInstance;

        public void handleMessage(CbChannel.ReadStatus readStatus,
                MessageProlog prolog, ByteBuffer payload)
        {
            enclosingInstance.apiMessageCb(readStatus, prolog, payload);
        }
    }

    /// <summary>
    /// A failed read tears the connection down: the state becomes STOPPED and the session is
    /// detached. Only if a session was still attached does it stop the session and fail every
    /// registered request with IO_ERROR. That includes queued requests, since they are registered
    /// too and handleRequestFailure also removes them from the queue. It then zeroes the
    /// outstanding count and raises EVENT_TERMINATED. If stop() had already detached the session,
    /// nothing else happens.
    /// </summary>
    private void apiMessageCb(CbChannel.ReadStatus status,
            MessageProlog prolog, ByteBuffer payload)
    {
        if (CbChannel.ReadStatus.SUCCESS != status)
        {
            d_logger.warning("Read failed, ReadStatus: " + status);
            ApiCbSession session;
            lock (d_startStopCondition)
            {
                d_sessionState = SessionState.STOPPED;
                lock (this)
                {
                    session = d_apiCbSession;
                    d_apiCbSession = null;
                }
            }
            if (!(null == session))
            {
                session.stop();

                Dictionary<RequestProvider.RequestId, PendingRequestQueue.RequestInfo> requestRegistry;
                lock (d_requestRegistry)
                {
                    // Iterates over a copy because handleRequestFailure removes entries from
                    // d_requestRegistry and takes its lock; changing the dictionary while
                    // enumerating it would throw.
                    requestRegistry =
                        new Dictionary<RequestProvider.RequestId, PendingRequestQueue.RequestInfo>(d_requestRegistry);
                }
                foreach(RequestProvider.RequestId requestId in requestRegistry.Keys) {
                    handleRequestFailure(requestId,
                                         PlatformProxy.RequestResult.IO_ERROR);
                }
                d_numOutstandingRequests.set(0);
                d_eventFilter(ConnectionEventType.EVENT_TERMINATED,
                              PlatformProxy.ConnFailureReason.SESSION_IO_ERROR);
            }
        }
        else
        {
            if (Logger.isLoggable(TraceLevel.Verbose)) {
                d_logger.verbose("Received message of type "
                               + MessageTypes.toString(prolog.messageType()));
            }
            messageCallback(status, prolog, payload);
        }
    }

    /// <summary>
    /// Installs the second out-of-band callback, which messageCallback consults only when the main
    /// one declines a message.
    /// </summary>
    public void setProviderEventHandler(
        PlatformProxy.OutOfBandMsgCallback providerOutofBandEventHandler)
    {
        d_providerOutofBandMsgCb = providerOutofBandEventHandler;
    }

    /// <summary>
    /// Builds an empty-payload cancel message whose context id is the request id, so the server can
    /// match it to the original request. It throws IOException when no session is attached.
    /// </summary>
    public void cancelRequestOnNetwork(RequestProvider.RequestId requestId)
    {
        if (Logger.isLoggable(TraceLevel.Info)) {
            d_logger.info("Sending cancelRequest for requestId "
                          + requestId);
        }
        MessageProlog prolog = new MessageProlog();
        prolog.setMessageType(1226);
        prolog.setServiceCode(0);
        prolog.setPayloadNumBytes(0);
        prolog.setContextId(requestId.get());
        addDefaultOptions(prolog);
        sendRequest(prolog, null);
    }

    /// <summary>
    /// Appends the address option to the prolog, then sends it. It throws IOException when no
    /// session is attached.
    /// </summary>
    public void sendRequest(MessageProlog prolog, ByteBuffer[] payload)
    {
        if (Logger.isLoggable(TraceLevel.Info)) {
            d_logger.info(
                d_connectionCtx + " <-- request " + prolog.contextIdAsLong()
                + ", type " + MessageTypes.toString(prolog.messageType()));
        }
        addDefaultOptions(prolog);
        sendMessage(prolog, payload);
    }

    /// <summary>
    /// Takes a snapshot of the session under `this` and sends outside the lock, so a concurrent
    /// stop() cannot null it between the check and the use.
    /// </summary>
    public void sendMessage(MessageProlog prolog, ByteBuffer[] payload)
    {
        ApiCbSession session;
        lock (this) {
            session = d_apiCbSession;
        }

        if (null == session)
        {
            throw new IOException("Invalid session.");
        }

        session.sendMessage(prolog, payload, d_writeHighWatermark);
    }

    /// <summary>
    /// Appends an option carrying the local and remote address bytes and ports. It requires an
    /// established session, because both endpoints are set only during connection.
    /// </summary>
    private void addDefaultOptions(MessageProlog prolog)
    {
        infr.msg.options.MessageOptionAddressPair addrPair =
            new infr.msg.options.MessageOptionAddressPair(
                        d_localAddress.Address.GetAddressBytes(),
                        d_currentServer.Address.GetAddressBytes(),
                        d_localAddress.Port,
                        d_currentServer.Port);
        prolog.appendOption(addrPair);
    }

    /// <summary>
    /// Does nothing while STOPPING, because the stop path owns that shutdown and no EVENT_FAILED
    /// should follow it. Otherwise it sets FAILED, which lets start() be called again, wakes
    /// waiters, and raises EVENT_FAILED with the given reason.
    /// </summary>
    private void onSessionStartupFailure(PlatformProxy.ConnFailureReason reason)
    {
        lock (d_startStopCondition) {
            if (SessionState.STOPPING == d_sessionState) {
                return;
            }
            d_sessionState = SessionState.FAILED;
            Monitor.PulseAll(d_startStopCondition);
        }
        d_eventFilter(ConnectionEventType.EVENT_FAILED, reason);
    }

    /// <summary>
    /// Dispatcher job that runs doConnect. The address is stored as object and cast back to
    /// SessionOptions.ServerAddress in run().
    /// </summary>
    class DoConnectJob : ThrowableJob
    {
        private PlatformConnection d_enclosingInstance;
        private int d_connectionTimeout;
        private object d_address;

        public DoConnectJob(PlatformConnection enclosingInstance, object address, int connectionTimeout)
        {
            d_enclosingInstance = enclosingInstance;
            d_address = address;
            d_connectionTimeout = connectionTimeout;
        }

        public void run()
        {
            d_enclosingInstance.doConnect((SessionOptions.ServerAddress)d_address, d_connectionTimeout);
        }
    }

    public ConnectionContext.PlatformId platformId()
    {
        return d_platformId;
    }

    /// <summary>
    /// Sends a request tagged with requestId as its context id. A registered request is added to
    /// the registry before anything else, so a response can never arrive for an unknown id. If the
    /// outstanding count is at the limit, it is queued instead. For example, with a limit of 2 and
    /// two requests in flight, a third is queued and the method returns without sending.
    /// Unregistered requests bypass the limit and are never counted.
    /// </summary>
    public void sendRequest(
        MessageProlog prolog,
        ByteBuffer[] payload,
        PlatformProxy.ResponseCallback responseCallback,
        RequestProvider.RequestId requestId,
        bool registerRequest,
        bool forceBuffering)
    {
        prolog.setContextId(requestId.get());
        if (registerRequest)
        {
            PendingRequestQueue.RequestInfo requestInfo =
                        new PendingRequestQueue.RequestInfo(
                            requestId,
                            responseCallback,
                            prolog,
                            payload);
            lock (d_requestRegistry)
            {
                d_requestRegistry[requestId] = requestInfo;
            }

            if (d_numOutstandingRequests.get() >= d_maxOutstandingRequests)
            {
                int result = d_pendingRequestQueue.pushBack(
                    requestInfo, forceBuffering);
                // The queue refused the request, so its registry entry is removed before throwing.
                // That leaves no trace of a request the caller is told failed.
                if (result != ResultCode.SUCCESS)
                {
                    d_logger.warning("Reach the max of pending requests");
                    lock (d_requestRegistry)
                    {
                        d_requestRegistry.Remove(requestId);
                    }
                    throw new QueueOverflowException(
                        "MaxOutstandingRequests reached: "
                        + d_maxOutstandingRequests
                        + " and MaxPendingRequests reached: "
                        + d_maxPendingRequests);
                }
                return;
            }
        }

        try
        {
            sendRequest(prolog, payload);

            if (registerRequest)
            {
                // The count rises only after a successful send, so a request that failed to send
                // is never counted as outstanding.
                d_numOutstandingRequests.incrementAndGet();
            }
        }
        catch (IOException e)
        {
            d_logger.warning("IO_ERROR sending Request for "
                             + "[correlation: "
                             + " msgType: " + prolog.messageType()
                             + " serviceCode: " + prolog.serviceCode()
                             + "] -- " + e);
            handleRequestFailure(
                new RequestProvider.RequestId(prolog.contextIdAsLong()),
                PlatformProxy.RequestResult.IO_ERROR);
        }
    }

    /// <summary>
    /// Removes a registered request. An id not in the registry, whether unknown, already completed
    /// or already failed, is only logged. A request still in the pending queue is just dropped,
    /// with no network traffic and no change to the count. One already sent gets a cancel message,
    /// frees its outstanding slot and lets the next queued request go out.
    /// </summary>
    public void cancelRequest(RequestProvider.RequestId requestId)
    {
        bool removed;
        lock (d_requestRegistry)
        {
            removed = d_requestRegistry.Remove(requestId);
        }

        if (!removed)
        {
            if (Logger.isLoggable(TraceLevel.Info)) {
                d_logger.info("RequestId " + requestId
                        + " not found in request registry.");
            }
            return;
        }

        if (d_pendingRequestQueue.remove(requestId)) {
            if (Logger.isLoggable(TraceLevel.Info)) {
                d_logger.info("RequestId " + requestId
                        + " found in pendingQueue and is removed.");
            }
        } else {
            try
            {
                cancelRequestOnNetwork(requestId);
            }
            catch (IOException e)
            {
                d_logger.info("IO_ERROR cancelling Request for requestId: "
                        + requestId + "; " + e);
                handleRequestFailure(
                    requestId, PlatformProxy.RequestResult.IO_ERROR);
            }

            d_numOutstandingRequests.decrementAndGet();
            sendNextPendingRequest();
        }
    }

    /// <summary>
    /// Sends at most one queued request, the oldest, using sendMessage directly. The count rises
    /// only after that send succeeds, and a failed send is reported as IO_ERROR to the request's
    /// callback.
    /// </summary>
    private void sendNextPendingRequest()
    {
        PendingRequestQueue.RequestInfo requestInfo =
            d_pendingRequestQueue.popFront();

        if (null != requestInfo)
        {
            MessageProlog prolog = requestInfo.Prolog;
            ByteBuffer[] payload = requestInfo.Payload;
            RequestProvider.RequestId requestId = requestInfo.RequestId;
            prolog.setContextId(requestId.get());

            try
            {
                sendMessage(prolog, payload);
                d_numOutstandingRequests.incrementAndGet();
            }
            catch (IOException e)
            {
                d_logger.warning("IO_ERROR sending Request for "
                                 + "[correlation: "
                                 + " msgType: " + prolog.messageType()
                                 + " serviceCode: " + prolog.serviceCode()
                                 + "] -- " + e);
                handleRequestFailure(
                    new RequestProvider.RequestId(prolog.contextIdAsLong()),
                    PlatformProxy.RequestResult.IO_ERROR);
            }
        }
    }

    /// <summary>
    /// Removes the request from both the registry and the pending queue and calls its callback with
    /// the given result and no prolog or payload. The callback runs outside the registry lock. A
    /// second failure for the same id finds no entry and returns, so each request is failed at most
    /// once.
    /// </summary>
    private void handleRequestFailure(
                    RequestProvider.RequestId requestId,
                    PlatformProxy.RequestResult result)
    {
        PendingRequestQueue.RequestInfo requestInfo;
        lock (d_requestRegistry)
        {
            if (d_requestRegistry.TryGetValue(requestId, out requestInfo)) {
                d_requestRegistry.Remove(requestId);
            }
        }
        if (null == requestInfo) {
            return;
        }

        d_pendingRequestQueue.remove(requestId);

        if (null != requestInfo.ResponseCallback)
        {
            requestInfo.ResponseCallback(
                result,
                null,
                null,
                requestId);
        }
    }

    /// <summary>
    /// Routes an incoming message. The main out-of-band callback, which is called without a null
    /// check and so must be set, sees it first. The provider callback sees it next, and either one
    /// returning true consumes it. Otherwise the context id selects the registered request.
    /// </summary>
    private void messageCallback(
        CbChannel.ReadStatus status,
        MessageProlog prolog,
        ByteBuffer payload)
    {
        d_logger.log(TraceLevel.Verbose, "Read Status recieved: " + status);

        if (d_outOfBandMsgCb(prolog, payload, d_connectionCtx)) {
            return;
        }
        if (null != d_providerOutofBandMsgCb &&
            d_providerOutofBandMsgCb(prolog, payload, d_connectionCtx)) {
            return;
        }

        RequestProvider.RequestId requestId =
            new RequestProvider.RequestId(prolog.contextIdAsLong());

        // A partial response keeps the registry entry so later parts still match. For example,
        // request 7 receiving two partials and then a final stays registered until the final one,
        // and the count drops only once.
        bool partialResponse =
            prolog.isPartialResponse() ||
            1058 == prolog.messageType();

        PendingRequestQueue.RequestInfo requestInfo;

        lock(d_requestRegistry)
        {
            if (d_requestRegistry.TryGetValue(requestId, out requestInfo) &&
                !partialResponse) {
                d_requestRegistry.Remove(requestId);
            }
        }

        // Messages whose context id matches no registered request, such as late replies to
        // cancelled requests, are logged and dropped.
        if (null == requestInfo)
        {
            d_logger.warning(
                "Received message for unknown contextid: "
                + requestId + " msgType: " + prolog.messageType());
            return;
        }

        if (Logger.isLoggable(TraceLevel.Info)) {
            d_logger.info(string.Format(
                "{0} --> response for request {1}, type: {2}",
                d_connectionCtx,
                requestInfo.RequestId,
                MessageTypes.toString(prolog.messageType())));
        }

        if (!partialResponse) {
            d_numOutstandingRequests.decrementAndGet();
        }

        PlatformProxy.ResponseCallback responseCallback =
            requestInfo.ResponseCallback;

        PlatformProxy.RequestResult result =
            partialResponse ?
            PlatformProxy.RequestResult.PARTIAL :
            PlatformProxy.RequestResult.SUCCESS;

        // Message type 956 forces FAILED, even when the message counts as partial.
        if (prolog.messageType() == 956)
        {
            result = PlatformProxy.RequestResult.FAILED;
        }

        // The callback's return value decides whether a freed slot is used to send the next queued
        // request.
        bool sendNextRequest =
            responseCallback(result, prolog, payload, requestId);

        if (sendNextRequest)
        {
            sendNextPendingRequest();
        }
    }

    /// <summary>
    /// Valid only while a session is attached. It reads d_apiCbSession without a lock and
    /// dereferences it directly.
    /// </summary>
    public SessionInfo getSessionInfo()
    {
        return d_apiCbSession.sessionInfo();
    }

    public ConnectionContext connectionContext()
    {
        return d_connectionCtx;
    }

    public SessionOptions.ServerAddress getServerAddress()
    {
        return d_serverAddress;
    }

    public IPEndPoint getLocalAddress()
    {
        return d_localAddress;
    }

    public IPEndPoint currentServer()
    {
        return d_currentServer;
    }

    /// <summary>
    /// Reads the state without taking d_startStopCondition.
    /// </summary>
    public bool isConnected()
    {
        return SessionState.STARTED == d_sessionState;
    }

    /// <summary>
    /// Event handler supplied by start(); every lifecycle event is delivered through it.
    /// </summary>
    private ConnectionEventHandler d_eventFilter;
    private ApiCbSession d_apiCbSession;
    private readonly
        CbChannelConnector d_cbChannelConnector;

    private readonly SessionOptions.ServerAddress d_serverAddress;
    /// <summary>
    /// First IPv4 endpoint resolved for d_serverAddress, reset on each connect attempt.
    /// </summary>
    private IPEndPoint d_currentServer;

    private SessionState d_sessionState;

    private ConnectionContext.PlatformId d_platformId;
    private IPEndPoint d_localAddress;
    /// <summary>
    /// Lock guarding d_sessionState and the start/stop transitions, and the monitor that waiters
    /// are pulsed on.
    /// </summary>
    private readonly object d_startStopCondition;
    private readonly SessionOptions.ClientModeType d_clientMode;
    private readonly int d_maxPendingRequests;
    private readonly int d_maxOutstandingRequests;
    private readonly int d_writeHighWatermark;
    private readonly SessionFactory d_clientSessionFactory;
    private ConnectionContext d_connectionCtx;
    /// <summary>
    /// Registered requests that have not received a final response. It includes both queued and
    /// sent requests and is locked on itself.
    /// </summary>
    private readonly Dictionary<RequestProvider.RequestId,
                               PendingRequestQueue.RequestInfo> d_requestRegistry;
    private readonly PendingRequestQueue d_pendingRequestQueue;
    /// <summary>
    /// Count of registered requests sent and still awaiting a final response; queued requests are
    /// not included.
    /// </summary>
    private readonly JaltetraAtomicInteger d_numOutstandingRequests;
    private readonly PlatformProxy.OutOfBandMsgCallback d_outOfBandMsgCb;
    private PlatformProxy.OutOfBandMsgCallback d_providerOutofBandMsgCb;
    private IEventDispatcher d_eventDispatcher;
    private Logger d_logger;

    /// <summary>
    /// Default connector factory. Each create() builds a socket-based channel connector with its
    /// own SocketProxyFactory.
    /// </summary>
    class AnonymousCbChannelConnectorFactory : CbChannelConnectorFactory
    {
        public AnonymousCbChannelConnectorFactory()
        {
        }

        public CbChannelConnector create()
        {
            SocketProxyFactory socketProxyFactory = new SocketProxyFactory();
            return new CbSocketChannelConnector(socketProxyFactory);
        }

    }
}

}
