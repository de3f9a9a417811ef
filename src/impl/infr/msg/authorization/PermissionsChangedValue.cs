/*
 * Holds a permissions-change record made of a remove-all flag, five lists of integer ids and two
 * optional values, and exposes all eight to the codec by attribute id. Ids and array indexes both
 * run 0 to 7 in the same order, so LookupAttributeInfo, the per-id switches and the bulk methods
 * all hit matching ATTRIBUTE_INFO_ARRAY entries. The lists are handed to visitor and manipulator
 * as the live List objects. The flag and the two nullable values are copied out and, on
 * manipulation, overwritten with what the manipulator returns. The constructor and reset both run
 * init, which builds fresh empty lists and clears the optional values.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using DataType = Schema.Datatype;

namespace Talrotrolp.Bravelor.impl.infr.msg.authorization
{
    class PermissionsChangedValue : EncodeableSequence
    {
        public const int NUM_ATTRIBUTES = 8;
        public const int ATTRIBUTE_INDEX_REMOVE_ALL = 0;
        public const int ATTRIBUTE_INDEX_CONSUME_EIDS = 1;
        public const int ATTRIBUTE_INDEX_INVALID_EIDS = 2;
        public const int ATTRIBUTE_INDEX_PRODUCE_EIDS = 3;
        public const int ATTRIBUTE_INDEX_CONSUME_SVCS = 4;
        public const int ATTRIBUTE_INDEX_PRODUCE_SVCS = 5;
        public const int ATTRIBUTE_INDEX_BPUID = 6;
        public const int ATTRIBUTE_INDEX_SOURCE = 7;
        public const int ATTRIBUTE_ID_REMOVE_ALL = 0;
        public const int ATTRIBUTE_ID_CONSUME_EIDS = 1;
        public const int ATTRIBUTE_ID_INVALID_EIDS = 2;
        public const int ATTRIBUTE_ID_PRODUCE_EIDS = 3;
        public const int ATTRIBUTE_ID_CONSUME_SVCS = 4;
        public const int ATTRIBUTE_ID_PRODUCE_SVCS = 5;
        public const int ATTRIBUTE_ID_BPUID = 6;
        public const int ATTRIBUTE_ID_SOURCE = 7;
        /// <summary>
        /// The five list entries pass two extra arguments, the last being DataType.INT32, the same
        /// element type as the List&lt;int&gt; fields. Entry order must stay equal to the
        /// ATTRIBUTE_INDEX_ constants.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_REMOVE_ALL,   1, "removeall", false),
            new AttributeInfo(ATTRIBUTE_ID_CONSUME_EIDS,  1, "consumeEids",false, -1, DataType.INT32),
            new AttributeInfo(ATTRIBUTE_ID_INVALID_EIDS,  1, "invalidEids",false, -1, DataType.INT32),
            new AttributeInfo(ATTRIBUTE_ID_PRODUCE_EIDS,  1, "produceEids",false, -1, DataType.INT32),
            new AttributeInfo(ATTRIBUTE_ID_CONSUME_SVCS,  1, "consumeSvcs",false, -1, DataType.INT32),
            new AttributeInfo(ATTRIBUTE_ID_PRODUCE_SVCS,  1, "produceSvcs",false, -1, DataType.INT32),
            new AttributeInfo(ATTRIBUTE_ID_BPUID,  1, "bpuid", true),
            new AttributeInfo(ATTRIBUTE_ID_SOURCE,  1, "source", true)
        };

        /// <summary>
        /// Returns null for an id outside 0 to 7 instead of throwing, unlike the access and
        /// manipulate methods.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_REMOVE_ALL:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REMOVE_ALL];
                case ATTRIBUTE_ID_CONSUME_EIDS:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS];
                case ATTRIBUTE_ID_INVALID_EIDS:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_EIDS];
                case ATTRIBUTE_ID_PRODUCE_EIDS:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_EIDS];
                case ATTRIBUTE_ID_CONSUME_SVCS:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SVCS];
                case ATTRIBUTE_ID_PRODUCE_SVCS:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_SVCS];
                case ATTRIBUTE_ID_BPUID:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID];
                case ATTRIBUTE_ID_SOURCE:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE];
            };
            return null;
        }

        public PermissionsChangedValue() {
            init();
        }

        public Object Clone()
        {
            throw new NotSupportedException();
        }

        public void reset() {
            init();
        }

        /// <summary>
        /// Runs the eight attributes in array order. For the lists the return value is ignored, so
        /// the manipulator must work on the existing list. For removeAll, bpuid and source the
        /// return value replaces the field, since those are value types and cannot be changed
        /// through the argument.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_removeAll = manip.manipulateAttribute(d_removeAll, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REMOVE_ALL]);
            // Nothing clears this list first, so whatever the manipulator does starts from its
            // current contents; reset gives fresh empty lists.
            manip.manipulateAttribute(d_consumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
            manip.manipulateAttribute(d_invalidEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_EIDS]);
            manip.manipulateAttribute(d_produceEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_EIDS]);
            manip.manipulateAttribute(d_consumeSvcs, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SVCS]);
            manip.manipulateAttribute(d_produceSvcs, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_SVCS]);
            d_bpuid = manip.manipulateAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            // Always 0; a failure shows up only as an exception from the manipulator.
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip,
                                                 int attributeId)
        {
            // Same per-attribute handling as ManipulateAttributes, chosen by id. Any id outside 0
            // to 7 throws ArgumentException before any field is touched.
            switch (attributeId) {
              case ATTRIBUTE_ID_REMOVE_ALL :
              {
                d_removeAll = manip.manipulateAttribute(d_removeAll, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REMOVE_ALL]);
                break;
              }
              case ATTRIBUTE_ID_CONSUME_EIDS : 
              {
                manip.manipulateAttribute(d_consumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
                break;
              }
              case ATTRIBUTE_ID_INVALID_EIDS :
              {
                manip.manipulateAttribute(d_invalidEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_EIDS]);
                break;
              }
              case ATTRIBUTE_ID_PRODUCE_EIDS :
              {
                manip.manipulateAttribute(d_produceEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_EIDS]);
                break;
              }
              case ATTRIBUTE_ID_CONSUME_SVCS :
              {
                manip.manipulateAttribute(d_consumeSvcs, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SVCS]);
                break;
              }
              case ATTRIBUTE_ID_PRODUCE_SVCS :
              {
                manip.manipulateAttribute(d_produceSvcs, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_SVCS]);
                break;
              }
              case ATTRIBUTE_ID_BPUID :
              {
                d_bpuid = manip.manipulateAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
                break;
              }
              case ATTRIBUTE_ID_SOURCE :
              {
                d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                break;
              }
              default :
              {
                  throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
              }
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor,
                                                int attributeId)
        {
            // Passes the current value to the visitor. For a list that is the field itself, so a
            // visitor that changes it changes this object.
            switch (attributeId) {
              case ATTRIBUTE_ID_REMOVE_ALL :
              {
                visitor.visitAttribute(d_removeAll, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REMOVE_ALL]);
                break;
              }
              case ATTRIBUTE_ID_CONSUME_EIDS : {
                visitor.visitAttribute(d_consumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
                break;
              }
              case ATTRIBUTE_ID_INVALID_EIDS :
              {
                visitor.visitAttribute(d_invalidEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_EIDS]);
                break;
              }
              case ATTRIBUTE_ID_PRODUCE_EIDS :
              {
                visitor.visitAttribute(d_produceEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_EIDS]);
                break;
              }
              case ATTRIBUTE_ID_CONSUME_SVCS :
              {
                visitor.visitAttribute(d_consumeSvcs, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SVCS]);
                break;
              }
              case ATTRIBUTE_ID_PRODUCE_SVCS :
              {
                visitor.visitAttribute(d_produceSvcs, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_SVCS]);
                break;
              }
              case ATTRIBUTE_ID_BPUID :
              {
                visitor.visitAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
                break;
              }
              case ATTRIBUTE_ID_SOURCE :
              {
                visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                break;
              }
              default :
              {
                    throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
              }
            }
            return 0;
        }

        /// <summary>
        /// Visits every attribute in array order, including empty lists and nullable values that
        /// hold no value.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_removeAll, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REMOVE_ALL]);
            visitor.visitAttribute(d_consumeEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_EIDS]);
            visitor.visitAttribute(d_invalidEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_INVALID_EIDS]);
            visitor.visitAttribute(d_produceEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_EIDS]);
            visitor.visitAttribute(d_consumeSvcs, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUME_SVCS]);
            visitor.visitAttribute(d_produceSvcs, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCE_SVCS]);
            visitor.visitAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            return 0;
        }

        // ACCESSORS
        public bool removeAll()
        {
          return d_removeAll;
        }

        /// <summary>
        /// Returns the stored list rather than a copy, so callers can read and change this object's
        /// ids through it. A later reset swaps in a new list and leaves the returned one as it was.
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

        public List<int> consumeSvcs()
        {
            return d_consumeSvcs;
        }

        public List<int> produceSvcs()
        {
            return d_produceSvcs;
        }

        /// <summary>
        /// Empty after construction or reset, since init sets it to a new Int64? with HasValue
        /// false. Only a manipulator gives it a value.
        /// </summary>
        public Int64? bpuid()
        {
          return d_bpuid;
        }

        /// <summary>
        /// Empty after init, like bpuid.
        /// </summary>
        public int? source()
        {
            return d_source;
        }

        private bool d_removeAll;
        /// <summary>
        /// These five lists are non-null after init, which builds new ones each time.
        /// </summary>
        private List<int> d_consumeEids;
        private List<int> d_invalidEids;
        private List<int> d_produceEids;
        private List<int> d_consumeSvcs;
        private List<int> d_produceSvcs;
        private Int64? d_bpuid;
        private int? d_source;

        /// <summary>
        /// Builds new lists instead of clearing the old ones, so lists handed out before a reset
        /// keep their contents and are no longer tied to this object.
        /// </summary>
        private void init() {
            d_removeAll = false;
            d_consumeEids = new List<int>();
            d_invalidEids = new List<int>();
            d_produceEids = new List<int>();
            d_consumeSvcs = new List<int>();
            d_produceSvcs = new List<int>();
            d_bpuid = new Int64?();
            d_source = new int?();
        }

        public const  String CLASS_NAME = "PermissionsChangedValue";
    }
}
