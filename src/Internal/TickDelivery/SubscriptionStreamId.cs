/*
 * Identifies a stream by its numeric id together with the ConnectionContext it belongs to. The
 * same number on two connections therefore gives two distinct keys for the maps in
 * SubscriptionRegistry.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.TickDelivery
{
    // A SubscriptionStreamId holds information used to uniquely identify a
    // subscription stream.
    // The struct is immutable, therefore it is safe for access by multiple threads.
    internal struct SubscriptionStreamId : IComparable<SubscriptionStreamId>, IEquatable<SubscriptionStreamId>
    {
        public SubscriptionStreamId(long streamId, ConnectionContext ctx)
        : this()
        {
            this.StreamId = streamId;
            this.Ctx = ctx;
        }

        public long StreamId { get; private set; }
        public ConnectionContext Ctx { get; private set; }

        public static bool operator ==(SubscriptionStreamId left, SubscriptionStreamId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SubscriptionStreamId left, SubscriptionStreamId right)
        {
            return !left.Equals(right);
        }

        public bool Equals(SubscriptionStreamId other)
        {
            // Ctx is compared with the static object.Equals, which treats two nulls as equal and
            // otherwise calls Ctx.Equals.
            return StreamId == other.StreamId && Equals(Ctx, other.Ctx);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            return obj is SubscriptionStreamId && Equals((SubscriptionStreamId)obj);
        }

        /// <summary>
        /// Orders by StreamId first and uses Ctx only to break ties. Example: (5, x) sorts before
        /// (6, null), whatever x is.
        /// </summary>
        public int CompareTo(SubscriptionStreamId other)
        {
            int cmp = StreamId.CompareTo(other.StreamId);
            if (cmp != 0)
            {
                return cmp;
            }
            // A null context sorts before any non-null context.
            if (Ctx == null)
            {
                return other.Ctx == null ? 0 : -1;
            }
            cmp = other.Ctx == null ? 1 : Ctx.CompareTo(other.Ctx);
            return cmp;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than xor, so this is (StreamId hash × 397) xor the Ctx
            // hash. A null Ctx contributes 0, which keeps the hash consistent with Equals.
            return StreamId.GetHashCode() * 397 ^ (Ctx != null ? Ctx.GetHashCode() : 0);
        }
    }
}
