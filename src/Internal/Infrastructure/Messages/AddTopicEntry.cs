/*
 * Record that pairs a numeric topic id with a topic string. Codec visitors read it, and
 * manipulators write it, with their returned values stored back into the fields. Ids 0 and 1 index
 * ATTRIBUTE_INFO_ARRAY directly, topic id first and topic second. A new or reset instance holds id
 * 0 and an empty string.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class AddTopicEntry :
        IEncodableSequence
    {
        /// <summary>
        /// Order must match the id constants: entry 0 describes topicId and entry 1 describes
        /// topic.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(0, 1, "topicId"),
            new AttributeInfo(1, 4, "topic") };

        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_TOPIC_ID = 0;
        public const int ATTRIBUTE_ID_TOPIC = 1;
        public const int ATTRIBUTE_INDEX_TOPIC_ID = 0;
        public const int ATTRIBUTE_INDEX_TOPIC = 1;

        public const string CLASS_NAME = "AddTopicEntry";

        private long d_topicId;
        /// <summary>
        /// Starts as an empty string, but SetTopic and a manipulator can both store null.
        /// </summary>
        private string d_topic;

        public AddTopicEntry() {
            init();
        }

        public void Reset() {
            init();
        }

        private void init() {
            d_topicId = 0;
            d_topic = "";
        }

        public long TopicId() {
            return d_topicId;
        }

        public string Topic() {
            return d_topic;
        }

        public void SetTopicId(long topicId)
        {
            d_topicId = topicId;
        }

        /// <summary>
        /// Stores the reference as given, with no null or length check.
        /// </summary>
        public void SetTopic(string topic)
        {
            d_topic = topic;
        }

        public object CreateNewInstance()
        {
            return new AddTopicEntry();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_TOPIC_ID:
                    return ATTRIBUTE_INFO_ARRAY[0];
                case ATTRIBUTE_ID_TOPIC:
                    return ATTRIBUTE_INFO_ARRAY[1];
                default:
                    // Any id other than 0 or 1 yields null.
                    return null;
            }
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_ID:
                    visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[0]);
                    break;
                case ATTRIBUTE_ID_TOPIC:
                    visitor.visitAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[1]);
                    break;
                default:
                    // Unknown ids throw ArgumentException, unlike LookupAttributeInfo.
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_ID:
                    d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[0]);
                    break;
                case ATTRIBUTE_ID_TOPIC:
                    // The returned string replaces d_topic, since strings cannot be changed in
                    // place.
                    d_topic = manipulator.manipulateAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[1]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Manipulates topic id, then topic. An exception in the second call leaves the first
        /// already updated.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[0]);
            d_topic = manipulator.manipulateAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }
    }
}
