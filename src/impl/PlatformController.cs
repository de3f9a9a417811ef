/*
 * Manages connections to the platforms listed by the proxy, keeping one PlatformState per platform
 * id, in list order. start() starts the proxy and then only the first platform; each platform's
 * connection events come back through its own handler object into connectionEventHandler, which
 * updates that platform's state, counts active connections, picks a primary and notifies the
 * single listener. Failures go through handleEventFailed, which moves round-robin through the
 * platforms with nextPlatform within the attempt limit, and fires the one-shot start continuation
 * when no platform is left. In V3 mode every idle platform is started in parallel after the first
 * connection, and a terminated one is restarted in place; in V2 mode platforms are tried one at a
 * time. Per-platform fields and d_stopped are written under lock(this), while the counters use
 * atomic integer operations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic;
using Talrotrolp.Bravelor.impl.infr.sm;
using Talrotrolp.Bravelor.impl.infr.util;
using System.Diagnostics;

namespace Talrotrolp.Bravelor.impl {
    class PlatformController
    {
        /// <summary>
        /// Bookkeeping for one platform. d_id is its position in d_platformStateList; nextPlatform
        /// uses it for the round-robin, and a return to id 0 means a full pass has ended. d_ctx is
        /// set only after a successful start and cleared on failure or termination.
        /// </summary>
        class PlatformState {
            public int d_id;
            public ConnectionContext.PlatformId d_platformId;
            public State d_state;
            public ConnectionContext d_ctx;
            public ITimerEventManager d_delayHandle;
            /// <summary>
            /// Consecutive failed attempts for this platform, compared against d_maxAttempts;
            /// clearFailedAttempts resets it when the active connection count goes from zero to
            /// one.
            /// </summary>
            public JaltetraAtomicInteger d_failedAttempts;

            public PlatformState(ConnectionContext.PlatformId platid)
            {
                d_failedAttempts = new JaltetraAtomicInteger();
                d_platformId = platid;
            }
        }

        /// <summary>
        /// Binds one PlatformState to the proxy's event delegate, so each connection event reaches
        /// connectionEventHandler together with the platform it belongs to; startPlatform creates a
        /// new one on every call.
        /// </summary>
        class AnnoymousConnectionEventHandler
        {
            private PlatformState d_platformState;
            private PlatformController d_enclosingInstance;

            public AnnoymousConnectionEventHandler(PlatformController enclosingInstance, PlatformState platformState)
            {
                d_enclosingInstance = enclosingInstance;
                d_platformState = platformState;
            }

            public void handleEvent(PlatformConnection.ConnectionEventType eventType, PlatformProxy.ConnFailureReason reason)
            {
                d_enclosingInstance.connectionEventHandler(eventType, reason, d_platformState);
            }
        }

        private PlatformProxy d_platformProxy;
        private List<PlatformState> d_platformStateList;
        private PlatformState d_primaryPlatform;
        /// <summary>
        /// 0 until the first successful connection, then set to 1 by getAndSet; it decides whether
        /// the protocol mode is adopted, whether the continuation fires, and which failover
        /// strategy handleEventFailed uses.
        /// </summary>
        private JaltetraAtomicInteger d_everConnected;
        private bool d_stopped;
        /// <summary>
        /// Number of platforms currently CONNECTED. While it is above zero, handleEventFailed
        /// short-circuits before incrementing a failed platform's attempt count.
        /// </summary>
        private JaltetraAtomicInteger d_activeConnectionCount;
        private readonly int d_connectionTimeout;
        private readonly long d_reconnectionInterval;
        /// <summary>
        /// int.MaxValue means unlimited retries; otherwise a platform whose failure count has
        /// reached this value is skipped by nextPlatform.
        /// </summary>
        private readonly int d_maxAttempts;
        private readonly bool d_autoRestartOnDisconnect;
        /// <summary>
        /// One-shot: cleared after it fires, either with SUCCESS on the first connection or from
        /// onConnectionTerminated.
        /// </summary>
        private StartContinuationCallback d_continuationCallback;
        private ConnectionStatusCallback d_listner;
        private readonly Logger d_logger;
        readonly ITimerEventManagerFactory d_timerEventManagerFactory;

        /// <summary>
        /// INVALID_PROTOCOL_MODE marks a platform that connected with the wrong protocol.
        /// areAllPlatformsIdle counts it as idle, but startAllPlatform does not restart it because
        /// it only looks for IDLE.
        /// </summary>
        enum State
        {
            IDLE,
            STARTED,
            CONNECTED,
            INVALID_PROTOCOL_MODE
        }
        // Callbacks
        public enum Status
        {
            CONNECTION_UP,
            CONNECTION_DOWN,
            CONNECTION_PRIMARY_CHANGED,
            CONNECTION_TERMINATED
        }
        public delegate void ConnectionStatusCallback(ConnectionContext ct, PlatformController.Status status);
        public delegate void StartContinuationCallback(PlatformProxy.ConnFailureReason reason , ConnectionContext ct);

        public PlatformController(PlatformProxy platformProxy,
                           int connectionTimeout,
                           long reconnectionInterval,
                           bool autoRestartOnDisconnect,
                           int maxAttempts,
                           int sessionId)
            :this(platformProxy,new TimerEventManagerFactory(),connectionTimeout,reconnectionInterval,autoRestartOnDisconnect,maxAttempts,sessionId)
        {
            
        }

        public PlatformController(PlatformProxy platformProxy, 
            ITimerEventManagerFactory timeEventManagerFactory,
            int connectionTimeout,
                           long reconnectionInterval,
                           bool autoRestartOnDisconnect,
                           int maxAttempts,
                           int sessionId)
        {
            // The session id is appended to the logger name so that each session's controller logs
            // under its own name.
            d_logger = Logger.getLogger(string.Concat("bravelor.Session.PlatformController.", sessionId));

            d_platformProxy = platformProxy;
            d_connectionTimeout = connectionTimeout;
            d_reconnectionInterval = reconnectionInterval;
            d_maxAttempts = maxAttempts;
            d_autoRestartOnDisconnect = autoRestartOnDisconnect;
            d_everConnected = new JaltetraAtomicInteger(0);
            d_stopped = false;
            d_activeConnectionCount = new JaltetraAtomicInteger(0);
            IList<ConnectionContext.PlatformId> platformList= d_platformProxy.getPlatformIds();


            d_platformStateList = new List<PlatformState>();
            // d_id is set to the list index, which nextPlatform and the index-0 delay checks rely
            // on.
            for (int i = 0; i < platformList.Count; i++) {
                PlatformState platform = new PlatformState(platformList[i]);
                platform.d_id = i;
                platform.d_state = State.IDLE;
                platform.d_ctx = null;
                platform.d_delayHandle = null;
                platform.d_failedAttempts.set(0);
                d_platformStateList.Add(platform);
            }

            d_primaryPlatform = null;
            this.d_timerEventManagerFactory = timeEventManagerFactory;
        }

        /// <summary>
        /// If the proxy fails to start, its nonzero code is returned and the callback is not
        /// stored. The callback is stored before the first platform is started, so an early
        /// EVENT_CONNECTED can fire it. This returns 0 even when startPlatform fails, because that
        /// failure is routed through handleEventFailed.
        /// </summary>
        public int start(StartContinuationCallback callback)
        {
            lock (this) {
                int ret = d_platformProxy.start();
                if (ret != 0) {
                    return ret;
                }
                d_continuationCallback = callback;
            }
            // Called outside the lock; startPlatform takes lock(this) itself.
            startPlatform(d_platformStateList[0],false/*calledFromScheduler*/);
            return 0;
        }

        /// <summary>
        /// A second call returns 0 without calling the proxy. Pending delayed starts are disposed
        /// so no timer starts a platform after the stop; platforms already connected still deliver
        /// events until they terminate.
        /// </summary>
        public int stop()
        {
            lock (this) {
                if (d_stopped) {
                    return 0;
                }
                d_stopped = true;
            }
            foreach (PlatformState platform in d_platformStateList ){
                if (platform.d_delayHandle != null) {
                    platform.d_delayHandle.Dispose();
                    platform.d_delayHandle = null;
                }
                
            }
            return d_platformProxy.stop();
        }

        /// <summary>
        /// Holds one listener at a time; adding a listener replaces any earlier one.
        /// </summary>
        public int addListner(ConnectionStatusCallback listner)
        {
            d_listner = listner;
            return 0;
        }

        public int removeListner(ConnectionStatusCallback listner)
        {
            d_listner = null;
            return 0;
        }

        private void onConnectionUp(ConnectionContext ctx)
        {
            if (d_listner != null) {
                d_listner(ctx, Status.CONNECTION_UP);
            }
        }

        private void onConnectionDown(ConnectionContext ctx)
        {
            if (d_listner != null)
            {
                d_listner(ctx, Status.CONNECTION_DOWN);
            }
        }

        private void onConnectionPrimaryChanged(ConnectionContext ctx)
        {
            // The proxy learns of the new primary before the listener is notified.
            d_platformProxy.setPrimary(ctx);
            if (d_listner != null) {
                d_listner(ctx, Status.CONNECTION_PRIMARY_CHANGED);
            }
        }


        // triggers the continuation callback that was passed into start()
        private void onConnectionTerminated(PlatformProxy.ConnFailureReason reason)
        {
            // The listener and the continuation both receive whatever
            // ConnectionContext.primaryConnection() returns at this moment.
            ConnectionContext ctx = ConnectionContext.primaryConnection();
            if (d_listner != null)
            {
                d_listner(ctx, Status.CONNECTION_TERMINATED);
            }

            StartContinuationCallback callback;
            // The callback is taken and cleared under the lock, so two termination paths cannot
            // both invoke it.
            lock (this)
            {
                callback = d_continuationCallback;
                d_continuationCallback = null;
            }
            if (callback != null) {
                callback(reason, ctx);
            }
        }

        /// <summary>
        /// Timer entry point; state is the PlatformState that delayedStartPlatform passed to
        /// TimerEventManager.
        /// </summary>
        private void timerStartPlatform(object state) {
            startPlatform((PlatformState)state,true);
        }

        private int startPlatform(PlatformState platform, bool calledFromScheduler)
        {
            // When the scheduler calls this, the timer has already fired, so its handle is dropped
            // and stop() has nothing to dispose.
            if (calledFromScheduler) {
                platform.d_delayHandle = null;
            }
            d_logger.log(TraceLevel.Info, "Starting Platform " + platform.d_platformId);
            lock (this)
            {
                // Checked under the same lock that stop() uses to set the flag, so no platform
                // starts after stop() has returned from its locked section.
                if (d_stopped)
                {
                    d_logger.verbose("Calling startPlatform after stop() ... rejecting");
                    return -1;
                }
                PlatformConnection.ConnectionEventHandler platEvent =
                    new PlatformConnection.ConnectionEventHandler(
                        new AnnoymousConnectionEventHandler(this, platform).handleEvent);
                int ret = d_platformProxy.startPlatform(platform.d_platformId, platEvent, d_connectionTimeout);
                if (ret != 0)
                {
                    d_logger.verbose(
                        string.Format(
                            "Failed to start platform id: {0} Error Code: {1}", platform.d_platformId,ret));
                    // Failed to start this platform
                    // Try the next one if not all platforms have failed
                    handleEventFailed(platform, PlatformProxy.ConnFailureReason.SESSION_IO_ERROR);
                    return ret;
                }

                platform.d_state = State.STARTED;
                // The context is fetched after a successful start, so that later events for this
                // platform read it from d_ctx.
                platform.d_ctx = d_platformProxy.getConnectionContext(platform.d_platformId);
            }
            return 0;
        }

        /// <summary>
        /// A delay of 0 starts the platform at once on the calling thread. Otherwise a timer is
        /// created with that delay and the platform as its state; the handle is stored so stop()
        /// can dispose it, and no timer is created once stopped.
        /// </summary>
        private void delayedStartPlatform(PlatformState platform, long delay) {
            if (delay == 0) {
                startPlatform(platform,false/*calledFromScheduler*/);
                return;
            }
            d_logger.verbose("Delay Stary: "+delay +" Platform "+platform.d_platformId);
            lock (this)
            {
                if (!d_stopped)
                {
                    platform.d_delayHandle = 
                        d_timerEventManagerFactory.TimerEventManager(timerStartPlatform, platform, delay, -1);
                }
            }   
        }

        /// <summary>
        /// Starts only IDLE platforms; STARTED, CONNECTED and INVALID_PROTOCOL_MODE ones are left
        /// alone.
        /// </summary>
        private void startAllPlatform()
        {
            foreach (PlatformState t in d_platformStateList)
            {
                if (t.d_state == State.IDLE)
                {
                    startPlatform(t,false/*calledFromScheduler*/);
                }
            }
        }

        /// <summary>
        /// Circular scan that starts just after currPlat. For example, with 3 platforms and current
        /// d_id 2, it checks indices 0, 1 and then 2. It returns the first platform still under the
        /// attempt limit, which can be currPlat itself as the last candidate, or null if every
        /// platform is exhausted.
        /// </summary>
        private PlatformState nextPlatform(PlatformState currPlat)
        {
            int idx = currPlat.d_id;
            for (int i = 0; i < d_platformStateList.Count; i++)
            {
                idx = ++idx % (d_platformStateList.Count);
                PlatformState platform = d_platformStateList[idx];
                if (d_maxAttempts == int.MaxValue ||
                    platform.d_failedAttempts.get() < d_maxAttempts)
                {
                    return platform;
                }
            }
            return null;
        }

        private PlatformState findNewPrimary()
        {
            foreach (var state in d_platformStateList)
            {
                if (state.d_state == State.CONNECTED)
                    return state;
            }
            return null;
        }

        /// <summary>
        /// A connection counts as V3 when its session info has the named feature, and as V2
        /// otherwise.
        /// </summary>
        PlatformProxy.ProtocolMode getConnectionProtocolMode(ConnectionContext ctx)
        {
            SessionInfo sessionInfo = d_platformProxy.getConnectionSessionInfo(ctx);
            var feature=sessionInfo.getFeatures("APIPLUS_SUPPORTED");
            if(feature!=null)
            {
                return PlatformProxy.ProtocolMode.PROTOCOL_V3;
            }
            else
            {
                return PlatformProxy.ProtocolMode.PROTOCOL_V2;
            }
        }
        private bool areAllPlatformsIdle()
        {
            foreach(var platform in d_platformStateList) {
              if (platform.d_state != State.IDLE &&
              platform.d_state != State.INVALID_PROTOCOL_MODE) {
                return false;
            }
            }
                return true;
        }
        private void clearFailedAttempts()
        {
            foreach(var platform in d_platformStateList){
                platform.d_failedAttempts.set(0);
            }
        }


        /// <summary>
        /// Marks the platform IDLE and then chooses a retry. It retries if attempts are unlimited,
        /// if any connection is active (the count is then not incremented), or if the incremented
        /// count is still below the limit. For example, with max 3 and nothing active, failures 1
        /// and 2 retry, and failure 3 falls through. Before the first connection or in V2 mode, it
        /// moves to the next platform, and only a wrap back to id 0 waits d_reconnectionInterval.
        /// After connecting in V3 mode, it retries the same platform after the interval.
        /// </summary>
        private void handleEventFailed(PlatformState platform,PlatformProxy.ConnFailureReason reason)
        {
            long nextAttemptDelay=0;
            lock (this)
            {
                platform.d_state = State.IDLE;
                platform.d_ctx = null;
            }
            PlatformState nextPlat = platform;
            if (d_maxAttempts == int.MaxValue ||
                d_activeConnectionCount.get() > 0 ||
                platform.d_failedAttempts.incrementAndGet() < d_maxAttempts)
            {
                if (d_autoRestartOnDisconnect) {
                    if (d_everConnected.get() == 0 ||
                        d_platformProxy.protocolMode() ==
                            PlatformProxy.ProtocolMode.PROTOCOL_V2) {
                        nextPlat = nextPlatform(platform);

                        if (nextPlat.d_id == 0) {
                            nextAttemptDelay = d_reconnectionInterval;
                        }
                    } else {
                        nextAttemptDelay = d_reconnectionInterval;
                        nextPlat = platform;
                    }
                    delayedStartPlatform(nextPlat, nextAttemptDelay);
                    return;
                }
            }

            // Reached when the attempts are exhausted, or when auto-restart is off even though
            // attempts remain.
            d_logger.log(TraceLevel.Warning,
                string.Format(
                    "Platform: {0} failed {1} consecutive failed attempts, stopped trying to reconnect",
            platform.d_id,platform.d_failedAttempts));

            // Terminates when no platform has attempts left. Otherwise it fails over only before
            // the first connection or in V2 mode; in V3 mode after a connection, nothing more is
            // started here.
            nextPlat = nextPlatform(platform);
            if(nextPlat == null) {
                onConnectionTerminated(reason);
                return;
            }
            // check if we waiting the first time for connect or
            // if we are only using a VCMP V2
            if(d_everConnected.get() == 0 ||
                PlatformProxy.ProtocolMode.PROTOCOL_V2 == d_platformProxy.protocolMode()
                ) {
                    nextAttemptDelay=0;
                    if(nextPlat.d_id == 0) {
                        nextAttemptDelay = d_reconnectionInterval;
                    }
                    delayedStartPlatform(nextPlat, nextAttemptDelay);
                }
        }

        private void connectionEventHandler(
            PlatformConnection.ConnectionEventType eventType,
            PlatformProxy.ConnFailureReason reason,
            PlatformState platform)
        {
            // Once stopped, events for platforms that are not CONNECTED are dropped; d_stopped and
            // d_state are read here without the lock.
            if (d_stopped && platform.d_state != State.CONNECTED) {
                // if we are connected and stop is called we have to propagate the
                // platform events to the session so they can terminate gracefully
                return;
            }
            ConnectionContext ctx;

            lock (this)
            {
                // Snapshot taken under the lock; the EVENT_TERMINATED branch below clears d_ctx,
                // so later code uses this local value.
                ctx = platform.d_ctx;
                d_logger.info("Connection: " + ctx + 
                    " received event: " + eventType +
                    " with reason " + reason + 
                    " current connection state: " + platform.d_state);
            }

            PlatformState nextPlat = platform;
                switch (eventType) {
                case PlatformConnection.ConnectionEventType.EVENT_CONNECTED: {
                        PlatformProxy.ProtocolMode sessionMode = d_platformProxy.protocolMode();
                        PlatformProxy.ProtocolMode connMode = getConnectionProtocolMode(ctx);

                        // PROTOCOL_DEFAULT accepts either mode. A mismatched platform stays
                        // INVALID_PROTOCOL_MODE, and only a session fixed to V2 fails over to
                        // another platform; a V3 session just stops using this one.
                        if (PlatformProxy.ProtocolMode.PROTOCOL_DEFAULT != sessionMode && sessionMode != connMode) {

                            // We got a VCMP V3 connection but this session is configured to only accept VCMP V2 or vice versa
                            lock (this)
                            {
                                platform.d_state = State.INVALID_PROTOCOL_MODE;
                            }

                            var serveraddr = d_platformProxy.getServerAddress(ctx);
                            string connectedModeString = connMode == PlatformProxy.ProtocolMode.PROTOCOL_V3 ? "V3" : "V2";
                            string sessionModeString = sessionMode == PlatformProxy.ProtocolMode.PROTOCOL_V3 ? "V3" : "V2";


                            d_logger.log(TraceLevel.Verbose,
                                string.Format(
                                    "Server {0} is set to run in protocol mode {1} " +
                                    "and session is set to run in Protocol Mode : {2} , Disabling server",
                        serveraddr, connectedModeString, sessionModeString));

                            if (PlatformProxy.ProtocolMode.PROTOCOL_V2 == sessionMode) {
                                nextPlat = nextPlatform(platform);

                                if (nextPlat == null) {
                                    onConnectionTerminated(reason);
                                    return;
                                }

                                // Returning to index 0 means every platform has been tried, so the
                                // next start waits one reconnection interval instead of starting
                                // at once.
                                if (nextPlat.d_id == 0) {
                                    delayedStartPlatform(nextPlat, d_reconnectionInterval);
                                } else {
                                    startPlatform(nextPlat,false/*calledFromScheduler*/);
                                }
                            }
                            return;
                        }

                        // getAndAdd returns the previous value, so only the change from 0 to 1
                        // active connection resets every platform's failure count; each outage
                        // then starts with fresh attempt limits.
                        if (d_activeConnectionCount.getAndAdd(1) == 0) {
                            clearFailedAttempts();
                        }

                        if (d_everConnected.get() == 0) {
                            // this is the first connection, so set the protocol mode
                            // and prepare to fire the start continuation
                            d_logger.log(TraceLevel.Info,"First sucessfull connection");
                            // The session adopts the first connection's mode only when it was
                            // configured as PROTOCOL_DEFAULT.
                            if (PlatformProxy.ProtocolMode.PROTOCOL_DEFAULT == sessionMode) {
                                // we got our first connection and that immediately
                                // defines or mode for all connections.
                                d_platformProxy.setProtocolMode(connMode);
                            }
                            d_logger.log(TraceLevel.Info, "Protocol Version: " + connMode);
                        }

                        lock (this)
                        {
                            platform.d_state = State.CONNECTED;
                        }


                        onConnectionUp(ctx);

                        bool lastConnection = false;

                        // lastConnection is set only when this platform takes an empty primary
                        // slot; the check and the assignment share one lock so that two
                        // connections cannot both claim it.
                        lock (this)
                        {
                            if (null == d_primaryPlatform)
                            {
                                d_primaryPlatform = platform;
                                lastConnection = true;
                            }
                        }

                        if (lastConnection) {
                            d_logger.log(TraceLevel.Info,"Connection: " + ctx + " is primary");
                            onConnectionPrimaryChanged(ctx);
                        }

                        // fire the continuation handler and start the other connection
                        // if in parallel mode
                        if (0 == d_everConnected.getAndSet(1)) {
                        if (d_continuationCallback != null) {
                                d_continuationCallback(
                                    PlatformProxy.ConnFailureReason.SUCCESS,ctx);
                                d_continuationCallback = null;
                        }
                        if (PlatformProxy.ProtocolMode.PROTOCOL_V3 ==
                            connMode) {
                            startAllPlatform();
                        }
                    }
                }
                break;

                case PlatformConnection.ConnectionEventType.EVENT_FAILED: {
                    handleEventFailed(platform, reason);
                    return;
                }

                case PlatformConnection.ConnectionEventType.EVENT_TERMINATED: {
                        // Whether the platform was CONNECTED decides whether the active count is
                        // decremented and the listener is told the connection went down; a
                        // platform that terminated while only STARTED affects neither.
                        bool wasConnected = false;
                        bool stopped;
                        lock (this)
                        {
                            if (State.CONNECTED == platform.d_state) {
                                wasConnected = true;
                            }
                            platform.d_state = State.IDLE;
                            platform.d_ctx = null;

                            if (platform == d_primaryPlatform) {
                                d_primaryPlatform = null;
                            }
                            stopped = d_stopped;
                        }

                        if (wasConnected) {
                            d_activeConnectionCount.decrementAndGet();
                            onConnectionDown(ctx);
                        }


                        // With no restart to attempt, termination is reported only after every
                        // platform is IDLE or INVALID_PROTOCOL_MODE, so the last platform to go
                        // down triggers it.
                        if (stopped || !d_autoRestartOnDisconnect) {
                            if (areAllPlatformsIdle()) {
                                onConnectionTerminated(PlatformProxy.ConnFailureReason.SESSION_TERMINATED);
                            }
                            return;
                        }
                        // In V3 mode, if the primary slot is empty, the first CONNECTED platform
                        // in list order is promoted, and the terminated platform is restarted
                        // immediately. In V2 mode, only a platform that was connected hands over
                        // to the next one.
                        if (d_platformProxy.protocolMode() == PlatformProxy.ProtocolMode.PROTOCOL_V3) {
                            bool newPrimaryAvailable = false;
                            lock (this) {
                                if (null == d_primaryPlatform) {
                                    d_primaryPlatform = findNewPrimary();
                                    if (null != d_primaryPlatform) {
                                        newPrimaryAvailable = true;
                                        ctx = d_primaryPlatform.d_ctx;
                                    }
                                }

                            }
                            if (newPrimaryAvailable) {
                                d_logger.log(TraceLevel.Info,"Connection: " + ctx + " is primary");
                                onConnectionPrimaryChanged(ctx);
                            }

                            //start again the platform
                            startPlatform(platform,false/*calledFromScheduler*/);
                        } else {
                            if (wasConnected) {
                                nextPlat = nextPlatform(platform);
                                startPlatform(nextPlat,false/*calledFromScheduler*/);
                            } 
                        }
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
