/*
 * Pairs a topic id with a result code as one sequence element for the encodable codec. The fields
 * have no setters: they change only through Reset or the manipulator methods, and visitors read
 * them through the access methods. Topic id is attribute 0 and result code is attribute 1, and
 * both the per-id and the all-fields methods follow that order. The constructor and Reset share
 * init.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class DeactivateTopicEntry : IEncodableSequence
    {
        /// <summary>
        /// Must agree with the length of ATTRIBUTE_INFO_ARRAY and with the cases handled by each
        /// switch.
        /// </summary>
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_TOPIC_ID = 0;
        public const int ATTRIBUTE_ID_RESULT_CODE = 1;
        public const int ATTRIBUTE_INDEX_TOPIC_ID = 0;
        public const int ATTRIBUTE_INDEX_RESULT_CODE = 1;
        public const string CLASS_NAME = "DeactivateTopicEntry";

        /// <summary>
        /// Slot 0 describes topicId and slot 1 describes resultCode, matching the ATTRIBUTE_INDEX
        /// constants; a static array shared by all instances.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
                new AttributeInfo(
                    ATTRIBUTE_ID_TOPIC_ID,
                    1,
                    "topicId"),
                new AttributeInfo(
                    ATTRIBUTE_ID_RESULT_CODE,
                    0,
                    "resultCode")
        };

        /// <summary>
        /// Written only by init and by the manipulator methods, since the class offers no setter.
        /// </summary>
        private long d_topicId;
        private ResultCode d_resultCode;

        public DeactivateTopicEntry() {
            init();
        }

        public virtual void Reset()
        {
            init();
        }

        /// <summary>
        /// Each call replaces d_resultCode with a new object, so a ResultCode obtained earlier
        /// through ResultCode() is detached after Reset.
        /// </summary>
        private void init() {
            d_topicId = 0L;
            d_resultCode = new ResultCode();
        }

        public virtual long TopicId() {
            return d_topicId;
        }

        public virtual ResultCode ResultCode() {
            return d_resultCode;
        }

        public Object CreateNewInstance()
        {
            return new DeactivateTopicEntry();
        }

        /// <summary>
        /// Returns null for ids other than 0 and 1, whereas the access and manipulate methods throw
        /// ArgumentException for them.
        /// </summary>
        public virtual AttributeInfo LookupAttributeInfo(int id)
        {
            switch(id) {
            case ATTRIBUTE_ID_TOPIC_ID:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
            case ATTRIBUTE_ID_RESULT_CODE:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
            default:
                return null;
            }
        }

        /// <summary>
        /// For example, attributeId 1 passes d_resultCode together with ATTRIBUTE_INFO_ARRAY[1] to
        /// the visitor, and the method then returns 0.
        /// </summary>
        public virtual int AccessAttribute(AttributeVisitor visitor,
                int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_TOPIC_ID:
                visitor.visitAttribute(
                        d_topicId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                break;
            case ATTRIBUTE_ID_RESULT_CODE:
                visitor.visitAttribute(
                        d_resultCode,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                break;
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits the topic id first and the result code second, in ascending id order.
        /// </summary>
        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(
                    d_topicId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            visitor.visitAttribute(
                    d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return 0;
        }

        /// <summary>
        /// The topic id takes the manipulator's return value, while the result code's return value
        /// is discarded and the field keeps its current object.
        /// </summary>
        public virtual int ManipulateAttribute(AttributeManipulator manipulator,
                                               int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_TOPIC_ID:
                d_topicId = manipulator.manipulateAttribute(
                        d_topicId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                break;
            case ATTRIBUTE_ID_RESULT_CODE:
                manipulator.manipulateAttribute(
                        d_resultCode,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                break;
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Uses the same order and the same assignment rule as the per-id form: the topic id is
        /// reassigned, and the result code is passed without being reassigned.
        /// </summary>
        public virtual int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_topicId = manipulator.manipulateAttribute(
                    d_topicId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            manipulator.manipulateAttribute(
                    d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return 0;
        }
    }
}
