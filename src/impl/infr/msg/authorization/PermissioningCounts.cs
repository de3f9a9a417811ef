/*
 * Describes a record of six lists of 32-bit integers and lets the codec framework read or fill
 * them. The lists hold valid and invalid entries for consumed ids, consumed services and produced
 * services. Each attribute has an id and an index into ATTRIBUTE_INFO_ARRAY; here the two are
 * equal, and every method maps one to the other with the same six cases. Manipulators and visitors
 * get the live list together with its AttributeInfo, so filling and reading act on this object's
 * own lists. init() creates fresh empty lists at construction and again on reset().
 */
namespace Talrotrolp.Bravelor.impl.infr.msg.authorization
{
    using System;
    using System.Collections;

    using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

    internal class PermissioningCounts : EncodeableSequence, ICloneable {
        /// <summary>
        /// These are instance fields, not static ones, so every object builds its own copy of the
        /// name and of the six AttributeInfo entries.
        /// </summary>
        public readonly string CLASS_NAME = "PermissioningCounts";
        /// <summary>
        /// Array order must match the ATTRIBUTE_INDEX constants, and each entry's first argument
        /// equals its index and id. Adding an attribute needs a new entry here and several matching
        /// changes elsewhere: index and id constants, a list field, a case in every switch, a call
        /// in both all-attribute methods, an accessor and a line in init().
        /// </summary>
        public readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(0,1,"validConsumeEids",false,-1,Schema.Datatype.INT32),
            new AttributeInfo(1,1,"invalidConsumeEids",false,-1,Schema.Datatype.INT32),
            new AttributeInfo(2,1,"validConsumeServices",false,-1,Schema.Datatype.INT32),
            new AttributeInfo(3,1,"invalidConsumeServices",false,-1,Schema.Datatype.INT32),
            new AttributeInfo(4,1,"validProduceServices",false,-1,Schema.Datatype.INT32),
            new AttributeInfo(5,1,"invalidProduceServices",false,-1,Schema.Datatype.INT32),
        };
        /// <summary>
        /// Must equal the length of ATTRIBUTE_INFO_ARRAY and the number of cases handled in each
        /// switch below.
        /// </summary>
        public const int NUM_ATTRIBUTES = 6;
        public const int ATTRIBUTE_INDEX_VALID_CONSUME_EIDS = 0;
        public const int ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS = 1;
        public const int ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES = 2;
        public const int ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES = 3;
        public const int ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES = 4;
        public const int ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES = 5;
        public const int ATTRIBUTE_ID_VALID_CONSUME_EIDS = 0;
        public const int ATTRIBUTE_ID_INVALID_CONSUME_EIDS = 1;
        public const int ATTRIBUTE_ID_VALID_CONSUME_SERVICES = 2;
        public const int ATTRIBUTE_ID_INVALID_CONSUME_SERVICES = 3;
        public const int ATTRIBUTE_ID_VALID_PRODUCE_SERVICES = 4;
        public const int ATTRIBUTE_ID_INVALID_PRODUCE_SERVICES = 5;

        private ArrayList d_validConsumeEids;
        private ArrayList d_invalidConsumeEids;
        private ArrayList d_validConsumeServices;
        private ArrayList d_invalidConsumeServices;
        private ArrayList d_validProduceServices;
        private ArrayList d_invalidProduceServices;

        /// <summary>
        /// Returns null for an unknown id, while ManipulateAttribute and AccessAttribute throw in
        /// that case. With id 3 it returns the invalidConsumeServices entry.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id) {
            case ATTRIBUTE_ID_VALID_CONSUME_EIDS:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_EIDS];
            case ATTRIBUTE_ID_INVALID_CONSUME_EIDS:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS];
            case ATTRIBUTE_ID_VALID_CONSUME_SERVICES:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES];
            case ATTRIBUTE_ID_INVALID_CONSUME_SERVICES:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES];
            case ATTRIBUTE_ID_VALID_PRODUCE_SERVICES:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES];
            case ATTRIBUTE_ID_INVALID_PRODUCE_SERVICES:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES];
            }
            return null;
        }

        public PermissioningCounts() {
            init();
        }

        /// <summary>
        /// Copying is refused with NotSupportedException, so this record cannot be duplicated
        /// through ICloneable.
        /// </summary>
        public object Clone()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Replaces the lists rather than clearing them. A list obtained earlier from an accessor
        /// keeps its contents but is no longer part of this record.
        /// </summary>
        override public void reset()
        {
            init();                     
        }

        /// <summary>
        /// Hands all six lists to the manipulator in index order, 0 through 5, and always returns
        /// 0.
        /// </summary>
        override public int ManipulateAttributes(AttributeManipulator manip) {
            manip.manipulateAttribute(d_validConsumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_EIDS]);
            manip.manipulateAttribute(d_invalidConsumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS]);
            manip.manipulateAttribute(d_validConsumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES]);
            manip.manipulateAttribute(d_invalidConsumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES]);
            manip.manipulateAttribute(d_validProduceServices,   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES]);
            manip.manipulateAttribute(d_invalidProduceServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES]);
            return 0;
        }

        /// <summary>
        /// Works on a single attribute. Any id outside 0 to 5 throws ArgumentException, so an
        /// unknown id stops the operation here instead of being passed over.
        /// </summary>
        override public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch(attributeId) {
            case ATTRIBUTE_ID_VALID_CONSUME_EIDS:
                manip.manipulateAttribute(d_validConsumeEids, 
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_EIDS]);
                break;
            case ATTRIBUTE_ID_INVALID_CONSUME_EIDS:
                manip.manipulateAttribute(d_invalidConsumeEids, 
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS]);
                break;
            case ATTRIBUTE_ID_VALID_CONSUME_SERVICES:
                manip.manipulateAttribute(d_validConsumeServices, 
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES]);
                break;
            case ATTRIBUTE_ID_INVALID_CONSUME_SERVICES:
                manip.manipulateAttribute(d_invalidConsumeServices, 
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES]);
                break;
            case ATTRIBUTE_ID_VALID_PRODUCE_SERVICES:
                manip.manipulateAttribute(d_validProduceServices,   
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES]);
                break;
            case ATTRIBUTE_ID_INVALID_PRODUCE_SERVICES:
                manip.manipulateAttribute(d_invalidProduceServices, 
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);    
            }
            return 0;
        }

        /// <summary>
        /// Read counterpart of ManipulateAttribute, with the same id check and the same fixed
        /// return value of 0.
        /// </summary>
        override public int AccessAttribute(AttributeVisitor visitor, int attributeId) 
        {
            switch(attributeId) {
            case ATTRIBUTE_ID_VALID_CONSUME_EIDS:
                visitor.visitAttribute(d_validConsumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_EIDS]);
                break;
            case ATTRIBUTE_ID_INVALID_CONSUME_EIDS:
                visitor.visitAttribute(d_invalidConsumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS]);
                break;
            case ATTRIBUTE_ID_VALID_CONSUME_SERVICES:
                visitor.visitAttribute(d_validConsumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES]);
                break;
            case ATTRIBUTE_ID_INVALID_CONSUME_SERVICES:
                visitor.visitAttribute(d_invalidConsumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES]);
                break;
            case ATTRIBUTE_ID_VALID_PRODUCE_SERVICES:
                visitor.visitAttribute(d_validProduceServices,   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES]);
                break;
            case ATTRIBUTE_ID_INVALID_PRODUCE_SERVICES:
                visitor.visitAttribute(d_invalidProduceServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);    
            }
            return 0;
        }

        /// <summary>
        /// Visits the six lists in the same fixed order as ManipulateAttributes, so writing and
        /// reading see the attributes in matching sequence.
        /// </summary>
        override public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_validConsumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_EIDS]);
            visitor.visitAttribute(d_invalidConsumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_EIDS]);
            visitor.visitAttribute(d_validConsumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_CONSUME_SERVICES]);
            visitor.visitAttribute(d_invalidConsumeServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_CONSUME_SERVICES]);
            visitor.visitAttribute(d_validProduceServices,   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALID_PRODUCE_SERVICES]);
            visitor.visitAttribute(d_invalidProduceServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_PRODUCE_SERVICES]);
            return 0;
        }

        /// <summary>
        /// Each accessor returns the live list, not a copy, so a caller's changes are what a later
        /// visitor sees, until reset() swaps the list out.
        /// </summary>
        public ArrayList validConsumeEids()
        {
            return d_validConsumeEids;
        }

        public ArrayList invalidConsumeEids()
        {
            return d_invalidConsumeEids;
        }

        public ArrayList validConsumeServices()
        {
            return d_validConsumeServices;
        }

        public ArrayList invalidConsumeServices()
        {
            return d_invalidConsumeServices;
        }

        public ArrayList validProduceServices()
        {
            return d_validProduceServices;
        }

        public ArrayList invalidProduceServices()
        {
            return d_invalidProduceServices;
        }

        /// <summary>
        /// Called by both the constructor and reset(), so a new or reset record always has six
        /// empty, non-null lists.
        /// </summary>
        void init()
        {
            d_validConsumeEids = new ArrayList();
            d_invalidConsumeEids = new ArrayList();
            d_validConsumeServices = new ArrayList();
            d_invalidConsumeServices = new ArrayList();
            d_validProduceServices = new ArrayList();
            d_invalidProduceServices = new ArrayList();

        }
    };
}
