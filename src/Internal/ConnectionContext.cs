using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using static Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.HashCode<Talrotrolp.Bravelor.Internal.ConnectionContext>;
using static Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.ObjectEx;
using static Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.Precondition;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Encapsulates a managed <see cref="Session" /> server connection.
    /// </summary>
    internal class ConnectionContext : IComparable<ConnectionContext>, IEquatable<ConnectionContext>
    {
        /// <summary>
        /// Hold an generator for new <see cref="ConnectionId"/>s.
        /// </summary>
        private static int nextConnectionId;

        /// <summary>
        /// The precomputed hash value.
        /// </summary>
        private readonly int hash;

        /// <summary>
        /// The string.
        /// </summary>
        private readonly string @string;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionContext"/> class.
        /// </summary>
        /// <param name="platformId">The platform identifier.</param>
        /// <param name="connectionId">The connection identifier.</param>
        /// <exception cref="ArgumentNullException">platformId is null.</exception>
        public ConnectionContext(PlatformIdentifier platformId, int connectionId)
        {
            ParameterNotNull(platformId, nameof(platformId));
            PlatformId = platformId;
            // Through the platform-only constructors this value comes from the static counter
            // shared by all platforms: Interlocked.Increment gives concurrent callers distinct
            // values, the first is 1, and after int.MaxValue it wraps to int.MinValue. Explicit
            // numbers do not advance the counter, so a given number can later also come from the
            // counter.
            ConnectionId = connectionId;
            // Both fields are read-only and set only here, so the hash and the text can be
            // computed once; the hash uses the same two values that Equals compares, so equal
            // contexts hash alike.
            hash = Hash(PlatformId).Hash(ConnectionId);
            // Platform 3 and connection 7 give "[3/7]". The connection number is formatted with
            // the current culture, while the platform text is fixed at invariant culture.
            @string = string.Format(
                "[{0}/{1}]",
                PlatformId,
                ConnectionId);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionContext"/> class using an automatic-generated <see cref="ConnectionId"/>.
        /// </summary>
        /// <param name="platformId">The platform identifier.</param>
        /// <exception cref="ArgumentNullException">platformId is null.</exception>
        /// <see cref="Interlocked"/>
        public ConnectionContext(PlatformIdentifier platformId)
            : this(platformId, Interlocked.Increment(ref nextConnectionId))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionContext"/> class.
        /// </summary>
        /// <param name="platformId">The platform identifier.</param>
        public ConnectionContext(int platformId): this(new PlatformIdentifier(platformId))
        {
        }

        /// <summary>
        /// Gets the connection identifier.
        /// </summary>
        public int ConnectionId { get; }

        /// <summary>
        /// Gets the platform identifier.
        /// </summary>
        public PlatformIdentifier PlatformId { get; }

        /// <summary>
        /// Compares the current <see cref="ConnectionContext"/> with a specified <see cref="ConnectionContext" />.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// A value indicating the comparison between the current instance and <paramref name="other" />.
        /// </returns>
        public int CompareTo(ConnectionContext other)
        {
            // Orders by platform first and by connection number only within one platform, so [1/9]
            // sorts before [2/1]. The other context must not be null, since its members are read
            // without a check.
            if (PlatformId.Equals(other.PlatformId))
            {
                return ConnectionId.CompareTo(other.ConnectionId);
            }

            return PlatformId.CompareTo(other.PlatformId);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents the <see cref="ConnectionContext" />.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents the <see cref="ConnectionContext" />.
        /// </returns>
        public override string ToString()
        {
            // Returns the text cached at construction, so nothing is allocated per call.
            return @string;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return EqualsClass(this, obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="ConnectionContext" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="ConnectionContext" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ConnectionContext other)
        {
            // A null argument yields false rather than throwing, unlike CompareTo.
            if (other == null)
            {
                return false;
            }

            if (Infrastructure.Utilities.ObjectEx.Equals(PlatformId, other.PlatformId))
            {
                // The two fixed values share platform -1 and differ only here: NullConnection is
                // [-1/-1] and Any is [-1/0], so they are never equal. NullConnection also sorts
                // before Any.
                return ConnectionId.Equals(other.ConnectionId);
            }

            return false;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Returns the value cached at construction.
            return hash;
        }

        /// <summary>
        /// Gets the <see cref="ConnectionContext"/> serving as null value.
        /// </summary>
        public static ConnectionContext NullConnection { get; } = new ConnectionContext(new PlatformIdentifier(-1), -1);

        /// <summary>
        /// Gets the default any <see cref="ConnectionContext"/> value.
        /// </summary>
        public static ConnectionContext Any { get; } = new ConnectionContext(new PlatformIdentifier(-1), 0);

        /// <summary>
        /// Compares <see cref="ConnectionContext" /> objects. Uses
        /// <see cref="ConnectionContext.CompareTo(ConnectionContext)" />
        /// in reverse order.
        /// </summary>
        public class InvertedConnectionContextComparer : IComparer<ConnectionContext>
        {
            /// <summary>
            /// Compares two objects.
            /// </summary>
            /// <param name="x">The first object to compare.</param>
            /// <param name="y">The second object to compare.</param>
            /// <returns>
            /// A value that indicates the relative order of the objects being compared. The
            /// return value has the following meanings: Value Meaning Less than zero
            /// <paramref name="x" /> is less than <paramref name="y" />. Zero
            /// <paramref name="x" /> equals <paramref name="y" />. Greater than zero
            /// <paramref name="x" /> is greater than <paramref name="y" />.
            /// </returns>
            public int Compare(ConnectionContext x, ConnectionContext y)
            {
                // Swapping the arguments reverses the order, so [1/5] comes before [1/2]. Both
                // arguments must be non-null, because the method is called on y and y reads x's
                // members.
                return y.CompareTo(x);
            }
        }

        /// <summary>
        /// Represents an platform identifier for <see cref="ConnectionContext" />.
        /// </summary>
        public class PlatformIdentifier
            : IComparable<PlatformIdentifier>, IEquatable<PlatformIdentifier>
        {
            /// <summary>
            /// The precomputed hash value.
            /// </summary>
            private readonly int hash;

            /// <summary>
            /// The <see cref="object.ToString()"/> value.
            /// </summary>
            private readonly string @string;

            /// <summary>
            /// Initializes a new instance of the <see cref="PlatformIdentifier"/> class.
            /// </summary>
            /// <param name="id">The platform identifier number.</param>
            public PlatformIdentifier(int id)
            {
                Id = id;
                // The hash uses only Id, the one value Equals compares.
                hash = Infrastructure.Utilities.HashCode<PlatformIdentifier>.Hash(Id);
                // Invariant culture keeps the text independent of the thread culture, so -1 gives
                // "-1".
                @string = Id.ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Gets the platform identifier number.
            /// </summary>
            public int Id { get; }

            /// <summary>
            /// Determines whether the specified <see cref="object" /> is equal to this instance.
            /// </summary>
            /// <param name="obj">The object to compare with the current object.</param>
            /// <returns>
            ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
            /// </returns>
            public override bool Equals(object obj)
            {
                return EqualsClass(this, obj);
            }

            /// <summary>
            /// Determines whether the specified <see cref="PlatformIdentifier"/>, is equal to this instance.
            /// </summary>
            /// <param name="other">The other.</param>
            /// <returns>
            ///   <c>true</c> if the specified <see cref="PlatformIdentifier"/> is equal to this instance; otherwise, <c>false</c>.
            /// </returns>
            public bool Equals(PlatformIdentifier other)
            {
                if (other == null)
                {
                    return false;
                }

                return Id.Equals(other.Id);
            }

            /// <summary>
            /// Compares the current <see cref="PlatformIdentifier"/> with a specified <see cref="PlatformIdentifier" />.
            /// </summary>
            /// <param name="other">The other.</param>
            /// <returns>
            /// A value indicating the comparison between the current instance and <paramref name="other" />.
            /// </returns>
            public int CompareTo(PlatformIdentifier other)
            {
                // Plain numeric order, so platform -1 sorts before 0 and every positive platform.
                // The other identifier must not be null.
                return Id.CompareTo(other.Id);
            }

            /// <summary>
            /// Returns a <see cref="string" /> that represents the <see cref="PlatformIdentifier" />.
            /// </summary>
            /// <returns>
            /// A <see cref="string" /> that represents the <see cref="PlatformIdentifier" />.
            /// </returns>
            public override string ToString()
            {
                return @string;
            }

            /// <summary>
            /// Returns a hash code for this instance.
            /// </summary>
            /// <returns>
            /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
            /// </returns>
            public override int GetHashCode()
            {
                return hash;
            }
        }
    }
}
