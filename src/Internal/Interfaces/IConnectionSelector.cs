using Talrotrolp.Bravelor.Internal.Authorization;

namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  /// <summary>
  /// Picks a ConnectionContext for a service code and identity, and refreshes per service code or
  /// when a given connection goes up or down.
  /// </summary>
  internal interface IConnectionSelector
  {
    ConnectionContext Select(uint serviceCode, AbstractIdentity identity);

    void Refresh(uint serviceCode);
    void RefreshOnConnectionUp(ConnectionContext ctx);
    void RefreshOnConnectionDown(ConnectionContext ctx);
  }
}
