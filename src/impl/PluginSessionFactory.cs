/*
 * Creates an ApiSession over a CbChannel with its SessionInfo, and destroys a Session passed back.
 */
using Talrotrolp.Bravelor.impl.infr.nio.intf;
using Talrotrolp.Bravelor.impl.infr.sm;

namespace Talrotrolp.Bravelor.impl
{
    interface PluginSessionFactory
    {
        ApiSession createSession(
        CbChannel channel, SessionInfo sessionInfo);
        void destroySession(Session session);
    }
}
