/*
 * Pairs a result code with a topic id as one sequence element for the encodable codec. Here the
 * result code is attribute 0 and the topic id is attribute 1, which is the reverse of
 * DeactivateTopicEntry, and every switch and the all-fields methods follow this order. The fields
 * have no setters, so they change only through Reset or the manipulator methods. The constructor
 * and Reset share init.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class DeleteTopicEntry : IEncodableSequence
    {
        /// <summary>
        /// Must stay equal to the length of ATTRIBUTE_INFO_ARRAY and to the cases in each switch.
        /// </summary>
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_RESULT_CODE = 0;
        public const int ATTRIBUTE_ID_TOPIC_ID = 1;
        public const int ATTRIBUTE_INDEX_RESULT_CODE = 0;
        public const int ATTRIBUTE_INDEX_TOPIC_ID = 1;
        public const string CLASS_NAME = "DeleteTopicEntry";

        /// <summary>
        /// Slot 0 is resultCode and slot 1 is topicId. The trailing comma after the last entry is
        /// legal in a C# array initializer and adds no element.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
                new AttributeInfo(
                    ATTRIBUTE_ID_RESULT_CODE,
                    0,
                    "resultCode"),
                new AttributeInfo(
                    ATTRIBUTE_ID_TOPIC_ID,
                    1,
                    "topicId"),
        };

        /// <summary>
        /// Both fields are private and have no setters, so only init and the manipulator methods
        /// write them.
        /// </summary>
        private long d_topicId;
        private ResultCode d_resultCode;

        public DeleteTopicEntry() {
            init();
        }

        public virtual void Reset()
        {
            init();
        }

        /// <summary>
        /// Creates a new ResultCode on every call, so one held from resultCode() before Reset is no
        /// longer the entry's.
        /// </summary>
        private void init() {
            d_resultCode = new ResultCode();
            d_topicId = 0L;
        }

        public virtual ResultCode resultCode() {
            return d_resultCode;
        }

        public virtual long topicId() {
            return d_topicId;
        }

        public Object CreateNewInstance()
        {
            return new DeleteTopicEntry();
        }

        /// <summary>
        /// Ids outside 0 and 1 return null, while the access and manipulate methods throw
        /// ArgumentException for them.
        /// </summary>
        public virtual AttributeInfo LookupAttributeInfo(int id)
        {
            switch(id) {
            case ATTRIBUTE_ID_RESULT_CODE:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
            case ATTRIBUTE_ID_TOPIC_ID:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
            default:
                return null;
            }
        }

        /// <summary>
        /// For example, attributeId 1 visits d_topicId together with ATTRIBUTE_INFO_ARRAY[1]; an
        /// unknown id throws before anything is visited.
        /// </summary>
        public virtual int AccessAttribute(AttributeVisitor visitor,
                int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_RESULT_CODE:
                visitor.visitAttribute(
                        d_resultCode,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                break;
            case ATTRIBUTE_ID_TOPIC_ID:
                visitor.visitAttribute(
                        d_topicId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                break;
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits the result code before the topic id, in ascending id order, which is the opposite
        /// of DeactivateTopicEntry.
        /// </summary>
        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(
                    d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            visitor.visitAttribute(
                    d_topicId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return 0;
        }

        /// <summary>
        /// Only the topic id is reassigned from the manipulator's return value. The result code's
        /// return value is dropped, so the field keeps its existing object.
        /// </summary>
        public virtual int ManipulateAttribute(AttributeManipulator manipulator,
                                               int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_RESULT_CODE:
                manipulator.manipulateAttribute(
                        d_resultCode,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                break;
            case ATTRIBUTE_ID_TOPIC_ID:
                d_topicId = manipulator.manipulateAttribute(
                        d_topicId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                break;
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Same order and same assignment rule as the per-id form: result code first, not
        /// reassigned, then the topic id, reassigned.
        /// </summary>
        public virtual int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(
                    d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            d_topicId = manipulator.manipulateAttribute(
                    d_topicId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return 0;
        }
    }
}
