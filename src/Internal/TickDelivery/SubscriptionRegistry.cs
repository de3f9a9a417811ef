/*
 * Keeps two views of the subscriptions in step. d_handleToIdMap maps each TickDeliveryInfo to the
 * stream ids it listens on. ActiveStreamsMap maps each stream id to a StreamContext listing the
 * TickDeliveryInfos that stream feeds. Each public mutator takes the writer lock, updates both
 * maps together through addByStreamId, removeByStreamId or removeByContext, and sets d_isModified
 * when it changes anything. Readers outside the class bracket their access with LockRead and
 * UnlockRead. GetTickDeliveryInfoRegistrySnapshot builds a new snapshot only after a change, so
 * repeated calls between changes share one instance.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.TickDelivery
{
    // This class is not thread safe without the use of exposed locks. Only
    // write access is protected.
    //
    // Maintains the information that can be given to TickEventId objects so
    // that they can hold references to TickDelivery information. This
    // registry is also used to by the TickEventDispatcher in order to hold
    // off ticks until all streams have returned. In this way messages can be
    // received out of order in BER, then reordered accordingly in the Event
    // Dispatcher.

    internal class SubscriptionRegistry : SubscriptionTickDeliveryInfoRegistry
    {
        /// <summary>
        /// SetStreamIds returns this when the TickDeliveryInfo already has a non-empty stream list;
        /// 0 means success.
        /// </summary>
        private const int ERR_DUPLICATE_SUBSCRIPTION = -2;

        /// <summary>
        /// Guards both maps and the snapshot fields. Public mutators take it for writing and
        /// HasStream takes it for reading.
        /// </summary>
        private readonly System.Threading.ReaderWriterLock d_lock;

        /// <summary>
        /// The lists stored here are the callers' own lists, held by reference, and removeByContext
        /// edits them in place.
        /// </summary>
        private readonly Dictionary<TickDeliveryInfo, List<SubscriptionStreamId>> d_handleToIdMap;
        /// <summary>
        /// Starts as an empty registry with d_isModified false, so a snapshot request before any
        /// change returns this non-null empty instance.
        /// </summary>
        private SubscriptionTickDeliveryInfoRegistry d_tickDeliveryInfoRegistrySnapshot;
        /// <summary>
        /// Set by each change to the maps and cleared when a snapshot is rebuilt.
        /// </summary>
        private bool d_isModified;

        public SubscriptionRegistry()
        {
            d_lock = new System.Threading.ReaderWriterLock();
            d_handleToIdMap = new Dictionary<TickDeliveryInfo, List<SubscriptionStreamId>>();
            d_tickDeliveryInfoRegistrySnapshot = new SubscriptionTickDeliveryInfoRegistry();
        }

        /// <summary>
        /// Registers streamIds for tickDeliveryInfo. A key already present with an empty list is
        /// reused, and the ids are appended to that list. A key that already has ids is rejected
        /// with ERR_DUPLICATE_SUBSCRIPTION and nothing changes.
        /// </summary>
        public int SetStreamIds(TickDeliveryInfo tickDeliveryInfo,
          List<SubscriptionStreamId> streamIds,
          [NotNull] RequestGuid guid)
        {
            Precondition.ParameterNotNull(guid, nameof(guid));

            // NOTE:  We allow overwriting since this could be coming from
            //        a disconnected stream.
            using (new ThreadingUtil.WriterLockGuard(d_lock))
            {
                List<SubscriptionStreamId> tickDeliveryInfoStreamIds = null;

                if (!d_handleToIdMap.TryGetValue(tickDeliveryInfo, out tickDeliveryInfoStreamIds))
                {
                    // This is a totally new TickDeliveryInfo

                    tickDeliveryInfoStreamIds = streamIds;
                    // A new key stores the caller's list itself, so later changes to that list
                    // show up in the map.
                    d_handleToIdMap.Add(tickDeliveryInfo, tickDeliveryInfoStreamIds);
                }
                else
                {
                    if (tickDeliveryInfoStreamIds.Count > 0)
                    {
                        // This isn't the potentially reusable version.
                        // We don't currently support duplicate subscriptions.
                        return ERR_DUPLICATE_SUBSCRIPTION;
                    }

                    tickDeliveryInfoStreamIds.AddRange(streamIds);
                }

                // Each id also gets tickDeliveryInfo added to its StreamContext, and the guid
                // replaces any earlier guid on that stream.
                foreach (var streamId in streamIds)
                {
                    addByStreamId(streamId, tickDeliveryInfo, guid);
                }

                d_isModified = true;

                return 0;
            }
        }

        /// <summary>
        /// Creates the stream's StreamContext on first use. On an existing context only the guid is
        /// replaced, and the TickDeliveryInfo list keeps its earlier entries.
        /// </summary>
        private void addByStreamId(SubscriptionStreamId streamId, TickDeliveryInfo tickDeliveryInfo, [NotNull] RequestGuid guid)
        {
            Precondition.ParameterNotNull(guid, nameof(guid));

            StreamContext streamIdContext;

            if (!ActiveStreamsMap.TryGetValue(streamId, out streamIdContext))
            {
                streamIdContext = new StreamContext(guid);
                ActiveStreamsMap[streamId] = streamIdContext;
            }
            else
            {
                // Update the RequestGuid since there may be a new active connection.
                streamIdContext.RequestGuid = guid;
            }

            streamIdContext.TickDeliveryInfos.Add(tickDeliveryInfo);
        }

        /// <summary>
        /// Compares element by element in order, so [a, b] and [b, a] are unequal. Both lists must
        /// be non-null.
        /// </summary>
        private static bool equals(IList<SubscriptionStreamId> l1, IList<SubscriptionStreamId> l2)
        {
            if (l1.Count != l2.Count)
            {
                return false;
            }

            for (int i = 0; i < l1.Count; ++i)
            {
                if (l1[i] != l2[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces the registration of oldTickDeliveryInfo with newTickDeliveryInfo and
        /// newStreamIds. An unknown old key just means the new one is added. Re-registering the
        /// same key with an equal id list changes nothing and leaves d_isModified as it was. Unlike
        /// SetStreamIds, it never reports a duplicate and always returns 0.
        /// </summary>
        public int OverwriteStreamIds(TickDeliveryInfo oldTickDeliveryInfo,
          TickDeliveryInfo newTickDeliveryInfo,
          List<SubscriptionStreamId> newStreamIds,
          [NotNull] RequestGuid guid)
        {
            Precondition.ParameterNotNull(guid, nameof(guid));

            using (new ThreadingUtil.WriterLockGuard(d_lock))
            {
                List<SubscriptionStreamId> oldStreamIds = null;

                if (d_handleToIdMap.TryGetValue(oldTickDeliveryInfo, out oldStreamIds))
                {
                    if (oldTickDeliveryInfo == newTickDeliveryInfo && equals(newStreamIds, oldStreamIds))
                    {
                        return 0;
                    }

                    // We need to clean up the old TickDeliveryContext
                    foreach (var streamId in oldStreamIds)
                    {
                        // Detaches the old key from every stream context it was in before its map
                        // entry is dropped. Without this, those streams would keep listing the
                        // replaced key.
                        removeByStreamId(streamId, oldTickDeliveryInfo);
                    }
                }

                // overwrite in the HandleToID map
                d_handleToIdMap.Remove(oldTickDeliveryInfo);
                // Indexer assignment overwrites any entry already held for newTickDeliveryInfo.
                d_handleToIdMap[newTickDeliveryInfo] = newStreamIds;
                d_isModified = true;

                // Insert new TickDeliveryInfo
                foreach (var streamId in newStreamIds)
                {
                    addByStreamId(streamId, newTickDeliveryInfo, guid);
                }

                return 0;
            }
        }

        /// <summary>
        /// Removes only the first matching entry, and drops the stream's context once its list
        /// becomes empty. An unknown stream is ignored.
        /// </summary>
        private void removeByStreamId(SubscriptionStreamId streamId, TickDeliveryInfo tickDeliveryInfo)
        {
            StreamContext streamIdContext;

            if (ActiveStreamsMap.TryGetValue(streamId, out streamIdContext))
            {
                var tickDeliveryInfos = streamIdContext.TickDeliveryInfos;

                int numContexts = tickDeliveryInfos.Count;
                for (int i = 0; i < numContexts; ++i)
                {
                    if (tickDeliveryInfos[i] == tickDeliveryInfo)
                    {
                        tickDeliveryInfos.RemoveAt(i);
                        break;
                    }
                }

                if (tickDeliveryInfos.Count <= 0)
                {
                    ActiveStreamsMap.Remove(streamId);
                }
            }
        }

        /// <summary>
        /// Drops a stream entirely. Returns the TickDeliveryInfos that are left with no other
        /// stream, or null if the stream was not registered.
        /// </summary>
        public List<TickDeliveryInfo> Remove(SubscriptionStreamId streamId)
        {
            using (new ThreadingUtil.WriterLockGuard(d_lock))
            {
                return removeLocked(streamId);
            }
        }

        /// <summary>
        /// True if the key was registered and has now been removed from both maps.
        /// </summary>
        public bool Remove(TickDeliveryInfo tickDeliveryInfo)
        {
            using (new ThreadingUtil.WriterLockGuard(d_lock))
            {
                return RemoveUnlocked(tickDeliveryInfo);
            }
        }

        /// <summary>
        /// All removals run under one writer lock, so a reader never sees a partly applied batch.
        /// </summary>
        public void RemoveTickDeliveryInfos(IEnumerable<TickDeliveryInfo> tickDeliveryInfos)
        {
            using (new ThreadingUtil.WriterLockGuard(d_lock))
            {
                // Remove the specified TickDeliveryInfos from the registry
                foreach (var tickDeliveryInfo in tickDeliveryInfos)
                {
                    RemoveUnlocked(tickDeliveryInfo);
                }
            }
        }

        /// <summary>
        /// The caller must hold the writer lock.
        /// </summary>
        private bool RemoveUnlocked(TickDeliveryInfo tickDeliveryInfo)
        {
            List<SubscriptionStreamId> handleStreamIds = null;
            if (d_handleToIdMap.TryGetValue(tickDeliveryInfo, out handleStreamIds))
            {
                foreach (var streamId in handleStreamIds)
                {
                    removeByStreamId(streamId, tickDeliveryInfo);
                }
                d_handleToIdMap.Remove(tickDeliveryInfo);

                d_isModified = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Waits without a timeout (-1) until read access is granted. Each call must be paired with
        /// UnlockRead on the same thread.
        /// </summary>
        internal override void LockRead()
        {
            d_lock.AcquireReaderLock(-1);
        }

        internal override void UnlockRead()
        {
            d_lock.ReleaseReaderLock();
        }

        /// <summary>
        /// The caller must hold the writer lock. The returned list is the removed context's own
        /// list, trimmed in place.
        /// </summary>
        private List<TickDeliveryInfo> removeLocked(SubscriptionStreamId streamId)
        {
            List<TickDeliveryInfo> deliveryInfos = null;

            StreamContext ctx;
            if (ActiveStreamsMap.TryGetValue(streamId, out ctx))
            {
                deliveryInfos = ctx.TickDeliveryInfos;

                ActiveStreamsMap.Remove(streamId);

                // A false result means the info still listens on another stream, so it is dropped
                // from the result, and i-- re-checks the slot the next element shifted into.
                // Example: with infos [A, B] where B also uses stream 7, A's id list empties and A
                // stays, while B is removed, giving [A].
                for (int i = 0; i < deliveryInfos.Count; ++i)
                {
                    if (!removeByContext(deliveryInfos[i], streamId))
                    {
                        deliveryInfos.RemoveAt(i--);
                    }
                }

                d_isModified = true;
            }
            return deliveryInfos;
        }

        // Returns whether the TickDeliveryInfo on which the streamId was
        // removed can be resused.
        //
        // Basically this checks whether there are remaining streamIds to
        // which the tickDeliveryInfo should still receive updates.
        private bool removeByContext(TickDeliveryInfo tickDeliveryInfo, SubscriptionStreamId streamId)
        {
            List<SubscriptionStreamId> streams;
            if (!d_handleToIdMap.TryGetValue(tickDeliveryInfo, out streams))
            {
                // An info with no entry in the map counts as free and stays in the caller's
                // result.
                return true;
            }

            // i holds the starting count. The loop breaks right after a removal, so the stale
            // bound is never read past.
            for (int i = streams.Count, j = 0; j < i; ++j)
            {
                if (streamId == streams[j])
                {
                    streams.RemoveAt(j);
                    break;
                }
            }

            // Once the last stream is gone, the key leaves the map and the info is reported as
            // free.
            if (streams.Count == 0)
            {
                d_handleToIdMap.Remove(tickDeliveryInfo);
                return true;
            }

            // We couldn't remove it from the tickDeliveryInfoRegistry
            return false;
        }

        /// <summary>
        /// Takes only the reader lock because nothing is modified.
        /// </summary>
        public bool HasStream(TickDeliveryInfo tickDeliveryInfo)
        {
            using (new ThreadingUtil.ReaderLockGuard(d_lock))
            {
                return d_handleToIdMap.ContainsKey(tickDeliveryInfo);
            }
        }

        /// <summary>
        /// Appends every registered TickDeliveryInfo to the caller's list, then empties both maps.
        /// d_isModified is set only when there was something to clear.
        /// </summary>
        public void Clear(List<TickDeliveryInfo> tickDeliveryInfos)
        {
            using (new ThreadingUtil.WriterLockGuard(d_lock))
            {
                if (d_handleToIdMap.Count > 0)
                {
                    d_isModified = true;
                }

                tickDeliveryInfos.AddRange(d_handleToIdMap.Keys);
                ActiveStreamsMap.Clear();
                d_handleToIdMap.Clear();
            }
        }

        /// <summary>
        /// Takes the writer lock, not the reader lock, because it may replace the cached snapshot
        /// and reset d_isModified.
        /// </summary>
        public SubscriptionTickDeliveryInfoRegistry GetTickDeliveryInfoRegistrySnapshot()
        {
            using (new ThreadingUtil.WriterLockGuard(d_lock))
            {
                if (d_isModified)
                {
                    d_tickDeliveryInfoRegistrySnapshot =
                        new SubscriptionTickDeliveryInfoRegistry(this);

                    d_isModified = false;
                }

                return d_tickDeliveryInfoRegistrySnapshot;
            }
        }
    }
}
