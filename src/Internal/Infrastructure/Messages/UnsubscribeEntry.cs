/*
 * Wraps one 64-bit topic id as a one-attribute encodable sequence, the item type of the
 * Unsubscribe list. Attribute id 0 maps to index 0 of ATTRIBUTE_INFO_ARRAY, named topicId.
 * AccessAttribute(s) pass the id to a visitor. ManipulateAttribute(s) store whatever value the
 * manipulator returns.
 */
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class UnsubscribeEntry : IEncodableSequence
    {
        /// <summary>
        /// Declared with only an id, a number and a name, with no item prototype or datatype,
        /// because the attribute is a single value rather than a list.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(UnsubscribeEntry.ATTRIBUTE_ID_TOPIC_ID, 1, "topicId")
        };

        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_TOPIC_ID = 0;

        public const int ATTRIBUTE_INDEX_TOPIC_ID = 0;

        public const string CLASS_NAME = "UnsubscribeEntry";

        /// <summary>
        /// Starts at 0 after construction and after Reset.
        /// </summary>
        private long d_topicId;

        public UnsubscribeEntry()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_topicId = 0;
        }

        public long topicId()
        {
            return d_topicId;
        }

        /// <summary>
        /// Accepts any long value, including 0 and negatives, with no check.
        /// </summary>
        public void setTopicId(long topicId)
        {
            d_topicId = topicId;
        }

        public object CreateNewInstance()
        {
            // Builds a new entry with topic id 0, independent of this one.
            return new UnsubscribeEntry();
        }

        /// <summary>
        /// Only id 0 is known; other ids give null here but an ArgumentException in the Access and
        /// Manipulate methods.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            if (id == ATTRIBUTE_ID_TOPIC_ID)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
            }
            return null;
        }

        public int AccessAttribute(
            AttributeVisitor visitor,
            int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_TOPIC_ID)
            {
                {
                    visitor.visitAttribute(
                        d_topicId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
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
                    d_topicId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int ManipulateAttribute(
            AttributeManipulator manipulator,
            int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_TOPIC_ID)
            {
                {
                    // A long is passed by value, so the decoded id only takes effect through this
                    // assignment of the manipulator's result.
                    d_topicId =
                        manipulator.manipulateAttribute(
                            d_topicId,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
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
                d_topicId =
                    manipulator.manipulateAttribute(
                        d_topicId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }
    }
}
