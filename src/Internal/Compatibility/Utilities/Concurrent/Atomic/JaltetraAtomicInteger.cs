using System;
using System.Globalization;
using System.Threading;

namespace Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic
{
    /// <summary>
    /// An <see cref="int"/> value that may be updated atomically.
    /// </summary>
    [Serializable]
    internal class JaltetraAtomicInteger
    {
        private int d_value;

        public JaltetraAtomicInteger()
        {
            d_value = 0;
        }

        public JaltetraAtomicInteger(int initialValue)
        {
            d_value = initialValue;
        }

        /// <summary>
        /// The unsigned value is reinterpreted, so values above int.MaxValue become negative; for
        /// example, 4294967295u is stored as -1.
        /// </summary>
        public JaltetraAtomicInteger(uint initialValue)
        {
            d_value = (int)initialValue;
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <returns>The current value.</returns>
        public int get()
        {
            // A volatile read, so this thread sees the latest value written by set or an
            // Interlocked update on other threads.
            return Thread.VolatileRead(ref d_value);
        }

        /// <summary>
        /// Sets the current value.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void set(int newValue)
        {
            Thread.VolatileWrite(ref d_value, newValue);
        }

        /// <summary>
        /// Atomically sets the value to <paramref name="newValue"/> and returns the old value.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <returns>The previous value.</returns>
        public int getAndSet(int newValue)
        {
            return Interlocked.Exchange(ref d_value, newValue);
        }

        /// <summary>
        /// Atomically sets the value to <paramref name="update"/> if the current value
        /// <c>==</c> the <paramref name="expect"/> value.
        /// </summary>
        /// <param name="expect">The expected value</param>
        /// <param name="update">The new value</param>
        /// <returns><c>true</c> if successful. False return indicates that the actual value was not equal to the expected value.</returns>
        public bool compareAndSet(int expect, int update)
        {
            int orig = Interlocked.CompareExchange(ref d_value, update, expect);
            // CompareExchange returns the value before the attempt, so equality with expect means
            // the swap happened.
            return orig == expect;
        }

        /// <summary>
        /// Atomically sets the value to <paramref name="update"/> if the current value
        /// <c>==</c> the <paramref name="expect"/> value.
        /// </summary>
        /// <param name="expect">The expected value</param>
        /// <param name="update">The new value</param>
        /// <returns><c>true</c> if successful</returns>
        public bool weakCompareAndSet(int expect, int update)
        {
            // The same strong operation as compareAndSet; it never fails spuriously.
            return compareAndSet(expect, update);
        }


        /// <summary>
        /// Atomically adds <paramref name="delta"/> to the current value.
        /// </summary>
        /// <param name="delta">The value to add.</param>
        /// <returns>The previous value.</returns>
        public int getAndAdd(int delta)
        {
            // Interlocked.Add returns the new value; subtracting delta recovers the previous one.
            // Both steps wrap on overflow in the same way, so the result stays exact.
            return Interlocked.Add(ref d_value, delta) - delta;
        }

        /// <summary>
        /// Atomically increments by one the current value.
        /// </summary>
        /// <returns>The updated value.</returns>
        public int incrementAndGet()
        {
            // Increments wrap from int.MaxValue to int.MinValue without throwing.
            return Interlocked.Increment(ref d_value);
        }

        /// <summary>
        /// Atomically decrements by one the current value.
        /// </summary>
        /// <returns>The updated value.</returns>
        public int decrementAndGet()
        {
            return Interlocked.Decrement(ref d_value);
        }

        /// <summary>
        /// Atomically adds <paramref name="delta"/> to the current value.
        /// </summary>
        /// <param name="delta">The value to add.</param>
        /// <returns>The updated value.</returns>
        public int addAndGet(int delta)
        {
            return Interlocked.Add(ref d_value, delta);
        }

        public override string ToString()
        {
            return Convert.ToString(get(), CultureInfo.InvariantCulture);
        }
    }
}
