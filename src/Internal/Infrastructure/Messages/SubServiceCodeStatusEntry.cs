/*
 * Holds one service code and two range lists, one of SubServiceCodeRangePriority items and one of
 * SubServiceCodeRange items, and exposes them to the codec through the IEncodableSequence visitor
 * and manipulator hooks. The ATTRIBUTE_ID constants equal the matching indexes into
 * ATTRIBUTE_INFO_ARRAY, so ids 0, 1 and 2 select entries 0, 1 and 2. Encoding reads the fields
 * through AccessAttribute and AccessAttributes. Decoding writes them back through
 * ManipulateAttribute and ManipulateAttributes. The constructor and Reset both call init, so a new
 * entry and a reset entry start in the same state.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class SubServiceCodeStatusEntry : IEncodableSequence
    {
        /// <summary>
        /// Entry order must match the ATTRIBUTE_ID constants, because every lookup below indexes
        /// this array by id. Each list entry carries a blank instance of its item type and the
        /// SEQUENCE datatype; the service code entry has neither.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(SubServiceCodeStatusEntry.ATTRIBUTE_ID_SERVICE_CODE, 1, "serviceCode"),
            new AttributeInfo(SubServiceCodeStatusEntry.ATTRIBUTE_ID_GOOD_RANGES,
                              0,
                              "goodRanges",
                              false,
                              new SubServiceCodeRangePriority(),
                              Schema.Datatype.SEQUENCE),
            new AttributeInfo(SubServiceCodeStatusEntry.ATTRIBUTE_ID_BAD_RANGES,
                              0,
                              "badRanges",
                              false,
                              new SubServiceCodeRange(),
                              Schema.Datatype.SEQUENCE)
        };

        public const int NUM_ATTRIBUTES = 3;
        public const int ATTRIBUTE_ID_SERVICE_CODE = 0;
        public const int ATTRIBUTE_ID_GOOD_RANGES = 1;
        public const int ATTRIBUTE_ID_BAD_RANGES = 2;

        public const int ATTRIBUTE_INDEX_SERVICE_CODE = 0;
        public const int ATTRIBUTE_INDEX_GOOD_RANGES = 1;
        public const int ATTRIBUTE_INDEX_BAD_RANGES = 2;

        public const string CLASS_NAME = "SubServiceCodeRegistrationEntry";

        /// <summary>
        /// Kept as int while the public accessors use uint. In C#'s default unchecked context the
        /// casts keep the bits, so 3000000000 is stored as -1294967296 and read back as 3000000000.
        /// The visitor and manipulator see the int form.
        /// </summary>
        private int d_serviceCode;
        private List<SubServiceCodeRangePriority> d_goodRanges;
        private List<SubServiceCodeRange> d_badRanges;

        public SubServiceCodeStatusEntry()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller's changes alter this entry. Reset,
        /// setGoodRanges or ManipulateAttribute later replace the field, and a list obtained
        /// earlier is then detached.
        /// </summary>
        public List<SubServiceCodeRangePriority> goodRanges()
        {
            return d_goodRanges;
        }

        public List<SubServiceCodeRange> badRanges()
        {
            return d_badRanges;
        }

        public uint serviceCode()
        {
            return (uint)d_serviceCode;
        }

        /// <summary>
        /// Stores the given reference as is, with no copy and no null check.
        /// </summary>
        public void setGoodRanges(List<SubServiceCodeRangePriority> goodRanges)
        {
            d_goodRanges = goodRanges;
        }

        public void setBadRanges(List<SubServiceCodeRange> badRanges)
        {
            d_badRanges = badRanges;
        }

        public void setServiceCode(uint serviceCode)
        {
            d_serviceCode = (int)serviceCode;
        }

        public Object CreateNewInstance()
        {
            return new SubServiceCodeStatusEntry();
        }

        /// <summary>
        /// Any id outside 0 to 2 gives null here, while the Access and Manipulate methods throw
        /// ArgumentException for it.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case 0:
                    return ATTRIBUTE_INFO_ARRAY[0];
                case 1:
                    return ATTRIBUTE_INFO_ARRAY[1];
                case 2:
                    return SubServiceCodeStatusEntry.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BAD_RANGES];
                default:
                    return null;
            }
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case 0:
                    visitor.visitAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[0]);
                    break;
                case 1:
                    visitor.visitAttribute(d_goodRanges, ATTRIBUTE_INFO_ARRAY[1]);
                    break;
                case 2:
                    visitor.visitAttribute(d_badRanges, ATTRIBUTE_INFO_ARRAY[2]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                                                attributeId);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }


        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits the attributes in id order: service code, good ranges, bad ranges.
            visitor.visitAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_goodRanges, ATTRIBUTE_INFO_ARRAY[1]);
            visitor.visitAttribute(d_badRanges, ATTRIBUTE_INFO_ARRAY[2]);
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case 0:
                    // The int is passed by value, so only the manipulator's return value changes
                    // the stored code.
                    d_serviceCode =
                        manipulator.manipulateAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[0]);
                    break;
                case 1:
                    // A fresh list replaces the old one first, so the manipulator fills an empty
                    // list, and a list taken earlier from goodRanges() no longer belongs to this
                    // entry.
                    d_goodRanges = new List<SubServiceCodeRangePriority>();
                    manipulator.manipulateAttribute(d_goodRanges, ATTRIBUTE_INFO_ARRAY[1]);
                    break;
                case 2:
                    d_badRanges = new List<SubServiceCodeRange>();
                    manipulator.manipulateAttribute(d_badRanges, ATTRIBUTE_INFO_ARRAY[2]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                                                attributeId);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Unlike ManipulateAttribute, this passes the existing lists unchanged, and the
            // manipulator sees any items already in them.
            d_serviceCode = manipulator.manipulateAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[0]);
            manipulator.manipulateAttribute(d_goodRanges, ATTRIBUTE_INFO_ARRAY[1]);
            manipulator.manipulateAttribute(d_badRanges, ATTRIBUTE_INFO_ARRAY[2]);
            return EncodingConstants.ENCODING_SUCCESS;
        }
        /// <summary>
        /// Sets a zero service code and two empty, non-null lists.
        /// </summary>
        private void init()
        {
            d_serviceCode = 0;
            d_goodRanges = new List<SubServiceCodeRangePriority>();
            d_badRanges = new List<SubServiceCodeRange>();
        }
    }
}
