/*
 * Wraps one topic string as a one-attribute encodable sequence. TopicAvailableEvent and
 * TopicUnavailableEvent use it as the item type of their lists. Attribute id 0 maps to index 0 of
 * ATTRIBUTE_INFO_ARRAY, under the name topicId. Encoding reads d_topic through AccessAttribute(s).
 * Decoding replaces d_topic with whatever the manipulator returns through ManipulateAttribute(s).
 */
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class TopicEventEntry : IEncodableSequence
    {
        /// <summary>
        /// Declared with only an id, a number and a name. Unlike the list attributes of the event
        /// classes, it gives no item prototype and no datatype.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(TopicEventEntry.ATTRIBUTE_ID_TOPIC, 4, "topicId")
        };

        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_TOPIC = 0;

        public const int ATTRIBUTE_INDEX_TOPIC = 0;

        public const string CLASS_NAME = "TopicEventEntry";

        /// <summary>
        /// Starts empty rather than null, so topic() on a new or reset entry returns a non-null
        /// string.
        /// </summary>
        private string d_topic;

        public TopicEventEntry()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_topic = "";
        }

        public string topic()
        {
            return d_topic;
        }

        /// <summary>
        /// Stores the value as given, with no null or format check; the visitor later receives it
        /// unchanged.
        /// </summary>
        public void setTopic(string topic)
        {
            d_topic = topic;
        }

        /// <summary>
        /// Builds a new entry with an empty topic, independent of this entry's state.
        /// </summary>
        public object CreateNewInstance()
        {
            return new TopicEventEntry();
        }

        /// <summary>
        /// Only id 0 is known. Other ids give null here but an ArgumentException in the Access and
        /// Manipulate methods.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            if (id == ATTRIBUTE_ID_TOPIC)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC];
            }
            return null;
        }

        public int AccessAttribute(
            AttributeVisitor visitor,
            int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_TOPIC)
            {
                {
                    visitor.visitAttribute(
                        d_topic,
                        ATTRIBUTE_INFO_ARRAY[TopicEventEntry.ATTRIBUTE_INDEX_TOPIC]);
                }
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            {
                visitor.visitAttribute(
                    d_topic,
                    ATTRIBUTE_INFO_ARRAY[TopicEventEntry.ATTRIBUTE_INDEX_TOPIC]);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int ManipulateAttribute(
            AttributeManipulator manipulator,
            int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_TOPIC)
            {
                {
                    // Strings are immutable, so the manipulator's result must be assigned back for
                    // a decoded topic to take effect.
                    d_topic =
                        manipulator.manipulateAttribute(
                            d_topic,
                            ATTRIBUTE_INFO_ARRAY[TopicEventEntry.ATTRIBUTE_INDEX_TOPIC]);
                }
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            {
                d_topic =
                    manipulator.manipulateAttribute(
                        d_topic,
                        ATTRIBUTE_INFO_ARRAY[TopicEventEntry.ATTRIBUTE_INDEX_TOPIC]);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }
    }
}
