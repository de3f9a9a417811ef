/*
 * Maps each CorrelationID to an entry holding caller-supplied user data, with every map access
 * guarded by one ReaderWriterLock. The public add, remove and find methods take the writer or
 * reader lock and delegate to matching _unlocked methods. Those _unlocked methods touch the
 * Dictionary directly, so callers must first take the lock themselves through lockRead or
 * lockWrite and release it through the matching unlock. Entries are returned by reference, so a
 * caller can change their user data later without going back through the map.
 */
using System;
using System.Threading;
using System.Collections.Generic;
namespace Talrotrolp.Bravelor.impl
{
    class CorrelationRegistry
    {
        /// <summary>
        /// addEntry returns 0 on success or ERR_NONUNIQUE_CORRELATIONID when the ID is already
        /// registered.
        /// </summary>
        public const int ERR_NONUNIQUE_CORRELATIONID = -1;
        public const int ERR_NONEXISTANT_STREAMID = -2;
        public const int ERR_NONEXISTANT_CORRELATIONID = -3;
        public const int ERR_CORRELATOR_TIME_MISMATCH = -4;

        /// <summary>
        /// Pairs an ID with its user data; setUserData changes the data in place, and every holder
        /// of the entry sees the change.
        /// </summary>
        public sealed class CorrelationRegEntry
        {
            internal CorrelationID d_correlationId;
            internal object d_userData;

            public CorrelationRegEntry(CorrelationID correlationId, 
                                       object userData)
            {
                d_correlationId = correlationId;
                d_userData = userData;
            }

            public CorrelationID correlationId()
            {
                return d_correlationId;
            }
            public object userData()
            {
                return d_userData;
            }

            public void setUserData(Object userData)
            {
                d_userData = userData;
            }
        }

        private const int DEFAULT_NUM_STREAMS_PER_CORRELATOR = 3;
        private Dictionary<CorrelationID, CorrelationRegEntry> d_correlationsMap;
        /// <summary>
        /// Allows many concurrent readers or one writer; every acquisition here waits without a
        /// timeout.
        /// </summary>
        ReaderWriterLock d_lock;

        public CorrelationRegistry()
        {
            d_correlationsMap = new Dictionary<CorrelationID, CorrelationRegEntry>();
            d_lock = new ReaderWriterLock();
        }

        public int addEntry(CorrelationID correlationId, object userData)
        {       
            // Holding the writer lock across the check and the insert keeps two threads from both
            // adding the same ID.
            d_lock.AcquireWriterLock(Timeout.Infinite);
            try {
                return addEntry_unlocked(correlationId, userData);
            }finally {
                d_lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Caller must hold the write lock; a duplicate ID returns -1 and leaves the existing entry
        /// and its user data unchanged.
        /// </summary>
        public int addEntry_unlocked(CorrelationID correlationId, object userData)
        {
            if (d_correlationsMap.ContainsKey(correlationId))
            {
                return ERR_NONUNIQUE_CORRELATIONID;
            }
            d_correlationsMap.Add(correlationId, new CorrelationRegEntry(correlationId, userData));
            return 0;
		
        }

        /// <summary>
        /// Returns the removed entry, or null when the ID was not registered.
        /// </summary>
        public CorrelationRegEntry removeEntry(CorrelationID correlationId)
        {
            d_lock.AcquireWriterLock(Timeout.Infinite);
            try {
                return removeEntry_unlocked(correlationId);
            }finally {
                d_lock.ReleaseWriterLock();
            }
        }

        public CorrelationRegEntry findEntry(CorrelationID correlationId)
        {
            d_lock.AcquireReaderLock(Timeout.Infinite);
            try {
                return findEntry_unlocked(correlationId);
            }finally {
                d_lock.ReleaseReaderLock();
            }

        }

        /// <summary>
        /// Caller must hold the read or the write lock; returns null when the ID is absent.
        /// </summary>
        public CorrelationRegEntry findEntry_unlocked(CorrelationID correlationId)
        {
            CorrelationRegEntry entry = null;
            d_correlationsMap.TryGetValue(correlationId, out entry);
            return entry;
        }

        /// <summary>
        /// Lets a caller run several _unlocked lookups under one lock; each call must be paired
        /// with unLockRead on the same thread.
        /// </summary>
        public void lockRead()
        {
            d_lock.AcquireReaderLock(Timeout.Infinite);
        }

        /// <summary>
        /// Reports only whether this thread holds the reader lock, not the writer lock.
        /// </summary>
        public bool isReadLockedByCurrentThread()
        {
            return d_lock.IsReaderLockHeld;
        }
        public void unLockRead()
        {
            d_lock.ReleaseReaderLock();
        }

        /// <summary>
        /// Must be paired with unLockWrite on the same thread; needed around addEntry_unlocked and
        /// removeEntry_unlocked.
        /// </summary>
        public void lockWrite()
        {
            d_lock.AcquireWriterLock(Timeout.Infinite);
        }

        public void unLockWrite()
        {
            d_lock.ReleaseWriterLock();
        }

        /// <summary>
        /// Looks the entry up first so it can be returned after removal; an absent ID returns null
        /// and changes nothing.
        /// </summary>
        public CorrelationRegEntry removeEntry_unlocked(CorrelationID correlationId)
        {
            CorrelationRegEntry entry = null;
            if (d_correlationsMap.TryGetValue(correlationId, out entry))
            {
                d_correlationsMap.Remove(correlationId);
            }
            return entry;
        }
    }
} 
