/*
 * Creates TopicImpl objects, each given a fresh local id from an atomic counter that counts
 * downward from the start value.
 */
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal class TopicImplFactory
    {
        private readonly JaltetraAtomicLong lastLocalTopicId;

        public TopicImplFactory(long initialTopicId)
        {
            lastLocalTopicId = new JaltetraAtomicLong(initialTopicId);
        }

        public TopicImpl MakeTopic(
            TopicString.FromUser    uts,
            TopicString.Normalized  resolvedUts,
            ServiceImpl             service)
        {
            return new TopicImpl(uts, resolvedUts, GenerateNextTopicId(), service);
        }

        /// <summary>
        /// Atomic decrement-then-read gives concurrent callers distinct ids. Starting from -1, the
        /// ids run -2, -3, and so on.
        /// </summary>
        private long GenerateNextTopicId()
        {
            return lastLocalTopicId.decrementAndGet();
        }
    }
}
