/*
 * A read-only set view, and a collection that is both a set and an indexed list.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Collections
{
    /// <summary>
    /// Covers the query half of ISet, with no mutators.
    /// </summary>
    internal interface IReadOnlySet<T> : IReadOnlyCollection<T>
    {
        bool Contains(T item);
        bool IsProperSubsetOf(IEnumerable<T> other);
        bool IsProperSupersetOf(IEnumerable<T> other);
        bool IsSubsetOf(IEnumerable<T> other);
        bool IsSupersetOf(IEnumerable<T> other);
        bool Overlaps(IEnumerable<T> other);
        bool SetEquals(IEnumerable<T> other);
    }

    internal interface ISetList<T> : ISet<T>, IList<T>, IReadOnlySetList<T>, IReadOnlyList<T>, IReadOnlySet<T>
    {
        /// <summary>
        /// Count, the indexer, Contains and the set comparisons appear in several base interfaces.
        /// Redeclaring them with new gives a single member to call through ISetList, which avoids
        /// ambiguity errors.
        /// </summary>
        new int Count { get; }
        new T this[int index] { get; set; }

        new bool Contains(T item);
        new bool IsProperSubsetOf(IEnumerable<T> other);
        new bool IsProperSupersetOf(IEnumerable<T> other);
        new bool IsSubsetOf(IEnumerable<T> other);
        new bool IsSupersetOf(IEnumerable<T> other);
        new bool Overlaps(IEnumerable<T> other);
        new bool SetEquals(IEnumerable<T> other);
    }
}
