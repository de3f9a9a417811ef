/*
 * Groups six lists into one sequence the codec can walk: valid and invalid entries for consumed
 * eids, consumed services and produced services. init creates each list empty, so the fields are
 * never null after construction or Reset, and each metadata entry tags its list with
 * Schema.Datatype.INT32. ManipulateAttributes and AccessAttributes walk all six lists in index
 * order. The single-attribute versions select one list by id and throw ArgumentException for an
 * unknown id. The accessors hand out the lists themselves, which is how callers fill or read the
 * counts.
 */
using System;
using System.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    // <summary>
    //  Class to encode PermissioningCounts Sequence type
    // </summary>
    internal class PermissioningCounts : IEncodableSequence
    {
        /// <summary>
        /// Entry positions must match the ATTRIBUTE_INDEX constants, and AccessAttributes also
        /// reads the entries by the literal positions 0 to 5, so reordering this array means
        /// updating both places.
        /// </summary>
        public static readonly AttributeInfo [] ATTRIBUTE_INFO_ARRAY = new []
                                                                { 
                                                                    new AttributeInfo(ATTRIBUTE_INDEX_VALID_CONSUME_EIDS, 1, "validConsumeEids", false /* optional */,  (int) -1, Schema.Datatype.INT32 )
                                                                  , new AttributeInfo(ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS, 1, "invalidConsumeEids", false /* optional */,  (int) -1, Schema.Datatype.INT32 )
                                                                  , new AttributeInfo(ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES, 1, "validConsumeServices", false /* optional */,  (int) -1, Schema.Datatype.INT32 )
                                                                  , new AttributeInfo(ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES, 1, "invalidConsumeServices", false /* optional */,  (int) -1, Schema.Datatype.INT32 )
                                                                  , new AttributeInfo(ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES, 1, "validProduceServices", false /* optional */,  (int) -1, Schema.Datatype.INT32 )
                                                                  , new AttributeInfo(ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES, 1, "invalidProduceServices", false /* optional */,  (int) -1, Schema.Datatype.INT32 )
                                                                };
        /// <summary>
        /// Each list field is replaced by a new empty ArrayList on Reset; a list obtained earlier
        /// from an accessor is then no longer part of this object.
        /// </summary>
        private System.Collections.ArrayList d_validConsumeEids;
        private System.Collections.ArrayList d_invalidConsumeEids;
        private System.Collections.ArrayList d_validConsumeServices;
        private System.Collections.ArrayList d_invalidConsumeServices;
        private System.Collections.ArrayList d_validProduceServices;
        private System.Collections.ArrayList d_invalidProduceServices;

        // CONSTANTS
        public   const int NUM_ATTRIBUTES = 6;

        public const int ATTRIBUTE_INDEX_VALID_CONSUME_EIDS = 0;
        public const int ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS = 1;
        public const int ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES = 2;
        public const int ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES = 3;
        public const int ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES = 4;
        public const int ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES = 5;

        /// <summary>
        /// Ids are the same numbers as the indexes, but the switch statements map one to the other,
        /// so the two sets of constants stay consistent only if those switches are updated with
        /// them.
        /// </summary>
        public const int ATTRIBUTE_ID_VALID_CONSUME_EIDS = 0;                  
        public const int ATTRIBUTE_ID_INVALID_CONSUME_EIDS = 1;                  
        public const int ATTRIBUTE_ID_VALID_CONSUME_SERVICES = 2;                  
        public const int ATTRIBUTE_ID_INVALID_CONSUME_SERVICES = 3;                  
        public const int ATTRIBUTE_ID_VALID_PRODUCE_SERVICES = 4;                  
        public const int ATTRIBUTE_ID_INVALID_PRODUCE_SERVICES = 5;                  

        public const string CLASS_NAME="PermissioningCounts";

        //IEncodableSequence

        public AttributeInfo LookupAttributeInfo(int id)
        {   
            // Ids outside 0 to 5 fall through to null rather than throwing, unlike the manipulate
            // and access methods.
            switch (id) {
                case ATTRIBUTE_ID_VALID_CONSUME_EIDS : return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_EIDS];
                case ATTRIBUTE_ID_INVALID_CONSUME_EIDS : return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS];
                case ATTRIBUTE_ID_VALID_CONSUME_SERVICES : return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES];   
                case ATTRIBUTE_ID_INVALID_CONSUME_SERVICES : return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES];   
                case ATTRIBUTE_ID_VALID_PRODUCE_SERVICES : return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES];   
                case ATTRIBUTE_ID_INVALID_PRODUCE_SERVICES : return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES];   
            }
            return null;
        }

        // CONSTRUCTOR
        public PermissioningCounts() {
            init();
        }

        // IEncodable
        public Object CreateNewInstance()
        {
            return new PermissioningCounts();
        }

        public void Reset()
        {
            init();
        }

        // IEncodableSequence
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The manipulator's return value is not stored, so each field keeps referring to the
            // same list object that was passed in; any effect on this object's state comes only
            // through that list instance.
            manip.manipulateAttribute(d_validConsumeEids,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_EIDS]);
            manip.manipulateAttribute(d_invalidConsumeEids,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS]);
            manip.manipulateAttribute(d_validConsumeServices,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES]);
            manip.manipulateAttribute(d_invalidConsumeServices,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES]);
            manip.manipulateAttribute(d_validProduceServices,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES]);
            manip.manipulateAttribute(d_invalidProduceServices,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {   
            // Example: attributeId 3 passes d_invalidConsumeServices with entry 3, while
            // attributeId 6 throws ArgumentException with the message Invalid attributeid: 6 and
            // touches nothing.
            switch(attributeId) {
            case ATTRIBUTE_ID_VALID_CONSUME_EIDS: manip.manipulateAttribute(d_validConsumeEids,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_EIDS]);break;
            case ATTRIBUTE_ID_INVALID_CONSUME_EIDS: manip.manipulateAttribute(d_invalidConsumeEids,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS]);break;
            case ATTRIBUTE_ID_VALID_CONSUME_SERVICES: manip.manipulateAttribute(d_validConsumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES]);break;
            case ATTRIBUTE_ID_INVALID_CONSUME_SERVICES: manip.manipulateAttribute(d_invalidConsumeServices,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES]);break;
            case ATTRIBUTE_ID_VALID_PRODUCE_SERVICES: manip.manipulateAttribute(d_validProduceServices,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES]);break;
            case ATTRIBUTE_ID_INVALID_PRODUCE_SERVICES: manip.manipulateAttribute(d_invalidProduceServices,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES]);break;
            default: throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        } // ManipulateAttribute()

        // ACCESSORS
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {   
            // Mirrors the id mapping in ManipulateAttribute, so adding an attribute means a new
            // case in both switches as well as in LookupAttributeInfo.
            switch(attributeId) {
            case ATTRIBUTE_ID_VALID_CONSUME_EIDS: visitor.visitAttribute(d_validConsumeEids,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_EIDS]);break;
            case ATTRIBUTE_ID_INVALID_CONSUME_EIDS: visitor.visitAttribute(d_invalidConsumeEids,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS]);break;
            case ATTRIBUTE_ID_VALID_CONSUME_SERVICES: visitor.visitAttribute(d_validConsumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES]); break;
            case ATTRIBUTE_ID_INVALID_CONSUME_SERVICES: visitor.visitAttribute(d_invalidConsumeServices,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES]);break;
            case ATTRIBUTE_ID_VALID_PRODUCE_SERVICES: visitor.visitAttribute(d_validProduceServices,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES]);break;
            case ATTRIBUTE_ID_INVALID_PRODUCE_SERVICES: visitor.visitAttribute(d_invalidProduceServices,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES]);break;
            default: throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        } // AccessAttribute()

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // The literal indexes here stand for the ATTRIBUTE_INDEX constants in order; the visit
            // order 0 to 5 matches ManipulateAttributes.
            visitor.visitAttribute(d_validConsumeEids,ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_invalidConsumeEids,ATTRIBUTE_INFO_ARRAY[1]);
            visitor.visitAttribute(d_validConsumeServices,ATTRIBUTE_INFO_ARRAY[2]);
            visitor.visitAttribute(d_invalidConsumeServices,ATTRIBUTE_INFO_ARRAY[3]);
            visitor.visitAttribute(d_validProduceServices,ATTRIBUTE_INFO_ARRAY[4]);
            visitor.visitAttribute(d_invalidProduceServices,ATTRIBUTE_INFO_ARRAY[5]);
            return 0;
        }

        /// <summary>
        /// Returns the live list, not a copy, so adding to it changes what the visitor and
        /// manipulator methods see.
        /// </summary>
        public System.Collections.ArrayList validConsumeEids()
        {            
            return d_validConsumeEids;
        }

        public System.Collections.ArrayList invalidConsumeEids()
        {            
            return d_invalidConsumeEids;
        }
        
        public System.Collections.ArrayList validConsumeServices()
        {            
            return d_validConsumeServices;
        }

        public System.Collections.ArrayList invalidConsumeServices()
        {            
            return d_invalidConsumeServices;
        }

        public System.Collections.ArrayList validProduceServices()
        {            
            return d_validProduceServices;
        }
        
        public System.Collections.ArrayList invalidProduceServices()
        {
            return d_invalidProduceServices;
        }

        // PRIVATE METHODS      
        private void init()
        {                   
            // Creates fresh lists on every call, so Reset discards contents by replacing the lists
            // rather than clearing them; the old lists stay intact for anyone still holding them.
            d_validConsumeEids = new System.Collections.ArrayList();
            d_invalidConsumeEids = new System.Collections.ArrayList();
            d_validConsumeServices = new System.Collections.ArrayList();
            d_invalidConsumeServices = new System.Collections.ArrayList();
            d_validProduceServices = new System.Collections.ArrayList();
            d_invalidProduceServices = new System.Collections.ArrayList();
        }
    }
}
