namespace Talrotrolp.Bravelor.Internal.Infrastructure.Components
{
    /// <summary>
    /// A reference count kept by hand. Decrements may be queued and applied later in one step, so
    /// the object outlives the work that still uses it. When a decrement brings the count to zero,
    /// OnAllReferencesExhausted runs once for that decrement.
    /// </summary>
    internal abstract class ManualReferenceCounter
    {
        private readonly object key = new object();
        private int referenceCount;
        private int queuedDecrements;

        public void IncrementReferenceCount()
        {
            lock (key)
            {
                referenceCount++;
            }
        }

        public void DecrementReferenceCount()
        {
            DecrementBy(1);
        }

        /// <summary>
        /// Counts a decrement to be applied by DecrementReferenceCountByQueuedAmount.
        /// </summary>
        public void QueueReferenceDecrement()
        {
            lock (key)
            {
                queuedDecrements++;
            }
        }

        public void DecrementReferenceCountByQueuedAmount()
        {
            int amount;
            lock (key)
            {
                amount = queuedDecrements;
                queuedDecrements = 0;
            }

            DecrementBy(amount);
        }

        protected abstract void OnAllReferencesExhausted();

        private void DecrementBy(int amount)
        {
            if (amount == 0)
            {
                return;
            }

            bool exhausted;
            lock (key)
            {
                referenceCount -= amount;
                exhausted = referenceCount == 0;
            }

            // Runs outside the lock, as it releases handles owned elsewhere.
            if (exhausted)
            {
                OnAllReferencesExhausted();
            }
        }
    }
}
