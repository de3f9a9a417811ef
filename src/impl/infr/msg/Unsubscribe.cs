/*
 * Represents an unsubscribe message whose only content is a list of UnsubscribeEntry items,
 * exposed to the codec through the EncodeableSequence visitor and manipulator methods. The list
 * starts empty in the constructor and is replaced by a new empty one on reset; callers fill it via
 * list(). Access and Manipulate calls pass that same d_list with the single static AttributeInfo.
 * Most members are virtual, so a subclass can override them.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.codec;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    internal class Unsubscribe : EncodeableSequence
    {    	
	    public Unsubscribe()
        {
		    init();
	    }

        /// <summary>
        /// Virtual, and it allocates a new list rather than clearing d_list, so a list taken
        /// earlier from list() is detached and keeps its entries.
        /// </summary>
        public virtual void reset()
        {
            init();
        }

        private void init() {
            d_list = new List<UnsubscribeEntry>();
        }

        public List<UnsubscribeEntry> list()
        {
            // Returns the live list, so entries added here are what AccessAttributes sends to the
            // visitor.
            return d_list;
        }

        public virtual new object Clone()
        {
            throw new System.Exception("Clone not supported");
        }

        public virtual AttributeInfo LookupAttributeInfo(int id)
        {
            // Returns null for any id but ATTRIBUTE_ID_LIST, while the Access and Manipulate
            // methods throw ArgumentException for those ids.
            switch (id)
            {

            case ATTRIBUTE_ID_LIST:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
            default:
                return null;
            }
        }

        public virtual int AccessAttribute(AttributeVisitor visitor, int attributeId)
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

        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_list,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
           
            return 0;
        }

        public virtual int ManipulateAttribute(AttributeManipulator manipulator,
                int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_LIST:
                // No result is assigned back, so the manipulator has to put decoded entries into
                // d_list directly.
                manipulator.manipulateAttribute( d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public virtual int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute( d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        public const int NUM_ATTRIBUTES = 1;
	    public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const string CLASS_NAME = "Unsubscribe";

        /// <summary>
        /// Static, so the one array and its UnsubscribeEntry instance are shared by all Unsubscribe
        /// objects; the entry and trailing SEQUENCE match the list's element type.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo( ATTRIBUTE_ID_LIST, 
                               Schema.Datatype.SEQUENCE, 
                               "list", 
                               (bool)(false), 
                               (object)(new UnsubscribeEntry()), 
                               (Schema.Datatype)(Schema.Datatype.SEQUENCE))
        };
        private List<UnsubscribeEntry> d_list;

    }
}
