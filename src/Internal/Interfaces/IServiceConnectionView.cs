using System.Collections.Generic;


using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal interface IServiceConnectionView
  {
    /// <summary>
    /// Records which connection carries the given service.
    /// </summary>
    void UpdateSubConnection(ConnectionContext ctx, ServiceImpl service);
    ConnectionContext GetSubConnection(ServiceImpl service);
    /// <summary>
    /// Lists every service mapped to one connection, for example to move them when it drops.
    /// </summary>
    List<ServiceImpl> GetAllSubServiceCodes(ConnectionContext ctx);
    /// <summary>
    /// The same view for request service codes, kept by the request probe.
    /// </summary>
    void UpdateConnection(ConnectionContext ctx, uint serviceCode);
    ConnectionContext GetConnection(uint serviceCode);
    List<uint> GetAllServiceCodes(ConnectionContext ctx);
  }
}
