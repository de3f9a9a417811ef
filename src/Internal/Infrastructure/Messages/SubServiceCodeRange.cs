using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

#pragma warning disable CS1591

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Encodable pair of sub-service code bounds. No check ties start to end, so any two Int64
    /// values are accepted.
    /// </summary>
    class SubServiceCodeRange : IEncodableSequence
    {
        /// <summary>
        /// Encodable attribute name "end".
        /// </summary>
        private long d_end;

        /// <summary>
        /// Encodable attribute name "start".
        /// </summary>
        private long d_start;

        // Constant signifying the number of attributes thus class has in its schema.
        public const int NUM_ATTRIBUTES = 2;

        /// <summary>
        /// Attribute index "start".
        /// </summary>
        public const int ATTRIBUTE_INDEX_START = 0;

        /// <summary>
        /// Attribute index "end".
        /// </summary>
        public const int ATTRIBUTE_INDEX_END = 1;

        /// <summary>
        /// Attribute ids
        /// </summary>
        public const int ATTRIBUTE_ID_START = 0;
        /// <summary>
        /// The ids match the array indexes, and the start-then-end order here is the order the
        /// visitor and manipulator use.
        /// </summary>
        public const int ATTRIBUTE_ID_END = 1;

        // Attribute Info for the attributes.
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
          new AttributeInfo( ATTRIBUTE_ID_START,
                             0,
                             "start"),
          new AttributeInfo( ATTRIBUTE_ID_END,
                             0,
                             "end"),
        };

        /// <summary>
        /// Constant signifying the name of this class. Value is (SubServiceCodeRange).
        /// </summary>
        public const String CLASS_NAME = "SubServiceCodeRange";

        /// <summary>
        /// Constructor.
        /// </summary>
        public SubServiceCodeRange()
        {
            init();
        }

        /// <summary>
        /// Reset all attributes to their null value.
        /// </summary>
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Both bounds start at zero, so a new or reset range is 0..0.
        /// </summary>
        private void init()
        {
            d_start = 0;
            d_end = 0;
        }

        public Int64 start()
        {
            return d_start;
        }

        public Int64 end()
        {
            return d_end;
        }

        public void setStart(Int64 start)
        {
            d_start = start;
        }

        public void setEnd(Int64 end)
        {
            d_end = end;
        }

        /// <summary>
        /// Returns a new zeroed range for the codec to fill.
        /// </summary>
        public Object CreateNewInstance()
        {
            return new SubServiceCodeRange();
        }

        /// <summary>
        /// Lookup the AttributeInfo object for the attribute whose identifier is 'id'.
        /// </summary>
        /// <param name="id">The attribute Identifier</param>
        /// <returns>The AttributeInfo object</returns>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Returns null for an unknown id rather than throwing.
            switch (id)
            {
                case ATTRIBUTE_ID_START: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_START];
                case ATTRIBUTE_ID_END: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_END];
            }
            return null;
        }

        /// Allow a visitor to access the attribute with the specified
        /// 'attributeId'. 
        /// Return 0 if the specified 'attributeId' is valid, and throw
        /// an ArgumentException otherwise.
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_START: visitor.visitAttribute(d_start, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_START]); break;
                case ATTRIBUTE_ID_END: visitor.visitAttribute(d_end, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_END]); break;
                default:
                    throw new ArgumentException("Invalid attributeid: "
                        + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits start before end, matching ATTRIBUTE_INFO_ARRAY order.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_start, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_START]);
            visitor.visitAttribute(d_end, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_END]);
            return 0;
        }

        // MANIPULATORS

        /// <summary>
        /// Allow a manipulator to manipulate the attribute with the specified
        /// 'attributeId'.
        /// Return 0 if the specified 'attributeId' is valid, and throw an
        /// ArgumentException otherwise. As a side-effect (on success), set the state
        /// of the attribute to that returned by the manipulator.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_START: d_start = manipulator.manipulateAttribute(d_start, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_START]); break;
                case ATTRIBUTE_ID_END: d_end = manipulator.manipulateAttribute(d_end, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_END]); break;
                default:
                    throw new ArgumentException("Invalid attributeid: "
                        + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Allow a manipulator to manipulate the attributes in this object.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Both bounds are reassigned from the manipulator's results, start first.
            d_start = manipulator.manipulateAttribute(d_start, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_START]);
            d_end = manipulator.manipulateAttribute(d_end, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_END]);
            return 0;
        }
    }
}
