/*
 * Describes to the encodable codec a record with two attributes: a topic string and an optional
 * Boolean activation-state hint. Attribute ids 0 and 1 map to the same positions in
 * ATTRIBUTE_INFO_ARRAY. The lookup, access and manipulate methods all rely on that mapping, so
 * ids, indexes and array order must change together. A fresh or Reset instance has an empty topic
 * and no hint.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    using System;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    
    #nullable enable
    internal class CreateTopicEntry : IEncodableSequence
    {
        /// <summary>
        /// Starts as the empty string; a manipulator may replace it with whatever it returns.
        /// </summary>
        private String? d_topic;

        /// <summary>
        /// Null means the hint was never set. Once set through setTopicActivationStateHint, it can
        /// be cleared only by Reset or by a manipulator.
        /// </summary>
        private Boolean? d_topicActivationStateHint;

        public CreateTopicEntry()
        {
            this.init();
        }

        public void Reset()
        {
            this.init();
        }

        /// <summary>
        /// Returns the stored topic, which is "" until a topic is set.
        /// </summary>
        public String topic()
        {
            return d_topic!;
        }

        public void setTopic(String topic)
        {
            d_topic = topic;
        }

        public Boolean? topicActivationStateHint()
        {
            return d_topicActivationStateHint;
        }

        public void setTopicActivationStateHint(Boolean hint)
        {
            d_topicActivationStateHint = hint;
        }

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_TOPIC,
                            4,
                            "topic"),
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_ACTIVATION_STATE_HINT,
                            4,
                            "topicActivationStateHint")
        };

        public object CreateNewInstance()
        {
            return new CreateTopicEntry();
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing, unlike the access and manipulate
        /// methods.
        /// </summary>
        public AttributeInfo? LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_TOPIC:
                    {
                        return ATTRIBUTE_INFO_ARRAY[0];
                    }
                case ATTRIBUTE_ID_TOPIC_ACTIVATION_STATE_HINT:
                    {
                        return ATTRIBUTE_INFO_ARRAY[1];
                    }
                default:
                    return null;
            }
        }

        public int AccessAttribute(AttributeVisitor visitor,
                                        int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC:
                    {
                        visitor.visitAttribute(d_topic,
                                   ATTRIBUTE_INFO_ARRAY[0]);
                        break;
                    }
                case ATTRIBUTE_ID_TOPIC_ACTIVATION_STATE_HINT:
                    {
                        visitor.visitAttribute(d_topicActivationStateHint,
                                   ATTRIBUTE_INFO_ARRAY[1]);
                        break;
                    }
                default:
                    throw new ArgumentException("Invalid attributeid: "
                                                      + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits the topic and then the hint, in array order.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_topic,
                       ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_topicActivationStateHint,
                       ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator,
                                            int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC:
                    {
                        // Unlike in the list types, the manipulator's return value is stored back,
                        // so it can replace the value as well as edit it.
                        d_topic = manipulator.manipulateAttribute(d_topic,
                                        ATTRIBUTE_INFO_ARRAY[0]);
                        break;
                    }
                case ATTRIBUTE_ID_TOPIC_ACTIVATION_STATE_HINT:
                    {
                        d_topicActivationStateHint = manipulator.manipulateAttribute(d_topicActivationStateHint,
                                        ATTRIBUTE_INFO_ARRAY[1]);
                        break;
                    }
                default:
                    throw new ArgumentException("Invalid attributeid: "
                                                      + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Fills the topic and then the hint, storing both results.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_topic = manipulator.manipulateAttribute(d_topic,
                                  ATTRIBUTE_INFO_ARRAY[0]);
            d_topicActivationStateHint = manipulator.manipulateAttribute(d_topicActivationStateHint,
                                  ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        private void init()
        {
            d_topic = "";
            d_topicActivationStateHint = null;
        }

        public const int NUM_ATTRIBUTES = 2;

        public const int ATTRIBUTE_ID_TOPIC = 0;

        public const int ATTRIBUTE_ID_TOPIC_ACTIVATION_STATE_HINT = 1;

        public const int ATTRIBUTE_INDEX_TOPIC = 0;

        public const int ATTRIBUTE_INDEX_TOPIC_ACTIVATION_STATE_HINT = 1;

        public const string CLASS_NAME = "ActivateTopicEntry";
    }
}
