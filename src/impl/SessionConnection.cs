/*
 * Manages one client connection over a list of servers. start() connects to the configured host
 * and port, and the connector and session-factory callbacks carry each attempt from channel
 * connect through session negotiation. A failed attempt or a dropped session moves round-robin to
 * the next server when the retry rules allow it, pausing for the reconnection interval after each
 * full cycle. Once a session is up, outgoing requests get a rising context id and are registered
 * so replies can be matched. They are held in a pending queue while the outstanding count is at
 * its limit, and final replies, cancels and removals free slots for queued requests. Session state
 * is guarded by locking on the event handler object, which also receives the status, response and
 * failure notifications.
 */
namespace Talrotrolp.Bravelor.impl {
    using System;
    using System.Collections;
    using System.Net;
    using System.Text;

    using Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic;
    using Talrotrolp.Bravelor.impl.infr.io;
    using Talrotrolp.Bravelor.impl.infr.io.exception;
    using Talrotrolp.Bravelor.impl.infr.msg;
    using Talrotrolp.Bravelor.impl.infr.msg.options;
    using Talrotrolp.Bravelor.impl.infr.nio.intf;
    using Talrotrolp.Bravelor.impl.infr.sm;
    using Talrotrolp.Bravelor.impl.infr.util;

    using NetUtils = Talrotrolp.Bravelor.impl.infr.util.IPUtil;

    class SessionConnection
    {
        /// <summary>
        /// Values of d_sessionStatus. Only SESSION_CLOSED (at construction) and SESSION_ESTABLISHED
        /// are assigned here; the others arrive through setStatus and steer the retry rules in
        /// doConnectNextServer.
        /// </summary>
        public const int SESSION_CLOSED = 0;
        public const int SESSION_INPROGRESS = 1;
        public const int SESSION_ESTABLISHED = 2;
        public const int SESSION_STOPPED = 3;

        /// <summary>
        /// Reasons passed to failOneConnection. They choose which message is logged and whether
        /// termination handling runs, and they share numbers with the status codes above but form a
        /// separate set.
        /// </summary>
        private const int CONNECTION_FAILURE = 0;
        private const int START_NEGOTIATION_FAILURE = 1;
        private const int NEGOTIATION_FAILURE = 2;
        private const int SESSION_TERMINATED = 3;
        private const int ERR_INTERNAL_ERROR = 1000;

        /// <summary>
        /// Codes returned by sendRequest. ERR_IO_ERROR is also the code given to onRequestFailure
        /// when a terminated session fails its registered requests.
        /// </summary>
        internal const int ERR_IO_ERROR = 1005;
        internal const int ERR_REQUEST_QUEUE_OVERFLOW = 1012;

        /// <summary>
        /// Only builds state; no connection is made until start(), and d_serverAddress stays null
        /// until then. The pending queue is capped by maxPendingRequests, while
        /// maxOutstandingRequests is read on each send.
        /// </summary>
        public SessionConnection(
                VersionNumber               version,
                SessionOptionsImpl          sessionOptions,
                EventDispatcherImpl         dispatcher,
                SessionConnectionEventHandler eventHandler)
        {
            d_sessionOptions = sessionOptions;
            d_eventHandler = eventHandler;
            d_localAddress = null;
            d_requestRegistry = new RequestRegistry();
            d_pendingRequestQueue = new PendingRequestQueue(
                    d_sessionOptions.maxPendingRequests());
            d_numOutstandingRequests = new JaltetraAtomicInteger(0);
            // Starts at 0 and is pre-incremented, so the first request id is 1.
            d_nextRequestId = new JaltetraAtomicLong(0);
            d_clientSessionFactory = new ApiClientSessionFactory(
                    new PluginCbSessionFactory(), version);
            d_apiCbSession = null;
            d_cbChannelConnector = new infr.nio.CbSocketChannelConnector();
            d_sessionStatus = SESSION_CLOSED;
            d_currentServerIndex = 0;
            d_isInTransition = false;
            d_numStartAttempts = 0;
        }

        public void start()
        {
            DapiSupAdapter.startBbcommIfNeeded(d_sessionOptions);
            // Both indices restart at 0, so the first retry cycle ends, and pauses, when
            // round-robin comes back to index 0.
            d_currentServerIndex = 0;
            d_startTryServerIndex = 0;
            // One slot per configured server, filled as each server is resolved, so servers never
            // tried stay null.
            d_serverAddress = new
                    IPEndPoint[d_sessionOptions.serverAddresses().Length];

            try {
                // The first attempt uses serverHost and serverPort rather than
                // serverAddresses()[0]. It takes the first resolved address, stores it in slot 0
                // and counts as start attempt 1.
                IPAddress hostAddr = Dns.Resolve(
                        d_sessionOptions.serverHost()).AddressList[0];
                d_serverAddress[0] = new IPEndPoint(hostAddr,
                        d_sessionOptions.serverPort());
                d_numStartAttempts = 1;
                // The outcome is reported through AnonymousClassConnectStatusCallback to
                // channelConnectionCb.
                lock (d_eventHandler)
                    d_cbChannelConnector.connect(d_serverAddress[0],
                        d_sessionOptions.writeHighWatermark(),
                        new AnonymousClassConnectStatusCallback(this));
           }
            catch (Exception e) {
                // A resolution or connect exception is treated like a failed connect, so the retry
                // path in failOneConnection still runs.
                failOneConnection(CONNECTION_FAILURE);
            }

        }

        /// <summary>
        /// Detaches the session under the lock and stops it after the lock is released. Because the
        /// field is cleared first, a read failure reported afterwards finds no session in
        /// apiMessageCb, so neither termination handling nor reconnection runs.
        /// </summary>
        public void stop()
        {
            ApiCbSession cbSessionTmp = null;
            lock (d_eventHandler) {
                if (d_apiCbSession != null) {
                    cbSessionTmp = d_apiCbSession;
                    d_apiCbSession = null;
                }
            }
            if (null != cbSessionTmp) {
                cbSessionTmp.stop();
            }
        }

        /// <summary>
        /// Returns false during a reconnect even though the status still reads SESSION_ESTABLISHED
        /// from the previous session. This is because doConnectNextServer sets d_isInTransition,
        /// and it is cleared only when a new session is up or retrying stops.
        /// </summary>
        public bool isSessionActive()
        {
            return (d_sessionStatus == SESSION_ESTABLISHED && !d_isInTransition);
        }

        public int  status()
        {
            return d_sessionStatus;
        }

        /// <summary>
        /// SESSION_INPROGRESS limits retries to numStartAttempts, and SESSION_STOPPED ends all
        /// retries in doConnectNextServer.
        /// </summary>
        public void setStatus(int status)
        {
            d_sessionStatus = status;
        }

        /// <summary>
        /// Returns 0 when the request was sent or queued, ERR_REQUEST_QUEUE_OVERFLOW when it had to
        /// be queued and the queue refused it, and ERR_IO_ERROR when the send failed. When
        /// registerRequest is true, requestHandle must be non-null because it is dereferenced
        /// without a check.
        /// </summary>
        public int sendRequest(
                RequestHandle    requestHandle,
                MessageProlog    prolog,
                ByteBuffer[] payload,
                bool        registerRequest,
                bool        forceBuffering)
        {
            // Adding the address option needs d_localAddress, which exists only once a session has
            // been negotiated.
            addDefaultOptions(prolog);

            if (null != requestHandle) {
                requestHandle.setProlog(prolog);
                requestHandle.setPayload(payload);
            }

            // Each call uses up an id, even when the request is later queued or its registration
            // undone.
            long requestId = d_nextRequestId.incrementAndGet();
            // Registration happens before the window check, so a queued request's id can already
            // be found by cancelRequest and removePendingRequests.
            if (registerRequest) {
                requestHandle.addPendingServerRequest(requestId);
                d_requestRegistry.registerRequest(requestId, requestHandle);
                // This is the sliding window. With maxOutstandingRequests 2 and two requests
                // already counted, a third is queued instead of sent, and sendNextPendingRequest
                // sends it once a slot is freed.
                if (d_numOutstandingRequests.get() >=
                        d_sessionOptions.maxOutstandingRequests()) {
                    int queueRc = d_pendingRequestQueue.pushBack(requestId,
                            requestHandle, prolog, payload, forceBuffering);
                    // On overflow the registration is undone, so the id is left in neither the
                    // registry nor the handle.
                    if (queueRc != 0) {
                        d_requestRegistry.removeRequest(requestId);
                        requestHandle.removePendingServerRequest(requestId);
                        return ERR_REQUEST_QUEUE_OVERFLOW;
                    }
                    // queueRc is 0 here. A queued request gets its context id only when it is
                    // later taken from the queue.
                    return queueRc;
                }
            }

            // The context id carries the request id so that apiMessageCb can match the reply to
            // its handle.
            prolog.setContextId(requestId);
            int rc =  sendRequestRaw(prolog, payload, registerRequest);
            if (rc != 0) {
                s_logger.warning("IO_ERROR sending Request for " +
                         "[correlation: " +
                         ((requestHandle != null)
                             ? requestHandle.correlationId() : null) +
                         " msgType: " + prolog.messageType() +
                         " serviceCode: " + prolog.serviceCode() + "]");
                return ERR_IO_ERROR;
            }
            return 0;
        }

        /// <summary>
        /// For each id the handle reports, a cancel message is sent only if the id was still
        /// registered. The message has type 1226, service code 0, no payload and the request's id
        /// as context. Each such removal frees a window slot and may send one queued request.
        /// </summary>
        public void cancelRequest(
                RequestHandle          reqHandle,
                ArrayList              userOptionsList)
        {
            Hashtable requestIds = reqHandle.cancelRequest();
            foreach (long requestId in requestIds.Keys) {
                // It is possible that the request has completed already.
                // In which case, we will not really send the 'cancel' request
                // to the server.
                if (null != d_requestRegistry.removeRequest(requestId)) {
                    MessageProlog cancelProlog = new MessageProlog();
                    cancelProlog.setMessageType(1226);
                    cancelProlog.setServiceCode(0);
                    cancelProlog.setPayloadNumBytes(0);
                    cancelProlog.setContextId(requestId);
                    addDefaultOptions(cancelProlog);

                    // Sent unregistered, so the cancel itself does not count toward the
                    // outstanding limit.
                    int rc = sendRequestRaw(cancelProlog, null, false);
                    // A failed send is only logged; the request has already been removed and its
                    // slot is still freed.
                    if (rc != 0) {
                        s_logger.warning("IO_ERROR sending cancel " +
                                "Request for correlation: " +
                                reqHandle.correlationId());
                    }
                    openSlidingWindow();
                }
            }
        }

        /// <summary>
        /// Stops tracking the given ids without telling the server. Only ids that were still
        /// registered free a slot, so repeated or already completed ids leave the count unchanged.
        /// </summary>
        public void removePendingRequests(Hashtable pendingRequests)
        {
            foreach (long requestId in pendingRequests.Keys) {
                if (null != d_requestRegistry.removeRequest(requestId))
                openSlidingWindow();
            }
        }

        /// <summary>
        /// Decides under the event-handler lock whether another attempt is allowed. If so, it
        /// starts the attempt and returns true; returning false means retrying has ended.
        /// SESSION_STOPPED never retries, SESSION_INPROGRESS retries while fewer than
        /// numStartAttempts attempts have been made, and any other status retries only with
        /// auto-restart.
        /// </summary>
        private bool doConnectNextServer()
        {
            lock (d_eventHandler)
            {
                bool connectNext = false;
                if (SESSION_STOPPED != d_sessionStatus)
                {
                    if (SESSION_INPROGRESS == d_sessionStatus)
                    {
                        // Example: with numStartAttempts 3 and the start() attempt counted as 1,
                        // two more attempts run, taking the counter to 3, and the next check
                        // fails.
                        if (d_numStartAttempts < d_sessionOptions.numStartAttempts())
                            connectNext = true;
                    }
                    else if (d_sessionOptions.AutoRestartOnDisconnection())
                    {
                        connectNext = true;
                    }
                }

                if (!connectNext)
                {
                    d_isInTransition = false;
                    return false;
                }

                // Round-robin: with three servers, index 2 advances to 0.
                d_currentServerIndex = (d_currentServerIndex + 1) %
                                        d_sessionOptions.serverAddresses().Length;
                // Returning to the server where the cycle began waits up to reconnectionInterval,
                // and Monitor.Wait releases the event-handler lock while it waits. That server is
                // index 0 after start(), or the last server that negotiated after a reconnect.
                // Example: connected on server 1 of 3, a drop tries 2, then 0, then waits before
                // retrying 1.
                if (d_currentServerIndex == d_startTryServerIndex)
                    System.Threading.Monitor.Wait(d_eventHandler, d_sessionOptions.reconnectionInterval());

                d_isInTransition = true;
                // Only start-up attempts are counted; reconnects after an established session have
                // no count limit while auto-restart is on.
                if (d_sessionStatus == SESSION_INPROGRESS)
                    ++d_numStartAttempts;

                SessionOptions.ServerAddress serverAddress =
                        d_sessionOptions.serverAddresses()[d_currentServerIndex];
                // Resolution or connect exceptions pass up to connectNextServer after the index
                // and attempt count have already advanced.
                IPAddress hostAddr = Dns.Resolve(
                            serverAddress.Host).AddressList[0];
                d_serverAddress[d_currentServerIndex] =
                            new IPEndPoint(hostAddr, serverAddress.Port);
                DapiSupAdapter.startBbcommIfNeeded(d_sessionOptions);
                d_cbChannelConnector.connect(d_serverAddress[d_currentServerIndex],
                            d_sessionOptions.writeHighWatermark(),
                            new AnonymousClassConnectStatusCallback(this));
                return true;
            }
        }

        /// <summary>
        /// Calls doConnectNextServer again after any exception, logging the server just tried. Each
        /// call advances the index and, during start-up, the attempt count, so the loop moves
        /// through the servers until one connect is started or the retry rules say stop.
        /// </summary>
        private bool connectNextServer()
        {
            while (true)
            {
                try
                {
                    return doConnectNextServer();
                }
                catch (Exception e)
                {
                    s_logger.warning ("Failed to connect to: " +
                                    d_sessionOptions.serverAddresses() [d_currentServerIndex]);
                }
            }
        }

        /// <summary>
        /// Logs the failure for the current server, then tries the next one. STATUS_FAILED is
        /// reported only when no further attempt is made, and not after a termination, which has
        /// already reported STATUS_TERMINATED.
        /// </summary>
        private void failOneConnection(int reason)
        {
            switch (reason) {
            case CONNECTION_FAILURE:
                s_logger.warning("Failed to connect to: " +
                    d_sessionOptions.serverAddresses()[d_currentServerIndex]);
                break;
            case START_NEGOTIATION_FAILURE:
                s_logger.warning("Failed to start session negotiation with: " +
                    d_sessionOptions.serverAddresses()[d_currentServerIndex]);
                break;
            case NEGOTIATION_FAILURE:
                s_logger.warning("Session negotiation with: " +
                        d_sessionOptions.serverAddresses()[d_currentServerIndex] +
                        " failed");
                break;
            case SESSION_TERMINATED:
                s_logger.info("Session with " +
                    d_sessionOptions.serverAddresses()[d_currentServerIndex] +
                    " terminated");
                // With auto-restart, requests sent on the lost session are failed with
                // ERR_IO_ERROR before the handler is told of the termination.
                if (d_sessionOptions.AutoRestartOnDisconnection()) {
                    failAllSentPendingRequests();
                }
                d_eventHandler.onSessionStatus(
                        SESSION_STATUS_EVENT.STATUS_TERMINATED,
                        "Session terminated: " +
                        d_serverAddress[d_currentServerIndex]);
                break;
            }

            if (connectNextServer())
                return;

            if (reason != SESSION_TERMINATED) {
                int numServerAddresses = d_serverAddress.Length;
                String str = null;
                // The server list is added only with auto-restart; otherwise the failure text is
                // null. Servers never resolved print as empty entries.
                if (d_sessionOptions.AutoRestartOnDisconnection()) {
                    str = "Failed to connect all servers:";
                    for (int i = 0; i < numServerAddresses; i++) {
                        str += " " + d_serverAddress[i];
                    }
                }
                d_eventHandler.onSessionStatus(
                        SESSION_STATUS_EVENT.STATUS_FAILED, str);
            }
        }

        /// <summary>
        /// Second step of an attempt. A connected channel is handed to the session factory for
        /// negotiation, whose result arrives in sessionCreationCb. A non-zero return from
        /// createSession and a failed connect each go to failOneConnection with their own reason.
        /// </summary>
        private void channelConnectionCb(
                            CbChannel                    channel,
                            CbChannelConnector.Status    status)
        {
            if (status == CbChannelConnector.Status.SUCCESS) {
                if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose))
                    s_logger.verbose("connected to: " + d_serverAddress[d_currentServerIndex]);
                int rc = d_clientSessionFactory.createSession(
                        channel, new AnonymousClassSessionCreationCb(this));
                if (rc != 0) {
                    failOneConnection(START_NEGOTIATION_FAILURE);
                }
            }
            else {
                failOneConnection(CONNECTION_FAILURE);
            }
        }

        /// <summary>
        /// Final step of an attempt, run under the event-handler lock; a failed negotiation goes
        /// back to failOneConnection while the lock is still held.
        /// </summary>
        private void sessionCreationCb(
                        SessionFactory.SessionCreationStatus status,
                        Session apiSession)
        {
            lock (d_eventHandler)
            {
                if (status != SessionFactory.SessionCreationStatus.SUCCESS)
                {
                    failOneConnection(NEGOTIATION_FAILURE);
                    return;
                }
                // The server that negotiated becomes the start of the next retry cycle, so after a
                // drop it is retried last, after the wait.
                d_startTryServerIndex = d_currentServerIndex;
                d_apiCbSession = (ApiCbSession)apiSession;
                // The callback is attached before start(), so messages read by the running session
                // reach apiMessageCb.
                d_apiCbSession.setMessageCallback(
                        new AnonymousClassMessageCallback(this));
                d_apiCbSession.start();
                IPEndPoint localAddress =
                        (IPEndPoint)(d_apiCbSession.channel().localAddress());

                // Obtain the port and the inet address of the local end of the
                // channel and set it in d_localAddr.
                d_localAddress = localAddress;
            
                // A status still set to ESTABLISHED means this session replaces a dropped one,
                // since termination does not reset the status, so the handler gets STATUS_RESUMED;
                // otherwise it gets STATUS_STARTED.
                SESSION_STATUS_EVENT sessionStatus = d_sessionStatus == SESSION_ESTABLISHED
                        ? SESSION_STATUS_EVENT.STATUS_RESUMED
                        : SESSION_STATUS_EVENT.STATUS_STARTED;

                d_sessionStatus = SESSION_ESTABLISHED;

                if (Logger.isLoggable(System.Diagnostics.TraceLevel.Info))
                    s_logger.info("Session established with: " + d_serverAddress[d_currentServerIndex]);
                          
                d_eventHandler.onSessionStatus(sessionStatus, null);

                // Cleared after the handler returns, so isSessionActive stays false while
                // onSessionStatus runs during a reconnect.
                d_isInTransition = false;
            }
        }

        /// <summary>
        /// Handles each read from the session. A failed read tears the session down; otherwise the
        /// message is matched by context id to its request and passed to the handler.
        /// </summary>
        private void apiMessageCb(CbChannel.ReadStatus   status,
                                  MessageProlog                  prolog,
                                  ByteBuffer            payload)
        {
            if (status != CbChannel.ReadStatus.SUCCESS)
            {
                ApiCbSession cbSessionTmp = null;
                lock (d_eventHandler)
                {
                    // Whichever of this path or stop() clears d_apiCbSession first owns the
                    // teardown. Termination handling therefore runs at most once per session, and
                    // not at all after stop().
                    if (d_apiCbSession != null)
                        {
                            cbSessionTmp = d_apiCbSession;
                            d_apiCbSession = null;
                        }
                }

                if (null != cbSessionTmp)
                {
                    cbSessionTmp.stop();
                    failOneConnection(SESSION_TERMINATED);
                }

                return;
            }

            if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
                s_logger.verbose("Received message.");
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("\r\n");
                PrintUtil.hexDump(strBuilder, payload.array(),
                    payload.position(), payload.limit());
                s_logger.verbose(strBuilder.ToString());
            }

            if (d_eventHandler.onOutofBandMessage(prolog, payload)) {
                // Out of band messages are processed here and are not
                // dispatched to the application.
                return;
            }

            long requestId = prolog.contextIdAsLong();
            RequestHandle requestHandle;

            // Partial responses should not cause the request to be removed
            // from the request registry
            if (prolog.isPartialResponse()) {
                requestHandle = d_requestRegistry.findRequest(requestId);
            }
            else {
                requestHandle = d_requestRegistry.removeRequest(requestId);
            }

            // Replies for ids that were cancelled, removed or never registered are dropped here.
            if (null == requestHandle) {
                s_logger.warning("Received response for unknown contextid: " +
                        requestId + " msgType: " + prolog.messageType());
                return;
            }

            // Only a final reply frees the outstanding slot and the handle's pending id; partial
            // replies leave both in place.
            if (!prolog.isPartialResponse()) {
                d_numOutstandingRequests.decrementAndGet();
                requestHandle.removePendingServerRequest(requestId);
            }

            // The handler's return value decides whether the freed slot is reused now; if it
            // returns false, no queued request is sent for this reply.
            bool openWindow =
                d_eventHandler.onResponse(prolog, payload, requestHandle);

            if (true == openWindow)
                sendNextPendingRequest();
        }

        /// <summary>
        /// Tells the handler of the lost connection for every request still in the registry,
        /// including ones still waiting in the pending queue.
        /// </summary>
        private void failAllSentPendingRequests()
        {
            ArrayList requests = d_requestRegistry.getRequests();
            foreach (RequestHandle req in requests) {
                d_eventHandler.onRequestFailure(req, ERR_IO_ERROR,
                        "Connection to server is lost");
            }
        }

        /// <summary>
        /// Counts a registered request as outstanding and dumps the payload when verbose logging is
        /// on. It then sends on a snapshot of the current session taken under the lock, returning
        /// -1 if there is none and otherwise the session's send result.
        /// </summary>
        private int sendRequestRaw(
                MessageProlog         prolog,
                ByteBuffer[]  payload,
                bool                  registerRequest)
        {
            if (registerRequest) {
                d_numOutstandingRequests.incrementAndGet();
            }
            if ((null != payload) && Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
                s_logger.verbose("Sending message.");
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("\r\n");
                // Each buffer is dumped from its position to its limit, one block per buffer.
                for (int i = 0; i < payload.Length; i++)
                {
                    PrintUtil.hexDump(strBuilder, payload[i].array(),
                        payload[i].position(), payload[i].limit());
                    strBuilder.Append("\r\n");
                }
                s_logger.verbose("Payload: ");
                s_logger.verbose(strBuilder.ToString());
            }

            // The send runs outside the lock, so stop() may clear the field meanwhile; the local
            // reference keeps this send on the session captured here.
            ApiCbSession cbSessionTmp;
            lock (d_eventHandler)
            {
                if (d_apiCbSession == null)
                    return -1;
                cbSessionTmp = d_apiCbSession;
            }
            return cbSessionTmp.sendMessage(prolog, payload,
                        d_sessionOptions.writeHighWatermark());
        }

        /// <summary>
        /// Appends an address-pair option holding the local and current server IP bytes and ports,
        /// so each request and cancel carries both ends of the channel. d_localAddress must already
        /// be set, which happens only in sessionCreationCb.
        /// </summary>
        private void addDefaultOptions(MessageProlog prolog)
        {
            MessageOption addressOption =
                new MessageOptionAddressPair(
                        d_localAddress.Address.GetAddressBytes(),
                        d_serverAddress[d_currentServerIndex].Address.GetAddressBytes(),
                        d_localAddress.Port,
                            d_serverAddress[d_currentServerIndex].Port);

            prolog.appendOption(addressOption);
        }

        /// <summary>
        /// Frees one outstanding slot and lets at most one queued request take it.
        /// </summary>
        private void openSlidingWindow()
        {
            d_numOutstandingRequests.decrementAndGet();
            sendNextPendingRequest();
        }

        /// <summary>
        /// Queued requests get their context id only now, and sending with registerRequest true
        /// counts them as outstanding again. A failed send is only logged, and the request stays
        /// registered.
        /// </summary>
        private void sendNextPendingRequest()
        {
            PendingRequestQueue.PendingRequest  pendingRequest =
                           d_pendingRequestQueue.popFront();

            if (null != pendingRequest) {
                MessageProlog    prolog      = pendingRequest.d_prolog;
                ByteBuffer[]     payload     = pendingRequest.d_payload;
                long             requestId   = pendingRequest.d_requestId;
                RequestHandle    requestHandle  = pendingRequest.d_requestHandle;

                prolog.setContextId(requestId);
                int rc = sendRequestRaw(prolog, payload, true);
                if (rc != 0) {
                    s_logger.warning("IO_ERROR sending Request for " +
                             "[correlation: " +
                             ((requestHandle != null)
                                 ? requestHandle.correlationId() : null) +
                             " msgType: " + prolog.messageType() +
                             " serviceCode: " + prolog.serviceCode() + "]");
                    s_logger.warning("Error sending request errorCode: " + rc);
                }
            }
        }


        private static readonly Logger s_logger =
            Logger.getLogger(typeof(SessionConnection).FullName);

        /// <summary>
        /// Local end of the negotiated channel, set in sessionCreationCb and null before that.
        /// </summary>
        private IPEndPoint                    d_localAddress;
        private RequestRegistry         d_requestRegistry;
        private PendingRequestQueue     d_pendingRequestQueue;
        /// <summary>
        /// Registered requests that have been sent but not yet finally answered, cancelled or
        /// removed, compared against maxOutstandingRequests.
        /// </summary>
        private JaltetraAtomicInteger        d_numOutstandingRequests;
        private JaltetraAtomicLong           d_nextRequestId;
        private SessionFactory          d_clientSessionFactory;
        /// <summary>
        /// The current negotiated session, or null. It is read and replaced only under the
        /// event-handler lock and is cleared by stop() or a failed read.
        /// </summary>
        private ApiCbSession            d_apiCbSession;
        private CbChannelConnector      d_cbChannelConnector;
        private int                     d_sessionStatus;
        private SessionOptionsImpl      d_sessionOptions;
        /// <summary>
        /// Resolved endpoints, indexed like serverAddresses() and filled as each server is tried.
        /// </summary>
        private IPEndPoint[]            d_serverAddress;
        /// <summary>
        /// Index of the server being tried or in use, shared by serverAddresses() and
        /// d_serverAddress.
        /// </summary>
        private int                     d_currentServerIndex;
        /// <summary>
        /// Index where the current retry cycle began; reaching it again triggers the reconnection
        /// wait.
        /// </summary>
        private int                     d_startTryServerIndex;
        /// <summary>
        /// True while a reconnect started by doConnectNextServer is under way.
        /// </summary>
        private bool               d_isInTransition;
        /// <summary>
        /// Set to 1 by start() and increased only while the status is SESSION_INPROGRESS.
        /// </summary>
        private int                     d_numStartAttempts;
        /// <summary>
        /// Receives the notifications and also serves as the lock and wait object for session
        /// state.
        /// </summary>
        private SessionConnectionEventHandler d_eventHandler;

        /// <summary>
        /// Connector callback that passes the connect result to channelConnectionCb of the owning
        /// connection, with the arguments swapped into that method's order.
        /// </summary>
        private class AnonymousClassConnectStatusCallback :
            CbChannelConnector.ConnectStatusCallback
        {
            public AnonymousClassConnectStatusCallback(
                SessionConnection enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(
                SessionConnection enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public SessionConnection Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }

            public void handleConnectStatus(
                    CbChannelConnector.Status status,
                    CbChannel            channel)
            {
                Enclosing_Instance.channelConnectionCb(channel, status);
            }

            private SessionConnection enclosingInstance;
        }

        /// <summary>
        /// Session-factory callback that passes the negotiation result to sessionCreationCb of the
        /// owning connection.
        /// </summary>
        private class AnonymousClassSessionCreationCb :
            SessionFactory.SessionCreationCb
        {
            public AnonymousClassSessionCreationCb(
                SessionConnection enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(
                SessionConnection enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public SessionConnection Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public void handleSessionCreationStatus(
                    SessionFactory.SessionCreationStatus status,
                    Session apiSession)
            {
                Enclosing_Instance.sessionCreationCb(status, apiSession);
            }

            private SessionConnection enclosingInstance;
        }

        /// <summary>
        /// Session message callback that passes each read result to apiMessageCb of the owning
        /// connection.
        /// </summary>
        private class AnonymousClassMessageCallback :
            ApiCbSession.MessageCallback
        {
            public AnonymousClassMessageCallback(
                SessionConnection enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(
                SessionConnection enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public SessionConnection Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public void handleMessage(
                    CbChannel.ReadStatus readStatus,
                    MessageProlog                  prolog,
                    ByteBuffer            payload)
            {
                enclosingInstance.apiMessageCb(readStatus, prolog, payload);
            }

            private SessionConnection enclosingInstance;
        }
    }
}
