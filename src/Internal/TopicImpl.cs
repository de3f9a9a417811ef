/*
 * Keeps the state of one topic: the user-given, normalized, resolved and backend topic strings,
 * the owning service and a fixed id. Three mutable values share one lock: a creation count, a
 * sequence number and an activation flag. IsCreated is true while the count is above zero, and
 * IsActive reports the activation flag. The topic-string properties and SequenceNumberState are
 * plain auto-properties outside the lock.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class TopicImpl : Topic
    {
        /// <summary>
        /// Guards creationCount, sequenceNumber and notifiedActivated only.
        /// </summary>
        private readonly object mutex;
        private readonly bool   isTopicAnnouncementTopic;
        private          int    creationCount;
        private          int    sequenceNumber;
        private          bool   notifiedActivated;

        public TopicImpl(
            TopicString.FromUser             uts,
            TopicString.Normalized           normalizedTopic,
            long                             topicId,
            ServiceImpl                      service)
        {
            mutex                     = new object();
            UserTopic                 = uts;
            NormalizedTopic           = normalizedTopic;
            TopicId                   = topicId;
            this.Service              = service;
            // Computed once from the constructor's normalized topic; assigning NormalizedTopic
            // later does not update it.
            isTopicAnnouncementTopic  = TopicString.Util.isTopicAnnouncementTopic(NormalizedTopic);
            this.SequenceNumberState  = SequenceNumberState.SequenceNumberNotSet;
        }

        public SequenceNumberState SequenceNumberState { get; set; }

        public TopicString.FromUser UserTopic { get; set; }

        public TopicString.FromBackEnd BackendTopic { get; set; }

        public TopicString.Resolved ResolvedTopic { get; set; }

        public TopicString.Normalized NormalizedTopic { get; set; }

        public ServiceImpl Service { get; }

        public long TopicId { get; }

        Service Topic.Service => this.Service;

        public bool NotifiedActivated
        {
            get
            {
                lock (mutex)
                {
                    return notifiedActivated;
                }
            }

            set
            {
                lock (mutex)
                {
                    notifiedActivated = value;
                }
            }
        }

        public bool IsCreated()
        {
            lock (mutex)
            {
                return creationCount > 0;
            }
        }

        /// <summary>
        /// Returns the new count; for example, the first call moves 0 to 1, and IsCreated then
        /// turns true.
        /// </summary>
        public int IncrementCreationCount()
        {
            lock (mutex)
            {
                return ++creationCount;
            }
        }

        /// <summary>
        /// Nothing holds the count at zero; below zero, IsCreated reports false.
        /// </summary>
        public int DecrementCreationCount()
        {
            lock (mutex)
            {
                return --creationCount;
            }
        }

        public bool IsActive()
        {
            return NotifiedActivated;
        }

        public bool IsControlTopic()
        {
            return IsTopicAnnouncementTopic();
        }

        public bool IsTopicAnnouncementTopic()
        {
            return isTopicAnnouncementTopic;
        }

        /// <summary>
        /// Stores the new number only when NumberUtils.SequenceNumbersAreOrdered(current, new)
        /// holds; otherwise the current value is kept.
        /// </summary>
        public void SetSequenceNumberIfLess(int newSequenceNumber)
        {
            lock (mutex)
            {
                if (NumberUtils.SequenceNumbersAreOrdered(sequenceNumber, newSequenceNumber))
                {
                    sequenceNumber = newSequenceNumber;
                }
            }
        }

        public int IncrementSequenceNumber(int incr)
        {
            lock (mutex)
            {
                // A zero increment on a fresh topic moves it from 0 to 1. So
                // IncrementSequenceNumber(0) and IncrementSequenceNumber(1) both return 1 the
                // first time, and later zero increments return the current value.
                if (incr == 0 && sequenceNumber == 0)
                {
                    sequenceNumber = 1;
                }

                sequenceNumber += incr;

                return sequenceNumber;
            }
        }

        /// <summary>
        /// False when no service is attached.
        /// </summary>
        public bool IsContribution()
        {
            return Service != null
                   && Service.PublisherType == PublisherType.RequestResponseContributor;
        }
    }
}
