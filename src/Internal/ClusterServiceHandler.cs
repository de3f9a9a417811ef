using Talrotrolp.Bravelor.Internal.Bundling;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.RoutingDomainManagement;
using Talrotrolp.Bravelor.Internal.ServiceManagement;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation;

using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// The session's handler for the cluster service (//jaltetra/apiclstr). It is told of every
    /// connection and route change and sees every subscription message. The cluster-info
    /// subscription needs that service's schema, which this library does not carry, so the
    /// handler makes no subscription: the messages it sees are never its own and the configured
    /// endpoints stay as they are. A connection that advertises cluster info is logged, since its
    /// session start waits for cluster info that does not come. Each connection that comes up is
    /// a routing domain of its own, at the priority of its platform, so requests can be routed.
    /// </summary>
    internal class ClusterServiceHandler : IClusterServiceHandler
    {
        private const string ClusterInfoSupportedFeature = "CLUSTER_INFO_SUPPORTED";

        private readonly PlatformProxy platformProxy;
        private readonly IRoutingDomainManager routingDomainManager;
        private readonly Logger logger;
        private volatile bool isStopped;

        public ClusterServiceHandler(SchemaImpl adminSchema,
                                     IRequestProvider requestProvider,
                                     PlatformProxy platformProxy,
                                     IServiceConnectionView serviceConnectionView,
                                     IServiceManager serviceManager,
                                     IPlatformController platformController,
                                     LoggerCreator loggerCreator,
                                     int staticConnectionCount,
                                     IRoutingDomainManager routingDomainManager,
                                     IBundler bundler,
                                     IEndpointSelector endpointSelector,
                                     DataSetRegistry dataSetRegistry,
                                     IServiceAvailabilityMap serviceAvailabilityMap,
                                     IAsyncSequentialDispatcher asyncSequentialDispatcher)
        {
            this.platformProxy = platformProxy;
            this.routingDomainManager = routingDomainManager;
            this.logger = loggerCreator.Create(nameof(ClusterServiceHandler));
        }

        public void ProcessSubscriptionDataMessage(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx)
        {
            // No cluster-info subscription exists, so no data is for this handler.
        }

        public void HandleSubscriptionLost(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx)
        {
            // No cluster-info subscription exists, so none can be lost.
        }

        public void ProcessUpdateStream(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx)
        {
            // No cluster-info subscription exists, so no stream of it is updated.
        }

        public void OnConnectionDown(ConnectionContext ctx)
        {
            logger.Verbose("Connection down: {0}", ctx);
            routingDomainManager.ConnectionDown(platformProxy.GetConnectionPopId(ctx));
        }

        public void OnConnectionUp(ConnectionContext ctx)
        {
            if (isStopped)
            {
                return;
            }
            routingDomainManager.ConnectionUp(new DomainEndpoint(platformProxy.GetConnectionPopId(ctx), ctx), ctx.PlatformId.Id, out _);
            var sessionInfo = platformProxy.GetConnectionSessionInfo(ctx);
            if (sessionInfo?.getFeatures(ClusterInfoSupportedFeature) != null)
            {
                logger.Warning("Connection {0} advertises cluster info, which this library does not subscribe to; its endpoints stay as configured.", ctx);
            }
        }

        public void Stop()
        {
            isStopped = true;
        }

        public void RouteDown(ConnectionContext ctx, uint serviceCode)
        {
            logger.Verbose("Route down on {0} for service code {1}", ctx, serviceCode);
        }

        public void RouteUp(ConnectionContext ctx, uint serviceCode)
        {
            logger.Verbose("Route up on {0} for service code {1}", ctx, serviceCode);
        }
    }
}
