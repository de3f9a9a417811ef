/*
 * Maps subscription stream ids to their stream contexts, with a copy constructor for taking
 * snapshots and a lookup wrapped in lock hooks. The hooks do nothing here, so any locking depends
 * on a subclass overriding them.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.TickDelivery {
    internal class SubscriptionTickDeliveryInfoRegistry {

        public delegate SubscriptionTickDeliveryInfoRegistry SnapshotFunc();

        public SubscriptionTickDeliveryInfoRegistry() {
            this.ActiveStreamsMap = new Dictionary<SubscriptionStreamId, StreamContext>();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public SubscriptionTickDeliveryInfoRegistry(SubscriptionTickDeliveryInfoRegistry origin) {
            // The copy gets its own dictionary and a new list per stream, so later list changes in
            // one registry do not show in the other; the TickDeliveryInfo objects themselves are
            // shared.
            this.ActiveStreamsMap = new Dictionary<SubscriptionStreamId, StreamContext>( origin.ActiveStreamsMap.Count );
            foreach (var item in origin.ActiveStreamsMap) {
                this.ActiveStreamsMap.Add( item.Key, new StreamContext( new List<TickDeliveryInfo>( item.Value.TickDeliveryInfos ), item.Value.RequestGuid ) );
            }
        }

        protected Dictionary<SubscriptionStreamId, StreamContext> ActiveStreamsMap { get; }

        public virtual StreamContext GetStreamContext(SubscriptionStreamId streamId) {
            LockRead();
            try {
                // An unknown stream id yields the default value for StreamContext instead of
                // throwing.
                this.ActiveStreamsMap.TryGetValue( streamId, out var result );
                return result;
            } finally {
                // The finally block pairs every LockRead with an UnlockRead, even when the lookup
                // throws.
                UnlockRead();
            }
        }

        internal virtual void LockRead() {
            // NOOP
        }

        internal virtual void UnlockRead() {
            // NOOP
        }
    }
}
