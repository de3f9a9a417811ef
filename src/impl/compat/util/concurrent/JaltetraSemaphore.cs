/*
 * Counting semaphore built on Monitor. semPost raises the count and wakes one waiter. The wait
 * methods take one unit: blocking indefinitely, waiting up to a timeout, or not waiting at all.
 */
using System;

namespace Talrotrolp.Bravelor.impl.compat.util.concurrent {
    internal class JaltetraSemaphore {
        public JaltetraSemaphore()
            : this(0) {
        }

        public JaltetraSemaphore(int initialValue) {
            d_value = initialValue;
        }

        public void semWait() {
            lock (this) {
                // The loop rechecks the count after every wake-up, because another thread may have
                // taken the unit first.
                while (!(d_value > 0))
                    System.Threading.Monitor.Wait(this);
                --d_value;
            }
        }

        public bool semWait(long timeoutMillis) {
            lock (this) {
                if (d_value > 0) {
                    --d_value;
                    return true;
                }
                if (timeoutMillis <= 0) {
                    return false;
                }
                // Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds, and the
                // fixed offset cancels when two readings are subtracted. With a 100 ms timeout and
                // a wake-up 30 ms in while the count is still 0, the next wait lasts 70 ms.
                long now = (DateTime.Now.Ticks - 621355968000000000L) / 10000;

                long remainingTimeout = timeoutMillis;
                do {
                    System.Threading.Monitor.Wait(this, TimeSpan.FromMilliseconds(remainingTimeout));
                    if (d_value > 0) {
                        --d_value;
                        return true;
                    }
                    remainingTimeout = timeoutMillis -
                        ((DateTime.Now.Ticks - 621355968000000000L) / 10000 - now);
                } while (remainingTimeout > 0);
            }

            return false;
        }

        public bool semTryWait() {
            lock (this) {
                if (d_value > 0) {
                    --d_value;
                    return true;
                }
            }
            return false;
        }

        public void semPost() {
            lock (this) {
                ++d_value;
                System.Threading.Monitor.Pulse(this);
            }
        }

        public int value_Renamed() {
            return d_value;
        }

        private int d_value;
    }
}
