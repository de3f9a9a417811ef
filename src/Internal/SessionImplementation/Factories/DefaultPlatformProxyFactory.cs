/*
 * Holds the session-wide collaborators it is given at construction and passes those same instances
 * to every PlatformProxyImpl it builds, along with the config, connection list and out-of-band
 * handler of each call. CreatePlatformProxy only forwards its arguments and caches nothing. Two
 * calls therefore yield two separate proxies that share these collaborators.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PrologAppender;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.SessionImplementation.Factories
{
    /// <summary>
    /// Default factory: each call builds a new PlatformProxyImpl, one connection per config,
    /// with the session's TLS handshaker, dispatcher, timers and prolog appender.
    /// </summary>
    internal class DefaultPlatformProxyFactory : IPlatformProxyFactory
    {
        /// <summary>
        /// Shared by every proxy this factory builds; the factory keeps no per-proxy state of its
        /// own.
        /// </summary>
        private readonly ITlsInitialHandshaker tlsInitialHandshaker;
        private readonly IAsyncDispatcher asyncDispatcher;
        private readonly ITimerEventManagerFactory timerEventManagerFactory;
        private readonly IPrologAppender prologAppender;
        private readonly LoggerCreator loggerCreator;

        /// <summary>
        /// Stores each argument as given, with no null checks, so a null is only passed on when a
        /// proxy is later created.
        /// </summary>
        public DefaultPlatformProxyFactory(ITlsInitialHandshaker tlsInitialHandshaker,
                                           IAsyncDispatcher asyncDispatcher,
                                           ITimerEventManagerFactory timerEventManagerFactory,
                                           IPrologAppender prologAppender,
                                           LoggerCreator loggerCreator)
        {
            this.tlsInitialHandshaker = tlsInitialHandshaker;
            this.asyncDispatcher = asyncDispatcher;
            this.timerEventManagerFactory = timerEventManagerFactory;
            this.prologAppender = prologAppender;
            this.loggerCreator = loggerCreator;
        }

        /// <summary>
        /// Builds a fresh proxy on each call. The per-call arguments go first and the stored
        /// collaborators follow, in the order PlatformProxyImpl's constructor takes them. The list
        /// is handed on as the same object, without being copied here.
        /// </summary>
        public PlatformProxy CreatePlatformProxy(PlatformProxy.Config platformProxyConfig,
                                                 List<ConnectionConfig> connectionConfigList,
                                                 IOutOfBandMessageHandler outOfBandMsgHandler)
        {
            return new PlatformProxyImpl(platformProxyConfig,
                                         connectionConfigList,
                                         outOfBandMsgHandler,
                                         tlsInitialHandshaker,
                                         asyncDispatcher,
                                         timerEventManagerFactory,
                                         prologAppender,
                                         loggerCreator);
        }
    }
}
