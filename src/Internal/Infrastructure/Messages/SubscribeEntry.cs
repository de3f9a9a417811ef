/*
 * Holds one subscription entry (a topic string, a filter string and a 64-bit topic id) and exposes
 * it to the codec's visitors and manipulators by attribute id. Each id picks a field and its
 * metadata from ATTRIBUTE_INFO_ARRAY. The Subscribe message keeps one instance as the element
 * prototype of its list, and CreateNewInstance yields fresh default entries from it. Reset and the
 * constructor share init(), so a reused instance returns to exactly the state of a new one.
 */
using System;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Only the three private fields are state; everything else is static metadata shared by all
    /// instances.
    /// </summary>
    internal class SubscribeEntry : IEncodableSequence
    {
        private string d_topic;
        private string d_filters;
        /// <summary>
        /// Signed 64-bit value, which is why the visitor and manipulator overloads used for it take
        /// a long rather than an int.
        /// </summary>
        private long d_topicId;

        /// <summary>
        /// Must match both the length of ATTRIBUTE_INFO_ARRAY and the number of ids handled in the
        /// switches below.
        /// </summary>
        public const int NUM_ATTRIBUTES = 3 ;

        /// <summary>
        /// Entries are fetched by ATTRIBUTE_INDEX_* position, so their order must stay topic,
        /// filters, topicId. The index constants are declared further down, but as compile-time
        /// constants they are already valid inside this static initializer.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(
                ATTRIBUTE_INDEX_TOPIC
                ,4
                ,"topic"
            )
            ,new AttributeInfo(
                ATTRIBUTE_INDEX_FILTERS
                ,4
                ,"filters"
            )
            ,new AttributeInfo(
                ATTRIBUTE_INDEX_TOPIC_ID
                ,1
                ,"topicId"
            )
        };

        /// <summary>
        /// Ids and indexes have equal values here, but each switch matches on an ID constant and
        /// then indexes with the INDEX constant. Changing one set without the other sends a field
        /// to the wrong metadata entry.
        /// </summary>
        public const int ATTRIBUTE_ID_TOPIC = 0x0 ;

        public const int ATTRIBUTE_ID_FILTERS = 0x1 ;

        public const int ATTRIBUTE_ID_TOPIC_ID = 0x2 ;

        public const int ATTRIBUTE_INDEX_TOPIC = 0x0 ;

        public const int ATTRIBUTE_INDEX_FILTERS = 0x1 ;

        public const int ATTRIBUTE_INDEX_TOPIC_ID = 0x2 ;

        public const string CLASS_NAME = "SubscribeEntry" ;

	
        public SubscribeEntry() 
        {
            // All defaults come from init() so that construction and Reset cannot drift apart.
            init();
        }

        

        #region IEncodable Members

        /// <summary>
        /// Method implements Reset inherited from IEncodable reset to initial value
        /// </summary>
        public void Reset ()
        {
            // Lets a decoder reuse one instance for several entries without leftover values from
            // the previous one.
            init();
        }

        #endregion

        /// <summary>
        /// Initializes member variables
        /// </summary>
        private void init ()
        {
            // Strings start empty, not null, so a fresh or reset entry gives visitors non-null
            // text. The setters still accept null.
            d_topic = "";
            d_filters = "";
            // Zero is the default id; nothing here treats it specially.
            d_topicId = 0;
        }
        
        /// <summary>
        /// Returns topic
        /// </summary>
        /// <returns>The value of the topic to be subscribed</returns>
        public string topic ()
        {
            return d_topic;
        }
        
        /// <summary>
        /// Returns filters
        /// </summary>
        /// <returns>The value of the filter</returns>
        public string filters ()
        {
            return d_filters;
        }
        
        /// <summary>
        /// Returns topic ID
        /// </summary>
        /// <returns>Value of the topic Id</returns>
        public long topicId ()
        {
            return d_topicId;
        }
        
        /// <summary>
        /// Sets topic
        /// </summary>
        /// <param name="topic">The topic to set</param>
        public void setTopic (string topic)
        {
            d_topic = topic;
        }
        
        /// <summary>
        /// Sets filters
        /// </summary>
        /// <param name="filters">The filters to set</param>
        public void setFilters (string filters)
        {
            d_filters = filters;
        }
        
        /// <summary>
        /// Sets topic ID
        /// </summary>
        /// <param name="topicId">Topic id to set</param>
        public void setTopicId (long topicId)
        {
            // Stored without validation; any long value is accepted.
            d_topicId = topicId;
        }


        #region IEncodableSequence Members

        /// <summary>
        /// Method CreateNewInstance
        /// </summary>
        /// <returns>new instance of SubscribeEntry</returns>
        public object CreateNewInstance()
        {
            // Returns a default-initialized entry, not a copy of this one's topic, filters or id.
            return new SubscribeEntry();
        }

        #endregion

        #region IEncodableSequence Members

        /// <summary>
        /// Method LookupAttributeInfo
        /// </summary>
        /// <param name="id">Attribute id</param>
        /// <returns>AttributeInfo object corresponding to id</returns>
        public virtual AttributeInfo LookupAttributeInfo(int id)
        {
            // An unknown id yields null here instead of an exception, unlike AccessAttribute and
            // ManipulateAttribute, so callers must check the result.
            switch (id) {
                case ATTRIBUTE_ID_TOPIC:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC];
                case ATTRIBUTE_ID_FILTERS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILTERS];
                case ATTRIBUTE_ID_TOPIC_ID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Method AccessAttribute
        /// </summary>
        /// <param name="visitor">Visitor object of type AttributeVisitor</param>
        /// <param name="attributeId">Attribute id</param>
        /// <returns>0</returns>
         public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // Each case passes the field together with its own metadata entry. An id outside 0 to
            // 2 throws ArgumentException with the id in the message.
            switch (attributeId) {
                case ATTRIBUTE_ID_TOPIC:
                    visitor.visitAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
                    break;
                case ATTRIBUTE_ID_FILTERS:
                    visitor.visitAttribute(d_filters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILTERS]);
                    break;
                case ATTRIBUTE_ID_TOPIC_ID:
                    visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;
                default:
                     throw new System.ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            // The return value is always 0; failures surface only as exceptions.
            return 0;
        }

        /// <summary>
        /// Method AccessAttributes
        /// </summary>
        /// <param name="visitor">visitor object of type AttributeVisitor</param>
        /// <returns>0</returns>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits in the same order as ATTRIBUTE_INFO_ARRAY: topic, filters, topicId.
            visitor.visitAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
            visitor.visitAttribute(d_filters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILTERS]);
            visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return 0;
        }

        /// <summary>
        /// Method ManipulateAttribute
        /// </summary>
        /// <param name="manipulator">AttributeManipulator object</param>
        /// <param name="attributeId">Attribute id</param>
        /// <returns>0</returns>
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId) 
            {
                case ATTRIBUTE_ID_TOPIC:
                    // Strings and longs are passed by value, so the manipulator's return value
                    // must be assigned back; dropping it would lose the decoded value.
                    d_topic = manipulator.manipulateAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
                    break;
                case ATTRIBUTE_ID_FILTERS:
                    d_filters = manipulator.manipulateAttribute(d_filters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILTERS]);
                    break;
                case ATTRIBUTE_ID_TOPIC_ID:
                    // The long overload of manipulateAttribute is selected here, matching the
                    // field's type.
                    d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;
                default:
                    // Unlike LookupAttributeInfo, an unknown id is an error here.
                    throw new System.ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Method ManipulateAttributes
        /// </summary>
        /// <param name="manipulator">AttributeManipulator object</param>
        /// <returns>0</returns>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Rewrites all three fields in array order, each replaced by what the manipulator
            // returns.
            d_topic = manipulator.manipulateAttribute(d_topic, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
            d_filters = manipulator.manipulateAttribute(d_filters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FILTERS]);
            d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return 0;
        }

        #endregion
    }
}
