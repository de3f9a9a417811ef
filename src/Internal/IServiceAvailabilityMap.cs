/*
 * Tracks which connections can carry each service code. RouteUp and RouteDown change one service
 * on one connection, while ConnectionDown covers a whole connection. Queries return the available
 * connections for one code or a set of codes, optionally narrowed by identity, or the routing
 * domains in priority order. They can also report whether a service is down on a given connection.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface IServiceAvailabilityMap
    {
        void ConnectionDown(ConnectionContext connectionContext);
        void RouteUp(ConnectionContext connectionContext, uint serviceCode);
        void RouteDown(ConnectionContext connectionContext, uint serviceCode);

        IReadOnlySetList<ConnectionContext> GetAvailableConnectionsForServices(
            Infrastructure.Collections.IReadOnlySet<uint> serviceCodes,
            AbstractIdentity identity = null);

        IReadOnlySetList<ConnectionContext> GetAvailableConnectionsForService(
            uint serviceCode,
            AbstractIdentity identity = null);

        IReadOnlyList<Domain> GetPrioritizedRoutingDomains(uint serviceCode, AbstractIdentity identity, out bool hope);

        bool IsServiceDownOnConnection(ConnectionContext connection, uint svcCode);
    }
}
