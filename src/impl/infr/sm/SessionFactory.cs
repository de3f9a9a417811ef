namespace Talrotrolp.Bravelor.impl.infr.sm
{
    using Talrotrolp.Bravelor.impl.infr.nio.intf;

    internal abstract class SessionFactory
    {
        /// <summary>
        /// Status values passed to creation callbacks; SESSION_NEGOTIATION_ERROR comes with a null
        /// session.
        /// </summary>
        public enum SessionCreationStatus
        {
            SUCCESS = 0x00,
            SESSION_NEGOTIATION_ERROR = 0x02
        }

        public interface SessionCreationCb
        {
            void handleSessionCreationStatus(SessionCreationStatus status,
                                             ApiSession session);
        }

        /// <summary>
        /// Returns a status from starting session creation; the final result arrives through
        /// creationCb.
        /// </summary>
        public abstract int createSession(CbChannel       channel,
                                         SessionCreationCb creationCb);

        public abstract void destroySession(Session session);

        /// <summary>
        /// Called when a connect attempt begins, with its timeout in milliseconds.
        /// </summary>
        public abstract void onConnectStart(int connectTimeout);

    }
}
