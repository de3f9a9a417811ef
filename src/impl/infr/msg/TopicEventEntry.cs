/*
 * Wraps a single topic string so the generic codec can read and write it through visitor and
 * manipulator callbacks. ATTRIBUTE_INFO_ARRAY holds one descriptor, whose id and index are both 0.
 * The id-based methods accept only that id: AccessAttribute and ManipulateAttribute throw
 * ArgumentException for any other, while LookupAttributeInfo returns null. The constructor and
 * reset both run init, which sets the topic to an empty string.
 */
using System;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class TopicEventEntry : EncodeableSequence, Encodeable, ICloneable
    {
        public void reset()
        {
            init();
        }
        private void init()
        {
            // After construction or reset the topic is an empty string rather than null, until a
            // setter or manipulator stores another value.
            d_topic = "";
        }
        /*
         * Class attributes
         */
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY
            = new AttributeInfo[] { 
                new AttributeInfo(ATTRIBUTE_ID_TOPIC, 
                                  4,
                                  "topicId")
        };
        /// Number of attributes of this class.
        /// 
        public const int NUM_ATTRIBUTES = 1;

        /// Attribute index of 'topic'.
        /// 
        public const int ATTRIBUTE_INDEX_TOPIC = 0;

        /// Attribute id of 'topic'.
        /// 
        public const int ATTRIBUTE_ID_TOPIC = 0;

        public const string CLASS_NAME = "TopicEventEntry";

        /// topic
        private string d_topic;

        /// Create an object of type TopicEventEntry
        /// 
        public TopicEventEntry()
        {
            init();
        }


        /// Return the value of the 'topic ' attribute
        /// of this object.
        /// 
        public string topic()
        {
            return d_topic;
        }

        /// Set the value of the 'topic' attribute
        /// of this object to operand.
        /// 
        public void setTopic(string topic)
        {
            d_topic = topic;
        }

        public object Clone()
        {
            // Always throws NotSupportedException, even though the class declares ICloneable.
            throw new NotSupportedException();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch(id) {
                case ATTRIBUTE_ID_TOPIC:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC];
            }
            // Any id other than ATTRIBUTE_ID_TOPIC returns null here instead of throwing.
            return null;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId) 
        {
            switch (attributeId) {
                case ATTRIBUTE_ID_TOPIC: {
                    // Only reads the field; the visitor's handling has no way to change d_topic.
                    visitor.visitAttribute(d_topic, 
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
                } break;
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                            attributeId);
            }
            return 0;
        }
        public int AccessAttributes(AttributeVisitor visitor) 
        {
            visitor.visitAttribute(d_topic, 
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
            return 0;
        }

        public int ManipulateAttribute
            (AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId) {
                case ATTRIBUTE_ID_TOPIC: {
                    // The manipulator's return value replaces d_topic, which is how a manipulator
                    // changes the topic.
                    d_topic = manipulator.manipulateAttribute(d_topic, 
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
                } break;
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                            attributeId);
            }
            return 0;
        }
        public int ManipulateAttributes
            (AttributeManipulator manipulator)
        {
            // There is only one attribute, so this has the same effect as ManipulateAttribute
            // called with ATTRIBUTE_ID_TOPIC.
            d_topic = manipulator.manipulateAttribute(d_topic, 
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
            // Returns 0 whatever the manipulator does.
            return 0;
        }
    }
}
