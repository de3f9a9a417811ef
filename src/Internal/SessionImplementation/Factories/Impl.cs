/*
 * Provides the default factories that build a session event manager and a subscription manager by
 * passing their arguments to the concrete constructors. Each call creates a new instance, and
 * nothing is cached or shared between calls.
 */
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.SessionImplementation;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Handlers;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;

using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.Bundling;
using Talrotrolp.Bravelor.Internal.RoutingDomainManagement;
using Talrotrolp.Bravelor.Internal.ServiceConnections.Implementation.Components;

namespace Talrotrolp.Bravelor.Internal.SessionImplementation.Factories
{
    /// <summary>
    /// Returns a new SessionEventManager on every call, passing all five arguments in the order
    /// they were received.
    /// </summary>
    internal class DefaultSessionEventManagerFactory : ISessionEventManagerFactory
    {
        public ISessionEventManager CreateSessionEventManager(ISessionEventHandler eventHandler,
            Interfaces.IEventDispatcher dispatcher, SessionOptionsImpl options, SchemaImpl adminSchema, LoggerCreator loggerCreator)
        {
            return new SessionEventManager(eventHandler, dispatcher, options, adminSchema, loggerCreator);
        }
    }

    /// <summary>
    /// Returns a new SubscriptionManager on every call, passing along the options, registries,
    /// publishers and routing collaborators it was given.
    /// </summary>
    internal class DefaultSubscriptionManagerFactory : ISubscriptionManagerFactory
    {
        public ISubscriptionManager CreateSubscriptionManager(SessionOptionsImpl options,
            CorrelationRegistry globalCorrelationRegistry, SchemaImpl adminSchema, IEventPublisher statusPublisher, IEventPublisher responsePublisher,
            IEventPublisher dataPublisher, SubscriptionFailureCallback subscriptionFailureCb, IServiceManager serviceManager,
            Requests.IRequestProvider requestProvider, Platform.Interfaces.PlatformProxy platformProxy, Interfaces.IServiceConnectionView serviceConnectionView,
            PointOfPresenceIdList activePopIdList, PointOfPresenceIdMap activePopIdCtxMap, IRoutingDomainManager routingDomainManager, IBundler bundler,
            IEndpointSelector endpointSelector, DataSetRegistry dataSetRegistry, IServiceAvailabilityMap servcAvailabilityMap, LoggerCreator loggerCreator)
        {
            // The arguments are passed positionally, so the order here must match the
            // SubscriptionManager constructor's parameter order.
            return new SubscriptionManager(options, globalCorrelationRegistry, adminSchema, statusPublisher, responsePublisher, dataPublisher,
                subscriptionFailureCb, serviceManager, requestProvider, platformProxy, serviceConnectionView, activePopIdCtxMap,
                bundler, endpointSelector, dataSetRegistry, servcAvailabilityMap, loggerCreator);
        }
    }
}
