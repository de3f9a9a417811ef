/*
 * Tracks subscriptions in two indexes guarded by one ReaderWriterLock: a map from correlation id
 * to its entry, and a map from stream id to the entries using that stream. An entry is first added
 * with addEntry, then linked to streams with setStreamIds or overwriteStreamIds. Removing a stream
 * unlinks it from each entry and drops entries left with no streams, while removeEntry unlinks one
 * entry from all its streams. Public methods without the Locked suffix take the lock themselves;
 * the Locked ones expect the caller to hold it through lockRead or lockWrite. A counter of
 * subscriptions whose service needs secure logging rises on add and falls on removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Schema;

namespace Talrotrolp.Bravelor.impl {
    internal class SubscriptionRegistry {
        /// <summary>
        /// Return codes of addEntry, setStreamIds and overwriteStreamIds: 0 means success, and the
        /// negative values mean a duplicate or unknown correlation id.
        /// </summary>
        private const int ERR_NONUNIQUE_CORRELATIONID    = -1;
        private const int ERR_NONEXISTANT_CORRELATIONID  = -2;
        private const int RESULT_SUCCESS                 = 0;
        /// <summary>
        /// Subscription status that clearAllStreamIds skips when it reports entries.
        /// </summary>
        private const int STATUS_CANCELED                = 3;
        /// <summary>
        /// Initial capacity for both the per-stream entry lists and each entry's own stream list.
        /// </summary>
        private const int DEFAULT_NUM_STREAMS_PER_CORRELATOR = 3;
        /// <summary>
        /// Owns every registered entry. An entry stays here until removeEntry is called or until
        /// its last stream is removed.
        /// </summary>
        private Dictionary<CorrelationID, SubscriptionRegEntry> 
            d_correlationsMap;
        /// <summary>
        /// Reverse index from stream id to the entries subscribed on it. A key is removed once its
        /// list empties through a removal, and the whole map is emptied by clearAllStreamIds.
        /// </summary>
        private Dictionary<long, List<SubscriptionRegEntry>> 
            d_activeStreamsMap;
        private ReaderWriterLock d_lock;
        /// <summary>
        /// Number of registered entries whose service reports needSecureLogging; it is read through
        /// subCountWithSecureLog.
        /// </summary>
        private int d_subCountWithSecureLog;

        public SubscriptionRegistry() {
            d_correlationsMap = 
                new Dictionary<CorrelationID, SubscriptionRegEntry>();
            d_activeStreamsMap      = 
                new Dictionary<long, List<SubscriptionRegEntry>>();
            d_lock                  = new ReaderWriterLock();
            d_subCountWithSecureLog = 0;
        }

        public int addEntry(CorrelationID correlationId, 
				    SubscriptionHandle userData) {
            // Takes the writer lock because both the correlation map and the secure-log counter
            // change.
            d_lock.AcquireWriterLock(Timeout.Infinite);
            try {
                return addEntryLocked(correlationId, userData);
            }
            finally {
                d_lock.ReleaseWriterLock();
            }            
        }

        /// <summary>
        /// Caller must hold the write lock. A duplicate id returns -1 and leaves the existing entry
        /// and the counter untouched. A new entry starts with no streams.
        /// </summary>
        public int addEntryLocked(CorrelationID correlationId, 
                             	  SubscriptionHandle userData) {
            if (d_correlationsMap.ContainsKey(correlationId)) {
                return ERR_NONUNIQUE_CORRELATIONID;
            }

            // The counter is bumped before insertion; the duplicate check above ensures it is
            // bumped only once while the id stays registered.
            increaseSubCountWithSecureLogIfNecessary(userData);

	    SubscriptionRegEntry correlationRegEntry = 
                new SubscriptionRegEntry(correlationId, userData);
            d_correlationsMap[correlationId] = correlationRegEntry;            
            return RESULT_SUCCESS;
        }

        /// <summary>
        /// The entry keeps the caller's list itself, so later stream removals shrink that same
        /// list. Stream ids already linked are not unlinked here; overwriteStreamIds is the variant
        /// that does that. A stream id listed twice adds the entry twice to that stream's list.
        /// </summary>
        public int setStreamIds(CorrelationID correlationId, 
                            List<long> streamIds) {
            d_lock.AcquireWriterLock(Timeout.Infinite);
            try {
                SubscriptionRegEntry correlationRegEntry = null;
                if (!d_correlationsMap.TryGetValue(correlationId, 
                                                   out correlationRegEntry)) {
                    return ERR_NONEXISTANT_CORRELATIONID;
                }
                correlationRegEntry.setStreamIds(streamIds);
                for (int i=0; i<streamIds.Count; ++i) {
                    long streamId = streamIds[i];
                    addCorrelatorForStreamLocked(correlationId, streamId, 
                                                 correlationRegEntry);
                }
                return RESULT_SUCCESS;
            }
            finally {
                d_lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Unlinks the entry from every old stream first, so streams used only by this entry leave
        /// the stream map, and then links the new ids. Example: old [1,2] and new [2,3] removes
        /// stream 1 if no other entry used it, and leaves the entry listed once under 2 and once
        /// under 3.
        /// </summary>
        public int overwriteStreamIds(CorrelationID correlationId, 
                            List<long> newStreamIds) {
            d_lock.AcquireWriterLock(Timeout.Infinite);
            try {
                SubscriptionRegEntry correlationRegEntry = null;
                if (!d_correlationsMap.TryGetValue(correlationId, 
                                                   out correlationRegEntry)) {
                    return ERR_NONEXISTANT_CORRELATIONID;
                }
                IList<long> oldStreamIds = correlationRegEntry.streamIds();
                // Iterating the entry's own list is sound here because
                // removeCorrelatorFromStreamLocked edits only the lists in the stream map.
                for (int i = 0; i < oldStreamIds.Count; ++i) {
                    long streamId = oldStreamIds[i];
                    removeCorrelatorFromStreamLocked(correlationId, streamId);
                }

                correlationRegEntry.setStreamIds(newStreamIds);

                for (int i=0; i<newStreamIds.Count; ++i) {
                    long streamId = newStreamIds[i];
                    addCorrelatorForStreamLocked(correlationId, streamId, 
                                                 correlationRegEntry);
                }
                return RESULT_SUCCESS;
            }
            finally {
                d_lock.ReleaseWriterLock();
            }
        }   

        /// <summary>
        /// Returns the removed entry, or null when the id is unknown.
        /// </summary>
        public SubscriptionRegEntry removeEntry(CorrelationID correlationId) { 
            d_lock.AcquireWriterLock(Timeout.Infinite);
            try {
                return removeEntryLocked(correlationId);
            }
            finally {
                d_lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Returns the entries that lost their last stream, or null if the stream id was not
        /// registered.
        /// </summary>
        public List<SubscriptionRegEntry> removeSubscriptionEntries(
                                                           long streamId) {
            d_lock.AcquireWriterLock(Timeout.Infinite);
            try {
                return removeSubscriptionEntryLocked(streamId);
            }
            finally {
                d_lock.ReleaseWriterLock();
            }
        }

        public SubscriptionRegEntry findEntry(CorrelationID correlationId) { 
            d_lock.AcquireReaderLock(Timeout.Infinite);
            try {
                return findEntryLocked(correlationId);
            }
            finally {
                d_lock.ReleaseReaderLock();
            }
        }

        public SubscriptionRegEntry findEntryLocked(CorrelationID correlationId) {
            SubscriptionRegEntry correlationRegEntry = null;
            d_correlationsMap.TryGetValue(correlationId, 
						out correlationRegEntry);
            return correlationRegEntry;
        }

        /// <summary>
        /// Appends to the caller's list rather than returning a new one. Nothing is added for an
        /// unknown stream.
        /// </summary>
        public virtual void findSubscriptionEntries(List<SubscriptionRegEntry> 
                                             correlationRegEntries, 
                                             long streamId) {
            d_lock.AcquireReaderLock(Timeout.Infinite);
            try {
                List<SubscriptionRegEntry> corList = null;
                if (d_activeStreamsMap.TryGetValue(streamId, out corList)) {
                    correlationRegEntries.AddRange(corList);
                }
            }
            finally {
                d_lock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// An entry linked to several streams is appended once for each of those streams.
        /// </summary>
        public void findAllSubscriptionEntries(List<SubscriptionRegEntry> 
                                               correlationRegEntries) {
            d_lock.AcquireReaderLock(Timeout.Infinite);
            try {
                correlationRegEntries.Capacity = d_activeStreamsMap.Count;
                foreach (List<SubscriptionRegEntry> it in
                         d_activeStreamsMap.Values) {
                    if (it != null) {
                        correlationRegEntries.AddRange(it);
                    }
                }
            }
            finally {
                d_lock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Manual locking for callers that chain the Locked methods. ReaderWriterLock is tied to
        /// the calling thread, so each lockRead must be matched by unLockRead on the same thread,
        /// and likewise for lockWrite and unLockWrite.
        /// </summary>
        public void lockRead() {
            d_lock.AcquireReaderLock(Timeout.Infinite);
        }

        public bool isReadLockedByCurrentThread() {
            return d_lock.IsReaderLockHeld;
        }

        public void unLockRead() {
            d_lock.ReleaseReaderLock();
        }

        public void lockWrite() {
            d_lock.AcquireWriterLock(Timeout.Infinite);
        }

        public void unLockWrite() {
            d_lock.ReleaseWriterLock();
        }

        /// <summary>
        /// Caller must hold the write lock. Drops the stream key, then removes the stream from each
        /// entry's list. Entries that still have streams are taken out of the returned list, so
        /// what remains are the entries whose last stream this was, and
        /// removeStreamFromCorrelatorLocked has already deleted those from the correlation map.
        /// Example: A on [5] and B on [5,6]; removing 5 returns [A], unregisters A, and leaves B
        /// with [6].
        /// </summary>
        public List<SubscriptionRegEntry> 
        removeSubscriptionEntryLocked(long streamId) {
            List<SubscriptionRegEntry> corList = null;
            if (d_activeStreamsMap.TryGetValue(streamId, out corList)) {
                // The key is removed before the loop, so the returned list is detached from the
                // registry and can be pruned freely.
                d_activeStreamsMap.Remove(streamId);

                int numCorrl = corList.Count;
                for (int i = 0; i < numCorrl; ++i) {
                    bool streamIdLeft = removeStreamFromCorrelatorLocked(
                                        streamId, corList[i]);
                    if (!streamIdLeft) {
                        // Stepping i and numCorrl back keeps the index on the element that shifted
                        // into this slot.
                        corList.RemoveAt(i);
                        --i;
                        --numCorrl;
                    }
                }
            }
            return corList;
        }

        /// <summary>
        /// Caller must hold the write lock. Decrements the secure-log counter, unlinks the entry
        /// from each of its streams, and only then deletes it from the correlation map.
        /// </summary>
        public SubscriptionRegEntry removeEntryLocked(CorrelationID correlationId) { 
            SubscriptionRegEntry correlationRegEntry = null;
            if (!d_correlationsMap.TryGetValue(correlationId, out correlationRegEntry)) {
                return null;
            }

            decreaseSubCountWithSecureLogIfNecessary(
                correlationRegEntry.subscriptionHandle());

            IList<long> streamIds = correlationRegEntry.streamIds();
            for (int i = 0; i < streamIds.Count; ++i) {
                long streamId = streamIds[i];
                removeCorrelatorFromStreamLocked(correlationId, streamId);
            }
            d_correlationsMap.Remove(correlationId);

            return correlationRegEntry;
        }

        /// <summary>
        /// Creates the stream's list on first use. It does not check whether the entry is already
        /// present.
        /// </summary>
        private void addCorrelatorForStreamLocked(CorrelationID correlationId, 
				long streamId, SubscriptionRegEntry entry) {
            List<SubscriptionRegEntry> corrEntries = null;
            if (!d_activeStreamsMap.TryGetValue(streamId, out corrEntries)) {
                corrEntries = new List<SubscriptionRegEntry>(
                                        DEFAULT_NUM_STREAMS_PER_CORRELATOR);
                d_activeStreamsMap[streamId] = corrEntries;
            }
            corrEntries.Add(entry);
        }

        /// <summary>
        /// Removes only the first entry whose correlation id matches by Equals. Once the list is
        /// empty, the stream key is deleted so removals leave no empty lists behind.
        /// </summary>
        private void removeCorrelatorFromStreamLocked(CorrelationID 
                                                      correlationId, 
                                                      long streamId) {
            List<SubscriptionRegEntry> corrEntries = null;
            if (d_activeStreamsMap.TryGetValue(streamId, out corrEntries)) {
		for(int i = 0; i < corrEntries.Count; ++i) {
                    if (corrEntries[i].correlationId().Equals(correlationId)) {
                        corrEntries.RemoveAt(i);
                        break;
                    }
                }
                if (corrEntries.Count <= 0) {
                    d_activeStreamsMap.Remove(streamId);
                }
            }
        }

        /// <summary>
        /// Removes the first occurrence of streamId from the entry's list. If that empties the
        /// list, the entry is deleted from the correlation map and the counter is decremented, but
        /// only if the entry was still there. It returns true whenever the list is empty and false
        /// while streams remain.
        /// </summary>
        private bool 
        removeStreamFromCorrelatorLocked(long streamId,
                                        SubscriptionRegEntry corRegEntry) {
            IList<long> streamList = corRegEntry.streamIds();
            for (int i = 0; i < streamList.Count; ++i) {
                if (streamId == streamList[i]) {
                    streamList.RemoveAt(i);
                    break;
                }
            }

            if (streamList.Count == 0) {
                SubscriptionRegEntry correlationRegEntry = null;
                if (d_correlationsMap.TryGetValue(corRegEntry.correlationId(), 
                                                   out correlationRegEntry)) {
                    d_correlationsMap.Remove(corRegEntry.correlationId());
                    decreaseSubCountWithSecureLogIfNecessary(
                        correlationRegEntry.subscriptionHandle());
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlinks every stream from every entry, empties the stream map, and appends each
        /// registered entry whose status is not cancelled. The entries themselves stay in the
        /// correlation map with empty stream lists.
        /// </summary>
        public void clearAllStreamIds(
                          List<SubscriptionRegEntry> correlationRegEntries) {
            d_lock.AcquireWriterLock(Timeout.Infinite);
            try {
                correlationRegEntries.Capacity = d_activeStreamsMap.Count;
                foreach (List<SubscriptionRegEntry> it in
                         d_activeStreamsMap.Values) {
                    foreach (SubscriptionRegEntry it2 in it) {
                        // Lists are cleared in place. An entry listed under several streams is
                        // cleared more than once, which has no further effect.
                        it2.streamIds().Clear();
                    }
                }

                d_activeStreamsMap.Clear();
                foreach (SubscriptionRegEntry it in d_correlationsMap.Values) {
		    SubscriptionHandle sub = it.subscriptionHandle();
                    if (sub.subscriptionStatus() != STATUS_CANCELED) {
                        correlationRegEntries.Add(it);
                    }
                }
            }
            finally {
                d_lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Read under the reader lock so the value is taken while no writer holds the lock.
        /// </summary>
        public int subCountWithSecureLog() {
            d_lock.AcquireReaderLock(Timeout.Infinite);
            try {
                return d_subCountWithSecureLog;
            }
            finally {
                d_lock.ReleaseReaderLock();
            }
        }

        public void increaseSubCountWithSecureLog() {
	    d_lock.AcquireWriterLock(Timeout.Infinite);
	    ++d_subCountWithSecureLog;
	    d_lock.ReleaseReaderLock();
        }

        /// <summary>
        /// Only subscriptions whose service needs secure logging are counted; a null service counts
        /// as not needing it. Callers hold the write lock.
        /// </summary>
        private void increaseSubCountWithSecureLogIfNecessary(SubscriptionHandle subscriptionHandle) {
            ServiceImpl service = subscriptionHandle.serviceImpl();
            if (service != null && service.needSecureLogging()) {
                ++d_subCountWithSecureLog;
            }
        }

        /// <summary>
        /// Relies on needSecureLogging giving the same answer as when the entry was added;
        /// otherwise the count no longer matches the registered entries.
        /// </summary>
        private void decreaseSubCountWithSecureLogIfNecessary(SubscriptionHandle subscriptionHandle) {
            ServiceImpl service = subscriptionHandle.serviceImpl();
            if (service != null && service.needSecureLogging()) {
                --d_subCountWithSecureLog;
            }
        }

        /// <summary>
        /// Per-subscription record holding its correlation id, its handle and the stream ids it is
        /// linked to. The registry edits the returned stream list directly, so that list must stay
        /// in step with the stream map.
        /// </summary>
        public sealed class SubscriptionRegEntry {
            private List<long>      d_streamIds;
            private CorrelationID       d_correlationId;
            private SubscriptionHandle  d_subscriptionHandle;

            public SubscriptionRegEntry(CorrelationID correlationId, 
					SubscriptionHandle subscriptionHandle) {
                d_correlationId      = correlationId;
                d_streamIds          = 
                    new List<long>(DEFAULT_NUM_STREAMS_PER_CORRELATOR);
                d_subscriptionHandle = subscriptionHandle;
            }

            public List<long> streamIds() {
                return d_streamIds;
            }

            public CorrelationID correlationId() {
                return d_correlationId;
            }

            public SubscriptionHandle subscriptionHandle() {
                return d_subscriptionHandle;
            }

            public void setSubscriptionHandle(SubscriptionHandle userData) {
                d_subscriptionHandle = userData;
            }

            /// <summary>
            /// Stores the reference, not a copy.
            /// </summary>
            public void setStreamIds(List<long> streamIds) {
                d_streamIds = streamIds;
            }
        }
    }
}
