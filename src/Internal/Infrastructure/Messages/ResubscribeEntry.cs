/*
 * Pairs a topic id (a long) with a filters string as a two-attribute encodable sequence. The codec
 * reads both fields through AccessAttribute(s) and writes them through ManipulateAttribute(s),
 * storing each returned value back into the field. There are no setters, so after construction the
 * fields change only through the manipulator or through Reset, which shares init with the
 * constructor.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System.Linq.Expressions;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class ResubscribeEntry : IEncodableSequence
    {
        #region Constants
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_TOPIC_ID = 0;
        public const int ATTRIBUTE_ID_NEW_FILTERS = 1;
        
        public const int ATTRIBUTE_INDEX_TOPIC_ID = 0;
        public const int ATTRIBUTE_INDEX_NEW_FILTERS = 1;

        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
        {
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_ID, 1, "topicId"),
            new AttributeInfo(ATTRIBUTE_ID_NEW_FILTERS, 4, "filters")
        };

        public const string CLASS_NAME = "ResubscribeEntry";
        #endregion
        public ResubscribeEntry() { init(); }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Reset()
        {
            init();
        }

        private void init()
        {
            // Gives an empty string, so newFilters() never starts as null; topicId starts at 0.
            d_newFilters = new StringBuilder().ToString();
            d_topicId = 0;
        }

        public string newFilters()
        {
            return d_newFilters;
        }

        public long topicId()
        {
            return d_topicId;
        }

        /// <summary>
        /// Returns a fresh instance with empty filters and topic id 0, the same state Reset
        /// restores.
        /// </summary>
        public object CreateNewInstance()
        {
            return new ResubscribeEntry();
        }  
        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Ids other than 0 and 1 return null rather than throwing, unlike the access and
            // manipulate methods.
            switch (id)
            {
                case ATTRIBUTE_ID_TOPIC_ID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
                case ATTRIBUTE_ID_NEW_FILTERS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEW_FILTERS];
                default:
                    break;
            }
            return null;
        }
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_ID:
                    visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;
                case ATTRIBUTE_ID_NEW_FILTERS:
                    visitor.visitAttribute(d_newFilters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEW_FILTERS]);
                    break;
                default:
                    // Any id other than 0 or 1 throws ArgumentException.
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return Codec.Encodable.Constants.RC_SUCCESS; ;
        }
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits filters before topic id, the reverse of the id and index order, so a visitor
            // receives the filters attribute first. ManipulateAttributes uses the same order.
            visitor.visitAttribute(d_newFilters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEW_FILTERS]);
            visitor.visitAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return Codec.Encodable.Constants.RC_SUCCESS;
        }
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_ID:
                    // long is a value type, so only the returned value can change the field.
                    d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    break;
                case ATTRIBUTE_ID_NEW_FILTERS:
                    // The same holds for the string: the manipulator's result replaces the old
                    // reference.
                    d_newFilters = manipulator.manipulateAttribute(d_newFilters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEW_FILTERS]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return Codec.Encodable.Constants.RC_SUCCESS;
        }
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_newFilters = manipulator.manipulateAttribute(d_newFilters, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NEW_FILTERS]);
            d_topicId = manipulator.manipulateAttribute(d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            return Codec.Encodable.Constants.RC_SUCCESS; ;
        }
        // Data
        long d_topicId; // Integer
        string d_newFilters; // String
    }
}
