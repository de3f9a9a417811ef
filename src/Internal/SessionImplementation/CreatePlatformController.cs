/*
 * Delegate type for building an IPlatformController from a PlatformProxy along with timer,
 * dispatcher, point-of-presence map, connection, reconnection, keep-alive, attempt-limit and
 * logging settings. Callers choose how the controller is created by the delegate they supply.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.SessionImplementation
{
    internal delegate IPlatformController CreatePlatformController(PlatformProxy platformProxy,
        ITimerEventManagerFactory timeEventManagerFactory, IEventDispatcher eventDispatcher,
        PointOfPresenceIdMap popMap, int staticConnectionCount, int connectionTimeout, long reconnectionInterval,
        bool autoRestartOnDisconnect, PluginCbSessionFactory.KeepAliveInfo keepAliveInfo, int maxAttempts,
        LoggerCreator loggerCreator);
}
