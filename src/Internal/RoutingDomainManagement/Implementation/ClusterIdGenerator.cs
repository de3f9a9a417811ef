/*
 * Hands out cluster ids from one process-wide counter, incremented atomically so concurrent
 * callers get distinct values.
 */
using System.Threading;

namespace Talrotrolp.Bravelor.Internal.RoutingDomainManagement.Implementation {
    internal static class ClusterIdGenerator {
        private static long clusterId = 0;

        public static long GetNext() {
            // Because the counter starts at 0, the first call returns 1.
            return Interlocked.Increment(ref clusterId);
        }
    }
}
