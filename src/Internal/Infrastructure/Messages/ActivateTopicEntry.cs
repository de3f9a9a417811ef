/*
 * A two-attribute encodable record holding a 64-bit topic id and an optional int tick sequence,
 * where null means absent. Codec code reads the fields through the visitor methods. It writes them
 * through the manipulator methods, whose return values are stored back into the fields. Attribute
 * ids and array indexes are the same, so id n always maps to ATTRIBUTE_INFO_ARRAY[n]. A new or
 * reset instance has topic id 0 and no tick sequence.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class ActivateTopicEntry :
        IEncodableSequence
    {
        /// <summary>
        /// Entry order matters: position 0 must be topicId and position 1 lastTickSequence, because
        /// every switch indexes this array using the id constants.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(0, 1, "topicId"),
            new AttributeInfo(1, 1, "lastTickSequence")
        };

        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_TOPIC_ID = 0;
        public const int ATTRIBUTE_ID_LAST_TICK_SEQUENCE = 1;
        public const int ATTRIBUTE_INDEX_TOPIC_ID = 0;
        public const int ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE = 1;

        public const string CLASS_NAME = "ActivateTopicEntry";

        private long d_topicId;
        /// <summary>
        /// Nullable, so an unset sequence can be told apart from an explicit 0.
        /// </summary>
        private int? d_lastTickSequence;

        public ActivateTopicEntry() {
            init();
        }

        public void Reset() {
            init();
        }

        /// <summary>
        /// Both the topic id and any last tick sequence set before Reset are cleared.
        /// </summary>
        private void init() {
            d_topicId = 0;
            d_lastTickSequence = null;
        }

        public long TopicId() {
            return d_topicId;
        }

        /// <summary>
        /// Returns null when no sequence has been set, or after Reset.
        /// </summary>
        public int? LastTickSequence()
        {
            return d_lastTickSequence;
        }

        public void SetTopicId(long topicId)
        {
            d_topicId = topicId;
        }

        public void SetLastTickSequence(int? lastTickSequence)
        {
            d_lastTickSequence = lastTickSequence;
        }

        public object CreateNewInstance()
        {
            return new ActivateTopicEntry();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // For example, id 1 returns the lastTickSequence descriptor, and id 2 or -1 returns
            // null.
            switch (id)
            {
                case ATTRIBUTE_ID_TOPIC_ID:
                    return ATTRIBUTE_INFO_ARRAY[0];
                case ATTRIBUTE_ID_LAST_TICK_SEQUENCE:
                    return ATTRIBUTE_INFO_ARRAY[1];
                default:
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
                case ATTRIBUTE_ID_LAST_TICK_SEQUENCE:
                    // The nullable value is passed as it is, so the visitor may receive null.
                    visitor.visitAttribute(d_lastTickSequence, ATTRIBUTE_INFO_ARRAY[1]);
                    break;
                default:
                    // Ids other than 0 and 1 throw here instead of returning null as
                    // LookupAttributeInfo does.
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_lastTickSequence, ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_ID:
                    // The manipulator's result replaces the field, since a long argument is passed
                    // by value and cannot be changed through the call.
                    d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[0]);
                    break;
                case ATTRIBUTE_ID_LAST_TICK_SEQUENCE:
                    d_lastTickSequence = manipulator.manipulateAttribute(d_lastTickSequence, ATTRIBUTE_INFO_ARRAY[1]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Manipulates the fields in id order, topic id first. If the second call throws, the first
        /// field has already been reassigned.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[0]);
            d_lastTickSequence = manipulator.manipulateAttribute(d_lastTickSequence, ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }
    }
}
