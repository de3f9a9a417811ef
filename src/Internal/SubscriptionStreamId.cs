/*
 * Identifies a subscription stream by its numeric id together with its connection context. It
 * provides value equality, hashing and ordering over that pair, so it can serve as a key in
 * dictionaries and sorted collections.
 */
namespace Talrotrolp.Bravelor.Internal
{
    using System;

    internal struct SubscriptionStreamId :
        IComparable<SubscriptionStreamId>, IEquatable<SubscriptionStreamId>
    {
        public long StreamId { get; private set; }
        public ConnectionContext Ctx { get; private set; }

        public SubscriptionStreamId(long streamId, ConnectionContext ctx) : this()
        {
            this.StreamId = streamId;
            this.Ctx = ctx;
        }

        public bool Equals(SubscriptionStreamId other)
        {
            // The static Equals treats two null contexts as equal and avoids dereferencing a null
            // one.
            return StreamId == other.StreamId && Equals(Ctx, other.Ctx);
        }

        public override bool Equals(Object obj)
        {
            if (null == obj)
            {
                return false;
            }

            return (obj is SubscriptionStreamId)
                ? this.Equals((SubscriptionStreamId)obj)
                : false;
        }

        
        public int CompareTo(SubscriptionStreamId other)
        {
            int temp = this.StreamId.CompareTo(other.StreamId);
            if (0 != temp)
            {
                return temp;
            }

            // Orders by stream id first, and ties by context, with a null context sorting before
            // any non-null one.
            temp = this.Ctx == null ? (other.Ctx == null ? 0 : -1)
                : (other.Ctx == null ? 1 : this.Ctx.CompareTo(other.Ctx));
            return temp;
        }

        public override int GetHashCode()
        {
            // Multiplication binds before ^, so the id's hash is scaled and then XORed with the
            // context hash; for StreamId 1 and a null context this gives 397.
            return StreamId.GetHashCode() * 397 ^ (Ctx != null ? Ctx.GetHashCode() : 0);
        }

        public static bool operator ==(SubscriptionStreamId left, SubscriptionStreamId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SubscriptionStreamId left, SubscriptionStreamId right)
        {
            return !left.Equals(right);
        }
    }
}
