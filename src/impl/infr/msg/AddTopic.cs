/*
 * Holds a message body made of one list of AddTopicEntry items and exposes it to the codec through
 * the EncodeableSequence visitor and manipulator methods. The constructor and reset both create an
 * empty list, and callers fill it through list(). Visitors read and manipulators fill that same
 * d_list, described by the single AttributeInfo in ATTRIBUTE_INFO_ARRAY. An unknown attribute id
 * gives null from LookupAttributeInfo but an ArgumentException from the Access and Manipulate
 * methods.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.codec;
namespace Talrotrolp.Bravelor.impl.infr.msg
{
    internal class AddTopic : EncodeableSequence
    {
        public AddTopic()
        {
            init();
        }

        /// <summary>
        /// Swaps in a new empty list rather than clearing the old one, so a list taken earlier from
        /// list() keeps its entries and is no longer the one encoded.
        /// </summary>
        public void reset()
        {
            init();
        }

        private void init()
        {
            d_list = new List<AddTopicEntry>();
        }

        public List<AddTopicEntry> list()
        {
            // Hands out the live list, not a copy, so entries added by the caller are exactly what
            // AccessAttributes later passes to the visitor.
            return d_list;
        }

        public new object Clone()
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
            // Each method translates the id to its array index before reading
            // ATTRIBUTE_INFO_ARRAY; with one attribute, id 0 maps to index 0.
            case ATTRIBUTE_ID_LIST:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
            default:
                return null;
            }
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_LIST:
                visitor.visitAttribute(d_list,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_list,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
	    	switch (attributeId)
            {
		        case ATTRIBUTE_ID_LIST:
                    // The return value is not stored, so a manipulator must add decoded entries to
                    // the passed d_list object itself.
                    manipulator.manipulateAttribute( d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;
		        default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute( d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const string CLASS_NAME = "AddTopic";

        /// <summary>
        /// An instance field, so every AddTopic builds its own array and its own AddTopicEntry;
        /// that entry and the trailing SEQUENCE match the element type of d_list.
        /// </summary>
        public AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo( ATTRIBUTE_ID_LIST, 
                               Schema.Datatype.SEQUENCE, 
                               "list", 
                               (bool)(false), 
                               (object)(new AddTopicEntry()), 
                               (Schema.Datatype)(Schema.Datatype.SEQUENCE))
        };
        private List<AddTopicEntry> d_list;
    }
}
