/*
 * Message type pairing a permission service name with a list of integer eids, exposed to the codec
 * through visitor and manipulator calls keyed by attribute id. The bulk methods visit the
 * permission service first and the eids second. A new or reset instance has an empty name and an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg {
    internal class Entitlement : EncodeableSequence {
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_PERMISSION_SERVICE = 0;
        public const int ATTRIBUTE_ID_EIDS = 1;
        public const int ATTRIBUTE_INDEX_PERMISSION_SERVICE = 0;
        public const int ATTRIBUTE_INDEX_EIDS = 1;
        public const String CLASS_NAME = "Entitlement";
        /// <summary>
        /// Ids and indexes coincide, so each id constant selects its own descriptor; the eids entry
        /// declares INT32 elements.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
	    {
		    new AttributeInfo(
				    ATTRIBUTE_ID_PERMISSION_SERVICE,
				    Schema.Datatype.STRING,
				    "permissionService"),
		    new AttributeInfo(
				    ATTRIBUTE_ID_EIDS,//uid
				    Schema.Datatype.SEQUENCE,//tid
				    "eids",
				    false,//reptype
				    0,//arraysize
				    Schema.Datatype.INT32)//element type
	    };
        private List<int> d_eids ;
        private String d_permissionService;

        public Entitlement()
        {
            init();
        }

        public virtual Object Clone()
        {
            throw new Exception("Clone not supported");
        }

        public List<int> eids()
        {
            return d_eids ;
        }

        public String permissionService() 
        {
            return d_permissionService ;
        }

        /// <summary>
        /// An id other than 0 or 1 visits nothing and still returns 0.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_PERMISSION_SERVICE:
                visitor.visitAttribute(d_permissionService,
                                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_SERVICE]);
                break ;
            case ATTRIBUTE_ID_EIDS:
                visitor.visitAttribute(d_eids ,
                                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EIDS]);
                break ;
            }
            return 0 ;
        }

        public int AccessAttributes(AttributeVisitor visitor) {
	        visitor.visitAttribute(d_permissionService, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_SERVICE]) ;
	        visitor.visitAttribute(d_eids , ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EIDS]);
	        return 0 ;
        }

        /// <summary>
        /// Stores the caller's list itself, not a copy, so later changes the caller makes to it
        /// show up in this message.
        /// </summary>
        public void setEids(List<int> eids)
        {
            d_eids = eids ;
        }

        public void setPermissionService(String permissioService) 
        {
            d_permissionService = permissioService ;
        }
        
        public AttributeInfo LookupAttributeInfo(int attributeId) {
            switch (attributeId) {
            case ATTRIBUTE_ID_PERMISSION_SERVICE:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_SERVICE];
            case ATTRIBUTE_ID_EIDS:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EIDS];
            }
            return null ;
        }

	    public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) 
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_PERMISSION_SERVICE:
                // The string is reassigned from the manipulator's result, while the eids list is
                // passed as an object and its result is not stored, so it must be filled in place.
                d_permissionService = manipulator.manipulateAttribute(d_permissionService,
                                                                     ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_SERVICE]) ;
                break;
            // As in AccessAttribute, an unmatched id changes nothing and returns 0.
            case ATTRIBUTE_ID_EIDS:
                manipulator.manipulateAttribute(d_eids ,
                                               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EIDS]);
                break;
            }
            return 0 ;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_permissionService = manipulator.manipulateAttribute(d_permissionService,
                                                                  ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION_SERVICE]);
            manipulator.manipulateAttribute(d_eids ,
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EIDS]);
            return 0 ;
        }

        /// <summary>
        /// Replaces both fields rather than clearing the list, so a list given earlier to setEids
        /// keeps its contents.
        /// </summary>
        public virtual void reset() 
        {
            init();
        }
        
        private void init() {
            d_permissionService = "";
            d_eids = new List<int>();
        }

        /// <summary>
        /// Differs in case from object.ToString, so it does not override it, and ToString-based
        /// output elsewhere does not use it. For name "svc" and eids 5 and 7 it yields
        /// "PermissionService = svc; eids = 5 7", and with no eids the text ends at "eids =". It
        /// needs d_eids to be non-null.
        /// </summary>
        public string toString()
        {
            StringBuilder sb = new StringBuilder() ;
            sb.Append("PermissionService = ") ;
            sb.Append(d_permissionService) ;
            sb.Append("; eids =") ;
            for (int i = 0; i < d_eids.Count; ++i)
            {
                sb.Append(" ") ;
                sb.Append(d_eids[i]) ;
            }
            return sb.ToString() ;
        }
    }
}
