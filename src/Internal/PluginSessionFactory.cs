/*
 * Factory pairing createSession, which builds an ApiSession from a channel, SessionInfo and
 * LoggerCreator, with destroySession for an Infrastructure.Sessions.Session.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface PluginSessionFactory
    {
        ApiSession createSession(ICbChannel channel, SessionInfo sessionInfo, LoggerCreator loggerCreator);
        void destroySession(Infrastructure.Sessions.Session session);
    }
}
