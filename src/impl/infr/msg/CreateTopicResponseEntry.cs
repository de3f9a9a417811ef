/*
 * Holds one entry of a topic-creation reply in five fields and exposes them to the codec through a
 * visitor for reading and a manipulator for writing. Each attribute has an id constant, an index
 * constant and an AttributeInfo record. The switch methods map an id to its index, which picks
 * both the info record and the field passed along. Encoding walks the fields with AccessAttributes
 * or AccessAttribute, and decoding fills them with ManipulateAttributes or ManipulateAttribute.
 * The constructor and reset both run init, so a reset object holds the same defaults as a new one.
 */
using System;
using Ber.Impl.Codec.Encodeble;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    /// <summary>
    /// One entry of a topic-creation reply; its five attributes are always visited in id order 0 to
    /// 4, matching the info array.
    /// </summary>
    internal class CreateTopicResponseEntry : EncodeableSequence, Encodeable, System.ICloneable
    {
        /// <summary>
        /// Matches the five id constants below and the five entries of the info array.
        /// </summary>
        public const int NUM_ATTRIBUTES = 5;
        public const int ATTRIBUTE_ID_REQUEST_INDEX = 0;
        public const int ATTRIBUTE_ID_RESULT_CODE = 1;
        public const int ATTRIBUTE_ID_TOPIC_ID = 2;
        public const int ATTRIBUTE_ID_ACTIVATED = 3;
        public const int ATTRIBUTE_ID_LAST_TICK_SEQUENCE = 4;
        /// <summary>
        /// Each entry's position must equal its id; lookup, access and manipulate all index this
        /// array with the matching index constant.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_REQUEST_INDEX, Datatype.INT32, "requestIndex"),
            new AttributeInfo(ATTRIBUTE_ID_RESULT_CODE, Datatype.SEQUENCE, "resultCode"),
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_ID, Datatype.INT32, "topicId"),
            new AttributeInfo(ATTRIBUTE_ID_ACTIVATED, Datatype.BOOL, "Activated"),
            new AttributeInfo(ATTRIBUTE_ID_LAST_TICK_SEQUENCE, Datatype.INT32, "lastTickSequence")};
        /// <summary>
        /// These carry the same values 0 to 4 as the ids; the switches match on ids but subscript
        /// the info array with indexes, so both sets must keep naming the same slot.
        /// </summary>
        public const int ATTRIBUTE_INDEX_REQUEST_INDEX = 0;
        public const int ATTRIBUTE_INDEX_RESULT_CODE = 1;
        public const int ATTRIBUTE_INDEX_TOPIC_ID = 2;
        public const int ATTRIBUTE_INDEX_ACTIVATED = 3;
        public const int ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE = 4;

        public const string CLASS_NAME = "CreateTopicResponseEntry";

        /// <summary>
        /// Stored as long although the attribute is declared INT32, so values above the 32-bit
        /// range can sit here but are described as INT32 to the codec.
        /// </summary>
        private long d_topicId;
        private int d_requestIndex;
        private ResultCode d_resultCode;
        /// <summary>
        /// Nullable, so an absent sequence can be told apart from zero; init sets it to null,
        /// so after reset it reads as absent.
        /// </summary>
        private int? d_lastTickSequence;
        private bool d_activated;

        public CreateTopicResponseEntry()
        {
            // Starts every instance from the defaults: topicId 0, requestIndex 0, activated false,
            // lastTickSequence null and a fresh ResultCode.
            init();
        }

        public void reset()
        {
            // Clears any decoded or set values by rerunning the same init the constructor uses.
            init();
        }

        private void init()
        {
            d_topicId = 0;
            // A new ResultCode each reset, because the manipulator fills this object in place
            // rather than replacing it.
            d_resultCode = new ResultCode();
            d_requestIndex = 0;
            d_activated = false;
            d_lastTickSequence = null;
        }

        public long topicId()
        {
            return d_topicId;
        }

        public ResultCode resultCode()
        {
            return d_resultCode;
        }

        public int requestIndex()
        {
            return d_requestIndex;
        }

        public bool activated()
        {
            return d_activated;
        }

        /// <summary>
        /// Reads null when no sequence has been set or decoded since construction or the last
        /// reset.
        /// </summary>
        public int? lastTickSequence()
        {
            return d_lastTickSequence;
        }

        /// <summary>
        /// Takes a long and stores it without any range check.
        /// </summary>
        public void setTopicId(long topicId)
        {
            d_topicId = topicId;
        }

        /// <summary>
        /// Replaces the stored object; a later reset discards it for a new ResultCode, and
        /// ManipulateAttribute then fills whichever object is stored at that moment.
        /// </summary>
        public void setResultCode(ResultCode resultCode)
        {
            d_resultCode = resultCode;
        }

        public void setRequestIndex(int requestIndex)
        {
            d_requestIndex = requestIndex;
        }

        public void setActivated(bool activated)
        {
            d_activated = activated;
        }

        /// <summary>
        /// Passing null marks the sequence as absent again.
        /// </summary>
        public void setLastTickSequence(int? lastTickSeq)
        {
            d_lastTickSequence = lastTickSeq;
        }

        public object Clone()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns null for an unknown id; the access and manipulate methods throw
        /// ArgumentException instead.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            // For example, id 2 returns the topicId info; an id such as 5 or -1 matches no case
            // and falls through to null.
            switch (id)
            {
                case ATTRIBUTE_ID_REQUEST_INDEX:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REQUEST_INDEX];
                case ATTRIBUTE_ID_RESULT_CODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
                case ATTRIBUTE_ID_TOPIC_ID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
                case ATTRIBUTE_ID_ACTIVATED:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACTIVATED];
                case ATTRIBUTE_ID_LAST_TICK_SEQUENCE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE];
            }
            return null;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // Sends exactly one field to the visitor. For example, id 3 passes d_activated
            // together with the "Activated" info. An unknown id throws before the visitor is
            // called.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_REQUEST_INDEX:
                    visitor.visitAttribute(d_requestIndex, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REQUEST_INDEX]);
                    break;
                case ATTRIBUTE_ID_RESULT_CODE:
                    visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                case ATTRIBUTE_ID_TOPIC_ID:
                    visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;
                case ATTRIBUTE_ID_ACTIVATED:
                    visitor.visitAttribute(d_activated, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACTIVATED]);
                    break;
                case ATTRIBUTE_ID_LAST_TICK_SEQUENCE:
                    visitor.visitAttribute(d_lastTickSequence, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            // The result is 0 whenever the method returns; failure is reported only by exception.
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // No attribute is skipped: lastTickSequence is passed even when it is null, so the
            // visitor must handle an absent value.
            visitor.visitAttribute(d_requestIndex, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REQUEST_INDEX]);
            visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            visitor.visitAttribute(d_activated, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACTIVATED]);
            visitor.visitAttribute(d_lastTickSequence, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_REQUEST_INDEX:
                    // The manipulator's return value becomes the new request index; the field
                    // passed in only supplies the current value.
                    d_requestIndex = manipulator.manipulateAttribute(d_requestIndex,
                                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REQUEST_INDEX]);
                    break;
                case ATTRIBUTE_ID_RESULT_CODE:
                    // Unlike the value attributes, the result is not assigned back; the ResultCode
                    // object is updated in place.
                    manipulator.manipulateAttribute(d_resultCode,
                                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                case ATTRIBUTE_ID_TOPIC_ID:
                    // The returned value is stored in the long field, the same width as the getter
                    // and setter.
                    d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;
                case ATTRIBUTE_ID_ACTIVATED:
                    d_activated = manipulator.manipulateAttribute(d_activated,
                                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACTIVATED]);
                    break;
                case ATTRIBUTE_ID_LAST_TICK_SEQUENCE:
                    // Whatever value the manipulator returns replaces the current sequence.
                    d_lastTickSequence = manipulator.manipulateAttribute(d_lastTickSequence,
                                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
                    break;
                default:
                    // An unknown id throws before any field is touched, so the entry is left
                    // unchanged.
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Value-typed attributes must be reassigned from the manipulator's return value, or
            // decoded data would be lost; order follows the attribute ids.
            d_requestIndex = manipulator.manipulateAttribute(d_requestIndex, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REQUEST_INDEX]);
            manipulator.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            d_activated = manipulator.manipulateAttribute(d_activated, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACTIVATED]);
            d_lastTickSequence = manipulator.manipulateAttribute(d_lastTickSequence, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
            // Returns 0 once all five attributes have been processed. If the manipulator throws
            // partway through, fields handled earlier keep their new values and later ones keep
            // their old values.
            return 0;
        }
    }
}
