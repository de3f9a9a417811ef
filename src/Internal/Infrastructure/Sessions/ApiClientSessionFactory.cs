/*
 * Turns a newly connected stream channel into an API session by running a negotiation on it within
 * a connect timeout. onConnectStart records the timeout and start time. Each later createSession
 * subtracts the elapsed time from that timeout and passes the remainder to a negotiator built by
 * the negotiator factory. The negotiator waits in a shared pending set until its callback fires.
 * HandleNegotiationResult then removes it and either builds a session through the plugin session
 * factory or reports a negotiation error to the caller's callback.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions.Negotiation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;

using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions
{
    internal class ApiClientSessionFactory : SessionFactory
    {
        /// <summary>
        /// Builds the final ApiSession once negotiation succeeds, from the negotiated channel, the
        /// session info and the logger creator.
        /// </summary>
        private readonly PluginSessionFactory d_apiSessionFactory;
        private readonly INegotiatorFactory d_negotiatorFactory;
        private readonly ITlsInitialHandshaker d_tlsInitialHandshaker;
        private readonly VersionNumber d_appVersion;
        private readonly ProductType d_productType;
        private readonly string d_feature;
        private readonly LoggerCreator d_loggerCreator;
        private readonly Logger d_logger;
        private readonly HashSet<IApiSessionNegotiator> d_pendingNegotiatorSet;
        /// <summary>
        /// Both are set only by onConnectStart. Until it is called, the timeout is 0 and the start
        /// time is DateTime.MinValue, so the elapsed time is huge and createSession returns -1 at
        /// once.
        /// </summary>
        private DateTime d_connectStartTime;
        private int d_connectTimeout;

        public ApiClientSessionFactory(
                PluginSessionFactory apiSessionFactory,
                INegotiatorFactory negotiatorFactory,
                ITimerEventManagerFactory timerEventManagerFactory,
                ITlsInitialHandshaker tlsInitialHandshaker,
                IAsyncDispatcher asyncDispatcher,
                VersionNumber appVersion,
                ProductType productType,
                string feature,
                LoggerCreator loggerCreator)
        {
            d_apiSessionFactory = apiSessionFactory;
            d_negotiatorFactory = negotiatorFactory;
            d_tlsInitialHandshaker = tlsInitialHandshaker;
            d_appVersion = appVersion;
            d_productType = productType;
            d_feature = feature;
            d_loggerCreator = loggerCreator;
            d_logger = loggerCreator.Create(nameof(ApiClientSessionFactory));
            d_pendingNegotiatorSet = new HashSet<IApiSessionNegotiator>();
        }

        public override int createSession(ICbStreamChannel channel, SessionCreationCb creationCb)
        {
            // Remaining budget in milliseconds: with a 5000 ms timeout and 1200 ms elapsed since
            // onConnectStart, timeDiff is 3800, which reaches the negotiator as (long)3800 with
            // any fractional milliseconds dropped.
            double timeDiff = d_connectTimeout - (DateTime.Now - d_connectStartTime).TotalMilliseconds;

            if (timeDiff < 0)
            {
                d_logger.Warning("Connect timeout of {0}ms passed before negotiation", d_connectTimeout);
                // Returns without creating a negotiator or calling creationCb, so the caller
                // learns of the timeout only from this return value.
                return -1;
            }

            // Declared before the lambda so the callback captures the variable itself and sees the
            // negotiator assigned below, which it needs in order to remove that negotiator from
            // the pending set.
            IApiSessionNegotiator negotiator = null;
            NegotiationCallback negotiationCb = (result, negotiatedChannel, sessionInfo, errorInfo) =>
                HandleNegotiationResult(result, negotiator, negotiatedChannel, sessionInfo, errorInfo, creationCb);
            negotiator = d_negotiatorFactory.Create(channel,
                                                    d_tlsInitialHandshaker,
                                                    negotiationCb,
                                                    d_appVersion,
                                                    d_productType,
                                                    d_feature,
                                                    (long) timeDiff,
                                                    d_loggerCreator);

            // The set is shared with negotiation callbacks, which may run on other threads, so
            // adds and removes take the same lock. It keeps the negotiator referenced until its
            // callback removes it; it is registered before it starts, so a result that arrives at
            // once can still find and remove it.
            lock (d_pendingNegotiatorSet)
            {
                d_pendingNegotiatorSet.Add(negotiator);
            }

            // createSession returns whatever Start returns; the session itself arrives later
            // through creationCb.
            return negotiator.Start();
        }

        /// <summary>
        /// Must be called before createSession for each connection attempt, since createSession
        /// measures its remaining budget from this moment.
        /// </summary>
        public override void onConnectStart(int connectTimeout)
        {
            d_connectTimeout = connectTimeout;
            d_connectStartTime = DateTime.Now;
        }

        /// <summary>
        /// Only a Success result builds a session, on the channel the negotiation ended with;
        /// every other result is reported as a negotiation error with a null session.
        /// </summary>
        private void HandleNegotiationResult(NegotiationResult result,
                                             IApiSessionNegotiator negotiator,
                                             ICbChannel channel,
                                             SessionInfo sessionInfo,
                                             ErrorInfo errorInfo,
                                             SessionCreationCb creationCb)
        {
            lock (d_pendingNegotiatorSet)
            {
                // Removed first, whatever the result; HashSet.Remove does nothing if the
                // negotiator is already absent.
                d_pendingNegotiatorSet.Remove(negotiator);
            }

            if (result == NegotiationResult.Success)
            {
                ApiSession session = d_apiSessionFactory.createSession(channel, sessionInfo, d_loggerCreator);
                creationCb.handleSessionCreationStatus(SessionCreationStatus.SUCCESS, session, null);
            }
            else
            {
                // Only the result value is logged; the caller gets the generic error status
                // together with the errorInfo from the negotiator.
                d_logger.Warning("Session negotiation failed: {0}", result);
                creationCb.handleSessionCreationStatus(SessionCreationStatus.SESSION_NEGOTIATION_ERROR, null, errorInfo);
            }
        }
    }
}
