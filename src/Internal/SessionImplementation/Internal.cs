/*
 * Declares a delegate type that serves as a factory for cluster service handlers, so the code that
 * builds one can be swapped by passing a different method.
 */
namespace Talrotrolp.Bravelor.Internal.SessionImplementation
{
	using IRequestProvider = Requests.IRequestProvider;

	using PlatformProxy = Platform.Interfaces.PlatformProxy;

	using IServiceConnectionView = Interfaces.IServiceConnectionView;

	using IServiceManager = ServiceManagement.IServiceManager;

	using IPlatformController = Platform.Interfaces.IPlatformController;

	using IRoutingDomainManager = RoutingDomainManagement.IRoutingDomainManager;

	using IBundler = Bundling.IBundler;

	using DataSetRegistry = SubscriptionManagement.Implementation.DataSetRegistry;

	using IEndpointSelector = Routing.IEndpointSelector;

	using IAsyncSequentialDispatcher = Infrastructure.Threading.IAsyncSequentialDispatcher;

	/// <summary>
	/// Takes the session id and a static connection count as plain ints, along with proxy, service,
	/// routing, bundling, data-set and availability collaborators and a sequential dispatcher. Any
	/// method with this exact parameter list can be supplied.
	/// </summary>
	internal delegate IClusterServiceHandler CreateClusterServiceHandler(SchemaImpl adminSchema, 
		IRequestProvider requestProvider, PlatformProxy platformProxy, IServiceConnectionView serviceConnectionView, IServiceManager serviceManager, IPlatformController platformController, 
		int sessionId, int staticConnectionCount, IRoutingDomainManager routingDomainManager, IBundler bundler, IEndpointSelector endpointSelector, DataSetRegistry dataSetRegistry, IServiceAvailabilityMap serviceAvailabilityMap, 
		IAsyncSequentialDispatcher asyncSequentialDispatcher);
}
