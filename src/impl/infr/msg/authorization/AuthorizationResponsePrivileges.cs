/*
 * Holds the privileges from an authorization response: four lists of ints and three nullable
 * values, described by a static attribute-info table indexed by attribute id. Visitors read the
 * fields through AccessAttribute and AccessAttributes. Manipulators fill or change them through
 * ManipulateAttribute and ManipulateAttributes. The bulk methods walk ids 0 to 6 in the same
 * order. init sets the lists to new empty lists and the other values to null, and both the
 * constructor and reset run it.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.util;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.authorization
{
    class AuthorizationResponsePrivileges
        : EncodeableSequence, ICloneable
    {
        /// <summary>
        /// Must equal the number of entries in ATTRIBUTE_INFO_ARRAY and the number of cases in the
        /// switch methods below.
        /// </summary>
        public const int NUM_ATTRIBUTES = 7;

        /// <summary>
        /// Each index equals the matching id, which is why the code below can write
        /// ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_x]. Change one set only together with the other and
        /// with the order of the table.
        /// </summary>
        public const int ATTRIBUTE_INDEX_CONSUMER_EIDS = 0;
        public const int ATTRIBUTE_INDEX_PRODUCER_EIDS = 1;
        public const int ATTRIBUTE_INDEX_CONSUMER_SERVICES = 2;
        public const int ATTRIBUTE_INDEX_PRODUCER_SERVICES = 3;
        public const int ATTRIBUTE_INDEX_BPUID = 4;
        public const int ATTRIBUTE_INDEX_USE_CACHED = 5;
        public const int ATTRIBUTE_INDEX_SOURCE = 6;

        public const int ATTRIBUTE_ID_CONSUMER_EIDS = 0;
        public const int ATTRIBUTE_ID_PRODUCER_EIDS = 1;
        public const int ATTRIBUTE_ID_CONSUMER_SERVICES = 2;
        public const int ATTRIBUTE_ID_PRODUCER_SERVICES = 3;
        public const int ATTRIBUTE_ID_BPUID = 4;
        public const int ATTRIBUTE_ID_USE_CACHED = 5;
        public const int ATTRIBUTE_ID_SOURCE = 6;

        /// <summary>
        /// Entry order must follow the ids, because lookups use the id as the array index. The last
        /// three entries set neither maxElements nor a schema type.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo( ATTRIBUTE_ID_CONSUMER_EIDS,
                            numAttributes: 1,
                            name: "consumerEids",
                            maxElements: -1, // unbounded
                            schemaTypeId: Schema.Datatype.INT32 // type not used
                            ),
            new AttributeInfo( ATTRIBUTE_ID_PRODUCER_EIDS,
                            numAttributes: 1,
                            name: "producerEids",
                            maxElements: -1, // unbounded
                            schemaTypeId: Schema.Datatype.INT32 // type not used
                            ),
            new AttributeInfo( ATTRIBUTE_ID_CONSUMER_SERVICES,
                            numAttributes: 1,
                            name: "consumerServices",
                            maxElements: -1, // unbounded
                            schemaTypeId: Schema.Datatype.INT32 // type not used
                            ),
            new AttributeInfo( ATTRIBUTE_ID_PRODUCER_SERVICES,
                            numAttributes: 1,
                            name: "producerServices",
                            maxElements: -1, // unbounded
                            schemaTypeId: Schema.Datatype.INT32 // type not used
                            ),
            new AttributeInfo( ATTRIBUTE_ID_BPUID,
                            numAttributes: 1,
                            name: "bpuid",
                            isNullable : true
                            // type should be  uint 64  or [8]bytes
                            ),
            new AttributeInfo( ATTRIBUTE_ID_USE_CACHED,
                            numAttributes: 1,
                            name: "useCached"
                            // type should be uint 8
                            ),
            new AttributeInfo( ATTRIBUTE_ID_SOURCE,
                            numAttributes: 1,
                            name: "source"
                            // type should be uint 8
                            ),
        };
        public const String CLASS_NAME = "AuthorizationResponsePrivileges";

        /// <summary>
        /// Never null after construction, because init always assigns new lists.
        /// </summary>
        private List<int> d_consumerEids;
        private List<int> d_producerEids;
        private List<int> d_consumerServices;
        private List<int> d_producerServices;
        /// <summary>
        /// null means the value has not been set; of these three, only bpuid is marked nullable in
        /// the table.
        /// </summary>
        private long? d_bpuid;
        private int? d_useCached;
        private int? d_source;

        /// <summary>
        /// Ids 0 to 6 map to the entry at the same index. Any other id returns null here, whereas
        /// ManipulateAttribute and AccessAttribute throw ArgumentException.
        /// </summary>
        public Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case 0 : return ATTRIBUTE_INFO_ARRAY[0];
                case 1 : return ATTRIBUTE_INFO_ARRAY[1];
                case 2 : return ATTRIBUTE_INFO_ARRAY[2];
                case 3 : return ATTRIBUTE_INFO_ARRAY[3];
                case 4 : return ATTRIBUTE_INFO_ARRAY[4];
                case 5 : return ATTRIBUTE_INFO_ARRAY[5];
                case 6 : return ATTRIBUTE_INFO_ARRAY[6];
                default: return null;
            }
        }

        public AuthorizationResponsePrivileges()
            : base()
        {
            init();
        }

        // COMPONENT MANAGEMENT
        public Object Clone()
        {
            // Copying is not supported, so any caller that clones through ICloneable gets
            // NotSupportedException.
            throw new NotSupportedException();
        }
        public void reset()
        {
            // Replaces the lists with new ones instead of clearing them. A list obtained earlier
            // from consumerEids or the other list getters keeps its old contents and is no longer
            // part of this object.
            init();
        }

        // ATTRIBUTE MANIPULATION
        public int ManipulateAttributes(AttributeManipulator  manip)
        {
            
            // Lists are passed by reference and filled in place, so no assignment is needed. The
            // nullable fields are value types, so the manipulator's return value must be stored
            // back, as the lines below do.
            manip.manipulateAttribute<int>( d_consumerEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_CONSUMER_EIDS] );
            manip.manipulateAttribute<int>( d_producerEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_PRODUCER_EIDS] );
            manip.manipulateAttribute<int>( d_consumerServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_CONSUMER_SERVICES] );
            manip.manipulateAttribute<int>( d_producerServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_PRODUCER_SERVICES] );
            d_bpuid = manip.manipulateAttribute( d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_BPUID] );
            d_useCached = manip.manipulateAttribute( d_useCached, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_USE_CACHED] );
            d_source = manip.manipulateAttribute( d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_SOURCE] );
            
            // Always 0; failures can only surface as exceptions from the manipulator.
            return 0;
        }
        /// <summary>
        /// Handles a single attribute chosen by id, following the same pass-by-reference and
        /// store-back rules as ManipulateAttributes.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId) {
                case ATTRIBUTE_ID_CONSUMER_EIDS :
                    manipulator.manipulateAttribute<int>( d_consumerEids,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_CONSUMER_EIDS] );
                    break;
                case ATTRIBUTE_ID_PRODUCER_EIDS :
                    manipulator.manipulateAttribute<int>( d_producerEids,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_PRODUCER_EIDS] );
                   break;
                case ATTRIBUTE_ID_CONSUMER_SERVICES :
                    manipulator.manipulateAttribute<int>( d_consumerServices,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_CONSUMER_SERVICES] );
                    break;
                case ATTRIBUTE_ID_PRODUCER_SERVICES :
                    manipulator.manipulateAttribute<int>( d_producerServices,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_PRODUCER_SERVICES] );
                    break;
                case ATTRIBUTE_ID_BPUID :
                    d_bpuid = manipulator.manipulateAttribute( d_bpuid,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_BPUID] );
                    break;
                case ATTRIBUTE_ID_USE_CACHED :
                    d_useCached = manipulator.manipulateAttribute( d_useCached,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_USE_CACHED] );
                    break;
                case ATTRIBUTE_ID_SOURCE :
                    d_source = manipulator.manipulateAttribute( d_source,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_SOURCE] );
                    break;
                default:
                    // Ids outside 0 to 6 are rejected with ArgumentException.
                    throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
            }
            return 0;
        }

        /// <summary>
        /// Passes one attribute's current value to the visitor without changing any field.
        /// </summary>
        public int AccessAttribute(
                        AttributeVisitor visitor,
                        int attributeId)
        {
            switch (attributeId) {
                case ATTRIBUTE_ID_CONSUMER_EIDS :
                    visitor.visitAttribute<int>( d_consumerEids,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_CONSUMER_EIDS] );
                    break;
                case ATTRIBUTE_ID_PRODUCER_EIDS :
                    visitor.visitAttribute<int>( d_producerEids,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_PRODUCER_EIDS] );
                    break;
                case ATTRIBUTE_ID_CONSUMER_SERVICES :
                    visitor.visitAttribute<int>( d_consumerServices,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_CONSUMER_SERVICES] );
                    break;
                case ATTRIBUTE_ID_PRODUCER_SERVICES :
                    visitor.visitAttribute<int>( d_producerServices,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_PRODUCER_SERVICES] );
                    break;
                case ATTRIBUTE_ID_BPUID :
                    visitor.visitAttribute( d_bpuid,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_BPUID] );
                    break;
                case ATTRIBUTE_ID_USE_CACHED :
                    visitor.visitAttribute( d_useCached,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_USE_CACHED] );
                    break;
                case ATTRIBUTE_ID_SOURCE :
                    visitor.visitAttribute( d_source,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_SOURCE] );
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
            }

            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits in id order from 0 to 6, the same order ManipulateAttributes uses.
            visitor.visitAttribute<int>( d_consumerEids,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_CONSUMER_EIDS] );

            visitor.visitAttribute<int>( d_producerEids,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_PRODUCER_EIDS] );

            visitor.visitAttribute<int>( d_consumerServices,
                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_CONSUMER_SERVICES] );

            visitor.visitAttribute<int>( d_producerServices,
                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_PRODUCER_SERVICES] );

            visitor.visitAttribute( d_bpuid,
                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_BPUID] );

            visitor.visitAttribute( d_useCached,
                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_USE_CACHED] );

            visitor.visitAttribute( d_source,
                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_SOURCE] );

            // Always 0.
            return 0;
        }

        /// <summary>
        /// Returns the live list, so any change the caller makes shows up in this object and in
        /// later visits.
        /// </summary>
        public List<int> consumerEids()
        {
            return d_consumerEids;
        }

        public List<int> consumerServices()
        {
            return d_consumerServices;
        }

        public List<int> producerEids()
        {
            return d_producerEids;
        }

        public List<int> producerServices()
        {
            return d_producerServices;
        }
        public long? bpuid()
        {
            return d_bpuid;
        }
        public int? useCached()
        {
            return d_useCached;
        }
        public int? source()
        {
            return d_source;
        }

        /// <summary>
        /// The only direct setter; useCached and source change only through a manipulator or reset.
        /// </summary>
        public void setBpuid(long? bpuid)
        {
            d_bpuid = bpuid;
        }

        // PRIVATE METHODS
        private void init()
        {

            // Empty lists and null values are the state both after construction and after reset.
            d_consumerEids = new List<int> ();
            d_consumerServices = new List<int>();
            d_producerEids = new List<int>();
            d_producerServices = new List<int>();
            d_bpuid = null;
            d_useCached = null;
            d_source = null;
        }
    }
}
