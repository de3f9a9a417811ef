/*
 * Carries one subscription entry of three attributes (a topic string, a filters string and a
 * numeric topic id) and exposes them to the codec by attribute id. Metadata sits in
 * ATTRIBUTE_INFO_ARRAY, where each id equals its index, so LookupAttributeInfo and the per-id
 * switches all land on the same slot. Reading goes through AccessAttribute or AccessAttributes,
 * which pass each current value to a visitor. Writing goes through ManipulateAttribute or
 * ManipulateAttributes, which store whatever the manipulator returns back into the field. The bulk
 * methods visit topic, filters and topicId in that order, matching the array.
 */
using System;
using DataType = Schema.Datatype;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class SubscribeEntry : Talrotrolp.Bravelor.impl.infr.codec.encodeable.EncodeableSequence
    {
        public const int NUM_ATTRIBUTES = 3;
        public const int ATTRIBUTE_ID_TOPIC  = 0;
        public const int ATTRIBUTE_ID_FILTERS = 1;
        public const int ATTRIBUTE_ID_TOPIC_ID = 2;
        public const int ATTRIBUTE_INDEX_TOPIC = 0;
        public const int ATTRIBUTE_INDEX_FILTERS = 1;
        public const int ATTRIBUTE_INDEX_TOPIC_ID = 2;

        /// <summary>
        /// Entry order must match the ATTRIBUTE_INDEX_ constants, since every lookup indexes the
        /// array directly. A new attribute needs a new id, index, entry and a case in each switch.
        /// </summary>
        public static Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo[] {
            new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(ATTRIBUTE_ID_TOPIC,  4, "topic"),
            new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(ATTRIBUTE_ID_FILTERS,  4, "filters"),
            new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(ATTRIBUTE_ID_TOPIC_ID, 1, "topicId")
        };

        public SubscribeEntry()
        {
            init();
        }

        public void reset()
        {
            init();
        }

        /// <summary>
        /// Strings start empty and the id at 0, so a new or reset entry does not return null from
        /// its getters until a setter or manipulator stores null.
        /// </summary>
        private void init()
        {
            d_topic  = "";
            d_filters = "";
            d_topicId = 0;
        }

        public String topic()
        {
            return d_topic;
        }

        public String filters()
        {
            return d_filters;
        }

        public long topicId()
        {
            return d_topicId;
        }

        /// <summary>
        /// Stores the reference as given, with no check, including null.
        /// </summary>
        public void setTopic(String topic)
        {
            d_topic = topic;
        }

        public void setFilters(String filters)
        {
            d_filters = filters;
        }

        public void setTopicId(long topicId)
        {
            d_topicId = topicId;
        }

        public Object Clone()
        {
            // Throws unconditionally, so this entry cannot be copied through Clone.
            throw new Exception();
        }

        /// <summary>
        /// Virtual here, so a subclass can remap ids. Unknown ids give null rather than an
        /// exception.
        /// </summary>
        public virtual Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_TOPIC:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC];
                case ATTRIBUTE_ID_FILTERS:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILTERS];
                case ATTRIBUTE_ID_TOPIC_ID:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
                default:
                    return null;
            }
        }

        public int AccessAttribute(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor visitor,
                                                int attributeId)
        {
            switch (attributeId) {
              case ATTRIBUTE_ID_TOPIC :
              {
                visitor.visitAttribute(d_topic,
                                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
                break;
              }
              case ATTRIBUTE_ID_FILTERS :
              {
                visitor.visitAttribute(d_filters,
                                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILTERS]);
                break;
              }
              case ATTRIBUTE_ID_TOPIC_ID :
              {
                visitor.visitAttribute(d_topicId,
                                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                break;
              }
              default :
                // Ids outside 0 to 2 end here, so a caller walking attributes must stay below
                // NUM_ATTRIBUTES.
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            // Returns 0 after any valid id; there is no non-zero status path.
            return 0;
        }

        public int AccessAttributes(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_topic,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
            visitor.visitAttribute(d_filters,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILTERS]);
            visitor.visitAttribute(d_topicId,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return 0;
        }

        public int ManipulateAttribute(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator manipulator,
                                                 int attributeId)
        {
            switch (attributeId) {
              case ATTRIBUTE_ID_TOPIC :
              {
                // The result is assigned back because a string cannot be changed in place. Without
                // the assignment the decoded topic would be lost.
                d_topic = manipulator.manipulateAttribute(d_topic,
                                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
                break;
              }
              case ATTRIBUTE_ID_FILTERS :
              {
                d_filters = manipulator.manipulateAttribute(d_filters,
                                                     ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILTERS]);
                break;
              }
              case ATTRIBUTE_ID_TOPIC_ID :
              {
                // topicId is a value type, so the manipulator only affects the field through this
                // assignment.
                d_topicId = manipulator.manipulateAttribute(d_topicId,
                                                     ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                break;
              }
              default :
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator manipulator)
        {
            // Same order as AccessAttributes and the info array: topic, filters, then topicId,
            // each written back from the manipulator's result.
            d_topic = manipulator.manipulateAttribute(d_topic,
                                               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
            d_filters = manipulator.manipulateAttribute(d_filters,
                                                 ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILTERS]);
            d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return 0;
        }

        public const String CLASS_NAME = "SubscribeEntry";

        private String d_topic;
        private String d_filters;
        private Int64  d_topicId;
    }
}
