/*
 * Manages a set of connections obtained from a PlatformProxy. It starts each platform, reacts to
 * connected, failed and terminated events that arrive on connection threads, retries with capped
 * exponential backoff, and decides when the session counts as started or terminated. Start kicks
 * off every platform. Each event then flows through HandleConnectionEvent into
 * HandleEventConnected, HandleEventFailed or HandleEventTerminated, which update per-platform
 * state, the point-of-presence routing map, the primary connection and the SessionStartedStrategy.
 * One mutex guards the shared state, and user callbacks run after it is released. After Start,
 * AddAndStart, Remove, ForceRestart and NotifyClusterFailure reshape the endpoints; Stop ends the
 * cycle, and termination is reported once every platform is idle.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Implementation;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using JetBrains.Annotations;
using PlatformIdentifier = Talrotrolp.Bravelor.Internal.ConnectionContext.PlatformIdentifier;

namespace Talrotrolp.Bravelor.Internal.Platform
{
    internal class PlatformController : IPlatformController
    {
        /// <summary>
        /// Shared by every instance to add up to one second of random jitter to each reconnect
        /// delay, so platforms that fail together do not all retry at the same instant.
        /// </summary>
        private static readonly Random Random = new Random();
        /// <summary>
        /// Passed as the down message when AddAndStart force-restarts the updater because it has
        /// gained a SOCKS5 configuration.
        /// </summary>
        public const string Socks5ClusterRestartMessage = "Reconnecting due to endpoint configuration update.";
        /// <summary>
        /// Base of the backoff in DelayedStartPlatform: it is shifted left by the attempt count,
        /// giving 2, 4, 8 and so on seconds.
        /// </summary>
        public const int DefaultReconnectionIntervalInSeconds = 2;
        /// <summary>
        /// If a platform fails more than this many seconds after its last start attempt,
        /// DelayedStartPlatform resets its backoff to the base interval.
        /// </summary>
        public const int ConnectionAttemptCutoffInSeconds = 5;
        /// <summary>
        /// Guards the mutable fields below and the Platform entries; status and setup callbacks are
        /// invoked only after it is released.
        /// </summary>
        private readonly object mutex = new object();
        private readonly PlatformProxy platformProxy;
        /// <summary>
        /// Every known platform, in insertion order; entries come from AddEndPoint and are removed
        /// only by RemoveEndPoint when a connection is dropped.
        /// </summary>
        private readonly List<Platform> platformList;
        /// <summary>
        /// Platforms currently in State.CONNECTED. The first entry becomes primary when the primary
        /// terminates, and an empty list makes a SUCCESS setup callback be dropped.
        /// </summary>
        private readonly List<Platform> activeConnections;
        /// <summary>
        /// 0 until the initial setup callback has been invoked with SUCCESS, then 1; read without
        /// the mutex through SessionStarted.
        /// </summary>
        private readonly JaltetraAtomicInteger sessionStarted;
        private readonly int connectionTimeout;
        /// <summary>
        /// Upper bound on a platform's FailedAttempts before it stops retrying; Int32.MaxValue
        /// means retry forever.
        /// </summary>
        private readonly int maxAttempts;
        /// <summary>
        /// When false, every failure is counted, and a failed or terminated platform is rescheduled
        /// only after a forced restart.
        /// </summary>
        private readonly bool autoRestartOnDisconnect;
        private readonly Logger logger;
        /// <summary>
        /// Keep-alive settings copied into the ConnectionConfig of each platform created by
        /// AddAndStart.
        /// </summary>
        private readonly PluginCbSessionFactory.KeepAliveInfo defaultKeepAliveInfo;
        private readonly ITimerEventManagerFactory timerEventManagerFactory;
        private readonly IEventDispatcher eventDispatcher;
        /// <summary>
        /// Records per-platform outcomes before the session starts and decides, through
        /// AreStartConditionsMet, when the session may be declared started.
        /// </summary>
        private readonly SessionStartedStrategy sessionStartedStrategy;
        /// <summary>
        /// Platforms whose numeric id is below this value forget their point-of-presence id on
        /// termination, except after a SessionStartedStrategyReset restart.
        /// </summary>
        private readonly int staticConnectionCount;
        /// <summary>
        /// Starts true. Only a successful Start sets it false, and Stop or ForceTerminateSession
        /// set it back.
        /// </summary>
        private bool stopped = true;
        /// <summary>
        /// Connection handed to platformProxy.SetPrimary. It is set by the first platform to
        /// connect, cleared when that platform terminates, and replaced by the first entry of
        /// activeConnections.
        /// </summary>
        private Platform primaryPlatform;
        /// <summary>
        /// Set when a non-restartable failure leaves every platform failed. Nothing in this class
        /// clears it, and while it is set HandleEventTerminated no longer reschedules unforced
        /// terminations.
        /// </summary>
        private bool isMaximumReconnectionAttemptsReached;
        /// <summary>
        /// Continuation from Start; InvokeInitialSetupCallback clears it after its first
        /// invocation.
        /// </summary>
        private InitialSetupCallback initialSetupCallback;
        /// <summary>
        /// Status callback from Start. OnConnectionTerminated takes and clears it, so
        /// CONNECTION_TERMINATED reaches it at most once.
        /// </summary>
        private ConnectionStatusCallback listener;
        /// <summary>
        /// Set by ForceTerminateSession and preferred over the event's own error info when the
        /// setup callback reports a failure.
        /// </summary>
        private ErrorInfo failureErrorInfo;

        public PlatformController(PlatformProxy platformProxy,
            [NotNull] ITimerEventManagerFactory timerEventManagerFactory,
            IEventDispatcher eventDispatcher,
            PointOfPresenceIdMap activePopMap,
            int staticConnectionCount,
            int connectionTimeout,
            bool autoRestartOnDisconnect,
            PluginCbSessionFactory.KeepAliveInfo defaultKeepAliveInfo,
            int maxAttempts,
            LoggerCreator loggerCreator)
        {
            Precondition.ParameterNotNull(timerEventManagerFactory, $"{timerEventManagerFactory} must not be null");
            logger = loggerCreator.Create(nameof(PlatformController));
            this.platformProxy = platformProxy;
            this.connectionTimeout = connectionTimeout;
            this.maxAttempts = maxAttempts;
            this.autoRestartOnDisconnect = autoRestartOnDisconnect;

            this.sessionStarted = new JaltetraAtomicInteger(0);
            this.isMaximumReconnectionAttemptsReached = false;
            activeConnections = new List<Platform>();

            if (eventDispatcher == null)
            {
                // only used when running a SessionImpl in isolation, which
                // happens only during testing. 
                eventDispatcher = new EventDispatcherImpl(1);
            }

            this.eventDispatcher = eventDispatcher;

            // The proxy's current platforms form the initial list, and the same id list seeds the
            // SessionStartedStrategy below.
            List<PlatformIdentifier> tmp = new List<PlatformIdentifier>(this.platformProxy.GetPlatformIds());
            platformList = new List<Platform>();
            foreach (PlatformIdentifier platformId in tmp)
            {
                AddEndPoint(platformId);
            }

            primaryPlatform = null;
            this.timerEventManagerFactory = timerEventManagerFactory;
            PointOfPresenceIdMap = activePopMap;
            this.staticConnectionCount = staticConnectionCount;
            this.defaultKeepAliveInfo = defaultKeepAliveInfo;
            sessionStartedStrategy = new SessionStartedStrategy(tmp, maxAttempts, loggerCreator);
        }

        /// <summary>
        /// True once sessionStarted has been set to 1 by a successful initial setup; can be read
        /// from any thread.
        /// </summary>
        public bool SessionStarted => sessionStarted.get() != 0;
        /// <summary>
        /// Routing map from point-of-presence id to connection, updated as platforms connect, are
        /// removed or terminate.
        /// </summary>
        public PointOfPresenceIdMap PointOfPresenceIdMap { get; }

        /// <summary>
        /// Lifecycle of one platform. IDLE means no attempt is in flight and the platform may be
        /// started. STARTED means the proxy accepted StartPlatform and an event is awaited.
        /// CONNECTED means EventConnected was handled.
        /// </summary>
        private enum State
        {
            IDLE,
            STARTED,
            CONNECTED,
        }

        private class Platform
        {
            internal Platform(PlatformIdentifier platid)
            {
                this.PlatformId = platid;
            }

            /// <summary>
            /// Consecutive failures, counted by HandleEventFailed and, without auto restart, by
            /// HandleEventTerminated; reset by ClearFailedAttempts.
            /// </summary>
            internal JaltetraAtomicInteger FailedAttempts { get; } = new JaltetraAtomicInteger();

            /// <summary>
            /// StartPlatform refuses inactive platforms, and their connections are dropped on
            /// connect. Remove, duplicate ids, mismatched ids and ForceTerminateSession clear it.
            /// </summary>
            internal bool IsActive { get; set; } = true;

            /// <summary>
            /// -1 before any delayed start. DelayedStartPlatform increments it or resets it to 0,
            /// and uses it as the backoff exponent.
            /// </summary>
            internal int ReconnectAttemptCount { get; set; } = -1;

            internal PlatformIdentifier PlatformId { get; }

            internal State State { get; set; }

            internal ConnectionContext Connection { get; set; }

            // interface that abstracts away system scheduler-based features
            internal ITimerEventManager DelayHandle { get; set; }

            /// <summary>
            /// Point-of-presence id, either assigned from an EndPointConfig or learned from the
            /// connection's session features; null until known.
            /// </summary>
            internal PointOfPresenceId Identifier { get; set; }

            /// <summary>
            /// Set by ForceRestartPlatform and read by HandleEventTerminated; a successful
            /// StartPlatform resets it to None.
            /// </summary>
            internal ForceRestartMode ForceRestartMode { get; set; }

            /// <summary>
            /// Down message for the next termination; HandleEventTerminated reads it and clears it.
            /// </summary>
            internal string Message { get; set; }

            /// <summary>
            /// Time of the last start or connection; DelayedStartPlatform compares it with the
            /// current time to choose the backoff.
            /// </summary>
            internal DateTime LastStartAttempt { get; set; }
        }

        /// <summary>
        /// Decides how the next termination of a force-stopped platform is treated. None is an
        /// ordinary termination. SessionStartedStrategyReset reschedules without counting a failure
        /// and keeps the point-of-presence id. SessionStartedStrategyFail reschedules and, before
        /// the session starts, is reported to the strategy as a failure.
        /// </summary>
        private enum ForceRestartMode
        {
            None,
            SessionStartedStrategyReset,
            SessionStartedStrategyFail,
        }

        /// <summary>
        /// Returns -1 if the event dispatcher cannot be started, and the proxy's code if its Start
        /// fails. In both cases stopped stays true, so StartPlatform rejects later attempts,
        /// although the status listener has already been recorded.
        /// </summary>
        public int Start(InitialSetupCallback callback, ConnectionStatusCallback statusCallback)
        {
            if (!eventDispatcher.isStarted() && !eventDispatcher.start())
            {
                // this will only fail in isolation during 
                // tests, never in operation.
                logger.Error("Failed to start event dispatcher in platformController");
                return -1;
            }

            lock (mutex)
            {
                listener = statusCallback;
                int rc = platformProxy.Start();
                if (rc != 0)
                {
                    return rc;
                }
                stopped = false;
                initialSetupCallback = callback;
            }

            // Run outside the lock; StartPlatform takes the mutex for each platform and may invoke
            // failure handling.
            StartAllPlatform();
            return 0;
        }

        public void Stop()
        {
            bool allIdle = true;
            // Pending retry timers are detached under the lock and disposed after it. A timer that
            // still fires finds stopped set, and StartPlatform rejects it.
            List<ITimerEventManager> handles = new List<ITimerEventManager>();
            lock (mutex)
            {
                // A second call returns at once.
                if (stopped)
                {
                    return;
                }
                stopped = true;

                foreach (Platform platform in platformList)
                {
                    if (platform.DelayHandle != null)
                    {
                        handles.Add(platform.DelayHandle);
                        platform.DelayHandle = null;
                    }

                    if (State.IDLE != platform.State)
                    {
                        allIdle = false;
                    }
                }
            }

            foreach (ITimerEventManager h in handles)
            {
                h.Dispose();
            }

            // With no platform in flight, no failed or terminated event will arrive to report
            // termination, so it is reported here. Otherwise HandleEventFailed or
            // HandleEventTerminated report it once the last platform goes idle.
            if (allIdle)
            {
                OnConnectionTerminated(PlatformProxy.ConnectionResult.SESSION_TERMINATED);
            }

            platformProxy.Stop();
            logger.Verbose("{0} stopped", nameof(PlatformController));
        }

        /// <summary>
        /// Applies endpoint configurations received over the updater connection. Existing platforms
        /// with a matching point-of-presence id are reactivated and re-addressed, and unknown ids
        /// get a new platform. Idle or new platforms are started after the mutex is released.
        /// </summary>
        public void AddAndStart(ConnectionContext updater, List<EndPointConfig> endPointConfigs, bool includeInSessionStart)
        {
            List<Platform> startList = new List<Platform>();
            bool requireUserSocksForSubsequentPlatforms = false;
            bool requireReconnectCurrentPlatform = false;
            lock (mutex)
            {
                if (stopped)
                {
                    logger.Debug("Ignore {0} after stopped", nameof(AddAndStart));
                    return;
                }

                ServerAddressImpl updaterServerAddress = platformProxy.GetServerAddress(updater);

                foreach (EndPointConfig config in endPointConfigs)
                {
                    Platform platform = null;
                    bool added = false;
                    PointOfPresenceId popId = new PointOfPresenceId(config.Id);
                    bool pathExists = false;

                    // A SOCKS port on an endpoint reached through a user-provided SOCKS5 proxy
                    // would chain two proxies. The loop stops, and the whole session is terminated
                    // after the lock is released, without starting anything collected so far.
                    if (config.SocksPort != null &&
                        updaterServerAddress.Socks5ConfigImpl != null &&
                        SocksConfigProvider.User == updaterServerAddress.Socks5ConfigImpl.Provider)
                    {
                        requireUserSocksForSubsequentPlatforms = true;
                        break;
                    }

                    // Matches by point-of-presence id. An idle match is queued for restart, a
                    // connected match that had been removed goes back into the routing map, and
                    // any match becomes active again.
                    foreach (Platform p in platformList)
                    {
                        if (popId.Equals(p.Identifier))
                        {
                            if (State.IDLE == p.State)
                            {
                                added = true;
                            }

                            if (p.State == State.CONNECTED && !p.IsActive)
                            {
                                AddConnectionToActiveSet(p.Identifier, p.Connection);
                            }

                            p.IsActive = true;
                            platform = p;
                            pathExists = true;
                            break;
                        }
                    }

                    if (pathExists)
                    {
                        // The platform's existing SOCKS5 host takes precedence over the updater's;
                        // see DeriveSocks5Config.
                        var platformServerAddress = platformProxy.GetServerAddress(platform.PlatformId);
                        Socks5ConfigImpl socks5Config =
                            DeriveSocks5Config(config, updaterServerAddress, platformServerAddress);
                        var serverAddressImpl =
                            new ServerAddressImpl(config.IpAddress, config.Port, socks5Config);
                        platformProxy.UpdateServerAddress(platform.PlatformId, serverAddressImpl);

                        // The updater itself connected directly but now needs a proxy, so its
                        // current connection must be cycled through the new address.
                        if (platform.PlatformId.Equals(updater.PlatformId) &&
                            updaterServerAddress.Socks5ConfigImpl == null &&
                            socks5Config != null)
                        {
                            requireReconnectCurrentPlatform = true;
                        }
                    }
                    else
                    {
                        // A new endpoint is created with the default keep-alive settings and a
                        // write high watermark of 128 * 1024 * 1024 = 134217728.
                        Socks5ConfigImpl socks5Config = DeriveSocks5Config(config, updaterServerAddress, null);
                        ConnectionConfig connectionConfig = new ConnectionConfig();
                        var serverAddressImpl =
                            new ServerAddressImpl(config.IpAddress, config.Port, socks5Config);
                        connectionConfig.ServerAddress = serverAddressImpl;
                        connectionConfig.KeepAliveEnabled = defaultKeepAliveInfo.d_keepAliveEnabled;
                        connectionConfig.KeepAliveSendIntervalSecs = defaultKeepAliveInfo.d_kaSendIntervalSecs;
                        connectionConfig.KeepAliveRecvIntervalSecs = defaultKeepAliveInfo.d_kaRecvIntervalSecs;
                        connectionConfig.KeepAliveInactivityTime = defaultKeepAliveInfo.d_kaInactivityTime;
                        connectionConfig.KeepAliveResponseTimeout = defaultKeepAliveInfo.d_kaAliveResponseTimeout;
                        connectionConfig.KeepAliveInactivityRetries = defaultKeepAliveInfo.d_kaInactivityRetries;
                        connectionConfig.WriteHighWatermark = 128 * 1024 * 1024;

                        // The proxy assigns the new PlatformIdentifier. Tagging the platform with
                        // the expected point-of-presence id makes HandleEventConnected drop a
                        // connection that reports a different id.
                        PlatformIdentifier ctxPlat = platformProxy.AddPlatform(connectionConfig);
                        platform = AddEndPoint(ctxPlat);
                        platform.IsActive = true;
                        platform.Identifier = popId;
                        added = true;
                    }

                    // Before the session starts, each platform is tied to the updater in the
                    // strategy, so its outcome counts toward session start.
                    if (includeInSessionStart && !SessionStarted)
                    {
                        sessionStartedStrategy.AddAssociated(updater.PlatformId, platform.PlatformId);
                    }

                    if (added)
                    {
                        startList.Add(platform);
                    }
                }

                // Restarting in Reset mode means the termination is not counted as a failure and
                // the updater keeps its point-of-presence id.
                if (requireReconnectCurrentPlatform)
                {
                    // Bear in mind the current logic of transport switch is traffic gets cut before 
                    // new platform are created.If that changes then there is no need 
                    ForceRestartPlatform(updater,
                        ForceRestartMode.SessionStartedStrategyReset,
                        Socks5ClusterRestartMessage);
                }
            }

            if (requireUserSocksForSubsequentPlatforms)
            {
                ForceTerminateSession("Multi-level Socks5 proxies are not supported");
                return;
            }

            // StartPlatform skips platforms that are not idle, have a pending timer, are inactive,
            // or arrive after stop.
            foreach (Platform platform in startList)
            {
                StartPlatform(platform, false);
            }

            // Skipped while the updater is being force-restarted through its new proxy.
            if (includeInSessionStart && !requireReconnectCurrentPlatform)
            {
                NotifyClusterSuccess(updater);
            }
        }

        /// <summary>
        /// Marks matching platforms inactive without stopping them, and connected ones leave the
        /// routing map now. Later, StartPlatform refuses to restart them, and HandleEventTerminated
        /// skips the routing removal because they are inactive.
        /// </summary>
        public void Remove(List<PointOfPresenceId> popIds)
        {
            lock (mutex)
            {
                foreach (PointOfPresenceId popId in popIds)
                {
                    foreach (Platform p in platformList)
                    {
                        if (popId.Equals(p.Identifier))
                        {
                            p.IsActive = false;
                            if (p.State == State.CONNECTED)
                            {
                                RemoveConnectionFromActiveSet(popId, p.Connection);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike NotifyClusterFailure, this is not ignored after stop. ForceRestartPlatform does
        /// nothing for an unknown platform id.
        /// </summary>
        public void ForceRestart(ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(ctx, "ctx");
            lock (mutex)
            {
                ForceRestartPlatform(ctx, ForceRestartMode.SessionStartedStrategyFail, null);
            }
        }

        /// <summary>
        /// Restarts the platform in Fail mode. Before the session starts the strategy records a
        /// failure, and the platform is rescheduled with backoff.
        /// </summary>
        public void NotifyClusterFailure(ConnectionContext ctx, string description)
        {
            lock (mutex)
            {
                if (stopped)
                {
                    logger.Verbose("Received cluster failure on {0} after stop.", ctx);
                    return;
                }

                logger.Verbose("Cluster failure on {0}, force restarting. {1}", ctx, description);
                ForceRestartPlatform(ctx, ForceRestartMode.SessionStartedStrategyFail, description);
            }
        }

        /// <summary>
        /// Chooses the SOCKS5 proxy for an endpoint. Without a SOCKS port, the platform keeps its
        /// current proxy or else inherits the updater's, which may be null. With a port, the host
        /// is the current proxy's host, else the updater's proxy host, else the updater's own host.
        /// For example, an updater at host H with no proxy and port 1080 yields an Internal proxy
        /// at H:1080.
        /// </summary>
        private static Socks5ConfigImpl DeriveSocks5Config(
            EndPointConfig endPointConfig,
            ServerAddressImpl updaterServerAddress,
            ServerAddressImpl currentServerAddress)
        {
            bool hasCurrentAddress = currentServerAddress?.Socks5ConfigImpl != null;
            if (endPointConfig.SocksPort == null)
            {
                return hasCurrentAddress
                    ? currentServerAddress.Socks5ConfigImpl
                    : updaterServerAddress.Socks5ConfigImpl;
            }
            
            string socksHost = hasCurrentAddress ?
                currentServerAddress.Socks5ConfigImpl.Host :
                (updaterServerAddress.Socks5ConfigImpl == null ?
                    updaterServerAddress.Host :
                    updaterServerAddress.Socks5ConfigImpl.Host);
            return new Socks5ConfigImpl(socksHost, endPointConfig.SocksPort.Value, SocksConfigProvider.Internal);
        }

        /// <summary>
        /// Acts only before the session starts: records the updater's cluster success and re-checks
        /// whether the session may start.
        /// </summary>
        private void NotifyClusterSuccess(ConnectionContext ctx)
        {
            if (!SessionStarted)
            {
                sessionStartedStrategy.ClusterSuccess(ctx.PlatformId);
                AttemptStartSession();
            }
        }

        /// <summary>
        /// Every platform is force-stopped, made inactive so StartPlatform refuses it, and reset in
        /// the strategy. The reason is stored as I/O error info, which a later failed setup
        /// callback carries.
        /// </summary>
        private void ForceTerminateSession(string reason)
        { 
            logger.Warning("Force terminating the session due to {0}", reason);
            
            lock (mutex)
            {
                // Force stop all the platforms 
                // Discard all the platforms
                foreach (Platform platform in platformList)
                {
                    platform.IsActive = false;
                    platformProxy.ForceStopPlatform(platform.PlatformId);
                    sessionStartedStrategy.Reset(platform.PlatformId);
                }

                stopped = true;
                failureErrorInfo = AdminEventsUtil.CreateIoErrorInfo(reason, -1);
            }
        }

        /// <summary>
        /// Snapshots the listener and stopped under the lock, then calls back outside it, so user
        /// code never runs while the mutex is held.
        /// </summary>
        private void OnConnectionUp(ConnectionContext ctx)
        {
            ConnectionStatusCallback callback;
            bool isStopped;
            lock (mutex)
            {
                callback = listener;
                isStopped = stopped;
            }

            if (null != callback)
            {
                callback(ctx, PlatformControllerStatus.CONNECTION_UP, null);
            }
            LogConnectedConnections(isStopped, true);
        }

        /// <summary>
        /// Item1 is used as the connected count and Item2 as the total. After session start,
        /// "Connectivity restored" is logged when a connection comes up and is the only connected
        /// one, so the count went from 0 to 1. "Connectivity lost" is logged when a connection goes
        /// down and none remain; otherwise the counts are logged verbosely.
        /// </summary>
        private void LogConnectedConnections(bool isStopped, bool isUp)
        {
            if (isStopped)
            {
                return;
            }

            Tuple<int, int> connectionCount = platformProxy.GetConnectedConnectionCount();
            if (SessionStarted &
                isUp &
                (connectionCount.Item1 == 1))
            {
                logger.Info("Connectivity restored.");
            }
            else if (!isUp && connectionCount.Item1 == 0)
            {
                logger.Warning("Connectivity lost, no connected endpoints.");
            }
            else
            {
                logger.Verbose("{0} connections out of {1} are connected.",
                    connectionCount.Item1,
                    connectionCount.Item2);
            }
        }

        /// <summary>
        /// Mirrors OnConnectionUp; the message carries the force-restart reason, if any.
        /// </summary>
        private void OnConnectionDown(ConnectionContext ctx, string message)
        {
            ConnectionStatusCallback callback;
            bool isStopped;
            lock (mutex)
            {
                callback = listener;
                isStopped = stopped;
            }

            if (null != callback)
            {
                callback(ctx, PlatformControllerStatus.CONNECTION_DOWN, message);
            }

            LogConnectedConnections(isStopped, false);
        }

        /// <summary>
        /// Once the strategy's conditions are met, dispatches the SUCCESS setup callback onto the
        /// event dispatcher. Several dispatches can be queued before the first runs, and
        /// InvokeInitialSetupCallback drops the later ones because SessionStarted is then true.
        /// </summary>
        private void AttemptStartSession()
        {
            if (SessionStarted || !sessionStartedStrategy.AreStartConditionsMet())
            {
                return;
            }

            logger.Info("Session started.");
            eventDispatcher.dispatch(() => { InvokeInitialSetupCallback(PlatformProxy.ConnectionResult.SUCCESS); });
        }

        /// <summary>
        /// The listener is taken and cleared under the lock, so only the first call delivers
        /// CONNECTION_TERMINATED. If the session never started, the setup callback is dispatched
        /// with the failure, preferring error info stored by ForceTerminateSession.
        /// </summary>
        private void OnConnectionTerminated(PlatformProxy.ConnectionResult reason, ErrorInfo errorInfo = null)
        {
            logger.Debug("Notify Session terminated with {0}, {1}", reason, errorInfo);
            ConnectionContext primary = ConnectionContext.Any;

            ConnectionStatusCallback callback;
            lock (mutex)
            {
                callback = listener;
                listener = null;
            }

            if (null != callback)
            {
                callback(primary, PlatformControllerStatus.CONNECTION_TERMINATED, null);
            }
            if (!SessionStarted)
            {
                eventDispatcher.dispatch(() =>
                {
                    InvokeInitialSetupCallback(reason, failureErrorInfo ?? errorInfo);
                });
            }
        }

        /// <summary>
        /// A SUCCESS result is dropped if the session has already started or no platform is
        /// connected any more. The callback runs outside the lock and is cleared afterwards. Only
        /// SUCCESS marks the session started and, unless stopped, clears failure counters so each
        /// platform's retry budget starts fresh.
        /// </summary>
        private void InvokeInitialSetupCallback(PlatformProxy.ConnectionResult result, ErrorInfo errorInfo = null)
        {
            InitialSetupCallback callback;
            lock (mutex)
            {
                if (result == PlatformProxy.ConnectionResult.SUCCESS)
                {
                    if (SessionStarted || activeConnections.Count == 0)
                    {
                        return;
                    }
                }

                callback = initialSetupCallback;
            }
            logger.Debug("Invoke session start continuation with {0}, {1}", result, errorInfo);

            if (callback != null)
            {
                callback(result, errorInfo);
            }
            
            lock (mutex)
            {
                initialSetupCallback = null;
                if (result != PlatformProxy.ConnectionResult.SUCCESS)
                {
                    return;
                }
                sessionStarted.set(1);

                if (!stopped)
                {
                    ClearFailedAttempts();
                }
            }
        }

        /// <summary>
        /// Timer entry point; tells StartPlatform that the handle which fired is spent.
        /// </summary>
        private void TimerStartPlatform(object platform)
        {
            StartPlatform((Platform)platform, true);
        }
        
        /// <summary>
        /// Returns -1 without retrying when the platform is not idle, already has a pending timer,
        /// is inactive, or the controller is stopped. Otherwise the proxy starts it with a handler
        /// bound to this platform, and a non-zero code is routed through HandleEventFailed, which
        /// may schedule a delayed retry.
        /// </summary>
        private int StartPlatform(Platform platform, bool calledFromScheduler)
        {
            int rc;
            lock (mutex)
            {
                // The timer that triggered this call has fired, so its handle must no longer block
                // the start below.
                if (calledFromScheduler)
                {
                    platform.DelayHandle = null;
                }
                if (State.IDLE != platform.State || platform.DelayHandle != null)
                {
                    return -1;
                }
                if (!platform.IsActive)
                {
                    return -1;
                }
                if (stopped)
                {
                    logger.Verbose("Calling startPlatform after stop() ... rejecting");
                    return -1;
                }
                platform.LastStartAttempt = DateTime.UtcNow;

                logger.Verbose("Starting Platform {0} at {1}", platform.PlatformId, platform.LastStartAttempt);

                // NOTE: This callback will be invoked in the connection thread
                PlatformConnection.ConnectionEventHandler handler =
                    (eventType, reason, errorInfo) => HandleConnectionEvent(eventType, reason, errorInfo, platform);

                rc = platformProxy.StartPlatform(platform.PlatformId, handler, connectionTimeout);
                if (rc == 0)
                {
                    platform.State = State.STARTED;
                    platform.ForceRestartMode = ForceRestartMode.None;
                    // The connection context is captured now so that later events and callbacks
                    // can report it.
                    platform.Connection = platformProxy.GetConnectionContext(platform.PlatformId);
                }
            }

            if (rc != 0)
            {
                logger.Verbose("Failed to start platform id: {0} Error Code: {1}", platform.PlatformId, rc);
                HandleEventFailed(platform, PlatformProxy.ConnectionResult.SESSION_IO_ERROR);
            }
            return rc;
        }

        /// <summary>
        /// Schedules a retry through the timer factory. The delay doubles with the attempt count:
        /// ReconnectAttemptCount 0, 1, 2 and 3 give 2, 4, 8 and 16 seconds. Between 0 and 999 ms of
        /// jitter is added, so a count of 2 yields 8000 to 8999 ms.
        /// </summary>
        private void DelayedStartPlatform(Platform platform)
        {
            lock (mutex)
            {
                if (stopped)
                {
                    return;
                }

                // It was a long time since last failure on this platform
                // Resetting the reconnect count to 0
                DateTime tmp = platform.LastStartAttempt;
                // A platform that stayed up longer than the cutoff restarts its backoff at 2
                // seconds, while repeated quick failures grow it.
                if (DateTime.UtcNow.Subtract(tmp) > TimeSpan.FromSeconds(ConnectionAttemptCutoffInSeconds))
                {
                    platform.ReconnectAttemptCount = 0;
                }
                else
                {
                    platform.ReconnectAttemptCount++;
                }

                // The exponent is clamped at 8 and the result capped at 180 seconds. From count 7
                // onward, 2 << 7 = 256 already exceeds the cap, so the delay stays at 180 s.
                long reconnectInterval = Math.Min(
                    DefaultReconnectionIntervalInSeconds << Math.Min(platform.ReconnectAttemptCount, 8), 180);

                // Converting to milliseconds
                reconnectInterval *= 1000;
                long reconnectTimeout = (long)(Random.NextDouble() * 1000);
                reconnectInterval += reconnectTimeout;

                logger.Verbose("Delay Start: {0} Platform {1}",
                    reconnectInterval,
                    platform.PlatformId);

                // The returned handle blocks StartPlatform until TimerStartPlatform clears it, and
                // Stop disposes it.
                platform.DelayHandle = timerEventManagerFactory.TimerEventManager(
                    TimerStartPlatform,
                    platform,
                    reconnectInterval,
                    -1);
            }
        }

        /// <summary>
        /// The list is copied under the lock, so platforms added or removed meanwhile do not
        /// disturb iteration; StartPlatform filters out those that cannot start.
        /// </summary>
        private void StartAllPlatform()
        {
            List<Platform> platforms;
            lock (mutex)
            {
                platforms = new List<Platform>(platformList);
            }

            foreach (Platform platform in platforms)
            {
                StartPlatform(platform, false);
            }
        }

        /// <summary>
        /// True only when every platform has failed at least once and, with auto restart, has
        /// reached maxAttempts; an empty list yields true. For example, with maxAttempts 3 and
        /// failure counts 3 and 2, the result is false under auto restart and true without it.
        /// </summary>
        private bool AreAllPlatformsFailed()
        {
            lock (mutex)
            {
                foreach (Platform platform in platformList)
                {
                    int failedAttempts = platform.FailedAttempts.get();

                    if (failedAttempts == 0)
                    {
                        return false;
                    }

                    if (autoRestartOnDisconnect && failedAttempts < maxAttempts)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Combined with stopped, this tells whether the last in-flight platform has settled, so
        /// termination can be reported.
        /// </summary>
        private bool AreAllPlatformsIdle()
        {
            lock (mutex)
            {
                foreach (Platform p in platformList)
                {
                    if (p.State != State.IDLE)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Does nothing without auto restart, where failures accumulate permanently. Every caller
        /// holds the mutex.
        /// </summary>
        private void ClearFailedAttempts()
        {
            if (!autoRestartOnDisconnect)
            {
                return;
            }

            foreach (Platform p in platformList)
            {
                p.FailedAttempts.set(0);
            }
        }

        /// <summary>
        /// The session has started and at least one platform is connected, so a failure does not
        /// count toward the retry limit.
        /// </summary>
        private bool HasConnectedPlatformAfterSessionStarted()
        {
            return SessionStarted && activeConnections.Count > 0;
        }

        private bool ShouldReconnectInfinitely()
        {
            // This is a very unlikely scenario
            // However in case if reconnection is enabled <see cref="autoRestartOnDisconnect"/>
            // Set as true and max reattempts are set as <see cref="Int32.MaxValue"/>,
            // then reconnection should happen infinitely 
            return maxAttempts == Int32.MaxValue;
        }

        private bool ShouldIncrementFailedAttempts()
        {
            // Increment failed attempt 
            // Only when session has not yet started , and 
            // no connection has been made during current active
            // connection cycle.
            // In case if maxattempt is int.MaxValue, we attempt to re
            // connect infinitely.Hence, no need to put a check there
            return !autoRestartOnDisconnect || (!HasConnectedPlatformAfterSessionStarted() && 
                !ShouldReconnectInfinitely());
        }

        /// <summary>
        /// Without auto restart, a failed platform is never rescheduled here. With it, a live
        /// session or an unlimited budget always retries. Otherwise, with maxAttempts 3, retries
        /// follow the first and second failures and stop after the third.
        /// </summary>
        private bool ShouldRestartPlatform(Platform platform)
        {
            if (!autoRestartOnDisconnect)
            {
                return false;
            }
            if (HasConnectedPlatformAfterSessionStarted() || ShouldReconnectInfinitely())
            {
                return true;
            }
            return platform.FailedAttempts.get() < maxAttempts;
        }

        /// <summary>
        /// Handles a failed start or connection, and the platform returns to IDLE first. After
        /// stop, termination is reported once all platforms are idle; before session start, the
        /// strategy learns of the failure. A forced restart skips the failure count and is always
        /// rescheduled. Otherwise the count and retry limit decide, and when no platform can retry,
        /// the session is terminated with this failure's reason.
        /// </summary>
        private void HandleEventFailed(Platform platform,
            PlatformProxy.ConnectionResult reason, ErrorInfo errorInfo = null)
        {
            bool isStopped;

            lock (mutex)
            {
                platform.State = State.IDLE;
                platform.Connection = null;
                isStopped = stopped;
            }

            if (isStopped)
            {
                if (AreAllPlatformsIdle())
                {
                    OnConnectionTerminated(PlatformProxy.ConnectionResult.SESSION_TERMINATED);
                }
                return;
            }

            if (!SessionStarted)
            {
                sessionStartedStrategy.Fail(platform.PlatformId);
                AttemptStartSession();
            }

            bool restartable = true;

            lock (mutex)
            {
                if (ForceRestartMode.None == platform.ForceRestartMode)
                {
                    if (ShouldIncrementFailedAttempts())
                    {
                        // Only if failover session has been enabled 
                        // and its not the first time session would attempt 
                        // to connect 
                        platform.FailedAttempts.incrementAndGet();
                    }

                    restartable = ShouldRestartPlatform(platform);
                }
            }

            if (restartable)
            {
                DelayedStartPlatform(platform);
            }
            else
            {
                logger.Warning("Platform: {0} failed {1} consecutive failed attempts, stopped trying to reconnect",
                    platform.PlatformId, platform.FailedAttempts);
                if (AreAllPlatformsFailed())
                {
                    // Stops HandleEventTerminated from rescheduling the remaining platforms.
                    isMaximumReconnectionAttemptsReached = true;
                    OnConnectionTerminated(reason, errorInfo);
                }
            }
        }

        /// <summary>
        /// Runs on the connection thread. Events for an IDLE platform arrive after its failure or
        /// termination was already handled, and are dropped.
        /// </summary>
        private void HandleConnectionEvent(PlatformConnectionEventType eventType,
                                           PlatformProxy.ConnectionResult result,
                                           ErrorInfo errorInfo,
                                           Platform platform)
        {
            ConnectionContext ctx;

            lock (mutex)
            {
                if (State.IDLE == platform.State)
                {
                    return;
                }

                ctx = platform.Connection;
            }

            logger.Info("Connection: {0} received event: {1} with reason {2}." +
                        "Current connection state: {3}",
                ctx, eventType, result, platform.State);

            switch (eventType)
            {
                case PlatformConnectionEventType.EventConnected:
                    {
                        HandleEventConnected(platform, ctx);
                        break;
                    }

                case PlatformConnectionEventType.EventFailed:
                    {
                        HandleEventFailed(platform, result, errorInfo);
                        break;
                    }

                case PlatformConnectionEventType.EventTerminated:
                    {
                        HandleEventTerminated(platform, ctx);
                        break;
                    }

                default:
                    JaltetraAssert.Fail();
                    break;
            }
        }

        /// <summary>
        /// Checks the point-of-presence id reported by the connection before using it for routing.
        /// Inactive platforms, and platforms duplicating another active platform's id, are stopped
        /// and removed. An id that differs from the one assigned by AddAndStart also ends the
        /// connection. A connection without the feature counts as a legacy success.
        /// </summary>
        private void HandleEventConnected(Platform platform, ConnectionContext ctx)
        {
            SessionInfo sessionInfo = platformProxy.GetConnectionSessionInfo(ctx);

            IReadOnlyList<string> popId = sessionInfo.getFeatures(SessionInfo.ConnectionProperty.e_POINT_OF_PRESENCE_ID);
            PointOfPresenceId newPopId = null;
            if (popId != null)
            {
                // Only the first reported value is used, after trimming.
                newPopId = new PointOfPresenceId(System.Linq.Enumerable.First(popId).Trim());
                logger.Verbose("Cluster instance id: {0}", newPopId);

                bool dropConnection = false;
                PlatformIdentifier duplicate = null;
                lock (mutex)
                {
                    if (!platform.IsActive)
                    {
                        dropConnection = true;
                    }

                    // The duplicate's identifier is kept so the strategy can merge the outcomes of
                    // the two platforms.
                    if (IsDuplicate(out duplicate, newPopId, platform))
                    {
                        platform.IsActive = false;
                        dropConnection = true;
                    }
                }

                if (dropConnection)
                {
                    platformProxy.StopPlatform(platform.PlatformId);
                    if (duplicate != null)
                    {
                        logger.Info("Dropping connection to platform {0} with the same point of presence id ({1}) as platform {2}",
                            platform.PlatformId, newPopId, duplicate);
                        if (!SessionStarted)
                        {
                            sessionStartedStrategy.MergePlatforms(platform.PlatformId, duplicate);
                            AttemptStartSession();
                        }
                    }
                    RemoveEndPoint(platform);
                    return;
                }

                if (platform.Identifier != null && !platform.Identifier.Equals(newPopId))
                {
                    logger.Warning("Point of presence id ({0}) does not match the id ({1}) specified by the cluster service for endpoint [{2}]. Terminating the connection.",
                        newPopId, platform.Identifier, platformProxy.GetServerAddress(ctx));

                    platform.IsActive = false;
                    platformProxy.StopPlatform(platform.PlatformId);
                    RemoveEndPoint(platform);
                    return;
                }

                platform.Identifier = newPopId;
                if (platform.IsActive)
                {
                    AddConnectionToActiveSet(newPopId, ctx);
                }
            }

            if (!SessionStarted)
            {
                logger.Info("First successful connection");
            }

            // The platform becomes CONNECTED before listeners hear CONNECTION_UP. The start time
            // is refreshed, so the backoff cutoff for a later failure is measured from now.
            lock (mutex)
            {
                platform.State = State.CONNECTED;
                platform.LastStartAttempt = DateTime.UtcNow;
                activeConnections.Add(platform);
            }
            
            OnConnectionUp(ctx);
            // The first platform to connect becomes primary when none is set.
            lock (mutex)
            {
                if (primaryPlatform == null)
                {
                    primaryPlatform = platform;
                    logger.Info("Setting primary to '{0}'",
                        ctx);

                    platformProxy.SetPrimary(ctx);
                }
            }

            // Before the session starts, the strategy is told how this connection succeeded. With
            // a point-of-presence id it counts as subscription-management connected, and also as
            // an isolated success if the session lacks the CLUSTER_INFO_SUPPORTED feature. Without
            // an id it is a legacy success.
            if (!SessionStarted)
            {
                if (newPopId != null)
                {
                    sessionStartedStrategy.SubscriptionManagementConnected(platform.PlatformId);
                    var sessionCluster = sessionInfo.getFeatures("CLUSTER_INFO_SUPPORTED");

                    // For a multi-node connection, wait for cluster info
                    // For a single-node connection, do not wait.This is done provisionally so later InBand success 
                    // does not override the state.
                    if (sessionCluster == null)
                    {
                        sessionStartedStrategy.IsolatedSuccess(platform.PlatformId);
                    }
                }
                else
                {
                    sessionStartedStrategy.LegacySuccess(platform.PlatformId);
                }

                AttemptStartSession();
                return;
            }
            // After session start, any successful connection clears every failure count and
            // immediately starts each idle platform that has no pending timer.
            if (autoRestartOnDisconnect)
            {
                lock (mutex)
                {
                    ClearFailedAttempts();
                }
                StartAllPlatform();
            }
        }

        /// <summary>
        /// Handles the end of a started or connected connection. It takes and clears the
        /// force-restart details, detaches the platform from the primary slot and the active list,
        /// and returns it to IDLE. It then promotes a new primary and chooses between counting a
        /// failure, rescheduling and ending the session.
        /// </summary>
        private void HandleEventTerminated(Platform platform, ConnectionContext ctx)
        {
            bool shouldStop;
            bool connectionTracked = false;
            PointOfPresenceId trackedPopId = null;

            ForceRestartMode forceRestartMode;
            string forceRestartMessage;
            
            lock (mutex)
            {
                forceRestartMode = platform.ForceRestartMode;
                forceRestartMessage = platform.Message;
                platform.Message = null;

                if (platform == primaryPlatform)
                {
                    primaryPlatform = null;
                }
                activeConnections.Remove(platform);
                // Only a platform that had connected triggers CONNECTION_DOWN below.
                if (platform.State == State.CONNECTED)
                {
                    connectionTracked = true;
                }

                platform.State = State.IDLE;
                platform.Connection = null;

                if (platform.IsActive)
                {
                    trackedPopId = platform.Identifier;
                }
                // Platforms below staticConnectionCount forget their id, so the next connection
                // may report any point of presence. A Reset restart keeps the id, so the new
                // connection must match it.
                if (forceRestartMode != ForceRestartMode.SessionStartedStrategyReset &&
                    platform.PlatformId.Id < staticConnectionCount)
                {
                    platform.Identifier = null;
                }
                shouldStop = stopped;
            }

            if (trackedPopId != null)
            {
                RemoveConnectionFromActiveSet(trackedPopId, ctx);
            }

            if (connectionTracked)
            {
                OnConnectionDown(ctx, forceRestartMessage);
            }

            // While running, the first remaining connected platform takes over as primary.
            if (!shouldStop)
            {
                ConnectionContext primary = null;
                lock (mutex)
                {
                    if (primaryPlatform == null && activeConnections.Count > 0)
                    {
                        primaryPlatform = activeConnections[0];
                        primary = primaryPlatform.Connection;
                    }
                }

                if (primary != null)
                {
                    logger.Info("Connection: {0} is primary", primary);
                    platformProxy.SetPrimary(primary);
                }
            }

            // Before session start, an unforced or Fail-mode termination is handled as a failed
            // attempt, while a Reset restart falls through and is rescheduled.
            if (!SessionStarted && forceRestartMode != ForceRestartMode.SessionStartedStrategyReset)
            {
                HandleEventFailed(platform, PlatformProxy.ConnectionResult.SESSION_TERMINATED);
                return;
            }

            // Any forced restart is rescheduled. An ordinary termination is rescheduled too,
            // unless the controller is stopped, auto restart is off, or the retry limit was
            // already reached.
            if (!(forceRestartMode == ForceRestartMode.None &&
                (
                    shouldStop ||
                    !autoRestartOnDisconnect ||
                    isMaximumReconnectionAttemptsReached
                )))
            {
                DelayedStartPlatform(platform);
                return;
            }

            // Without auto restart, each termination counts toward the all-failed check below.
            if (!autoRestartOnDisconnect)
            {
                platform.FailedAttempts.incrementAndGet();
            }

            // The session ends when the controller is stopped with all platforms idle, or when no
            // platform can retry.
            if ((shouldStop && AreAllPlatformsIdle() ||
                AreAllPlatformsFailed()))
            {
                OnConnectionTerminated(PlatformProxy.ConnectionResult.SESSION_TERMINATED);
            }
        }

        /// <summary>
        /// Finds another active platform that already carries this point-of-presence id; the caller
        /// holds the mutex.
        /// </summary>
        private bool IsDuplicate(out PlatformIdentifier platId, PointOfPresenceId popId, Platform platformForPopId)
        {
            foreach (Platform p in platformList)
            {
                if (p != platformForPopId &&
                    popId.Equals(p.Identifier) &&
                    p.IsActive)
                {
                    platId = p.PlatformId;
                    return true;
                }
            }
            platId = null;
            return false;
        }

        private void AddConnectionToActiveSet(PointOfPresenceId pop, ConnectionContext ctx)
        {
            logger.Verbose("Adding {0} for subscription routing", ctx);
            PointOfPresenceIdMap.Add(pop, ctx);
        }

        private void RemoveConnectionFromActiveSet(PointOfPresenceId pop, ConnectionContext ctx)
        {
            logger.Verbose("Removing {0} for subscription routing", ctx);
            PointOfPresenceIdMap.Remove(pop, ctx);
        }

        private Platform AddEndPoint(PlatformIdentifier platId)
        {
            Platform platform = new Platform(platId);
            platformList.Add(platform);
            return platform;
        }

        private void RemoveEndPoint(Platform platform)
        {
            lock (mutex)
            {
                platformList.Remove(platform);
            }
        }

        /// <summary>
        /// Every caller holds the mutex. The mode and message are recorded before the proxy
        /// force-stops the platform, so HandleEventTerminated sees them on the connection thread.
        /// </summary>
        private void ForceRestartPlatform(ConnectionContext ctx,
            ForceRestartMode forceRestartMode,
            string message = null)
        {
            Precondition.ParameterNotNull(ctx, "ctx");
            PlatformIdentifier platformId = ctx.PlatformId;
            logger.Debug("Force restarting {0}, mode: {1}", ctx, forceRestartMode);
            // This looks up the platform in platformList by its identifier, so removed endpoints
            // do not affect the lookup of later entries.
            Platform platform = null;
            foreach (Platform p in platformList)
            {
                if (p.PlatformId.Equals(platformId))
                {
                    platform = p;
                    break;
                }
            }

            if (platform == null)
            {
                return;
            }

            // Reset clears the strategy's record for this platform before it reconnects.
            if (forceRestartMode == ForceRestartMode.SessionStartedStrategyReset)
            {
                sessionStartedStrategy.Reset(platformId);
            }

            platform.ForceRestartMode = forceRestartMode;
            platform.Message = message;

            platformProxy.ForceStopPlatform(platformId);
        }
    }
}
