namespace Talrotrolp.Bravelor.Internal
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Infrastructure.Collections;
    using Infrastructure.ExtensionMethods;
    using Authorization;
    using Logging;

    using static Infrastructure.ExtensionMethods.DictionaryExtensions;

    /// <summary>
    /// Records, for each connection, the service codes whose route is down. A connection with no
    /// entry has every service available. All access to the dictionary happens under one lock.
    /// </summary>
    internal class ServiceAvailabilityMap : IServiceAvailabilityMap
    {
        private readonly IAuthorizationLayer authLayer;
        private readonly Dictionary<ConnectionContext, HashSet<uint>> routeDownDictionary
            = new Dictionary<ConnectionContext, HashSet<uint>>();
        private readonly object key = new object();
        private readonly Logger logger;

        public ServiceAvailabilityMap(
            IAuthorizationLayer authLayer,
            LoggerCreator loggerCreator)
        {
            this.authLayer = authLayer;
            this.logger = loggerCreator.Create(nameof(ServiceAvailabilityMap));
        }

        public void ConnectionDown(ConnectionContext connectionContext)
        {
            lock (key)
            {
                logger.Info("Removing service unavailability data for disconnected '{0}'.", connectionContext);
                // Forgetting a disconnected connection means that if the same context comes back,
                // all its services count as up again.
                routeDownDictionary.Remove(connectionContext);
            }
        }

        public void RouteUp(ConnectionContext connectionContext, uint serviceCode)
        {
            lock (key)
            {
                logger.Debug("Route up for service '{0}' on connection '{1}'.", serviceCode, connectionContext);
                // Removes the code from the connection's down set. The true argument is passed to
                // RemoveFromSet.
                routeDownDictionary.RemoveFromSet(connectionContext, serviceCode, true);
            }
        }

        public void RouteDown(ConnectionContext connectionContext, uint serviceCode)
        {
            lock (key)
            {
                logger.Debug("Route down for service '{0}' on connection '{1}'.", serviceCode, connectionContext);
                routeDownDictionary.AddToSet(connectionContext, serviceCode);
            }
        }

        public IReadOnlySetList<ConnectionContext> GetAvailableConnectionsForServices(
            Infrastructure.Collections.IReadOnlySet<uint> serviceCodes,
            AbstractIdentity identity = null)
        {
            IReadOnlyList<Domain> unmodifiableRouteDomains;
            bool _; // Ignored by this method
            // The routing domains are fetched before taking the lock, so the authorization layer
            // is never called while this lock is held.
            unmodifiableRouteDomains = authLayer.GetPrioritizedRoutingDomains(identity, out _);

            lock (key)
            {
                // Only take the up routes
                return unmodifiableRouteDomains.SelectMany(x => x.Members)
                                               .Where(x => !IsRouteDown(serviceCodes, x.ConnectionContext))
                                               .Select(x => x.ConnectionContext)
                                               .ToSetList();
            }
        }

        /// <summary>
        /// Gets the available connections that provide services for <paramref name="serviceCode"/>.
        /// </summary>
        /// <param name="serviceCode">
        /// Service identifier.
        /// </param>
        /// <param name="identity">
        /// The identity (optional)
        /// <para>
        /// Warning: if you do not pass an identity, you will match all entitlements and managed service access
        /// to all services is <b>not</b> guaranteed.
        /// </para></param>
        /// <returns>
        /// A <see cref="IReadOnlySetList{ConnectionContext}"/> containing the connections that are available to
        /// provide service <paramref name="serviceCode"/>.
        /// </returns>
        public IReadOnlySetList<ConnectionContext> GetAvailableConnectionsForService(
            uint serviceCode,
            AbstractIdentity identity = null)
        {
            HashSetList<uint> tmpHashSet = new HashSetList<uint> { serviceCode };
            return GetAvailableConnectionsForServices(tmpHashSet, identity);
        }

        /// <summary>
        /// Gets the prioritized routing domains for the given <paramref name="serviceCode"/> and
        /// <paramref name="identity"/>. If some (but not all) of the connections are marked as inactive,
        /// the function will provide routing groups that exclude connections that have service
        /// unavailability.
        /// </summary>
        /// <param name="serviceCode">
        /// Service identifier.
        /// </param>
        /// <param name="identity">
        /// The identity to use for entitlement checks (optional).
        /// <para>
        /// Warning: if you do not pass an identity, you will match all entitlements and managed service access
        /// to all services is <b>not</b> guaranteed.
        /// </para></param>
        /// <param name="hope">
        /// A value indicating whether there is the chance that routing may succeed to any connection that
        /// is unavailable. If this is <c>false</c>, we know for sure that no route can possibly be
        /// successful at this moment. This will be <c>true</c> if there are unavailable connections that
        /// are candidates for routing or if user entitlements are still in progress.
        /// </param>
        /// <returns>
        /// A <see cref="IReadOnlyList{Domain}"/> representing the ordered routing groups where
        /// unavailable connections (relative to <paramref name="serviceCode"/>) have been removed.
        /// </returns>
        public IReadOnlyList<Domain> GetPrioritizedRoutingDomains(
            uint serviceCode,
            AbstractIdentity identity,
            out bool hope)
        {
            IReadOnlyList<Domain> unmodifiableRouteDomains;
            bool anyHope;
            unmodifiableRouteDomains = this.authLayer.GetPrioritizedRoutingDomains(identity, out anyHope);

            List<Domain> result = new List<Domain>();
            bool anyDown = false;

            lock (key)
            {
                foreach (Domain routingGroup in unmodifiableRouteDomains)
                {
                    HashSetList<DomainEndpoint> filteredEndpoints = new HashSetList<DomainEndpoint>();
                    bool bypassed = false;
                    foreach (DomainEndpoint endpoint in routingGroup.Members)
                    {
                        if (!IsRouteDown(serviceCode, endpoint.ConnectionContext))
                        {
                            filteredEndpoints.Add(endpoint);
                        }
                        else
                        {
                            bypassed = true;
                            anyDown = true;
                        }
                    }

                    if (filteredEndpoints.Count != 0)
                    {
                        // A group whose members are all down is dropped completely, so the result
                        // can have fewer groups than the authorization layer returned.
                        result.Add(new Domain(routingGroup.Name, filteredEndpoints, routingGroup.Routable));
                    }

                    if (bypassed)
                    {
                        this.logger.Verbose("Unavailable members removed from routing domain");
                    }
                }
            }

            // The hope flag is true when some candidate was left out because its route is down, or
            // when the authorization layer reported hope of its own.
            hope = anyDown | anyHope;
            // The caller gets a new list that this map does not change after it is returned.
            return new List<Domain>(result);
        }

        public bool IsServiceDownOnConnection(ConnectionContext connection, uint svcCode)
        {
            bool serviceStatus;
            lock (key)
            {
                serviceStatus = IsRouteDown(svcCode, connection);
            }

            return serviceStatus;
        }

        private bool IsRouteDown(uint serviceCode, ConnectionContext ctx)
        {
            return
                routeDownDictionary.TryGetValue(ctx, out HashSet<uint> downRoutes)
                        && downRoutes.Contains(serviceCode);
        }

        private bool IsRouteDown(Infrastructure.Collections.IReadOnlySet<uint> serviceCodes, ConnectionContext ctx)
        {
            // This is true when the set of down codes for the connection shares at least one code
            // with the request. An empty request therefore never counts as down.
            return routeDownDictionary.ContainsKey(ctx) && serviceCodes.Overlaps(routeDownDictionary[ctx]);
        }
    }
}
