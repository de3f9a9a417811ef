/*
 * Exposes an ISet<T> as both IReadOnlySet<T> and ISet<T> by forwarding each call to the wrapped
 * set. The wrapped set may be null. In that case Count gives 0, Contains and Remove give false,
 * IsReadOnly gives true and Clear does nothing. Add, CopyTo, the set-algebra operations and the
 * subset, superset, overlap and equality checks all throw InvalidOperationException instead.
 * Enumeration always goes through PassThroughEnumerator, which is given the inner enumerator or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Talrotrolp.Bravelor.Internal.Infrastructure.Components;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Collections
{
    internal class SetWrapper<T> : IReadOnlySet<T>, ISet<T>
    {
        /// <summary>
        /// The reference is kept as passed, so changes made through the wrapper land in the
        /// caller's set, and the caller's later changes show through the wrapper.
        /// </summary>
        private readonly ISet<T> set;

        public SetWrapper(ISet<T> set)
        {
            this.set = set;
        }

        public int Count => this.set?.Count ?? 0;

        [SuppressMessage("VSD", "VSTHRD010:Invoke single-threaded types on Main thread", Justification = "It's OK to check readonly here")]
        bool ICollection<T>.IsReadOnly => this.set?.IsReadOnly ?? true;


        /// <summary>
        /// When the inner set is null, PassThroughEnumerator receives null rather than an
        /// enumerator.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => new PassThroughEnumerator<T>(this.set?.GetEnumerator());

        public bool Contains(T item) => this.set?.Contains(item) ?? false;

        /// <summary>
        /// Returns the inner set's result, so adding an element already present gives false and the
        /// count stays the same.
        /// </summary>
        public bool Add(T item)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying set is null.");
            }

            return this.set.Add(item);
        }

        /// <summary>
        /// Unlike Add, a null inner set does not throw here; the call just reports that nothing was
        /// removed.
        /// </summary>
        public bool Remove(T item) => this.set?.Remove(item) ?? false;

        [SuppressMessage("VSD", "VSTHRD010:Invoke single-threaded types on Main thread", Justification = "It's OK to check readonly here")]
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying collection is null.");
            }

            this.set.CopyTo(array, arrayIndex);
        }


        public void ExceptWith(IEnumerable<T> other)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying set is null.");
            }

            this.set.ExceptWith(other);
        }

        public void IntersectWith(IEnumerable<T> other)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying set is null.");
            }

            this.set.IntersectWith(other);
        }

        /// <summary>
        /// The comparisons throw on a null inner set rather than treating it as empty. For example,
        /// IsSubsetOf on a wrapper around null throws instead of returning true.
        /// </summary>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying set is null.");
            }

            return this.set.IsProperSubsetOf(other);
        }

        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying set is null.");
            }

            return this.set.IsProperSupersetOf(other);
        }

        public bool IsSubsetOf(IEnumerable<T> other)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying set is null.");
            }

            return this.set.IsSubsetOf(other);
        }

        public bool IsSupersetOf(IEnumerable<T> other)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying set is null.");
            }

            return this.set.IsSupersetOf(other);
        }

        public bool Overlaps(IEnumerable<T> other)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying set is null.");
            }

            return this.set.Overlaps(other);
        }

        public bool SetEquals(IEnumerable<T> other)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying set is null.");
            }

            return this.set.SetEquals(other);
        }

        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying set is null.");
            }

            this.set.SymmetricExceptWith(other);
        }

        public void UnionWith(IEnumerable<T> other)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying set is null.");
            }

            this.set.UnionWith(other);
        }

        /// <summary>
        /// On a null inner set this does nothing and raises no error.
        /// </summary>
        public void Clear() => this.set?.Clear();

        [SuppressMessage("VSD", "VSTHRD010:Invoke single-threaded types on Main thread", Justification = "It's okay to call this on main thread")]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        [SuppressMessage("VSD", "VSTHRD010:Invoke single-threaded types on Main thread", Justification = "It's okay to call this on main thread")]
        void ICollection<T>.Add(T item)
        {
            if (this.set is null)
            {
                throw new InvalidOperationException("The underlying collection is null.");
            }

            this.set.Add(item);
        }

        [SuppressMessage("VSD", "VSTHRD010:Invoke single-threaded types on Main thread", Justification = "It's okay to call this on main thread")]
        bool ICollection<T>.Contains(T item) => this.set?.Contains(item) ?? false;
    }
}
