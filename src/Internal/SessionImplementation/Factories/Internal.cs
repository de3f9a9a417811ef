/*
 * Declares two factory contracts for session parts. One builds a session event manager from a
 * handler, dispatcher, options, admin schema and logger creator. The other builds a subscription
 * manager from a much wider set of collaborators. The aliases above shorten the collaborator type
 * names used in those signatures.
 */
namespace Talrotrolp.Bravelor.Internal.SessionImplementation.Factories
{
	using IEventDispatcher = Interfaces.IEventDispatcher;

	using ISubscriptionManager = SubscriptionManagement.ISubscriptionManager;

	using SubscriptionFailureCallback = SubscriptionManagement.Implementation.Handlers.SubscriptionFailureCallback;

	using IServiceManager = ServiceManagement.IServiceManager;

	using IRequestProvider = Requests.IRequestProvider;

	using PlatformProxy = Platform.Interfaces.PlatformProxy;

	using IServiceConnectionView = Interfaces.IServiceConnectionView;

	using IRoutingDomainManager = RoutingDomainManagement.IRoutingDomainManager;

	using IBundler = Bundling.IBundler;

	using DataSetRegistry = SubscriptionManagement.Implementation.DataSetRegistry;

	using IEndpointSelector = Routing.IEndpointSelector;

	using LoggerCreator = Logging.LoggerCreator;

	internal interface ISessionEventManagerFactory
	{
		ISessionEventManager CreateSessionEventManager(ISessionEventHandler eventHandler, IEventDispatcher dispatcher, SessionOptionsImpl options, SchemaImpl adminSchema, LoggerCreator loggerCreator);
	}

	internal interface ISubscriptionManagerFactory
	{
		/// <summary>
		/// Takes three separate event publishers, for status, responses and data, so the caller
		/// picks where each kind of event goes. The manager is also given shared registries, the
		/// platform proxy and the active point-of-presence list and map.
		/// </summary>
		ISubscriptionManager CreateSubscriptionManager(
			SessionOptionsImpl options, CorrelationRegistry globalCorrelationRegistry, SchemaImpl adminSchema, IEventPublisher statusPublisher, IEventPublisher responsePublisher, IEventPublisher dataPublisher,
			SubscriptionFailureCallback subscriptionFailureCb, IServiceManager serviceManager, IRequestProvider requestProvider, PlatformProxy platformProxy, IServiceConnectionView serviceConnectionView,
			PointOfPresenceIdList activePopIdList, PointOfPresenceIdMap activePopIdCtxMap, IRoutingDomainManager routingDomainManager, IBundler bundler, IEndpointSelector endpointSelector, DataSetRegistry dataSetRegistry,
			IServiceAvailabilityMap servcAvailabilityMap,
			LoggerCreator loggerCreator);
	}
}
