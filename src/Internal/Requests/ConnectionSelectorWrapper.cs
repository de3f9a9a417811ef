using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.ServiceManagement;

namespace Talrotrolp.Bravelor.Internal.Requests
{
    /// <summary>
    /// Wrapper class to select a connection for a given serviceCode.
    /// Initially, it selects a connection using a Round Robin selection algorithm
    /// and when it finds that service is a PublisherType.RequestResponseContributor
    /// type, it uses a Sticky selector.
    /// </summary>
    internal class ConnectionSelectorWrapper : IConnectionSelector
    {
        /// <summary>
        /// A Round Robin connection selector.
        /// </summary>
        private readonly RoundRobinConnectionSelector roundRobin;

        /// <summary>
        /// A Sticky connection selector.
        /// </summary>
        private readonly StickyConnectionSelector sticky;

        /// <summary>
        /// Manage the data and the logic related to access services.
        /// </summary>
        private IServiceManager serviceManager;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceAvailabilityMap"></param>
        public ConnectionSelectorWrapper(IServiceAvailabilityMap serviceAvailabilityMap)
        {
            roundRobin = new RoundRobinConnectionSelector(serviceAvailabilityMap);
            sticky = new StickyConnectionSelector(serviceAvailabilityMap);
        }

        /// <summary>
        /// Sets the service manager.
        /// </summary>
        /// <param name="serviceMgr"></param>
        public void SetServiceManager(IServiceManager serviceMgr)
        {
            // SetServiceManager must be called before Select, which dereferences the manager
            // without a check.
            Precondition.ParameterNotNull(serviceMgr, nameof(serviceMgr));

            serviceManager = serviceMgr;
        }

        /// <summary>
        /// Select the connection associated with a service code.
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="identity"></param>
        /// <returns></returns>
        public ConnectionContext Select(uint serviceCode, AbstractIdentity identity)
        {
            ServiceImpl service = serviceManager.GetService(serviceCode);

            // An unknown service code falls back to round robin.
            if (service == null || service.PublisherType != PublisherType.RequestResponseContributor)
            {
                return roundRobin.Select(serviceCode, identity);
            }
            return sticky.Select(serviceCode, identity);
        }

        /// <summary>
        /// Refreshes the associated selector.
        /// </summary>
        /// <param name="serviceCode"></param>
        public void Refresh(uint serviceCode)
        {
            // Both selectors are refreshed because either may serve this code next, depending on
            // the service type at the time of selection.
            roundRobin.Refresh(serviceCode);
            sticky.Refresh(serviceCode);
        }

        /// <summary>
        /// Refresh selectors when a new connection if established.
        /// </summary>
        /// <param name="ctx"></param>
        public void RefreshOnConnectionUp(ConnectionContext ctx)
        {
            roundRobin.RefreshOnConnectionUp(ctx);
            sticky.RefreshOnConnectionUp(ctx);
        }

        /// <summary>
        /// Refreshes the selectors when a connection is dropped.
        /// </summary>
        /// <param name="ctx"></param>
        public void RefreshOnConnectionDown(ConnectionContext ctx)
        {
            roundRobin.RefreshOnConnectionDown(ctx);
            sticky.RefreshOnConnectionDown(ctx);
        }
    }
}
