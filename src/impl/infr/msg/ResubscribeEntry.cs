/*
 * Defines a resubscription entry that pairs a topic id (Int64, index 0) with a filter string
 * (String, index 1, encoded under the name "filters"). It has getters but no setters. Apart from
 * reset, the fields change only when a codec manipulator writes them through ManipulateAttribute
 * or ManipulateAttributes.
 */
using System;
using System.Text;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class ResubscribeEntry : EncodeableSequence
    {
        public ResubscribeEntry()
            : base()
        {
            init();
        }

        public override void reset()
        {
            init();
        }

        /// <summary>
        /// Starts with an empty filter string and topic id 0; reset restores both.
        /// </summary>
        private void init()
        {
            d_newFilters = new StringBuilder().ToString();
            d_topicId = 0;
        }

        public String newFilters()
        {
            return d_newFilters;
        }

        public long topicId()
        {
            return d_topicId;
        }

        public override Object Clone()
        {
            throw new Exception("Clone not supported");
        }

        public override AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_INDEX_NEW_FILTERS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEW_FILTERS];
                case ATTRIBUTE_INDEX_TOPIC_ID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Dispatches on the index constants, so id 0 visits topicId and id 1 visits the filters.
        /// </summary>
        public override int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_INDEX_NEW_FILTERS:
                    visitor.visitAttribute(d_newFilters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEW_FILTERS]);
                    break;
                case ATTRIBUTE_INDEX_TOPIC_ID:
                    visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;

                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }
        /// <summary>
        /// Visits the filters before topicId, the reverse of their index order, and
        /// ManipulateAttributes uses the same order, so an order-dependent visitor sees filters
        /// first.
        /// </summary>
        public override int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_newFilters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEW_FILTERS]);
            visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return 0;
        }

        public override int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_INDEX_NEW_FILTERS:
                    // Both fields hold values that cannot be changed in place (an immutable string
                    // and a long), so each manipulated result is assigned back to take effect.
                    d_newFilters = manipulator.manipulateAttribute(d_newFilters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEW_FILTERS]);
                    break;
                case ATTRIBUTE_INDEX_TOPIC_ID:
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

            d_newFilters = manipulator.manipulateAttribute(d_newFilters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEW_FILTERS]);
            d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return 0;
        }


        /// <summary>
        /// Matches the two entries in ATTRIBUTE_INFO_ARRAY.
        /// </summary>
        public const int NUM_ATTRIBUTES = 2;

        public const int ATTRIBUTE_ID_TOPIC_ID = ATTRIBUTE_INDEX_TOPIC_ID;
        public const int ATTRIBUTE_ID_NEW_FILTERS = ATTRIBUTE_INDEX_NEW_FILTERS;

        public const int ATTRIBUTE_INDEX_TOPIC_ID = 0;
        public const int ATTRIBUTE_INDEX_NEW_FILTERS = 1;

        public const string CLASS_NAME = "ResubscribeEntry";

        /// <summary>
        /// Each entry sits at the position of its index, topicId at 0 and filters at 1, so indexing
        /// by either constant finds the matching info.
        /// </summary>
        static public AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
            new AttributeInfo( ATTRIBUTE_INDEX_TOPIC_ID, Types.Int64, "topicId"),
            new AttributeInfo( ATTRIBUTE_INDEX_NEW_FILTERS, Types.String, "filters")
        };
        
        private String d_newFilters;
        private long d_topicId;
    }
}
