/*
 * Enumerates five kinds of subscription operation, from the initial subscribe to failover.
 */
namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal enum OpType
    {
        Subscribe,
        Resubscribe,
        Reroute,
        Failover,
        Reresolve
    }
}
