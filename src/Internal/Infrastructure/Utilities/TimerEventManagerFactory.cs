/*
 * Creates ITimerEventManager instances by forwarding each overload's arguments unchanged to the
 * matching TimerEventManager constructor, so callers depend on the factory interface rather than
 * on the concrete timer. The overloads take callback, state, dueTime and period, with the times
 * given as Int32, Int64, TimeSpan or UInt32.
 */
using System;
using System.Threading;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    internal class TimerEventManagerFactory : ITimerEventManagerFactory
    {
        /// <summary>
        /// Callback-only form; any state, due time or period used is decided by that
        /// TimerEventManager constructor.
        /// </summary>
        public ITimerEventManager TimerEventManager(TimerCallback callback)
        {
            return new TimerEventManager(callback);
        }

        public ITimerEventManager TimerEventManager(TimerCallback callback, Object state, Int32 dueTime, Int32 period)
        {
            return new TimerEventManager(callback, state, dueTime, period);
        }

        public ITimerEventManager TimerEventManager(TimerCallback callback, Object state, Int64 dueTime, Int64 period)
        {
            return new TimerEventManager(callback, state, dueTime, period);
        }

        public ITimerEventManager TimerEventManager(TimerCallback callback, Object state, TimeSpan dueTime, TimeSpan period)
        {
            return new TimerEventManager(callback, state, dueTime, period);
        }

        public ITimerEventManager TimerEventManager(TimerCallback callback, Object state, UInt32 dueTime, UInt32 period)
        {
            return new TimerEventManager(callback, state, dueTime, period);
        }
    }
}
