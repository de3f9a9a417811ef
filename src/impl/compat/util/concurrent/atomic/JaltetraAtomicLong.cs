/*
 * Wraps a long for lock-free sharing between threads, with Java-style atomic operations built on
 * Thread.VolatileRead, VolatileWrite and Interlocked.
 */
using System;
using System.Threading;

namespace Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic {
    [Serializable]
    internal class JaltetraAtomicLong {
        public JaltetraAtomicLong(long initialValue) {
            d_value = initialValue;
        }
        public JaltetraAtomicLong() {}

        public long get() {
            return Thread.VolatileRead(ref d_value);
        }
        public void set(long newValue) {
            Thread.VolatileWrite(ref d_value, newValue);
        }
        public long getAndSet(long newValue) {
            return Interlocked.Exchange(ref d_value, newValue);
        }
        public bool compareAndSet(long expect, long update) {
            // CompareExchange returns the value it found, so equality with expect means the swap
            // took place.
            long value = Interlocked.CompareExchange(ref d_value, update, expect);
            return value == expect;
        }
        public bool weakCompareAndSet(long expect, long update) {
            // Same strong compare-and-set as above; it never fails spuriously.
            return compareAndSet(expect,update);
        }
        public long getAndAdd(long delta) {
            // Interlocked.Add returns the new value, so subtracting delta gives the old one: 5
            // plus 3 returns 8, and 8 minus 3 gives 5. Overflow wraps.
            return Interlocked.Add(ref d_value, delta)-delta;
        }
        public long incrementAndGet() {
            return Interlocked.Increment(ref d_value);
        }
        public long decrementAndGet() {
            return Interlocked.Decrement(ref d_value);
        }
        public long addAndGet(long delta) {
            return Interlocked.Add(ref d_value, delta);
        }
        public override String ToString() {
            return Convert.ToString(get());
        }
        private long d_value;
    }
}
