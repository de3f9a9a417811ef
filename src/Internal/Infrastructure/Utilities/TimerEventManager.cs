/*
 * Wraps one System.Threading.Timer behind ITimerEventManager. Each constructor creates the timer
 * with the given arguments, and each Change and Dispose call forwards to it unchanged, so all
 * timing behaviour is that of Timer itself.
 */
using System;
using System.Threading;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities {
    internal class TimerEventManager : ITimerEventManager {
        /// <summary>
        /// Assigned only in the constructors and never replaced, so every member acts on the same
        /// timer instance.
        /// </summary>
        private Timer d_timer;

        /// <summary>
        /// With only a callback, Timer is created with no due time and does not fire until one of
        /// the Change overloads schedules it.
        /// </summary>
        public TimerEventManager(TimerCallback callback) {
            d_timer = new Timer(callback);
        }
        
        public TimerEventManager(TimerCallback callback, Object state, 
                                 Int32 dueTime, Int32 period) {
            d_timer = new Timer(callback, state, dueTime, period);
        }

        public TimerEventManager(TimerCallback callback, Object state, 
                                 Int64 dueTime, Int64 period) {
            d_timer = new Timer(callback, state, dueTime, period);
        }

        public TimerEventManager(TimerCallback callback, Object state, 
                                 TimeSpan dueTime, TimeSpan period) {
            d_timer = new Timer(callback, state, dueTime, period);
        }

        public TimerEventManager(TimerCallback callback, Object state, 
                                 UInt32 dueTime, UInt32 period){
            d_timer = new Timer(callback, state, dueTime, period);
        }

        /// <summary>
        /// Returns Timer.Change's result. The overloads differ only in the type used for the due
        /// time and period.
        /// </summary>
        public bool Change(Int32 dueTime, Int32 period) {
            return d_timer.Change(dueTime, period);
        }

        public bool Change(Int64 dueTime, Int64 period) {
            return d_timer.Change(dueTime, period);
        }

        public bool Change(TimeSpan dueTime, TimeSpan period) {
            return d_timer.Change(dueTime, period);
        }

        public bool Change(UInt32 dueTime, UInt32 period) {
            return d_timer.Change(dueTime, period);
        }

        public void Dispose() {
            d_timer.Dispose();
        }

        /// <summary>
        /// Forwards to Timer.Dispose(WaitHandle), which signals notifyObject once the timer has
        /// been disposed.
        /// </summary>
        public Boolean Dispose(WaitHandle notifyObject) {
            return d_timer.Dispose(notifyObject);
        }
    }
}
