/*
 * Pins each service code to the first connection the availability map offers for the identity
 * given on the first Select, then returns that same connection afterwards. Refresh drops the pin
 * only when the map reports the service down on that connection. A connection-down event drops
 * every pin on that connection, and connection-up events change nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Requests
{
  internal class StickyConnectionSelector : IConnectionSelector
  {
    private readonly IServiceAvailabilityMap serviceAvailabilityMap;
    private readonly Dictionary<uint, ConnectionContext> connectionByServiceCode = new Dictionary<uint, ConnectionContext>();

    public StickyConnectionSelector(IServiceAvailabilityMap serviceAvailabilityMap)
    {
      Precondition.ParameterNotNull(serviceAvailabilityMap, "serviceAvailabilityMap");
      this.serviceAvailabilityMap = serviceAvailabilityMap;
    }

    public ConnectionContext Select(uint serviceCode, AbstractIdentity identity)
    {
      ConnectionContext connection;
      // A cached pin is returned without checking the identity passed on this call.
      if (this.connectionByServiceCode.TryGetValue(serviceCode, out connection))
        return connection;
      var connections = this.serviceAvailabilityMap.GetAvailableConnectionsForService(serviceCode, identity);
      // Nothing is cached when no connection is available, so the next call asks the map again.
      if (connections.Count == 0)
        return ConnectionContext.NullConnection;

      connection = connections[0];
      this.connectionByServiceCode.Add(serviceCode, connection);
      return connection;
    }

    public void Refresh(uint serviceCode)
    {
      ConnectionContext connectionContext;
      if (!this.connectionByServiceCode.TryGetValue(serviceCode, out connectionContext))
        return;
      if (this.serviceAvailabilityMap.IsServiceDownOnConnection(connectionContext, serviceCode))
        this.connectionByServiceCode.Remove(serviceCode);
    }

    public void RefreshOnConnectionUp(ConnectionContext ctx)
    {
    }

    public void RefreshOnConnectionDown(ConnectionContext ctx)
    {
      Precondition.ParameterNotNull(ctx, nameof(ctx));
      // The matching keys are copied to a list first, because removing entries from a dictionary
      // while enumerating it throws.
      using (var keyValuePair = this.connectionByServiceCode.Where(entry => ctx.Equals(entry.Value)).ToList().GetEnumerator())
      {
        while (keyValuePair.MoveNext())
        {
          var current = keyValuePair.Current;
          this.connectionByServiceCode.Remove(current.Key);
        }
      }
    }
  }
}
