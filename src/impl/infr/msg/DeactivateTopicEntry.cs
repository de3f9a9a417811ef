/*
 * Holds one entry that pairs a topic id with a result code, and exposes both fields to the codec
 * through schema metadata and visitor or manipulator callbacks. The static info array describes
 * each attribute. The switch statements map an attribute id to its array entry, and each access or
 * manipulation passes the field together with that entry. Whole-object calls go through the
 * attributes in index order, topic id first. Single-attribute calls reject unknown ids with an
 * ArgumentException.
 */
using System;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class DeactivateTopicEntry : EncodeableSequence, Encodeable
    {
        #region Schema constants

        public const string CLASS_NAME = "DeactivateTopicEntry";

        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_TOPIC_ID = 0;
        public const int ATTRIBUTE_ID_RESULT_CODE = 1;

        public const int ATTRIBUTE_INDEX_TOPIC_ID = 0;
        public const int ATTRIBUTE_INDEX_RESULT_CODE = 1;

        /// <summary>
        /// Entries sit at the positions named by the ATTRIBUTE_INDEX constants. The ids happen to
        /// equal those indexes here, but every lookup in this class goes from id to index through a
        /// switch, so the two sets can differ without reordering the array.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[NUM_ATTRIBUTES] {
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_ID, 1, "topicId"),
            new AttributeInfo(ATTRIBUTE_ID_RESULT_CODE, 0, "resultCode")
        };

        #endregion

        #region Private fields

        private long d_topicId;
        private ResultCode d_resultCode;

        #endregion

        public DeactivateTopicEntry()
        {
            init();
        }

        public virtual void reset()
        {
            init();
        }
        /// <summary>
        /// The constructor and reset both call this, so a reset entry has topic id 0 and a newly
        /// allocated ResultCode. A ResultCode reference obtained earlier from ResultCode() is then
        /// no longer the one this entry holds.
        /// </summary>
        private void init()
        {
            d_topicId = 0;
            d_resultCode = new ResultCode();
        }

        public virtual long TopicId()
        {
            return d_topicId;
        }

        public virtual ResultCode ResultCode()
        {
            return d_resultCode;
        }
        public object Clone()
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns null for any id other than 0 and 1. AccessAttribute and ManipulateAttribute
        /// throw ArgumentException for those ids instead.
        /// </summary>
        public virtual AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_TOPIC_ID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
                case ATTRIBUTE_ID_RESULT_CODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
            }
            return null;
        }

        public virtual int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_ID:
                    visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;
                case ATTRIBUTE_ID_RESULT_CODE:
                    visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            // Success is reported as BRAVELOR_OK. An invalid id reaches the caller as the
            // exception above, not as a status code.
            return (int)StatusCode.BRAVELOR_OK;
        }

        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return (int)StatusCode.BRAVELOR_OK;
        }

        public virtual int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_ID:
                    // The topic id is a value type, so the manipulator's result has to be assigned
                    // back for a decoded value to reach the field.
                    d_topicId =
                             manipulator.manipulateAttribute(d_topicId,
                                                             ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;
                case ATTRIBUTE_ID_RESULT_CODE:
                    // The return value is discarded here, so the manipulator must change the
                    // existing ResultCode object in place.
                    manipulator.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return (int)StatusCode.BRAVELOR_OK;
        }

        public virtual int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            manipulator.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return (int)StatusCode.BRAVELOR_OK;
        }

    }
}
