/*
 * Supplies IPlatformController instances. The constructor captures the dependencies shared by a
 * session: the platform proxy, timer factory, event dispatcher and logger creator. Create pairs
 * these with the connection settings given on each call. The factory keeps no reference to what it
 * builds, and it does no validation or caching.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.SessionImplementation.Factories
{
    /// <summary>
    /// Default factory: each call builds a new PlatformController over the session's platform
    /// proxy, timers and event dispatcher.
    /// </summary>
    internal class DefaultPlatformControllerFactory : IPlatformControllerFactory
    {
        /// <summary>
        /// All four fields are set once at construction and handed to every controller this factory
        /// creates, so those controllers share the same instances.
        /// </summary>
        private readonly PlatformProxy platformProxy;
        private readonly ITimerEventManagerFactory timerEventManagerFactory;
        private readonly IEventDispatcher eventDispatcher;
        private readonly LoggerCreator loggerCreator;

        public DefaultPlatformControllerFactory(PlatformProxy platformProxy,
                                                ITimerEventManagerFactory timerEventManagerFactory,
                                                IEventDispatcher eventDispatcher,
                                                LoggerCreator loggerCreator)
        {
            this.platformProxy = platformProxy;
            this.timerEventManagerFactory = timerEventManagerFactory;
            this.eventDispatcher = eventDispatcher;
            this.loggerCreator = loggerCreator;
        }

        /// <summary>
        /// Every argument is passed to the PlatformController constructor unchanged, including the
        /// point-of-presence map, connection counts, timeout, restart flag, keep-alive info and
        /// maxAttempts.
        /// </summary>
        public IPlatformController Create(PointOfPresenceIdMap popMap,
                                          int staticConnectionCount,
                                          int connectionTimeout,
                                          bool autoRestartOnDisconnect,
                                          PluginCbSessionFactory.KeepAliveInfo keepAliveInfo,
                                          int maxAttempts)
        {
            // The shared dependencies go first, then the call's arguments in their order, with the
            // logger creator last.
            return new PlatformController(platformProxy, timerEventManagerFactory, eventDispatcher, popMap,
                                          staticConnectionCount, connectionTimeout, autoRestartOnDisconnect,
                                          keepAliveInfo, maxAttempts, loggerCreator);
        }
    }
}
