using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable CS1717
// ReSharper disable once RedundantAssignment

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    // This type is used for constructing hash codes in a type-safe way which
    // allows more compile-time checking than other approaches whilst still
    // being fast.
    //
    // In contrast to the C# compiler's dynamic implementation of anonymous
    // types' GetHashCode() implementation it provides maximum possible
    // performance.

    static class HashCode<THash>
    {
        /// <summary>
        /// Fixed multiplier for combining fields; the negative int has the same bits as 2773833001
        /// unsigned.
        /// </summary>
        const int HashFactor = -1521134295; // Equal to (int) 2773833001

        // Actually produce a derived hash code which is safe to use by an existing
        // structure (sadly we can't have any more intimate integration with the hash
        // table, but this is as good as it gets).
        static readonly int InitHash = HashFactor + typeof(THash).GetHashCode();

        public static Code Hash<TField>(TField value)
        {
            return new Code(InitHash).Hash(value);
        }

        public static Code HashEnumerable<T>(IEnumerable<T> enumerable)
        {
            return new Code(InitHash).HashEnumerable(enumerable);
        }

        public struct Code
        {
            readonly int value;

            public Code(int value)
            {
                this.value = value;
            }

            // use the code as a normal hash value to combine them within enclosing object GetHashCode() methods.
            public static implicit operator int(Code code)
            {
                return code.value;
            }

            public Code Hash<TField>(TField field)
            {
                // Runs unchecked by default, so overflow wraps and never throws; a null field is
                // passed to the default comparer.
                return new Code(value * HashFactor + EqualityComparer<TField>.Default.GetHashCode(field));
            }

            public Code HashEnumerable<T>(IEnumerable<T> enumerable)
            {
                // A null sequence leaves the code unchanged, so it hashes the same as an empty
                // one.
                if (enumerable == null)
                {
                    return this;
                }

                // Order matters: the same items in a different order give a different code.
                return enumerable.Aggregate(this, (current, item) => current.Hash(item));
            }
        }
    }
}
