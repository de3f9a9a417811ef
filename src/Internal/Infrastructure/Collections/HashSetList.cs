using System;
using System.Collections;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Collections
{
    /// <summary>
    /// A set that keeps its items in the order they were added. Adding an item already present
    /// does nothing and leaves it where it was.
    /// </summary>
    internal class HashSetList<T> : ISetList<T>
    {
        /// <summary>
        /// The items in order; the set holds the same items for lookups. Both change together.
        /// </summary>
        private readonly List<T> items = new List<T>();
        private readonly HashSet<T> set = new HashSet<T>();

        public HashSetList()
        {
        }

        /// <summary>
        /// Keeps the first of each repeated item, in the order of <paramref name="collection"/>.
        /// </summary>
        public HashSetList(IEnumerable<T> collection)
        {
            UnionWith(collection);
        }

        public int Count => this.items.Count;

        bool ICollection<T>.IsReadOnly => false;

        /// <summary>
        /// Setting an item that is already at another index throws, as the set would hold it
        /// twice.
        /// </summary>
        public T this[int index]
        {
            get => this.items[index];
            set
            {
                T old = this.items[index];
                if (!this.set.Comparer.Equals(old, value))
                {
                    if (this.set.Contains(value))
                    {
                        throw new ArgumentException("The item is already in the set.", nameof(value));
                    }

                    this.set.Remove(old);
                    this.set.Add(value);
                }

                this.items[index] = value;
            }
        }

        /// <summary>
        /// Moves the item at <paramref name="first"/> to the front, keeping the cyclic order:
        /// [a b c d] rotated by 1 is [b c d a].
        /// </summary>
        public void Rotate(int first)
        {
            this.items.Rotate(first);
        }

        public bool Add(T item)
        {
            if (!this.set.Add(item))
            {
                return false;
            }

            this.items.Add(item);
            return true;
        }

        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        /// <summary>
        /// An item already present stays where it is.
        /// </summary>
        public void Insert(int index, T item)
        {
            if (this.set.Add(item))
            {
                this.items.Insert(index, item);
            }
        }

        public bool Remove(T item)
        {
            if (!this.set.Remove(item))
            {
                return false;
            }

            this.items.Remove(item);
            return true;
        }

        public void RemoveAt(int index)
        {
            this.set.Remove(this.items[index]);
            this.items.RemoveAt(index);
        }

        public void Clear()
        {
            this.set.Clear();
            this.items.Clear();
        }

        public bool Contains(T item) => this.set.Contains(item);

        public int IndexOf(T item) => this.set.Contains(item) ? this.items.IndexOf(item) : -1;

        public void CopyTo(T[] array, int arrayIndex) => this.items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => this.items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// New items go to the end, in the order of <paramref name="other"/>.
        /// </summary>
        public void UnionWith(IEnumerable<T> other)
        {
            foreach (T item in other)
            {
                Add(item);
            }
        }

        public void IntersectWith(IEnumerable<T> other)
        {
            var keep = new HashSet<T>(other, this.set.Comparer);
            this.items.RemoveAll(item => !keep.Contains(item));
            this.set.IntersectWith(keep);
        }

        public void ExceptWith(IEnumerable<T> other)
        {
            var drop = new HashSet<T>(other, this.set.Comparer);
            this.items.RemoveAll(drop.Contains);
            this.set.ExceptWith(drop);
        }

        /// <summary>
        /// Items of <paramref name="other"/> that were absent go to the end, in its order.
        /// </summary>
        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            var seen = new HashSet<T>(this.set.Comparer);
            foreach (T item in other)
            {
                if (seen.Add(item) && !Remove(item))
                {
                    Add(item);
                }
            }
        }

        public bool IsProperSubsetOf(IEnumerable<T> other) => this.set.IsProperSubsetOf(other);

        public bool IsProperSupersetOf(IEnumerable<T> other) => this.set.IsProperSupersetOf(other);

        public bool IsSubsetOf(IEnumerable<T> other) => this.set.IsSubsetOf(other);

        public bool IsSupersetOf(IEnumerable<T> other) => this.set.IsSupersetOf(other);

        public bool Overlaps(IEnumerable<T> other) => this.set.Overlaps(other);

        public bool SetEquals(IEnumerable<T> other) => this.set.SetEquals(other);
    }
}
