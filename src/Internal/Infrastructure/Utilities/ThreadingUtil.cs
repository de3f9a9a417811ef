using System;
using System.Threading;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    /// <summary>
    /// Scoped locking over a ReaderWriterLock: a guard takes the lock when it is made and
    /// releases it on Dispose, so it is meant for a using block.
    /// </summary>
    internal static class ThreadingUtil
    {
        /// <summary>
        /// Holds the reader lock of d_lock from construction until Dispose.
        /// </summary>
        internal struct ReaderLockGuard : IDisposable
        {
            private readonly ReaderWriterLock d_lock;

            public ReaderLockGuard(ReaderWriterLock rwLock)
            {
                d_lock = rwLock;
                d_lock.AcquireReaderLock(Timeout.Infinite);
            }

            public void Dispose()
            {
                d_lock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Holds the writer lock of d_lock from construction until Dispose.
        /// </summary>
        internal struct WriterLockGuard : IDisposable
        {
            private readonly ReaderWriterLock d_lock;

            public WriterLockGuard(ReaderWriterLock rwLock)
            {
                d_lock = rwLock;
                d_lock.AcquireWriterLock(Timeout.Infinite);
            }

            public void Dispose()
            {
                d_lock.ReleaseWriterLock();
            }
        }
    }
}
