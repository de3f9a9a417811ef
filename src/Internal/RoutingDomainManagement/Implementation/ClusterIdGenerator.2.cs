/*
 * Hands out distinct, increasing ids across threads through Interlocked.Increment; the first call
 * returns 1.
 */
using System.Threading;

namespace Talrotrolp.Bravelor.Internal.RoutingDomainManagement.Implementation
{
    internal static class ClusterIdGenerator
    {
        private static long clusterId;

        public static long GetNext()
        {
            return Interlocked.Increment(ref clusterId);
        }
    }
}
