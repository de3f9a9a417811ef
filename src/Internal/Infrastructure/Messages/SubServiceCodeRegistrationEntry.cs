using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Holds the ranges accepted with a priority and the ranges rejected, each as a repeated
    /// sequence.
    /// </summary>
    class SubServiceCodeRegistrationEntry : IEncodableSequence
    {
        /// <summary>
        /// Encodable attribute name.
        /// </summary>
        private List<SubServiceCodeRangePriority> d_goodRanges;
        /// <summary>
        /// Both lists are non-null after init; the setters can make them null.
        /// </summary>
        private List<SubServiceCodeRange> d_badRanges;

        // Constant signifying the number of attributes thus class has in its schema.
        public const int NUM_ATTRIBUTES = 2;

        /// <summary>
        /// Attribute index "d_goodRanges".
        /// </summary>
        public const int ATTRIBUTE_INDEX_GOOD_RANGES = 0;

        /// <summary>
        /// Attribute index "d_badRanges".
        /// </summary>
        public const int ATTRIBUTE_INDEX_BAD_RANGES = 1;

        /// <summary>
        /// Attribute ids
        /// </summary>
        public const int ATTRIBUTE_ID_GOOD_RANGES = 0;
        public const int ATTRIBUTE_ID_BAD_RANGES = 1;

        // Attribute Info for the attributes.
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
          new AttributeInfo( ATTRIBUTE_ID_GOOD_RANGES,
                             0,
                             "goodRanges",
                             false,
                             new SubServiceCodeRangePriority(),
                             Schema.Datatype.SEQUENCE),
          new AttributeInfo( ATTRIBUTE_ID_BAD_RANGES,
                             0,
                             "badRanges",
                             false,
                             new SubServiceCodeRange(),
                             Schema.Datatype.SEQUENCE),
        };

        /// <summary>
        /// Constant signifying the name of this class. Value is (SubServiceCodeRegistrationEntry).
        /// </summary>
        public const String CLASS_NAME = "SubServiceCodeRegistrationEntry";

        /// <summary>
        /// Constructor.
        /// </summary>
        public SubServiceCodeRegistrationEntry()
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
        /// Both lists start empty, not null, so the encoder sees empty sequences for a new or reset
        /// entry.
        /// </summary>
        private void init()
        {
            d_goodRanges = new List<SubServiceCodeRangePriority>();
            d_badRanges = new List<SubServiceCodeRange>();
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<SubServiceCodeRangePriority> goodRanges()
        {
            return d_goodRanges;
        }

        public List<SubServiceCodeRange> badRanges()
        {
            return d_badRanges;
        }

        /// <summary>
        /// Stores the caller's list without copying; later changes by the caller show up here.
        /// </summary>
        public void setGoodRanges(List<SubServiceCodeRangePriority> goodRanges)
        {
            d_goodRanges = goodRanges;
        }

        public void setBadRanges(List<SubServiceCodeRange> badRanges)
        {
            d_badRanges = badRanges;
        }

        public Object CreateNewInstance()
        {
            return new SubServiceCodeRegistrationEntry();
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
            case ATTRIBUTE_ID_GOOD_RANGES: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GOOD_RANGES];
            case ATTRIBUTE_ID_BAD_RANGES: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BAD_RANGES];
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
            case ATTRIBUTE_ID_GOOD_RANGES: visitor.visitAttribute(d_goodRanges, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GOOD_RANGES]); break;
            case ATTRIBUTE_ID_BAD_RANGES: visitor.visitAttribute(d_badRanges, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BAD_RANGES]); break;
                default:
                    throw new ArgumentException("Invalid attributeid: "
                        + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_goodRanges, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GOOD_RANGES]);
            visitor.visitAttribute(d_badRanges, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BAD_RANGES]);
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
              case ATTRIBUTE_ID_GOOD_RANGES:
                {
                    // A single-attribute decode starts from a fresh list, so earlier entries are
                    // dropped and never mixed in. ManipulateAttributes does not do this.
                    d_goodRanges = new List<SubServiceCodeRangePriority>();
                    manipulator.manipulateAttribute(d_goodRanges, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GOOD_RANGES]);
                }
                break;
              case ATTRIBUTE_ID_BAD_RANGES:
                {
                    // The same fresh-list rule as the good ranges, for the bad ranges.
                    d_badRanges = new List<SubServiceCodeRange>();
                    manipulator.manipulateAttribute(d_badRanges, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BAD_RANGES]);
                }
                break;
              default:
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Allow a manipulator to manipulate the attributes in this object.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Unlike ManipulateAttribute, this keeps the existing lists and fills them in place;
            // call Reset first on a reused instance or old entries remain.
            manipulator.manipulateAttribute(d_goodRanges, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GOOD_RANGES]);
            manipulator.manipulateAttribute(d_badRanges, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BAD_RANGES]);
            return 0;
        }
    }
}
