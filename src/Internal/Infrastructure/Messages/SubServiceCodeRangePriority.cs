using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Pairs a sub-service code range with a priority. The range is nested and encoded as its own
    /// sequence.
    /// </summary>
    class SubServiceCodeRangePriority : IEncodableSequence
    {
        /// <summary>
        /// Encodable attribute name.
        /// </summary>
        private SubServiceCodeRange d_range;
        /// <summary>
        /// No range of values is enforced; any long is accepted.
        /// </summary>
        private long d_priority;

        // Constant signifying the number of attributes thus class has in its schema.
        public const int NUM_ATTRIBUTES = 2;

        /// <summary>
        /// Attribute index "range".
        /// </summary>
        public const int ATTRIBUTE_INDEX_RANGE = 0;

        /// <summary>
        /// Attribute index "priority".
        /// </summary>
        public const int ATTRIBUTE_INDEX_PRIORITY = 1;

        /// <summary>
        /// Attribute ids
        /// </summary>
        public const int ATTRIBUTE_ID_RANGE = 0;
        public const int ATTRIBUTE_ID_PRIORITY = 1;

        // Attribute Info for the attributes.
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
          new AttributeInfo( ATTRIBUTE_ID_RANGE,
                             0,
                             "range"),
          new AttributeInfo( ATTRIBUTE_ID_PRIORITY,
                             0,
                             "priority"),
        };

        /// <summary>
        /// Constant signifying the name of this class. Value is (SubServiceCodeRangePriority).
        /// </summary>
        public const String CLASS_NAME = "SubServiceCodeRangePriority";

        /// <summary>
        /// Constructor.
        /// </summary>
        public SubServiceCodeRangePriority()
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
        /// Gives a new empty range each time, so Reset breaks sharing with any range previously set
        /// or returned.
        /// </summary>
        private void init()
        {
            d_priority = 0;
            d_range = new SubServiceCodeRange();
        }

        public long priority()
        {
            return d_priority;
        }

        /// <summary>
        /// Returns the held range, not a copy.
        /// </summary>
        public SubServiceCodeRange range()
        {
            return d_range;
        }

        public void setPriority(long priority)
        {
            d_priority = priority;
        }

        /// <summary>
        /// Stores the reference as given; null is not rejected and would reach the codec as is.
        /// </summary>
        public void setRange(SubServiceCodeRange range)
        {
            d_range = range;
        }

        public Object CreateNewInstance()
        {
            return new SubServiceCodeRangePriority();
        }

        /// <summary>
        /// Lookup the AttributeInfo object for the attribute whose identifier is 'id'.
        /// </summary>
        /// <param name="id">The attribute Identifier</param>
        /// <returns>The AttributeInfo object</returns>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Returns null for an unknown id.
            switch (id)
            {
            case ATTRIBUTE_ID_RANGE: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RANGE];
            case ATTRIBUTE_ID_PRIORITY: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY];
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
            case ATTRIBUTE_ID_RANGE: visitor.visitAttribute(d_range, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RANGE]); break;
            case ATTRIBUTE_ID_PRIORITY: visitor.visitAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]); break;
                default:
                    throw new ArgumentException("Invalid attributeid: "
                        + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_range, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RANGE]);
            visitor.visitAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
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
                // The range is filled in place and the result is dropped, so d_range must be
                // non-null and stays the same object.
                case ATTRIBUTE_ID_RANGE: manipulator.manipulateAttribute(d_range, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RANGE]); break;
                case ATTRIBUTE_ID_PRIORITY: d_priority = manipulator.manipulateAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]); break;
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
            // Range is handled before priority, in schema order; only the priority is reassigned.
            manipulator.manipulateAttribute(d_range, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RANGE]);
            d_priority = manipulator.manipulateAttribute(d_priority, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY]);
            return 0;
        }
    }
}
