namespace Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal static class ListExtensions
    {
        /// <summary>
        /// Rotates the elements of the <see cref="List{T}"/> so the specified <paramref name="first"/> is the first element.
        /// </summary>
        /// <param name="source">The <see cref="List{T}"/> to rotate.</param>
        /// <param name="first">The index of the element that will be first in the rotated <see cref="List{T}"/>.</param>
        public static void Rotate<T>(this List<T> source, Int32 first)
        {
            Int32 count = source.Count;
            if (first < 0 || first >= count)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(first),
                    $"The specified new first element must be inclusively within the first and last elements" +
                    $" of the source list.");
            }
            // Rotation by three reversals. Example: [a b c d e] with first 2 becomes [b a c d e],
            // then [b a e d c], then [c d e a b].
            source.Reverse(0, Math.Max(first, 0));
            source.Reverse(first, count - first);
            source.Reverse();
        }

        /// <summary>
        /// Rotates the elements of the <paramref name="source"/> so the specified <paramref name="first"/> is the first element.
        /// </summary>
        /// <param name="source">The <see cref="IList{T}"/> to rotate.</param>
        /// <param name="first">The index of the element that will be first in the rotated <paramref name="source"/>.</param>
        public static void Rotate<T>(this IList<T> source, Int32 first)
        {
            // A List<T> is passed to the overload that uses List's own Reverse.
            if (source is List<T> l)
            {
                l.Rotate(first);
                return;
            }

            Int32 count = source.Count;
            if (first < 0 || first >= count)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(first),
                    $"The specified new first element must be inclusively within the first and last elements" +
                    $" of the source list.");
            }
            // These calls use the IList Reverse extension below.
            source.Reverse(0, Math.Max(first, 0));
            source.Reverse(first, count - first);
            source.Reverse();
        }

        public static IList<T> Reverse<T>(this IList<T> source)
        {
            return source.Reverse(0, source.Count);
        }

        public static IList<T> Reverse<T>(this IList<T> source, Int32 index, Int32 count)
        {
            if (index < 0 || count < 0 || index + count > source.Count)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(index),
                    $"The specified index and count must refer to valid indices in the specified source list.");
            }
            Int32 last = index + count - 1;
            // Swaps floor(count/2) pairs. With an odd count the middle element stays in place.
            for (Int32 i = 0; i * 2 < count; i++)
            {
                var leftIndex = index + i;
                var rightIndex = last - i;

                T temp = source[leftIndex];
                source[leftIndex] = source[rightIndex];
                source[rightIndex] = temp;
            }
            return source;
        }

        /// <summary>
        /// Knuth Shuffle on <paramref name="source"/>
        /// </summary>
        public static void Shuffle<T>(this IList<T> source)
        {
            Random r = new Random();
            Int32 n = source.Count;

            while (n > 1)
            {
                n--;
                // m is drawn from 0 to n inclusive, so an element may stay where it is. A uniform
                // Next makes every order equally likely.
                Int32 m = r.Next(0, n + 1);
                T temp = source[m];
                source[m] = source[n];
                source[n] = temp;
            }
        }

        /// <summary>
        /// Knuth Shuffle on non generic IList.
        /// </summary>
        public static void NonGenericShuffle(this IList source)
        {
            Random r = new Random();
            Int32 n = source.Count;

            while (n > 1)
            {
                n--;
                Int32 m = r.Next(0, n + 1);
                object temp = source[m];
                source[m] = source[n];
                source[n] = temp;
            }
        }
    }
}
