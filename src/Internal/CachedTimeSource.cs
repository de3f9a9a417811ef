/*
 * Serves the current UTC time from a cached value that a thread-pool timer refreshes every 200 ms,
 * so a read costs a lock but no clock call, and the value can lag real time by up to about one
 * period. The timer callback and both readers share d_currentTime under the same lock.
 */
using System;
using System.Threading;
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Time source that has caching capability.
    /// Current time is cached and updated after each 200 ms.
    /// </summary>
    internal class CachedTimeSource : ITimeSource, IDisposable
    {
        private const int k_defaultGranularityForTimerUpdate = 200;

        private static readonly long k_unixEpochTicks =
            new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;

        private DateTime d_currentTime;
        private Timer d_timer;
        private readonly object mutex = new object();

        public CachedTimeSource()
        {
            // Seeds the cache so that reads made before the first timer callback still return a
            // real time.
            d_currentTime = DateTime.UtcNow;
            d_timer = new Timer(invokeCB, null, 0, k_defaultGranularityForTimerUpdate);
        }

        public void Dispose()
        {
            // Stops further refreshes, and reads made afterwards keep returning the last cached
            // time.
            d_timer.Dispose();
        }

        private void invokeCB(object state)
        {
            lock (mutex)
            {
                d_currentTime = DateTime.UtcNow;
            }
        }

        /// <inheritdoc/>
        public long currentTimeMillis()
        {
            lock (mutex)
            {
                // Takes the ticks since the Unix epoch and divides by 10,000 ticks per
                // millisecond. For example, 15,005,000 ticks after the epoch gives 1500 ms, and
                // the remainder is dropped.
                return (d_currentTime.Ticks - k_unixEpochTicks) / TimeSpan.TicksPerMillisecond;
            }
        }

        /// <inheritdoc/>
        public DateTime getDateTime()
        {
            lock (mutex)
            {
                return d_currentTime;
            }
        }
    }
}
