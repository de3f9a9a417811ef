/*
 * Maps each CorrelationID to an entry that holds the id and its user data, all guarded by one
 * ReaderWriterLock. Count and FindEntry take the reader lock themselves. AddEntry, RemoveEntry and
 * RemoveEntryList take the writer lock. Each of these waits without a timeout. The Unlocked
 * methods do no locking, so a caller must bracket them with LockWrite/UnLockWrite, or with
 * LockRead/UnLockRead for FindEntryUnlocked, which lets several steps run under one lock.
 */
using System.Collections.Generic;
using System.Threading;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// This class track registered <c>CorrelationIds</c> and its <c>userData</c>.
    /// Add and remove operations on the registry are protected with a reader writer lock.
    /// The locking can be avoided by using the "unlocked" version of the operation.
    /// </summary>
    internal class CorrelationRegistry
    {
        /// <summary>
        /// Returned by AddEntry and AddEntryUnlocked when the id is already registered; a
        /// successful add returns 0.
        /// </summary>
        public const int NonUniqueCorrelationIdError = -1;

        private readonly Dictionary<CorrelationID, CorrelationRegEntry> correlationsMap;
        private readonly ReaderWriterLock @lock;

        public CorrelationRegistry()
        {
            this.correlationsMap = new Dictionary<CorrelationID, CorrelationRegEntry>();
            this.@lock = new ReaderWriterLock();
        }

        public int Count
        {
            get
            {
                this.@lock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return this.correlationsMap.Count;
                }
                finally
                {
                    this.@lock.ReleaseReaderLock();
                }
            }
        }

        public int AddEntry(CorrelationID correlationId, object userData)
        {
            this.@lock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                return this.AddEntryUnlocked(correlationId, userData);
            }
            finally
            {
                this.@lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// An existing id is not overwritten: its entry and user data stay, and the call returns
        /// -1.
        /// </summary>
        public int AddEntryUnlocked(CorrelationID correlationId, object userData)
        {
            if (this.correlationsMap.ContainsKey(correlationId))
            {
                return NonUniqueCorrelationIdError;
            }

            this.correlationsMap.Add(correlationId, new CorrelationRegEntry(correlationId, userData));

            return 0;
        }

        public virtual CorrelationRegEntry RemoveEntry(CorrelationID correlationId)
        {
            this.@lock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                return this.RemoveEntryUnlocked(correlationId);
            }
            finally
            {
                this.@lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Removes every listed id under a single writer lock, so no reader sees a partly removed
        /// list; ids that are not registered are skipped.
        /// </summary>
        public void RemoveEntryList(IList<CorrelationID> cids)
        {
            this.@lock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                foreach (var cid in cids)
                {
                    this.RemoveEntryUnlocked(cid);
                }
            }
            finally
            {
                this.@lock.ReleaseWriterLock();
            }
        }

        public CorrelationRegEntry FindEntry(CorrelationID correlationId)
        {
            this.@lock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                return this.FindEntryUnlocked(correlationId);
            }
            finally
            {
                this.@lock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Returns null when the id is absent, because TryGetValue leaves the out value at its
        /// default.
        /// </summary>
        public CorrelationRegEntry FindEntryUnlocked(CorrelationID correlationId)
        {
            this.correlationsMap.TryGetValue(correlationId, out var value);
            return value;
        }

        /// <summary>
        /// Pair each Lock call with the matching UnLock on the same thread, because
        /// ReaderWriterLock tracks ownership per thread.
        /// </summary>
        public void LockRead()
        {
            this.@lock.AcquireReaderLock(Timeout.Infinite);
        }

        public void UnLockRead()
        {
            this.@lock.ReleaseReaderLock();
        }

        public void LockWrite()
        {
            this.@lock.AcquireWriterLock(Timeout.Infinite);
        }

        public void UnLockWrite()
        {
            this.@lock.ReleaseWriterLock();
        }

        /// <summary>
        /// Returns the removed entry, or null when the id was not registered.
        /// </summary>
        public CorrelationRegEntry RemoveEntryUnlocked(CorrelationID correlationId)
        {
            if (this.correlationsMap.TryGetValue(correlationId, out var value))
            {
                this.correlationsMap.Remove(correlationId);
            }

            return value;
        }

        public sealed class CorrelationRegEntry
        {
            public CorrelationRegEntry(CorrelationID correlationId, object userData)
            {
                this.CorrelationId = correlationId;
                this.UserData = userData;
            }

            public CorrelationID CorrelationId { get; }

            public object UserData { get; }
        }
    }
}
