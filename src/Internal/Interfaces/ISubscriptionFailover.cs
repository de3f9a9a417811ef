/*
 * Failover checks by service code, for pending items, and removal of a connection.
 */
namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal interface ISubscriptionFailover
  {
    void Check(uint svcCode);
    void CheckPending(uint svcCode);
    void CheckAllPending();
    void RemoveConnection(ConnectionContext ctx);
  }
}
