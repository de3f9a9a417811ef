/*
 * Holds one int shared between threads. Plain reads and writes go through volatile access, and
 * each read-modify-write is a single Interlocked call, so concurrent updates are not lost.
 */
using System;
using System.Threading;

namespace Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic
{
    [Serializable]
    internal class JaltetraAtomicInteger
    {
        private int d_value;
        public JaltetraAtomicInteger(int initialValue)
        {
            d_value = initialValue;
        }
        /// <summary>
        /// Leaves the value at 0.
        /// </summary>
        public JaltetraAtomicInteger()
        {
        }
        public int get()
        {
            return Thread.VolatileRead(ref d_value);
        }
        public void set(int newValue)
        {
            Thread.VolatileWrite(ref d_value, newValue);
        }
        public int getAndSet(int newValue)
        {
            return Interlocked.Exchange(ref d_value, newValue);
        }
        public bool compareAndSet(int expect, int update)
        {
            // CompareExchange returns the value held before the call; that value equals expect
            // only when the swap took place.
            int oldValue = Interlocked.CompareExchange(ref d_value, update, expect);
            return oldValue == expect;
        }
        public bool weakCompareAndSet(int expect, int update)
        {
            // Behaves exactly like compareAndSet.
            return compareAndSet(expect, update);
        }
        public int getAndAdd(int delta)
        {
            // Interlocked.Add returns the new value, so subtracting delta gives the old one: a
            // value of 5 with delta 3 becomes 8, and 5 is returned.
            return Interlocked.Add(ref d_value, delta) - delta;
        }
        public int incrementAndGet()
        {
            return Interlocked.Increment(ref d_value);
        }
        public int decrementAndGet()
        {
            return Interlocked.Decrement(ref d_value);
        }
        public int addAndGet(int delta)
        {
            return Interlocked.Add(ref d_value, delta);
        }
        public override String ToString()
        {
            return Convert.ToString(get());
        }
    }
}
