/*
 * Creates callback-channel sessions and picks their keep-alive behaviour from the configured
 * KeepAliveInfo and the features advertised in SessionInfo. A first advertised send interval
 * replaces the receive interval with three times that value. If keep-alive is enabled and alive
 * requests are advertised, the session uses round-trip alive checks with its own CachedTimeSource.
 * Otherwise keep-alive is either disabled or set to send-only, receive-only or both, depending on
 * which intervals are positive.
 */
using System;
using System.Globalization;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// For the time being this is marked as internal.
    /// </summary>
    internal class PluginCbSessionFactory : PluginSessionFactory
    {
        private const int KEEPALIVE_FACTOR = 3;
        private Logger logger;

        /// <summary>
        /// Keep-alive settings supplied by the caller. d_keepAliveEnabled starts true, and the
        /// alive-check fields are used only on the round-trip path.
        /// </summary>
        public class KeepAliveInfo
        {
            public int d_kaSendIntervalSecs;
            public int d_kaRecvIntervalSecs;
            public int d_kaInactivityTime;
            public int d_kaAliveResponseTimeout;
            public int d_kaInactivityRetries;
            public bool d_keepAliveEnabled = true;
        }

        private readonly KeepAliveInfo d_keepAliveInfo;
        private readonly ITimerEventManagerFactory timerEventManagerFactory;

        /// <summary>
        /// keepAliveInfo is not checked here, but createSession reads it on every call.
        /// </summary>
        public PluginCbSessionFactory(KeepAliveInfo keepAliveInfo, [NotNull] ITimerEventManagerFactory timerEventManagerFactory, LoggerCreator loggerCreator)
        {
            Precondition.ParameterNotNull<ITimerEventManagerFactory>(timerEventManagerFactory,
                $"{nameof(timerEventManagerFactory)} must not be null");

            d_keepAliveInfo = keepAliveInfo;
            this.timerEventManagerFactory = timerEventManagerFactory;
            logger = loggerCreator.Create(nameof(PluginCbSessionFactory));
        }

        public virtual ApiSession createSession(ICbChannel channel, SessionInfo sessionInfo, LoggerCreator loggerCreator)
        {
            var send = d_keepAliveInfo.d_kaSendIntervalSecs;
            var recv = d_keepAliveInfo.d_kaRecvIntervalSecs;

            var features = sessionInfo.getFeatures(SessionInfo.ConnectionProperty.e_KEEPALIVE_SEND_INTERVAL);
            var hints = features?.FirstOrDefault();
            if (hints != null)
            {
                try
                {
                    // For example, a hint of "10" sets recv to 30. A value that does not parse
                    // logs a warning and keeps the configured receive interval.
                    recv = int.Parse(hints, System.Globalization.CultureInfo.InvariantCulture) * KEEPALIVE_FACTOR;
                }
                catch (Exception)
                {
                    logger.Warning($"Could not parse the {SessionInfo.ConnectionProperty.e_KEEPALIVE_SEND_INTERVAL}, using the previous defined value.");
                }
            }

            var aliveFeatures = sessionInfo.getFeatures(SessionInfo.ConnectionProperty.e_ALIVE_REQUEST_SUPPORTED);
            var aliveHint = aliveFeatures?.FirstOrDefault();
            ApiSession session;
            // Round-trip keep-alive is chosen whenever it is enabled and the session info
            // advertises alive requests, whatever send and recv are.
            if (d_keepAliveInfo.d_keepAliveEnabled
                && aliveHint != null)
            {
                var aliveInfo = new ApiSession.AliveCheckConfig
                {
                    d_aliveResponseTimeout = d_keepAliveInfo.d_kaAliveResponseTimeout,
                    d_inactivityTime = d_keepAliveInfo.d_kaInactivityTime,
                    d_inactivityRetries = d_keepAliveInfo.d_kaInactivityRetries
                };
                logger.Info(
                    $"Enable round trip keep-alive. aliveResponseTimeout = {aliveInfo.d_aliveResponseTimeout}, inactivityInterval = {aliveInfo.d_inactivityTime}, inactivityRetries = {aliveInfo.d_inactivityRetries}");
                // Each session on this path gets a new time source with its own timer.
                var timeSource = new CachedTimeSource();
                session = new ApiCbSession(channel, aliveInfo, timeSource, timerEventManagerFactory, sessionInfo, loggerCreator);
                return session;
            }
            // Keep-alive is disabled when it is switched off or when neither interval is at least
            // 1.
            if (!d_keepAliveInfo.d_keepAliveEnabled || (send < 1 && recv < 1))
            {
                //keepalive disabled or no keep alive specified
                session = new ApiCbSession(channel, sessionInfo, loggerCreator);
                logger.Info($"Creating session with keep-alive disabled.");
                return session;
            }
            var kae = ApiSession.KeepAliveMechanism.KEEPALIVE_NONE;
            logger.Verbose($"Creating session with keepalive: Send: {send}, Recv: {recv}");
            // Reaching this point means send or recv is at least 1, so one of these branches
            // always picks a mechanism and KEEPALIVE_NONE is not passed on. For example, send 0
            // and recv 30 give KEEPALIVE_RECV.
            if (d_keepAliveInfo.d_kaSendIntervalSecs > 0 &&
                recv > 0)
            {
                kae = ApiSession.KeepAliveMechanism.KEEPALIVE_SENDRECV;
            }
            else if (d_keepAliveInfo.d_kaSendIntervalSecs > 0)
            {
                kae = ApiSession.KeepAliveMechanism.KEEPALIVE_SEND;
            }
            else if (recv > 0)
            {
                kae = ApiSession.KeepAliveMechanism.KEEPALIVE_RECV;
            }

            session = new ApiCbSession(channel, kae, send, recv, sessionInfo, loggerCreator);
            return session;
        }

        public virtual void destroySession(Infrastructure.Sessions.Session session)
        {
        }
    }
}
