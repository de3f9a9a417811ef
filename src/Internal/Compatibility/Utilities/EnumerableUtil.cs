using System;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Compatibility.Utilities
{
    /// <summary>
    /// Helpers for element-wise equality and order-dependent hashing of sequences.
    /// </summary>
    internal class EnumerableUtil
    {
        /// <summary>
        /// Compares arrays.
        /// </summary>
        /// <typeparam name="T">Parameter type.</typeparam>
        /// <param name="a">First list to compare.</param>
        /// <param name="b">Second list to compare.</param>
        /// <returns>True if the arryas are equal and False otherwise.</returns>
        public static bool Compare<T>(T[] a, T[] b)
        {
            // The same reference, including two nulls, counts as equal.
            if (a == b)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            if (a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                // Elements are compared with Equals on the first array's item, so a null element
                // in a throws NullReferenceException.
                if (!a[i].Equals(b[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compare lists.
        /// </summary>
        /// <param name="a">First enumerable to compare</param>
        /// <param name="b">Second enumerable to compare</param>
        /// <returns>True if the arryas are equal and False otherwise</returns>
        public static bool Compare(System.Collections.IEnumerable a, System.Collections.IEnumerable b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            var aIter = a.GetEnumerator();
            var bIter = b.GetEnumerator();

            while (aIter.MoveNext())
            {
                if (!bIter.MoveNext())
                {
                    return false;
                }

                if (!aIter.Current.Equals(bIter.Current))
                {
                    return false;
                }
            }

            // When a runs out, b must also be exhausted; otherwise b is longer and the sequences
            // are unequal.
            return !bIter.MoveNext();
        }

        /// <summary>
        /// Order-sensitive hash: for [1, 2] it gives 1*17+2 = 19, and for [2, 1] it gives 35.
        /// Overflow wraps unless checked arithmetic is enabled, and a null element throws.
        /// </summary>
        public static int GetHashCode<T>(IEnumerable<T> list)
        {
            int hash = 0;

            foreach (T t in list)
            {
                hash = hash * 17 + t.GetHashCode();
            }

            return hash;
        }
    }
}
