/*
 * Defines the contract for session factories: onConnectStart receives the connect timeout,
 * createSession takes a stream channel and a callback, and the outcome comes back through
 * SessionCreationCb as a status, a session and error info.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions
{
    internal abstract class SessionFactory
    {
        public enum SessionCreationStatus
        {
            SUCCESS = 0x00,
            SESSION_NEGOTIATION_ERROR = 0x02
        }

        public interface SessionCreationCb
        {
            void handleSessionCreationStatus(SessionCreationStatus status,
                                             ApiSession session,
                                             ErrorInfo errorInfo);
        }

        public abstract int createSession(ICbStreamChannel channel,
                                          SessionCreationCb creationCb);

        public abstract void onConnectStart(int connectTimeout);
    }
}
