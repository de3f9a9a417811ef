/*
 * Generic immutable two-value tuple that compares and hashes by both members, so it can key
 * dictionaries and sets.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class Pair<T1, T2> : IEquatable<Pair<T1, T2>>
    {
        private readonly T1 first;
        private readonly T2 second;

        public Pair(T1 first, T2 second)
        {
            this.first = first;
            this.second = second;
        }

        public T1 First => this.first;

        public T2 Second => this.second;

        public override int GetHashCode() => HashCode<Pair<T1, T2>>.Hash(this.first).Hash(this.second);

        public override bool Equals(object obj) => ObjectEx.EqualsClass(this, obj);

        public bool Equals(Pair<T1, T2> other)
        {
            if (other == null)
            {
                return false;
            }

            // Pair does not overload ==, so this is a reference check that short-circuits
            // comparing an instance with itself.
            if (this == other)
            {
                return true;
            }

            // A null member matches only a null member, otherwise the member's own Equals decides;
            // for example Pair(null, 1) equals Pair(null, 1) but not Pair("a", 1).
            bool firstEqual = this.first != null ? this.first.Equals(other.First) : other.First == null;
            bool secondEqual = this.second != null ? this.second.Equals(other.Second) : other.Second == null;
            return firstEqual && secondEqual;
        }
    }
}
