namespace Talrotrolp.Bravelor.impl.infr.sm
{
    using Talrotrolp.Bravelor.impl.infr.nio.intf;
    using Talrotrolp.Bravelor.impl.infr.msg;
    using System;
    using System.Collections;

    /// <summary>
    /// Builds sessions for channels by running a negotiator per channel, then hands successful
    /// negotiations to the plugin session factory.
    /// </summary>
    internal class ApiClientSessionFactory : SessionFactory
    {
        public ApiClientSessionFactory(
                PluginSessionFactory apiSessionFactory,
                VersionNumber        appVersion,
                ProductType          productType,
                string feature,
                string sessionId)
        {
            d_appVersion = appVersion;
            d_apiSessionFactory       = apiSessionFactory;
            d_pendingNegotiatorSet    = new System.Collections.Hashtable ();
            d_productType = productType;
            d_feature = feature;
            d_sessionId = sessionId;
        }


        public override int createSession(
                CbChannel channel,
                SessionCreationCb creationCb)
        {
            // Milliseconds left of the connect timeout. Example: timeout 5000 ms, started 1200 ms
            // ago, gives 3800 ms for negotiation. Relies on onConnectStart having been called
            // first; otherwise start time and timeout are their defaults.
            double timeDiff = d_connectTimeout - ((TimeSpan) (DateTime.Now -
                        d_connectStartTime)).TotalMilliseconds;

            // The timeout has already run out, so no negotiator is created and -1 is returned to
            // the caller.
            if (timeDiff < 0) {
                return -1;
            }
            ApiClientSessionNegotiator negotiator =
                    new ApiClientSessionNegotiator(
                        channel,
                        new NegotiationCb(this, creationCb),
                        d_appVersion,
                        d_productType,
                        d_feature,
                        (long) timeDiff,
                        d_sessionId);

            // The set is shared with negotiation callbacks, which may run on other threads, so
            // adds and removes take the same lock.
            lock (d_pendingNegotiatorSet) {
                // Keeps the negotiator referenced until its callback removes it.
                d_pendingNegotiatorSet.Add(negotiator, negotiator);
            }

            // The negotiator is registered before it starts, so a result that arrives at once can
            // still find and remove it.
            return negotiator.start();
        }

        public override void destroySession(Session session)
        {
        }

        /// <summary>
        /// Records the timeout and start time that later createSession calls measure the remaining
        /// time from.
        /// </summary>
        public override void
        onConnectStart(int connectTimeout)
        {
            d_connectTimeout = connectTimeout;
            d_connectStartTime = DateTime.Now;
        }

        private VersionNumber       d_appVersion;
        private PluginSessionFactory d_apiSessionFactory;
        private Hashtable           d_pendingNegotiatorSet;
        private ProductType         d_productType;
        private string d_feature;
        private string  d_sessionId;
        private DateTime d_connectStartTime;
        private int d_connectTimeout;

        /// <summary>
        /// Ties one negotiation to the creation callback of the createSession call that started it.
        /// </summary>
        class NegotiationCb : ApiClientSessionNegotiator.NegotiationCallback
        {
            public NegotiationCb(ApiClientSessionFactory enclosingInstance, 
                                    SessionFactory.SessionCreationCb creationCb)
            {
                InitBlock(enclosingInstance);
                d_creationCb = creationCb;
            }
            private void InitBlock(ApiClientSessionFactory enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public ApiClientSessionFactory Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public virtual void handleNegotiationResult(
                        ApiClientSessionNegotiator.NegotiationResult result,
                        ApiClientSessionNegotiator                         negotiator,
                        SessionInfo                                        sessionInfo)
            {
                ApiSession session;

                // Removes the negotiator under the shared lock whatever the outcome, so failed
                // negotiations are not kept either.
                lock (Enclosing_Instance.d_pendingNegotiatorSet) {
                    Enclosing_Instance.d_pendingNegotiatorSet.Remove(negotiator);
                }

                // Only a SUCCESS result builds a session; every other result is reported as a
                // negotiation error with a null session.
                if (ApiClientSessionNegotiator.NegotiationResult.SUCCESS ==
                    result) {
                        // The session is built on the same channel the negotiation ran over.
                        session = Enclosing_Instance.d_apiSessionFactory.createSession(
                                negotiator.channel(),
                                sessionInfo);

                        d_creationCb.handleSessionCreationStatus(
                                SessionCreationStatus.SUCCESS,
                                session);
                }
                else {
                    d_creationCb.handleSessionCreationStatus(
                            SessionCreationStatus.SESSION_NEGOTIATION_ERROR,
                            null);
                }
            }
            private ApiClientSessionFactory enclosingInstance;
            private SessionFactory.SessionCreationCb d_creationCb;
        }
    }
}
