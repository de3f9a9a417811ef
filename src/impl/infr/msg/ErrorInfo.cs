/*
 * Holds an error record with five attributes (source, code, category, message and subcategory) for
 * the encodeable framework. The framework reads them through AttributeVisitor calls and writes
 * them through AttributeManipulator calls. ATTRIBUTE_INFO_ARRAY describes the attributes in index
 * order, and each attribute's id equals its index, so the switches and the array lookups share one
 * numbering. Both the constructor and reset go through init, which leaves three empty strings, a
 * zero code and a null subcategory.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    internal sealed class ErrorInfo : EncodeableSequence, Encodeable, ICloneable
    {
        /// <summary>
        /// Matches the entries in ATTRIBUTE_INFO_ARRAY and the fields that the visitor and
        /// manipulator methods handle.
        /// </summary>
        public const int NUM_ATTRIBUTES = 5;

        public const int ATTRIBUTE_INDEX_SOURCE = 0;
        public const int ATTRIBUTE_INDEX_CODE = 1;
        public const int ATTRIBUTE_INDEX_CATEGORY = 2;
        public const int ATTRIBUTE_INDEX_MESSAGE = 3;
        public const int ATTRIBUTE_INDEX_SUBCATEGORY = 4;
        public const int ATTRIBUTE_ID_SOURCE = 0;
        public const int ATTRIBUTE_ID_CODE = 1;
        public const int ATTRIBUTE_ID_CATEGORY = 2;
        public const int ATTRIBUTE_ID_MESSAGE = 3;
        public const int ATTRIBUTE_ID_SUBCATEGORY = 4;

        public const String CLASS_NAME = "ErrorInfo";
        /// <summary>
        /// Entry order must follow the ATTRIBUTE_INDEX_ constants, because every accessor indexes
        /// this array by them; each entry's first argument is the id used in the switches.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_SOURCE, 4, "source", false),
            // This field has Scalar element or has ScalarArray type
            new AttributeInfo(ATTRIBUTE_ID_CODE, 1, "code",
            false),
            new AttributeInfo(ATTRIBUTE_ID_CATEGORY, 4, "category", false),
            new AttributeInfo(ATTRIBUTE_ID_MESSAGE, 4, "message", false),
            new AttributeInfo(ATTRIBUTE_ID_SUBCATEGORY, 4, "subcategory", false) };

        private string d_source;
        private int d_code;
        private string d_category;
        private string d_message;
        private string d_subcategory;

        /// <summary>
        /// An unknown id returns null here, whereas AccessAttribute and ManipulateAttribute throw
        /// ArgumentException for it.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_SOURCE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE];
                case ATTRIBUTE_ID_CODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE];
                case ATTRIBUTE_ID_CATEGORY:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY];
                case ATTRIBUTE_ID_MESSAGE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE];
                case ATTRIBUTE_ID_SUBCATEGORY:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY];
            }
            return null;
        }

        public ErrorInfo()
        {
            init();
        }

        /// <summary>
        /// Throws instead of returning a copy.
        /// </summary>
        public object Clone()
        {
            throw new Exception();
        }

        public void reset()
        {
            init();
        }

        /// <summary>
        /// Each manipulator call returns the new value, which replaces the field; the calls run in
        /// index order, from source to subcategory.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_source = manip.manipulateAttribute(d_source,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            d_code = manip.manipulateAttribute(d_code,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            d_category = manip.manipulateAttribute(d_category,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            d_message = manip.manipulateAttribute(d_message,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            d_subcategory = manip.manipulateAttribute(d_subcategory,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
            return EncodingConstants.SUCCESS;
        }

        /// <summary>
        /// Handles a single attribute the same way. An id outside 0 to 4 throws ArgumentException
        /// and leaves every field unchanged.
        /// </summary>
        public int ManipulateAttribute(
            AttributeManipulator manip,
            int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SOURCE:
                    d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                    break;

                case ATTRIBUTE_ID_CODE:
                    d_code = manip.manipulateAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
                    break;

                case ATTRIBUTE_ID_CATEGORY:
                    d_category = manip.manipulateAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
                    break;

                case ATTRIBUTE_ID_MESSAGE:
                    d_message = manip.manipulateAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
                    break;

                case ATTRIBUTE_ID_SUBCATEGORY:
                    d_subcategory = manip.manipulateAttribute(d_subcategory,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return EncodingConstants.SUCCESS;
        }

        /// <summary>
        /// The setters store what they are given, null included, without any check.
        /// </summary>
        public void setSource(String source)
        {
            d_source = source;
        }

        public void setCode(int code)
        {
            d_code = code;
        }

        public void setCategory(String category)
        {
            d_category = category;
        }

        public void setMessage(String message)
        {
            d_message = message;
        }

        public void setSubcategory(String subcategory)
        {
            d_subcategory = subcategory;
        }

        /// <summary>
        /// Hands the current value to the visitor without changing it and, like
        /// ManipulateAttribute, throws for ids outside 0 to 4.
        /// </summary>
        public int AccessAttribute(
            AttributeVisitor visitor,
            int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SOURCE:
                    visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                    break;
                case ATTRIBUTE_ID_CODE:
                    visitor.visitAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
                    break;
                case ATTRIBUTE_ID_CATEGORY:
                    visitor.visitAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
                    break;
                case ATTRIBUTE_ID_MESSAGE:
                    visitor.visitAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
                    break;
                case ATTRIBUTE_ID_SUBCATEGORY:
                    visitor.visitAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return EncodingConstants.SUCCESS;
        }

        /// <summary>
        /// Visits all five attributes in index order and returns SUCCESS unless a visitor call
        /// throws.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            visitor.visitAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            visitor.visitAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            visitor.visitAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            visitor.visitAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
            return EncodingConstants.SUCCESS;
        }

        public String source()
        {
            return d_source;
        }

        public int code()
        {
            return d_code;
        }

        public String category()
        {
            return d_category;
        }

        public String message()
        {
            return d_message;
        }

        public String subcategory()
        {
            return d_subcategory;
        }

        /// <summary>
        /// Unlike the other strings, subcategory starts as null, so readers get null rather than an
        /// empty string until it is set; reset restores exactly this state.
        /// </summary>
        private void init()
        {
            d_source = "";
            d_code = 0;
            d_category = "";
            d_message = "";
            d_subcategory = null;
        }
    }
}
