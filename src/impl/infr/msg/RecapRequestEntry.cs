/*
 * Defines two encodeable message types: RecapRequestEntry carries one Int64 topic id, and
 * RecapRequest carries a list of such entries. Both expose their fields to the codec through
 * attribute indexes, and each index also selects its AttributeInfo in the class's static array.
 * Codec visitors read the fields and manipulators write them. For an unknown id, the lookup
 * returns null, but the single-attribute access and manipulate calls throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    /// <summary>
    /// Holds one topic id; a new or reset instance has topicId 0.
    /// </summary>
    class RecapRequestEntry : EncodeableSequence
    {
        public RecapRequestEntry()
            : base()
        {
            init();
        }

        public override void reset()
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

        public void setTopicId(long topicId)
        {
            d_topicId = topicId;
        }

        /// <summary>
        /// Every Clone call throws, so a copy has to be built by creating a new instance and
        /// setting its fields.
        /// </summary>
        public override Object Clone()
        {
            throw new Exception("Clone not supported");
        }

        public override AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_INDEX_TOPIC_ID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
                default:
                    return null;
            }
        }

        public override int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_INDEX_TOPIC_ID:
                    // The visitor receives a copy of the long and cannot change d_topicId through
                    // it.
                    visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;

                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }
        public override int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return 0;
        }

        public override int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_INDEX_TOPIC_ID:
                    // The result is assigned back because a long is passed by value, so a decoded
                    // value takes effect only through this assignment.
                    d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public override int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // No exception guarantee

            d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return 0;
        }


        public const int NUM_ATTRIBUTES = 1;

        /// <summary>
        /// Id and index are the same number, so ATTRIBUTE_ID_TOPIC_ID can index
        /// ATTRIBUTE_INFO_ARRAY directly.
        /// </summary>
        public const int ATTRIBUTE_ID_TOPIC_ID = ATTRIBUTE_INDEX_TOPIC_ID;

        public const int ATTRIBUTE_INDEX_TOPIC_ID = 0;

        public const string CLASS_NAME = "RecapRequestEntry";

        static public AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
            new AttributeInfo( ATTRIBUTE_INDEX_TOPIC_ID, Types.Int64, "topicId")
        };
        
        private long d_topicId;
    }

    /// <summary>
    /// Wraps a list of RecapRequestEntry items; a new or reset instance holds an empty list, which
    /// is a valid request.
    /// </summary>
    class RecapRequest : EncodeableSequence
    {
        public RecapRequest()
            : base()
        {
            init();
        }

        public override void reset()
        {
            init();
        }

        /// <summary>
        /// Reset allocates a fresh list instead of clearing the old one, so a list obtained from
        /// list() before reset is no longer attached to this object afterwards.
        /// </summary>
        private void init()
        {
            d_list = new List<RecapRequestEntry>();
        }

        /// <summary>
        /// Returns the live list, so callers add entries to the request by changing it directly.
        /// </summary>
        public List<RecapRequestEntry> list()
        {
            return d_list;
        }

        public override Object Clone()
        {
            throw new Exception("Clone not supported");
        }

        public override AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_INDEX_LIST:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
                default:
                    return null;
            }
        }

        public override int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_INDEX_LIST:
                    visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;

                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public override int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        public override int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_INDEX_LIST:
                    // The return value is not stored, so the manipulator has to fill or change
                    // d_list in place; the list reference itself never changes here.
                    manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public override int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // No exception guarantee

            manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }


        public const int NUM_ATTRIBUTES = 1;

        public const int ATTRIBUTE_ID_LIST = ATTRIBUTE_INDEX_LIST;

        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const string CLASS_NAME = "RecapRequest";

        /// <summary>
        /// Besides index, type and name, this AttributeInfo is given a false flag, a
        /// RecapRequestEntry instance and Schema.Datatype.SEQUENCE for the list attribute, unlike
        /// the entry's plain three-argument info.
        /// </summary>
        static public AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
            new AttributeInfo( ATTRIBUTE_INDEX_LIST, 
                        Types.Sequence, 
                        "list", 
                        false, 
                        new RecapRequestEntry(), 
                        Schema.Datatype.SEQUENCE )
        };
        
        private List<RecapRequestEntry> d_list;
    }
}
