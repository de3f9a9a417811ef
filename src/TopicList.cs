/*
 * A public wrapper that forwards each call to one TopicListImpl and turns its integer statuses
 * into TopicStatus. It accepts topics as strings or as TopicSubscribed messages, and lookups go by
 * position or by correlation id.
 */
namespace Talrotrolp.Bravelor
{
    using System;
    using Talrotrolp.Bravelor.Internal;

    /// <summary>
    /// A list of topics to create with ProviderSession.CreateTopics, and afterwards the status,
    /// correlation id and message of each.
    /// </summary>
    public class TopicList : ITopicList
    {
        /// <summary>
        /// The state of one topic of the list; the internal status number is cast to it.
        /// </summary>
        public enum TopicStatus
        {
            /// <summary>
            /// These numbers are what the internal list stores and what Status and StatusAt cast
            /// back, so they must stay as set.
            /// </summary>
            NOT_CREATED = 0,
            CREATED = 1,
            FAILURE = 2
        }

        private TopicListImpl d_topicList;

        public TopicList()
        {
            // Topics added later start with the NOT_CREATED status passed here.
            d_topicList = new TopicListImpl((int)TopicStatus.NOT_CREATED);
        }

        public int Size
        {
            get { return d_topicList.Size(); }
        }

        public void Add(string topic)
        {
            // Each call makes a new CorrelationID, so two adds of the same topic string get
            // different ids.
            Add(topic, new CorrelationID());
        }

        public void Add(string topic, CorrelationID correlationId)
        {
            d_topicList.Add(topic, correlationId);
        }

        public void Add(Message message)
        {
            // The null check comes before a correlation id is made for the message.
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            Add(message, new CorrelationID());
        }

        /// <summary>
        /// Only TopicSubscribed messages are accepted; their topic string and topic id are stored
        /// together.
        /// </summary>
        public void Add(Message message, CorrelationID correlationId)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Only the root element name is checked. For a TopicSubscribed message, its "topic"
            // string and the message's topic id are stored together; any other type throws.
            if (message.AsElement.Name.Equals(Names.TopicSubscribed))
            {
                d_topicList.Add(
                    message.GetElementAsString(Name.GetName("topic")), correlationId, ((MessageImpl)message).topicId());
            }
            else
            {
                throw new ArgumentException("Invalid message to add into topic list");
            }
        }

        public CorrelationID CorrelationIdAt(int index)
        {
            return d_topicList.GetCorrelationId(index);
        }

        public string TopicString(CorrelationID correlationId)
        {
            return d_topicList.GetTopicString(correlationId);
        }

        public string TopicStringAt(int index)
        {
            return d_topicList.GetTopicString(index);
        }

        public TopicStatus Status(CorrelationID correlationId)
        {
            return (TopicStatus)d_topicList.GetStatus(correlationId);
        }

        public TopicStatus StatusAt(int index)
        {
            return (TopicStatus)d_topicList.GetStatus(index);
        }

        public Message Message(CorrelationID correlationId)
        {
            return d_topicList.GetMessage(correlationId);
        }

        public Message MessageAt(int index)
        {
            return d_topicList.GetMessage(index);
        }

        /// <summary>
        /// Returns the wrapped list itself, so library code that changes it changes what this
        /// object reports.
        /// </summary>
        internal TopicListImpl impl()
        {
            return d_topicList;
        }
    }
}
