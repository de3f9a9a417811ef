/*
 * Binds new ServiceManager instances to one session by capturing its platform proxy, request
 * provider, event publisher and logger factory once. Each CreateServiceManager call then adds only
 * the code-update callback and the config. Every manager built here shares those four captured
 * collaborators.
 */
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates;
using Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation;

namespace Talrotrolp.Bravelor.Internal.SessionImplementation.Factories
{
    /// <summary>
    /// Default factory: each call builds a new ServiceManager over the session's platform proxy,
    /// request provider and event publisher.
    /// </summary>
    internal class DefaultServiceManagerFactory : IServiceManagerFactory
    {
        /// <summary>
        /// Captured once, so every manager built by this factory reaches the platform through this
        /// same proxy.
        /// </summary>
        private readonly PlatformProxy platformProxy;
        private readonly IRequestProvider requestProvider;
        private readonly IEventPublisher eventPublisher;
        private readonly LoggerCreator loggerCreator;

        public DefaultServiceManagerFactory(PlatformProxy platformProxy,
                                            IRequestProvider requestProvider,
                                            IEventPublisher eventPublisher,
                                            LoggerCreator loggerCreator)
        {
            this.platformProxy = platformProxy;
            this.requestProvider = requestProvider;
            this.eventPublisher = eventPublisher;
            this.loggerCreator = loggerCreator;
        }

        /// <summary>
        /// The callback is placed between the request provider and the event publisher, as
        /// ServiceManager's constructor takes them. No manager instance is reused between calls.
        /// </summary>
        public IServiceManager CreateServiceManager(ServiceCodeUpdateFn serviceCodeUpdateFn, ServiceManagerConfig serviceManagerConfig)
        {
            return new ServiceManager(platformProxy, requestProvider, serviceCodeUpdateFn, eventPublisher,
                                      serviceManagerConfig, loggerCreator);
        }
    }
}
