/*
 * Operation kinds: failover, reroute, two reresolve variants and resubscribe, plus None.
 */
namespace Talrotrolp.Bravelor.Internal
{
    internal enum OperationType
    {
        None,
        Failover,
        Reroute,
        Reresolve,
        ReresolveWithUts,
        Resubscribe
    }
}
