/*
 * Builds an ApiCbSession for a channel and chooses its keep-alive behaviour from the client's
 * KeepAliveInfo and the features the server announces. The receive interval may first be replaced
 * by the server's advertised send interval. If the server supports alive requests, a round-trip
 * alive-check session is returned. If it does not and both intervals are below 1, a plain session
 * is returned. Otherwise the send and receive mechanism follows from which intervals are positive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Talrotrolp.Bravelor.impl.infr.sm;
using Talrotrolp.Bravelor.impl.infr.nio.intf;
using Talrotrolp.Bravelor.impl.infr.io.intf;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
    /// <exclude/>
    internal class PluginCbSessionFactory : PluginSessionFactory
    {
        public class KeepAliveInfo
        {
            public int d_kaSendIntervalSecs;
            public int d_kaRecvIntervalSecs;
            public int d_kaInactivityTime;
            public int d_kaAliveResponseTimeout;
            public int d_kaInactivityRetries;
        }

        /// <summary>
        /// Keeps the reference, so later changes to the same KeepAliveInfo object affect sessions
        /// created afterwards.
        /// </summary>
        public PluginCbSessionFactory(KeepAliveInfo keepAliveInfo)
        {
            d_keepAliveInfo = keepAliveInfo;
        }

        public virtual ApiSession createSession(CbChannel channel, SessionInfo sessionInfo)
        {
            int sendInterval = d_keepAliveInfo.d_kaSendIntervalSecs;
            // server recv interval feature overrides client's
            int recvInterval = d_keepAliveInfo.d_kaRecvIntervalSecs;

            IEnumerator<String> kaServerGranularity = sessionInfo.getFeatures(KEEPALIVE_SEND_INTERVAL_FEATURE);

            if (kaServerGranularity != null && kaServerGranularity.MoveNext()) {
                try {
                    // Only the first value of the server feature is read. That value times
                    // KEEPALIVE_FACTOR becomes the receive interval, so "10" gives 30. A value
                    // that does not parse leaves the client's receive interval in place.
                    recvInterval = int.Parse(kaServerGranularity.Current) * KEEPALIVE_FACTOR;
                } catch (Exception) {
                    s_logger.log(TraceLevel.Warning, "Could not parse the " + KEEPALIVE_SEND_INTERVAL_FEATURE 
                        + ", using the previous defined value.");
                }
            }

            ApiSession session;

            IEnumerator<String> kaServerFeature = sessionInfo.getFeatures(ALIVE_REQUEST_SUPPORTED);
            
            // When the server supports alive requests this branch wins outright. The intervals are
            // not used, and the session runs round-trip checks with its own time source and timer
            // factory.
            if (kaServerFeature != null && kaServerFeature.MoveNext())
            {
                ApiSession.AliveCheckConfig config = new ApiSession.AliveCheckConfig();
                config.d_aliveResponseTimeout = d_keepAliveInfo.d_kaAliveResponseTimeout;
                config.d_inactivityTime = d_keepAliveInfo.d_kaInactivityTime;
                config.d_inactivityRetries = d_keepAliveInfo.d_kaInactivityRetries;

                s_logger.log(TraceLevel.Info, "Enable round trip keep-alive. aliveResponseTimeout = "
                    + config.d_aliveResponseTimeout + ", inactivityInterval = " + config.d_inactivityTime
                    + ", inactivityRetries = " + config.d_inactivityRetries);

                ITimeSource timeSource = new LocalTimeSource();
                ITimerEventManagerFactory tefCreator = new TimerEventManagerFactory();

                session = new ApiCbSession(channel, config, timeSource, tefCreator, sessionInfo);
                return session;
            }

            // if none of the keep alive intervals are enabled e.g. set as zero then we still use the old standard protocol 
            if (sendInterval < 1 && recvInterval < 1) {
                session = new ApiCbSession(channel, sessionInfo);
                return session;
            }

            ApiSession.KeepAliveMechanism kaMechanism = ApiSession.KeepAliveMechanism.KEEPALIVE_NONE;

            // To reach this point at least one interval is 1 or more, so some mechanism is always
            // chosen and KEEPALIVE_NONE is never passed on. For example, send 0 and receive 30
            // gives KEEPALIVE_RECV.
            if (d_keepAliveInfo.d_kaSendIntervalSecs > 0 && recvInterval > 0) {
                kaMechanism = ApiSession.KeepAliveMechanism.KEEPALIVE_SENDRECV;
            } else if (d_keepAliveInfo.d_kaSendIntervalSecs > 0) {
                kaMechanism = ApiSession.KeepAliveMechanism.KEEPALIVE_SEND;
            } else if (recvInterval > 0) {
                kaMechanism = ApiSession.KeepAliveMechanism.KEEPALIVE_RECV;
            }

            session = new ApiCbSession(channel, kaMechanism, sendInterval, recvInterval, sessionInfo);    

            return session;
        }

        public virtual void destroySession(Session session)
        {
            // Do nothing by default.
        }

        // Private Member Data

        private KeepAliveInfo d_keepAliveInfo;

        private static string ALIVE_REQUEST_SUPPORTED = "ALIVE_REQUEST_SUPPORTED";

        private static string KEEPALIVE_SEND_INTERVAL_FEATURE = "KEEPALIVE_SEND_INTERVAL";

        /// <summary>
        /// Multiplier applied to the server's advertised send interval to get the receive interval.
        /// </summary>
        private static int KEEPALIVE_FACTOR = 3;

        private static Logger s_logger = Logger.getLogger("bravelor.PluginCbSessionFactory");
    }
}
