/*
 * Holds five response fields (request index, result code, topic id, activation flag and an
 * optional last tick sequence) and exposes them to the encodable codec by attribute id. A visitor
 * reads fields through AccessAttribute or AccessAttributes. A manipulator writes them through
 * ManipulateAttribute or ManipulateAttributes, and each value field is reassigned from what the
 * manipulator returns. Every attribute id is mapped by a switch to one slot of
 * ATTRIBUTE_INFO_ARRAY. The constructor and Reset share init, so a reused instance returns to the
 * same defaults as a new one.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class CreateTopicResponseEntry : IEncodableSequence
    {
        /// <summary>
        /// This count must match the length of ATTRIBUTE_INFO_ARRAY and the number of cases in each
        /// switch below, so adding a field means updating all three together.
        /// </summary>
        public const int NUM_ATTRIBUTES = 5;
        /// <summary>
        /// Ids are what callers pass in, and indexes pick slots in ATTRIBUTE_INFO_ARRAY. Here the
        /// two sets have equal values, but every switch converts id to index explicitly, so
        /// renumbering one set does not break lookups as long as the pairs stay consistent.
        /// </summary>
        public const int ATTRIBUTE_ID_REQUEST_INDEX = 0;
        public const int ATTRIBUTE_ID_RESULT_CODE = 1;
        public const int ATTRIBUTE_ID_TOPIC_ID = 2;
        public const int ATTRIBUTE_ID_ACTIVATED = 3;
        public const int ATTRIBUTE_ID_LAST_TICK_SEQUENCE = 4;

        public const int ATTRIBUTE_INDEX_REQUEST_INDEX = 0;
        public const int ATTRIBUTE_INDEX_RESULT_CODE = 1;
        public const int ATTRIBUTE_INDEX_TOPIC_ID = 2;
        public const int ATTRIBUTE_INDEX_ACTIVATED = 3;
        public const int ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE = 4;

        public const String CLASS_NAME = "CreateTopicResponseEntry";

        /// <summary>
        /// One entry per field, placed so that slot ATTRIBUTE_INDEX_X holds the info built with
        /// ATTRIBUTE_ID_X. The array is static, so all instances share these AttributeInfo objects
        /// rather than owning copies.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
                new AttributeInfo(
                    ATTRIBUTE_ID_REQUEST_INDEX,
                    1,
                    "requestIndex"),
                new AttributeInfo(
                    ATTRIBUTE_ID_RESULT_CODE,
                    0,
                    "resultCode"),
                new AttributeInfo(
                    ATTRIBUTE_ID_TOPIC_ID,
                    1,
                    "topicId"),
                new AttributeInfo(
                    ATTRIBUTE_ID_ACTIVATED,
                    4,
                    "Activated"),
                new AttributeInfo(
                    ATTRIBUTE_ID_LAST_TICK_SEQUENCE,
                    1,
                    "lastTickSequence")
        };

        private long d_topicId;
        private ResultCode d_resultCode;
        private int d_requestIndex;
        /// <summary>
        /// Nullable, so null stands for "no value" and is distinct from 0. init starts it at null,
        /// so a fresh or reset entry has no last tick sequence at all.
        /// </summary>
        private int? d_lastTickSequence;
        private bool d_activated;

        public CreateTopicResponseEntry()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Shared by the constructor and Reset. A new ResultCode is created on every call, so an
        /// object obtained earlier from resultCode() is no longer the one the entry holds after
        /// Reset.
        /// </summary>
        private void init()
        {
            d_topicId = 0L;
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

        public int? lastTickSequence()
        {
            return d_lastTickSequence;
        }

        public void setTopicId(long topicId)
        {
            d_topicId = topicId;
        }

        /// <summary>
        /// The argument is stored without any check and replaces the current result code outright.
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
        /// Passing null returns the field to the same empty state that init leaves it in.
        /// </summary>
        public void setLastTickSequence(int? lastTickSeq)
        {
            d_lastTickSequence = lastTickSeq;
        }

        /// <summary>
        /// Builds a default-initialized entry; none of this instance's field values are carried
        /// over.
        /// </summary>
        public Object CreateNewInstance()
        {
            return new CreateTopicResponseEntry();
        }

        /// <summary>
        /// Unknown ids yield null here, while AccessAttribute and ManipulateAttribute throw
        /// ArgumentException for the same ids, so callers of this method must check for null. For
        /// example, id 5 returns null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id) {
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
            default:
                return null;
            }
        }

        /// <summary>
        /// Hands the one matching field and its AttributeInfo to the visitor, and returns 0
        /// whenever it does not throw. For example, attributeId 3 visits d_activated together with
        /// ATTRIBUTE_INFO_ARRAY[3].
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_REQUEST_INDEX:
                visitor.visitAttribute(
                        d_requestIndex,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REQUEST_INDEX]);
                break;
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
            case ATTRIBUTE_ID_ACTIVATED:
                visitor.visitAttribute(
                        d_activated,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACTIVATED]);
                break;
            case ATTRIBUTE_ID_LAST_TICK_SEQUENCE:
                visitor.visitAttribute(
                        d_lastTickSequence,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
                break;
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits all five fields in ascending id order, 0 through 4. Reordering these calls
        /// changes the order in which the visitor sees the fields.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(
                d_requestIndex,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REQUEST_INDEX]);
            visitor.visitAttribute(
                d_resultCode,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            visitor.visitAttribute(
                d_topicId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            visitor.visitAttribute(
                d_activated,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACTIVATED]);
            visitor.visitAttribute(
                d_lastTickSequence,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
            return 0;
        }

        /// <summary>
        /// Each value field is overwritten with the manipulator's return value, so whatever the
        /// manipulator returns becomes the field's new content.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator,
                                       int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_REQUEST_INDEX:
                d_requestIndex = manipulator.manipulateAttribute(
                    d_requestIndex,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REQUEST_INDEX]);
                break;
            case ATTRIBUTE_ID_RESULT_CODE:
                // Unlike the other cases, the return value is not assigned back, so d_resultCode
                // keeps the same object here and is never replaced by this call.
                manipulator.manipulateAttribute(
                    d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                break;
            case ATTRIBUTE_ID_TOPIC_ID:
                d_topicId = manipulator.manipulateAttribute(
                    d_topicId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                break;
            case ATTRIBUTE_ID_ACTIVATED:
                d_activated = manipulator.manipulateAttribute(
                    d_activated,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACTIVATED]);
                break;
            case ATTRIBUTE_ID_LAST_TICK_SEQUENCE:
                d_lastTickSequence = manipulator.manipulateAttribute(
                    d_lastTickSequence,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
                break;
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Uses the same field order as AccessAttributes, and again leaves d_resultCode unassigned
        /// while reassigning the other four fields.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_requestIndex = manipulator.manipulateAttribute(
                d_requestIndex,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REQUEST_INDEX]);
            manipulator.manipulateAttribute(
                d_resultCode,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            d_topicId = manipulator.manipulateAttribute(
                d_topicId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            d_activated = manipulator.manipulateAttribute(
                d_activated,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ACTIVATED]);
            // The nullable value is passed as it stands, so the manipulator receives null when
            // nothing is set, and whatever it returns, null included, is stored.
            d_lastTickSequence = manipulator.manipulateAttribute(
                d_lastTickSequence,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LAST_TICK_SEQUENCE]);
            return 0;
        }
    }
}
