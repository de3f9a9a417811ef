/*
 * Helpers that compare sequences with null handling and turn single items or argument lists into
 * sequences.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    static class EnumerableEx
    {
        [Pure]
        public static bool SequenceEquals<T>([CanBeNull] this IEnumerable<T> left, IEnumerable<T> right)
        {
            // If both are the same reference, including both null, they are equal; exactly one
            // null is unequal; otherwise the elements are compared in order with the default
            // comparer.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left == null || right == null)
            {
                return false;
            }

            return left.SequenceEqual(right);
        }

		public static IEnumerable<T> From<T>(T item)
		{
		    yield return item;
		}

	    public static IEnumerable<T> FromMany<T>(params T[] items)
	    {
	        // Returns the params array itself, so a caller who passes an array gets that same
	        // array back as the sequence.
	        return items;
	    }
    }
}
