using System;
using System.Globalization;
using System.Threading;

namespace Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic
{
    /// <summary>
    /// An <see cref="long"/> value that may be updated atomically.
    /// </summary>
    [Serializable]
    internal class JaltetraAtomicLong
    {
        /// <summary>
        /// A 64-bit field; every access goes through Volatile or Interlocked, so reads are not torn
        /// in a 32-bit process.
        /// </summary>
        private long d_value;

        public JaltetraAtomicLong(long initialValue)
        {
            d_value = initialValue;
        }

        public JaltetraAtomicLong()
        {
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <returns>The current value.</returns>
        public long get()
        {
            // Thread.VolatileRead on a long is atomic even in a 32-bit process, where a plain read
            // could see half of a concurrent write.
            return Thread.VolatileRead(ref d_value);
        }

        /// <summary>
        /// Sets the current value.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void set(long newValue)
        {
            Thread.VolatileWrite(ref d_value, newValue);
        }

        /// <summary>
        /// Atomically sets the value to <paramref name="newValue"/> and returns the old value.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <returns>The previous value.</returns>
        public long getAndSet(long newValue)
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
        public bool compareAndSet(long expect, long update)
        {
            long orig = Interlocked.CompareExchange(ref d_value, update, expect);
            return orig == expect;
        }

        /// <summary>
        /// Atomically sets the value to <paramref name="update"/> if the current value
        /// <c>==</c> the <paramref name="expect"/> value.
        /// </summary>
        /// <param name="expect">The expected value</param>
        /// <param name="update">The new value</param>
        /// <returns><c>true</c> if successful</returns>
        public bool weakCompareAndSet(long expect, long update)
        {
            return compareAndSet(expect, update);
        }


        /// <summary>
        /// Atomically adds <paramref name="delta"/> to the current value.
        /// </summary>
        /// <param name="delta">The value to add.</param>
        /// <returns>The previous value.</returns>
        public long getAndAdd(long delta)
        {
            // Add returns the updated value, so subtracting delta yields the value before the add,
            // with matching wraparound.
            return Interlocked.Add(ref d_value, delta) - delta;
        }

        /// <summary>
        /// Atomically increments by one the current value.
        /// </summary>
        /// <returns>The updated value.</returns>
        public long incrementAndGet()
        {
            return Interlocked.Increment(ref d_value);
        }

        /// <summary>
        /// Atomically decrements by one the current value.
        /// </summary>
        /// <returns>The updated value.</returns>
        public long decrementAndGet()
        {
            return Interlocked.Decrement(ref d_value);
        }

        /// <summary>
        /// Atomically adds <paramref name="delta"/> to the current value.
        /// </summary>
        /// <param name="delta">The value to add.</param>
        /// <returns>The updated value.</returns>
        public long addAndGet(long delta)
        {
            return Interlocked.Add(ref d_value, delta);
        }

        public override string ToString()
        {
            return Convert.ToString(get(), CultureInfo.InvariantCulture);
        }
    }
}
