/*
 * Holds one notice of changed service permissions as eight attributes: a remove-all flag, three
 * int lists, two UInt32 lists, and optional bpuid and source values. Every id equals its table
 * index, 0 through 7, and each method maps the id to its ATTRIBUTE_INFO_ARRAY slot and passes the
 * field to an AttributeVisitor or AttributeManipulator. The bool and nullable fields take back the
 * manipulator's return value, while the lists are passed in and filled in place.
 * LookupAttributeInfo returns null for an unknown id, whereas AccessAttribute and
 * ManipulateAttribute throw ArgumentException. The constructor and Reset both run init, which
 * replaces every list with a new empty one and clears the optionals.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    // Seq containing information about changed service permissions
    internal class PermissionsChangedValue : IEncodableSequence
    {

        // CONSTANTS
        public const int NUM_ATTRIBUTES = 8;
        /// <summary>
        /// Positions in ATTRIBUTE_INFO_ARRAY; each must match the order of the entries below.
        /// </summary>
        public const int ATTRIBUTE_INDEX_REMOVE_ALL = 0; 
        public const int ATTRIBUTE_INDEX_CONSUME_EIDS = 1; 
        public const int ATTRIBUTE_INDEX_INVALID_EIDS = 2; 
        public const int ATTRIBUTE_INDEX_PRODUCE_EIDS = 3; 
        public const int ATTRIBUTE_INDEX_CONSUME_SVCS = 4; 
        public const int ATTRIBUTE_INDEX_PRODUCE_SVCS = 5; 
        public const int ATTRIBUTE_INDEX_BPUID = 6; 
        public const int ATTRIBUTE_INDEX_SOURCE = 7; 

        /// <summary>
        /// The array length comes from its eight initializers and must stay equal to
        /// NUM_ATTRIBUTES. The ATTRIBUTE_ID constants used here are declared further down, which C#
        /// allows for const fields.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
            new AttributeInfo(
                ATTRIBUTE_ID_REMOVE_ALL,
                1,
                "removeall",
                false),
            new AttributeInfo(
                ATTRIBUTE_ID_CONSUME_EIDS,
                1,
                "consumeEids",
                false,
                -1,
                Schema.Datatype.INT32), 
            new AttributeInfo(
                ATTRIBUTE_ID_INVALID_EIDS,
                1,
                "invalidEids",
                false,
                -1,
                Schema.Datatype.INT32), 
            new AttributeInfo(
                ATTRIBUTE_ID_PRODUCE_EIDS,
                1,
                "produceEids",
                false,
                -1,
                Schema.Datatype.INT32), 
            new AttributeInfo(
                ATTRIBUTE_ID_CONSUME_SVCS,
                1,
                "consumeSvcs",
                false,
                0u,
                Schema.Datatype.INT32), 
            new AttributeInfo(
                ATTRIBUTE_ID_PRODUCE_SVCS,
                1,
                "produceSvcs",
                false,
                0u,
                Schema.Datatype.INT32), 
            new AttributeInfo(
                ATTRIBUTE_ID_BPUID,
                1,
                "bpuid",
                true), 
            new AttributeInfo(
                ATTRIBUTE_ID_SOURCE,
                1,
                "source",
                true)};
        
        // ATTRIBUTE ID CONSTANTS
        public const int ATTRIBUTE_ID_REMOVE_ALL = 0;
        /// <summary>
        /// Each id equals its index, so the switches below could also index the table directly;
        /// keep the two sets in step when adding an attribute.
        /// </summary>
        public const int ATTRIBUTE_ID_CONSUME_EIDS = 1;
        public const int ATTRIBUTE_ID_INVALID_EIDS = 2;
        public const int ATTRIBUTE_ID_PRODUCE_EIDS = 3;
        public const int ATTRIBUTE_ID_CONSUME_SVCS = 4;
        public const int ATTRIBUTE_ID_PRODUCE_SVCS = 5;
        public const int ATTRIBUTE_ID_BPUID = 6;
        public const int ATTRIBUTE_ID_SOURCE = 7;

        public const String CLASS_NAME = "PermissionsChangedValue";

        #region IManagedObject Methods

        /// <summary>
        /// Returns null instead of throwing for an unknown id; e.g. id 8 gives null, so callers
        /// must check.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(
            int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_REMOVE_ALL:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REMOVE_ALL];
                case ATTRIBUTE_ID_CONSUME_EIDS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS];
                case ATTRIBUTE_ID_INVALID_EIDS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_EIDS];
                case ATTRIBUTE_ID_PRODUCE_EIDS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_EIDS];
                case ATTRIBUTE_ID_CONSUME_SVCS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SVCS];
                case ATTRIBUTE_ID_PRODUCE_SVCS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_SVCS];
                case ATTRIBUTE_ID_BPUID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID];
                case ATTRIBUTE_ID_SOURCE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE];
            }
            return null;
        }

        public PermissionsChangedValue()
        {
            init();
        }

        // IEncodable Methods

        // CREATORS
        public Object CreateNewInstance()
        {
            // Returns a new instance with empty lists and no bpuid or source; nothing is copied
            // from this one.
            return new PermissionsChangedValue();
        }

        public void Reset()
        {
            // Because init assigns new lists, a list obtained earlier from consumeEids() or a
            // similar accessor no longer belongs to this object after Reset.
            init();
        }
        
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Handles all eight fields in index order; removeAll, bpuid and source are assigned
            // the returned value, and the five lists are filled in place.
            d_removeAll = manip.manipulateAttribute(
               d_removeAll, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REMOVE_ALL]);
            manip.manipulateAttribute<int>(
               d_consumeEids,
               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
            manip.manipulateAttribute<int>(
               d_invalidEids,
               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_EIDS]);
            manip.manipulateAttribute<int>(
               d_produceEids,
               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_EIDS]);
            manip.manipulateAttribute<UInt32>(
               d_consumeSvcs,
               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SVCS]);
            manip.manipulateAttribute<UInt32>(
               d_produceSvcs,
               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_SVCS]);
            d_bpuid = manip.manipulateAttribute(
              d_bpuid,
              ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            d_source = manip.manipulateAttribute(
              d_source,
              ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);

            return 0;
        }
        

        public int ManipulateAttribute(
                AttributeManipulator manip,
                int attributeId)
        {
            // Unknown ids throw ArgumentException, unlike LookupAttributeInfo, which returns null.
            switch (attributeId)
            {
                case  ATTRIBUTE_ID_REMOVE_ALL:
                {
                    // A bool is passed by value, so the returned value must be stored back.
                    d_removeAll = manip.manipulateAttribute(
                         d_removeAll, 
                         ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REMOVE_ALL]);
                }
                break;
                case  ATTRIBUTE_ID_CONSUME_EIDS:
                {
                    // List calls are not reassigned; decoded items must be added to this existing
                    // list.
                    manip.manipulateAttribute<int>(
                       d_consumeEids,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
                }
                break;
                case  ATTRIBUTE_ID_INVALID_EIDS:
                {
                    manip.manipulateAttribute<int>(
                       d_invalidEids,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_EIDS]);
                }
                break;
                case  ATTRIBUTE_ID_PRODUCE_EIDS:
                {
                    manip.manipulateAttribute<int>(
                       d_produceEids,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_EIDS]);
                }
                break;
                case  ATTRIBUTE_ID_CONSUME_SVCS:
                {
                    manip.manipulateAttribute<UInt32>(
                       d_consumeSvcs,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SVCS]);
                }
                break;
                case  ATTRIBUTE_ID_PRODUCE_SVCS:
                {
                    manip.manipulateAttribute<UInt32>(
                       d_produceSvcs,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_SVCS]);
                }
                break;
                case  ATTRIBUTE_ID_BPUID:
                {
                    // Nullable long: null before decoding, and it may stay null if the manipulator
                    // returns no value.
                    d_bpuid = manip.manipulateAttribute(
                      d_bpuid,
                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
                }
                break;
                case  ATTRIBUTE_ID_SOURCE:
                {
                    d_source = manip.manipulateAttribute(
                      d_source,
                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                }
                break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
            }
            return 0;
        }

        public int AccessAttribute(
                AttributeVisitor visitor,
                int attributeId)
        {
            // Visits one field by id; an unknown id throws ArgumentException instead of visiting
            // nothing.
            switch (attributeId)
            {
                case  ATTRIBUTE_ID_REMOVE_ALL:
                {
                    visitor.visitAttribute(
                         d_removeAll, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REMOVE_ALL]);
                }
                break;
                case  ATTRIBUTE_ID_CONSUME_EIDS:
                {
                    visitor.visitAttribute<int>(
                       d_consumeEids,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
                }
                break;
                case  ATTRIBUTE_ID_INVALID_EIDS:
                {
                    visitor.visitAttribute<int>(
                       d_invalidEids,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_EIDS]);
                }
                break;
                case  ATTRIBUTE_ID_PRODUCE_EIDS:
                {
                    visitor.visitAttribute<int>(
                       d_produceEids,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_EIDS]);
                }
                break;
                case  ATTRIBUTE_ID_CONSUME_SVCS:
                {
                    visitor.visitAttribute<UInt32>(
                       d_consumeSvcs,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SVCS]);
                }
                break;
                case  ATTRIBUTE_ID_PRODUCE_SVCS:
                {
                    visitor.visitAttribute<UInt32>(
                       d_produceSvcs,
                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_SVCS]);
                }
                break;
                case  ATTRIBUTE_ID_BPUID:
                {
                    visitor.visitAttribute(
                      d_bpuid,
                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
                }
                break;
                case  ATTRIBUTE_ID_SOURCE:
                {
                    visitor.visitAttribute(
                      d_source,
                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                }
                break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
            }
            return 0;
        }


        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits all eight fields in index order, including empty lists and null optionals.
            visitor.visitAttribute(
               d_removeAll, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REMOVE_ALL]);
            visitor.visitAttribute<int>(
               d_consumeEids,
               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
            visitor.visitAttribute<int>(
               d_invalidEids,
               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_EIDS]);
            visitor.visitAttribute<int>(
               d_produceEids,
               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_EIDS]);
            visitor.visitAttribute<UInt32>(
               d_consumeSvcs,
               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SVCS]);
            visitor.visitAttribute<UInt32>(
               d_produceSvcs,
               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_SVCS]);
            visitor.visitAttribute(
              d_bpuid,
              ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            visitor.visitAttribute(
              d_source,
              ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);

            return 0;
        }


        #endregion

        #region Public Methods

        public bool removeAll()
        {
            return d_removeAll;
        }

        /// <summary>
        /// Returns the live list, not a copy; changes a caller makes show up in later visits.
        /// </summary>
        public List<int> consumeEids()
        {
            return d_consumeEids;
        }

        public List<int> invalidEids()
        {
            return d_invalidEids;
        }

        public List<int> produceEids()
        {
            return d_produceEids;
        }

        /// <summary>
        /// Also the live list; the same holds for produceSvcs().
        /// </summary>
        public List<UInt32> consumeSvcs()
        {
            return d_consumeSvcs;
        }

        public List<UInt32> produceSvcs()
        {
            return d_produceSvcs;
        }

        /// <summary>
        /// Null until set through a manipulator, since no setter exists.
        /// </summary>
        public long? bpuid()
        {
            return d_bpuid;
        }

        public int? source()
        {
            return d_source;
        }
     
        #endregion

        #region Private Methods
        /// <summary>
        /// Sets every list to a new empty instance and bpuid and source to null.
        /// </summary>
        private void init()
        {
            // removeAll also returns to false here, so the constructor and Reset leave no value
            // from an earlier use.
            d_removeAll = false;
            d_consumeEids = new List<int>();
            d_invalidEids = new List<int>();
            d_produceEids = new List<int>();
            d_consumeSvcs = new List<UInt32>();
            d_produceSvcs = new List<UInt32>();
            d_bpuid = new long?();
            d_source = new int?();
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Only init and the manipulate methods write these fields; the accessors read them.
        /// </summary>
        bool d_removeAll;
        List<int>  d_consumeEids;
        List<int>  d_invalidEids;
        List<int>  d_produceEids;
        List<UInt32>  d_consumeSvcs;
        List<UInt32>  d_produceSvcs;
        long?  d_bpuid;
        int?  d_source;
        #endregion
    }
}
