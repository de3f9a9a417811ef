/*
 * Carries an error report of five fields (source, code, category, message and subcategory) as an
 * encodable sequence for the codec. Attribute ids 0 to 4 equal the array indices, and every
 * id-based method switches over the same five cases. For an unknown id, lookup returns null, while
 * single-attribute access and manipulation throw ArgumentException. The all-attributes methods
 * walk the fields in array order, and both the constructor and Reset go through init to restore
 * the defaults.
 */
using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal sealed class ErrorInfo : IEncodableSequence
    {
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
        /// <summary>
        /// Order matters: entry n must be the attribute whose ATTRIBUTE_INDEX_* constant is n,
        /// since every method indexes this array through those constants rather than searching by
        /// id.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
                new AttributeInfo(ATTRIBUTE_ID_SOURCE,
                                  4,
                                  "source",
                                  false),
                new AttributeInfo(ATTRIBUTE_ID_CODE,
                                  1,
                                  "code",
                                  false),
                new AttributeInfo(ATTRIBUTE_ID_CATEGORY,
                                  4,
                                  "category",
                                  false),
                new AttributeInfo(ATTRIBUTE_ID_MESSAGE,
                                  4,
                                  "message",
                                  false),
                new AttributeInfo(ATTRIBUTE_ID_SUBCATEGORY,
                                  4,
                                  "subcategory",
                                  false)
            };

        public const String CLASS_NAME = "ErrorInfo";

        // INSTANCE DATA
        private String d_source;

        /// <summary>
        /// The numeric error code; it is the only non-string field.
        /// </summary>
        private int d_code;

        private String d_category;

        private String d_message;

        /// <summary>
        /// Unlike the other strings, this field starts as null rather than the empty string, so
        /// callers reading subcategory() on a fresh or reset instance must handle null.
        /// </summary>
        private String d_subcategory;

        // ACCESSORS

        // Look up attribute information by attribute id.

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Maps an id to its metadata without touching instance state; an id outside 0 to 4
            // returns null.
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

        // CREATORS
        public ErrorInfo()
        {
            init();
        }

        // Create a new instance

        public new Object CreateNewInstance()
        {
            // Returns a fresh instance in the init default state, independent of this one's field
            // values.
            return new ErrorInfo();
        }

        public void Reset()
        {
            // Returns every field to its init default, discarding any decoded or set values.
            init();
        }

        // manipulators

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Each field is replaced by what the manipulator returns, so a decoding manipulator
            // can fill the object in place. The fixed order (source, code, category, message,
            // subcategory) matches the array and AccessAttributes.
            d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            d_code = manip.manipulateAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            d_category = manip.manipulateAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            d_message = manip.manipulateAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            d_subcategory = manip.manipulateAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);

            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip,
                              int attributeId)
        {
            // Handles a single attribute by id. Unlike LookupAttributeInfo, an unknown id is an
            // error here and raises ArgumentException naming it, for example "Invalid attributeid:
            // 9".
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
                    d_subcategory = manip.manipulateAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// The setters store values as given, with no checks, so null strings and any integer code
        /// are accepted.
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

        // ACCESSORS

        public int AccessAttribute(AttributeVisitor visitor, 
                           int attributeId)
        {
            // Uses the same id dispatch as ManipulateAttribute but only reads: the visitor
            // receives the current value and its metadata, and nothing is assigned back.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SOURCE:
                    visitor.visitAttribute(
                        d_source,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                    break;
                case ATTRIBUTE_ID_CODE:
                    visitor.visitAttribute(
                        d_code,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
                    break;
                case ATTRIBUTE_ID_CATEGORY:
                    visitor.visitAttribute(
                        d_category,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
                    break;
                case ATTRIBUTE_ID_MESSAGE:
                    visitor.visitAttribute(
                        d_message,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
                    break;
                case ATTRIBUTE_ID_SUBCATEGORY:
                    visitor.visitAttribute(
                        d_subcategory,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits all five fields in array order; a null subcategory is handed to the visitor
            // unchanged.
            visitor.visitAttribute(
                d_source,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            visitor.visitAttribute(
                d_code,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            visitor.visitAttribute(
                d_category,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            visitor.visitAttribute(
                d_message,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            visitor.visitAttribute(
                d_subcategory,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);

            return 0;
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

        private void init()
        {
            // Shared by the constructor and Reset so both produce the same default state: three
            // empty strings, a zero code and a null subcategory.
            d_source = "";
            d_code = 0;
            d_category = "";
            d_message = "";
            d_subcategory = null;
        }

        public override string ToString()
        {
            // Concatenating a null string adds nothing, so a null subcategory prints as ''. For
            // source "svc", code 5 and defaults elsewhere, the result is "Source = 'svc' Code =
            // '5' Category = '' Message = '' Subcategory = '' ", with a trailing space.
            StringBuilder printedElements = new StringBuilder();

            printedElements.Append("Source = '" + d_source + "' ");
            printedElements.Append(String.Format("Code = '{0}' ", d_code));
            printedElements.Append("Category = '" + d_category + "' ");
            printedElements.Append("Message = '" + d_message + "' ");
            printedElements.Append("Subcategory = '" + d_subcategory + "' ");

            return printedElements.ToString();
        }
    }
}
