/*
 * Decides whether one encoded entry fits in a message and when a batch of entries must be split.
 * It does this by comparing per-type overheads and entry limits from RequestTypeTraits against
 * MaximumEncodedMessageBytes.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal
{
    internal class RequestSplitter : IRequestSplitter
    {
        public const int MaximumEncodedMessageBytes = 11324620;

        private const int MaximumMessageSizeInBytes = 12582912;

        /// <summary>
        /// For example, a request overhead of 50 with Close (2 bytes per entry) allows entries of
        /// up to 11324620 - 52 = 11324568 bytes.
        /// </summary>
        public bool IsEntryValidLength<TRequest>(int requestOverhead, int entryLength) where TRequest : IEncodableSequence
        {
            int entryOverhead = RequestTypeTraits.PerEntryOverhead<TRequest>();
            int totalOverhead = requestOverhead + entryOverhead;

            return entryLength <= MaximumEncodedMessageBytes - totalOverhead;
        }

        public bool ShouldSplit<TRequest>(int requestOverhead, int numEntries) where TRequest : IEncodableSequence
        {
            return ShouldSplit<TRequest>(requestOverhead, numEntries, 0, 0);
        }

        /// <summary>
        /// A split is needed once the type's entry limit is reached or adding the next entry would
        /// exceed the byte limit. For example, with SubscriptionRequest (6 per entry), totals 1000
        /// + 500 + 100 + 6 * 4 = 1624 for 3 existing entries, which gives false.
        /// UnsubscriptionRequest with 100000 entries returns true before any sizes are checked.
        /// </summary>
        public bool ShouldSplit<TRequest>(int requestOverhead, int numEntries, int totalEntryLengthSoFar, int nextEntryLength) where TRequest : IEncodableSequence
        {
            int numEntriesAllowed = RequestTypeTraits.EntryLimit<TRequest>();

            if (numEntries >= numEntriesAllowed)
            {
                return true;
            }

            int entryOverhead = RequestTypeTraits.PerEntryOverhead<TRequest>();

            return totalEntryLengthSoFar + nextEntryLength + requestOverhead +
                   (entryOverhead * (numEntries + 1)) > MaximumEncodedMessageBytes;
        }
    }
}
