/*
 * Keeps a two-way mapping between subscriptions and stream IDs under a reader-writer lock.
 * d_handleToIdMap maps each delivery info to its stream IDs, and the inherited d_activeStreamsMap
 * maps each stream ID back to its delivery infos. Each public change takes the writer lock and
 * updates both maps through private helpers that assume the lock is held. Each change also sets
 * the modified flag and adjusts the count of subscriptions whose service needs secure logging.
 * Readers can ask for a snapshot copy of the stream map, which is rebuilt only when something has
 * changed since the last snapshot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal class SubscriptionRegistry : SubscriptionTickDeliveryInfoRegistry
    {
       
        /// <summary>
        /// The lists stored here may be the callers' own list objects, since SetStreamIds and
        /// OverwriteStreamIds store the passed list rather than a copy.
        /// </summary>
        private Dictionary<TickDeliveryInfo, List<SubscriptionStreamId>> d_handleToIdMap;
#pragma warning disable 414
        /// <summary>
        /// Last snapshot handed out; GetTickDeliveryInfoRegistrySnapshot replaces it only when
        /// d_isModified is set.
        /// </summary>
        private SubscriptionTickDeliveryInfoRegistry d_tickDeliveryInfoRegistrySnapshot;
#pragma warning restore 414

        /// <summary>
        /// Set by every change to the maps and cleared when a new snapshot is built.
        /// </summary>
        private bool d_isModified;

        private ReaderWriterLock d_lock;

        /// <summary>
        /// Raised by each add and lowered by each removal of a delivery info whose service needs
        /// secure logging; Clear resets it to zero.
        /// </summary>
        private int d_subCountWithSecureLog;

        const int DEFAULT_NUM_STREAMS_PER_CORRELATOR = 1;
        /// <summary>
        /// Returned by SetStreamIds when the delivery info already has stream IDs; the expression
        /// evaluates to -2.
        /// </summary>
        const int ERR_DUPLICATE_SUBSCRIPTION = -1 - 1;

        /// <summary>
        /// A delivery info with no service is never counted.
        /// </summary>
        private void increaseSubCountWithSecureLogIfNecessary(TickDeliveryInfo tickDeliveryInfo)
        {
            ServiceImpl service = tickDeliveryInfo.Service;
            if (service != null && service.NeedSecureLogging())
            {
                d_subCountWithSecureLog++;
            }
        }

        public SubscriptionRegistry()
        {
            d_lock = new ReaderWriterLock();
            d_handleToIdMap = new Dictionary<TickDeliveryInfo, List<SubscriptionStreamId>>();
            d_tickDeliveryInfoRegistrySnapshot = new SubscriptionTickDeliveryInfoRegistry();
            d_subCountWithSecureLog = 0;
        }

        /// <summary>
        /// Returns 0 on success. A new delivery info gets the caller's list stored directly. An
        /// existing entry whose list is empty has the new IDs appended to it, while an entry that
        /// already has IDs is left untouched and -2 is returned. On success each given ID is
        /// indexed in the stream map and the secure-log count is raised.
        /// </summary>
        public int SetStreamIds(TickDeliveryInfo tickDeliveryInfo, List<SubscriptionStreamId> streamIds)
        {
            var locker = new ThreadingUtil.WriterLockGuard(d_lock);
            using (locker)
            {
                List<SubscriptionStreamId> existingStreamIds = null;
                if (!d_handleToIdMap.TryGetValue(tickDeliveryInfo, out existingStreamIds))
                {
                    existingStreamIds = streamIds;
                    d_handleToIdMap.Add(tickDeliveryInfo, existingStreamIds);
                }else
                {
                    if (existingStreamIds.Count > 0)
                    {
                        return ERR_DUPLICATE_SUBSCRIPTION;
                    }
                    existingStreamIds.AddRange(streamIds);
                }

                foreach (SubscriptionStreamId streamId in streamIds)
                {
                    addByStreamId(streamId, tickDeliveryInfo);
                }
                d_isModified = true;
                increaseSubCountWithSecureLogIfNecessary(tickDeliveryInfo);
                return 0;
            }
        }

        /// <summary>
        /// Appends the delivery info to the stream's list, creating the list with capacity 1 on
        /// first use; adding the same delivery info twice for one stream puts it in the list twice.
        /// </summary>
        private void addByStreamId(SubscriptionStreamId streamId,
            TickDeliveryInfo tickDeliveryInfo)
        {
            // The caller takes responsibility to lock d_lock.
            List<TickDeliveryInfo> tickDeliveryInfos = null;
            if (!d_activeStreamsMap.TryGetValue(streamId, out tickDeliveryInfos))
            {
                tickDeliveryInfos = new List<TickDeliveryInfo>(
                    DEFAULT_NUM_STREAMS_PER_CORRELATOR);
                d_activeStreamsMap[streamId] = tickDeliveryInfos;
            }
            tickDeliveryInfos.Add(tickDeliveryInfo);
        }

        /// <summary>
        /// Order matters: [a, b] and [b, a] have equal length but differ at position 0, so they
        /// compare unequal.
        /// </summary>
        private static bool equals(
            IList<SubscriptionStreamId> l1,
            IList<SubscriptionStreamId> l2)
        {
            int l1_size = l1.Count;
            if (l1_size != l2.Count)
            {
                return false;
            }
            for (int i = 0; i < l1_size; ++i)
            {
                if (l1[i] != l2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Always returns 0. If the old and new delivery info are the same object with identical
        /// IDs, nothing changes. Otherwise the old IDs are unindexed and the old entry is dropped,
        /// lowering the count only if the old entry was present. The new entry is then stored with
        /// the caller's list and indexed. If the old delivery info was never registered, this
        /// simply adds the new one.
        /// </summary>
        public int OverwriteStreamIds(TickDeliveryInfo oldTickDeliveryInfo,
            TickDeliveryInfo newTickDeliveryInfo,
            List<SubscriptionStreamId> newStreamIds)
        {
            var locker = new ThreadingUtil.WriterLockGuard(d_lock);
            using (locker)
            {
                List<SubscriptionStreamId> oldStreamIds = null;
                if (d_handleToIdMap.TryGetValue(oldTickDeliveryInfo, out oldStreamIds))
                {
                    // TickDeliveryInfo defines no == operator, so this tests for the same object.
                    if ((oldTickDeliveryInfo == newTickDeliveryInfo) &&
                        equals(newStreamIds, oldStreamIds))
                    {
                        return 0;
                    }
                    foreach (
                        SubscriptionStreamId streamId in oldStreamIds)
                    {
                        removeByStreamId(streamId, oldTickDeliveryInfo);
                    }
                }
                // Runs only when the old subscription was registered, so each decrease matches an
                // earlier increase.
                if (d_handleToIdMap.Remove(oldTickDeliveryInfo))
                {
                    decreaseSubCountWithSecureLogIfNecessary(oldTickDeliveryInfo);
                }
                // The indexer adds or replaces the entry, so this works whether or not the new
                // delivery info is already a key.
                d_handleToIdMap[newTickDeliveryInfo] = newStreamIds;
                d_isModified = true;
                increaseSubCountWithSecureLogIfNecessary(newTickDeliveryInfo);

                // Index streamIds to allow lookup by streamId.
                foreach (
                    SubscriptionStreamId streamId in newStreamIds)
                {
                    addByStreamId(streamId, newTickDeliveryInfo);
                }
                return 0;
            }
        }

        /// <summary>
        /// Removes only the first occurrence of the delivery info from the stream's list, and drops
        /// the stream key once its list is empty, so the map keeps no empty lists.
        /// </summary>
        private void removeByStreamId(SubscriptionStreamId streamId,
            TickDeliveryInfo tickDeliveryInfo)
        {
            // The caller takes responsibility to lock d_lock.
            List<TickDeliveryInfo> tickDeliveryInfos = null;
            if (d_activeStreamsMap.TryGetValue(streamId, out tickDeliveryInfos))
            {
                int count = tickDeliveryInfos.Count;
                for (int i = 0; i < count; ++i)
                {
                    if (tickDeliveryInfos[i] == tickDeliveryInfo)
                    {
                        tickDeliveryInfos.RemoveAt(i);
                        break;
                    }
                }
                if (tickDeliveryInfos.Count <= 0)
                {
                    d_activeStreamsMap.Remove(streamId);
                }
            }
        }

        /// <summary>
        /// Returns the delivery infos that lost their last stream, or null if the stream was
        /// unknown.
        /// </summary>
        public List<TickDeliveryInfo> Remove(SubscriptionStreamId streamId)
        {
            var locker = new ThreadingUtil.WriterLockGuard(d_lock);
            using (locker)
            {
                return removeLocked(streamId);
            }
        }

        /// <summary>
        /// Returns false, and changes nothing, when the delivery info is not registered.
        /// </summary>
        public bool Remove(TickDeliveryInfo tickDeliveryInfo)
        {
            var locker = new ThreadingUtil.WriterLockGuard(d_lock);
            using (locker)
            {
                return RemoveUnlocked(tickDeliveryInfo);
            }
        }

        /// <summary>
        /// The whole batch is removed under one writer lock, so readers never see it half removed.
        /// </summary>
        public void RemoveTickDeliveryInfos(IEnumerable<TickDeliveryInfo>  tickDeliveryInfos)
        {
            var locker = new ThreadingUtil.WriterLockGuard(d_lock);
            using (locker)
            {
                foreach (var tickDeliveryInfo in tickDeliveryInfos)
                {
                    RemoveUnlocked(tickDeliveryInfo);
                }
            }
        }

        /// <summary>
        /// Unindexes each of the delivery info's streams before dropping its entry; the caller must
        /// hold the writer lock.
        /// </summary>
        private bool RemoveUnlocked(TickDeliveryInfo tickDeliveryInfo)
        {
            List<SubscriptionStreamId> streamIds = null;
            if (d_handleToIdMap.TryGetValue(tickDeliveryInfo, out streamIds))
            {
                foreach (SubscriptionStreamId streamId in streamIds)
                {
                    removeByStreamId(streamId,
                        tickDeliveryInfo);
                }
                d_handleToIdMap.Remove(tickDeliveryInfo);
                d_isModified = true;
                decreaseSubCountWithSecureLogIfNecessary(tickDeliveryInfo);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A timeout of -1 waits without limit; these overrides make the inherited
        /// FindTickDeliveryInfos lock the live registry.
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
        /// Removes the stream key, then removes the stream from each mapped delivery info. The
        /// returned list keeps only the delivery infos that are no longer registered afterwards.
        /// Example: stream S maps to A, which has only S, and to B, which has S and T; A's entry is
        /// deleted and A is returned, while B keeps T and is dropped from the result.
        /// </summary>
        private List<TickDeliveryInfo> removeLocked(SubscriptionStreamId streamId)
        {
            // The caller takes responsibility to lock d_lock.
            List<TickDeliveryInfo> dataContexts = null;
            if (d_activeStreamsMap.TryGetValue(streamId, out dataContexts))
            {
                d_activeStreamsMap.Remove(streamId);
                for (int i = 0; i < dataContexts.Count; ++i)
                {
                    if (!removeByContext(dataContexts[i], streamId))
                    {
                        // The i-- makes the loop recheck position i, which now holds the item that
                        // shifted down after RemoveAt.
                        dataContexts.RemoveAt(i--);
                    }
                }
                d_isModified = true;
            }
            return dataContexts;
        }

        /// <summary>
        /// Returns true when the delivery info is unregistered afterwards, either because it was
        /// never a key or because this stream was its last one.
        /// </summary>
        private bool removeByContext(TickDeliveryInfo tickDeliveryInfo,
            SubscriptionStreamId streamId)
        {
            List<SubscriptionStreamId> streamIds = null;
            if (!d_handleToIdMap.TryGetValue(tickDeliveryInfo, out streamIds))
            {
                return true;
            }

            // Remove the stream id from the list of streams
            // corresponding to tickDeliveryInfo
            int count = streamIds.Count;
            for (int i = 0; i < count; ++i)
            {
                if (streamId == streamIds[i])
                {
                    streamIds.RemoveAt(i);
                    break;
                }
            }

            // If list of streams corresponding to tickDeliveryInfo is empty, removing
            // the entry from d_handleToIdMap
            if (streamIds.Count == 0)
            {
                d_handleToIdMap.Remove(tickDeliveryInfo);
                decreaseSubCountWithSecureLogIfNecessary(tickDeliveryInfo);
                return true;
            }
            return false;
        }

        public bool HasStream(TickDeliveryInfo tickDeliveryInfo)
        {
            var locker = new ThreadingUtil.ReaderLockGuard(d_lock);
            using (locker)
            {
                return d_handleToIdMap.ContainsKey(tickDeliveryInfo);
            }
        }

        /// <summary>
        /// Appends every registered delivery info to the caller's list before emptying both maps;
        /// the modified flag is set only if there was something to clear.
        /// </summary>
        public void Clear(List<TickDeliveryInfo> tickDeliveryInfos)
        {
            var locker = new ThreadingUtil.WriterLockGuard(d_lock);
            using (locker)
            {
                if (d_handleToIdMap.Count > 0)
                {
                    d_isModified = true;
                }
                tickDeliveryInfos.AddRange(d_handleToIdMap.Keys);
                d_activeStreamsMap.Clear();
                d_handleToIdMap.Clear();
                d_subCountWithSecureLog = 0;
            }
        }

        public int SubCountWithSecureLog()
        {
            var locker = new ThreadingUtil.ReaderLockGuard(d_lock);
            using (locker)
            {
                return d_subCountWithSecureLog;
            }
        }

        private void decreaseSubCountWithSecureLogIfNecessary(TickDeliveryInfo tickDeliveryInfo)
        {
            ServiceImpl service = tickDeliveryInfo.Service;
            if (service != null && service.NeedSecureLogging())
            {
                d_subCountWithSecureLog--;
            }
        }

        /// <summary>
        /// Takes the writer lock because it may replace the cached snapshot and reset the flag.
        /// Repeated calls with no change in between return the same object. Lookups on the snapshot
        /// take no lock, because it is the base type, whose locking methods are empty.
        /// </summary>
        public SubscriptionTickDeliveryInfoRegistry GetTickDeliveryInfoRegistrySnapshot()
        {
            var locker = new ThreadingUtil.WriterLockGuard(d_lock);
            using (locker)
            {
                if (d_isModified)
                {
                    // The copy gets its own per-stream lists, so later changes here do not show in
                    // it, but it shares the delivery info objects.
                    d_tickDeliveryInfoRegistrySnapshot =
                        new SubscriptionTickDeliveryInfoRegistry(
                            this /* Calls the copy constructor of the base type*/);
                    d_isModified = false;
                }
                return d_tickDeliveryInfoRegistrySnapshot;
            }
        }
    }
}
