/*
 * Converts sequences into the project's set types and adds helpers for null sequences and for
 * appending a single item.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

    internal static class EnumerableExtensions
    {
        public static HashSet<T> ToSet<T>(this IEnumerable<T> source)
        {
            return new HashSet<T>(source);
        }

        public static HashSetList<T> ToSetList<T>(this IEnumerable<T> source)
            where T : IEquatable<T>
        {
           return new HashSetList<T>(source);
        }

        public static SetWrapper<T> ToSetWrapper<T>(this IEnumerable<T> source)
        {
            // The source is copied into a new HashSet before it is wrapped, so duplicates collapse
            // and later changes to the source do not reach the wrapper.
            return new SetWrapper<T>(new HashSet<T>(source));
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }

        public static IEnumerable<T> Concat<T>(this IEnumerable<T> source, T item)
        {
            // Appends the item lazily, so nothing is enumerated until the result is. A null source
            // throws from Enumerable.Concat.
            return Enumerable.Concat(source, EnumerableEx.From(item));
        }

        public static Boolean IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }
    }
}
