/*
 * Decides, for an encodable request type and its fixed overhead, whether a single entry fits. It
 * also decides whether a request must split, either by entry count or by adding the next entry's
 * length to the running total.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface IRequestSplitter
    {
        bool IsEntryValidLength<TRequest>(int requestOverhead, int entryLength)
            where TRequest : IEncodableSequence;

        bool ShouldSplit<TRequest>(int requestOverhead, int numEntries)
            where TRequest : IEncodableSequence;

        bool ShouldSplit<TRequest>(int requestOverhead, int numEntries, int totalEntryLengthSoFar, int nextEntryLength)
            where TRequest : IEncodableSequence;
    }
}
