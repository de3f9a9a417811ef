/*
 * Carries a list of topic strings as a one-attribute encodable sequence, with id 0 mapping to the
 * single entry of the descriptor array. The codec reads the list through AttributeVisitor and
 * fills it through AttributeManipulator, passing the same List object each time. Anything the
 * manipulator adds therefore lands in the list returned by topicStringList(). init, called by the
 * constructor and Reset, puts a new empty list in place.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class ResolveRequest : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_INDEX_TOPIC_STRING_LIST = 0;
        public const int ATTRIBUTE_ID_TOPIC_STRING_LIST = 0;
        public const String CLASS_NAME = "ResolveRequest";
        /// <summary>
        /// The last two arguments, an empty string and Schema.Datatype.STRING, go with the list's
        /// string elements.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]{
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_STRING_LIST, 0, "topicStringList", false, String.Empty, Schema.Datatype.STRING)};
        private List<string> d_topicStringList;

        public AttributeInfo LookupAttributeInfo(int id)
        {
            if (id == ATTRIBUTE_ID_TOPIC_STRING_LIST)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING_LIST];
            }
            return null;
        }

        public ResolveRequest()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Returns the live list, not a copy, so the caller's changes show up in what the visitor
        /// next sees. After Reset, a list obtained earlier is no longer the one in use.
        /// </summary>
        public List<string> topicStringList()
        {
            return d_topicStringList;
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The explicit <string> type argument fixes the generic element type; the list field
            // itself is never reassigned here.
            manip.manipulateAttribute<string>(d_topicStringList,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING_LIST]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_TOPIC_STRING_LIST)
            {
                manip.manipulateAttribute(d_topicStringList,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING_LIST]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_TOPIC_STRING_LIST)
            {
                visitor.visitAttribute(d_topicStringList,
                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING_LIST]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_topicStringList,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING_LIST]);
            return 0;
        }

        private void init()
        {
            d_topicStringList = new List<String>();
        }

        public object CreateNewInstance()
        {
            return new ResolveRequest();
        }
    }
}
