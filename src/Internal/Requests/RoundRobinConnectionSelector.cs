/*
 * Picks a connection for a service code by rotating through the endpoints of each routing domain,
 * in the order the availability map returns the domains. The domains for each service are built on
 * the first Select and kept in a dictionary. Refresh drops one service's entry, and any connection
 * going up or down drops all of them, so the next Select rebuilds from the map. Each domain
 * shuffles its endpoints once when it is built, then moves a cursor and skips endpoints the
 * identity isn't authorized on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Requests
{
  internal class RoundRobinConnectionSelector : IConnectionSelector
  {
    private readonly IServiceAvailabilityMap serviceAvailabilityMap;
    private readonly Dictionary<uint, List<RoundRobinDomain>> domainsByService = new Dictionary<uint, List<RoundRobinDomain>>();

    public RoundRobinConnectionSelector(IServiceAvailabilityMap serviceAvailabilityMap)
    {
      Precondition.ParameterNotNull(serviceAvailabilityMap, "serviceAvailabilityMap");
      this.serviceAvailabilityMap = serviceAvailabilityMap;
    }

    public ConnectionContext Select(uint serviceCode, AbstractIdentity identity)
    {
      var orAdd = this.GetOrUpdateDomains(serviceCode);
      // This is null when the map returned no domains; nothing is cached then, so the map is asked
      // again on the next call.
      if (orAdd == null)
        return ConnectionContext.NullConnection;
      // Earlier domains win; a later domain is tried only if every endpoint of the earlier ones
      // rejected the identity.
      foreach (RoundRobinDomain roundRobinDomain in orAdd)
      {
        ConnectionContext connectionContext = roundRobinDomain.NextEndpoint(identity);
        if (!connectionContext.Equals(ConnectionContext.NullConnection))
          return connectionContext;
      }
      return ConnectionContext.NullConnection;
    }

    public void Refresh(uint serviceCode)
    {
      this.domainsByService.Remove(serviceCode);
    }

    public void RefreshOnConnectionUp(ConnectionContext ctx)
    {
      this.domainsByService.Clear();
    }

    public void RefreshOnConnectionDown(ConnectionContext ctx)
    {
      this.domainsByService.Clear();
    }

    private List<RoundRobinDomain> GetOrUpdateDomains(uint serviceCode)
    {
      List<RoundRobinDomain> roundRobinDomainList;
      if (!this.domainsByService.TryGetValue(serviceCode, out roundRobinDomainList))
      {
        bool usingOnlyAvailableRoutes;
        var routingDomains = this.serviceAvailabilityMap.GetPrioritizedRoutingDomains(serviceCode, null, out usingOnlyAvailableRoutes);
        if (routingDomains.Count > 0)
        {
          roundRobinDomainList = new List<RoundRobinDomain>(routingDomains.Count);
          roundRobinDomainList.AddRange(routingDomains.Select(domain => new RoundRobinDomain(domain.Members)));
          this.domainsByService.Add(serviceCode, roundRobinDomainList);
        }
      }
      return roundRobinDomainList;
    }

    private class RoundRobinDomain
    {
      private readonly DomainEndpoint[] endpoints;
      private int index;

      public RoundRobinDomain(IEnumerable<DomainEndpoint> domains)
      {
        var list = new List<DomainEndpoint>(domains);
        int length = list.Count;
        this.endpoints = new DomainEndpoint[length];
        var random = new Random();
        // Random pick-and-remove shuffle: for endpoints A, B and C, draws from 3, then 2, then 1
        // remaining items give a random order with each endpoint placed once.
        for (int index = 0; index < length; ++index)
        {
          int nextIndex = random.Next(0, list.Count);
          this.endpoints[index] = list[nextIndex];
          list.RemoveAt(nextIndex);
        }
      }

      public ConnectionContext NextEndpoint(AbstractIdentity identity)
      {
        // Tries at most one full lap, and an empty domain skips the loop entirely. The cursor
        // keeps its position, so the next call starts after the endpoint returned.
        for (int index = this.endpoints.Length; index > 0; --index)
        {
          var connection = this.endpoints[this.GetIndex()].ConnectionContext;
          if (AbstractIdentity.IsAuthorizedOnConnection(identity, connection))
            return connection;
        }
        return ConnectionContext.NullConnection;
      }

      private int GetIndex()
      {
        // The cursor advances before it is read: with three endpoints and index starting at 0,
        // successive calls give 1, 2, 0.
        this.index = (this.index + 1) % this.endpoints.Length;
        return this.index;
      }
    }
  }
}
