/*
 * Carries a request body that is one list of RegisterRequestServiceRequestEntry items and lets the
 * codec walk it through the EncodeableSequence visitor and manipulator calls. A fresh empty list
 * is made by the constructor and by reset, and callers add entries through list(). Both the read
 * path (AccessAttribute/AccessAttributes) and the fill path
 * (ManipulateAttribute/ManipulateAttributes) work on that one d_list with the single static
 * AttributeInfo. Ids other than ATTRIBUTE_ID_LIST are rejected with ArgumentException, except in
 * LookupAttributeInfo, which returns null.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.codec;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    internal class RegisterRequestServiceRequest : EncodeableSequence
    {
        public RegisterRequestServiceRequest()
        {
            init();
        }

	    /// <summary>
	    /// Replaces d_list instead of clearing it; a reference obtained from list() before the
	    /// reset still points at the old entries, which will not be encoded.
	    /// </summary>
	    public void reset()
        {
            init();
        }

        private void init()
        {
            d_list = new List<RegisterRequestServiceRequestEntry>();
        }

        public List<RegisterRequestServiceRequestEntry> list()
        {
            // Returns the live list itself, so callers add entries in place.
            return d_list;
        }

        public new object Clone()
        {
            throw new System.Exception("Clone not supported");
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Unknown ids give null here, unlike the Access and Manipulate methods, which throw.
            switch (id)
            {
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
                // Nothing is assigned back, so decoded entries must be added to this same d_list
                // object by the manipulator.
                manipulator.manipulateAttribute( d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

    	public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const string CLASS_NAME = "RegisterRequestServiceRequest";

        /// <summary>
        /// Static, so one array and one RegisterRequestServiceRequestEntry instance are shared by
        /// every object of this class; the entry and trailing SEQUENCE match d_list's element type.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo( ATTRIBUTE_ID_LIST, 
                               Schema.Datatype.SEQUENCE, 
                               "list", 
                               (bool)(false), 
                               (object)(new RegisterRequestServiceRequestEntry()), 
                               (Schema.Datatype)(Schema.Datatype.SEQUENCE))
        };

        private List<RegisterRequestServiceRequestEntry> d_list;
    }
}
