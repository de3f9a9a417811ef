/*
 * Carries a result status with seven attributes: a Result, a text, a source id, an optional
 * integer code, a category, a list of SubscriptionException entries and a subcategory. It is
 * exposed as an encodable sequence and nested inside ResubscriptionResult. The Result attribute
 * passes through the codec as its integer id: toInt converts it before each manipulate or visit,
 * and Result.fromInt rebuilds it from the int that comes back. The strings and the nullable code
 * are replaced by what the manipulator returns, while the exceptions list is handed over by
 * reference and filled in place. init, run by the constructor and Reset, sets UNKNOWN_ERROR, empty
 * text and source id, an empty list and null for the rest.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class ResultCode: IEncodableSequence
    {
        /// <summary>
        /// Entries are in id order. Only index 5, the exceptions, carries a template instance (a
        /// new SubscriptionException) and Schema.Datatype.SEQUENCE. The other entries use the
        /// four-argument form.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[]
            {
                new AttributeInfo(
                        ATTRIBUTE_ID_RESULT,
                        1,
                        "result",
                        false),
                new AttributeInfo(
                        ATTRIBUTE_ID_RESULTTEXT,
                        4,
                        "resultText",
                        false),
                new AttributeInfo(
                        ATTRIBUTE_ID_SOURCEID,
                        4,
                        "sourceId",
                        false),
                new AttributeInfo(
                        ATTRIBUTE_ID_RESULTCODE,
                        1,
                        "resultCode",
                        false),
                new AttributeInfo(
                        ATTRIBUTE_ID_CATEGORY,
                        4,
                        "category",
                        false),
                 new AttributeInfo(
                        ATTRIBUTE_ID_EXCEPTIONS,
                        0,
                        "exceptions",
                        false,
                        new SubscriptionException(),
                        Schema.Datatype.SEQUENCE),
                 new AttributeInfo(
                        ATTRIBUTE_ID_SUBCATEGORY,
                        4,
                        "subcategory",
                        false)
            };

        // CONSTANTS
        public const int NUM_ATTRIBUTES = 7;
        /// <summary>
        /// Indexes and ids are equal for all seven attributes, so id 5 reads
        /// ATTRIBUTE_INFO_ARRAY[5]. Inserting an entry means renumbering both sets and every
        /// switch.
        /// </summary>
        public const int ATTRIBUTE_INDEX_RESULT = 0;
        public const int ATTRIBUTE_INDEX_RESULTTEXT = 1;
        public const int ATTRIBUTE_INDEX_SOURCEID = 2;
        public const int ATTRIBUTE_INDEX_RESULTCODE = 3;
        public const int ATTRIBUTE_INDEX_CATEGORY = 4;
        public const int ATTRIBUTE_INDEX_EXCEPTIONS = 5;
        public const int ATTRIBUTE_INDEX_SUBCATEGORY = 6;
        public const int ATTRIBUTE_ID_RESULT = 0;
        public const int ATTRIBUTE_ID_RESULTTEXT = 1;
        public const int ATTRIBUTE_ID_SOURCEID = 2;
        public const int ATTRIBUTE_ID_RESULTCODE = 3;
        public const int ATTRIBUTE_ID_CATEGORY = 4;
        public const int ATTRIBUTE_ID_EXCEPTIONS = 5;
        public const int ATTRIBUTE_ID_SUBCATEGORY = 6;
        public const string CLASS_NAME = "ResultCode";

        // DATA
        private Result d_result;
        /// <summary>
        /// Text and source id start as "". Category and subcategory start as null.
        /// </summary>
        private string d_resultText;
        private string d_sourceId;
        /// <summary>
        /// Nullable: null means no code has been set. It starts null and returns to null only
        /// through init or a manipulator that returns null.
        /// </summary>
        private int? d_resultCode;
        private string d_category;
        /// <summary>
        /// Filled in place by codec passes. setExceptions can replace the reference.
        /// </summary>
        private List<SubscriptionException> d_exceptions;
        private string d_subcategory;

        // IEncodable interface
        public virtual AttributeInfo LookupAttributeInfo(int id)
        {
            // Ids outside 0 to 6 yield null instead of throwing.
            switch (id)
            {
                case ATTRIBUTE_ID_RESULT:
                    return ATTRIBUTE_INFO_ARRAY[0];
                case ATTRIBUTE_ID_RESULTTEXT:
                    return ATTRIBUTE_INFO_ARRAY[1];
                case ATTRIBUTE_ID_SOURCEID:
                    return ATTRIBUTE_INFO_ARRAY[2];
                case ATTRIBUTE_ID_RESULTCODE:
                    return ATTRIBUTE_INFO_ARRAY[3];
                case ATTRIBUTE_ID_CATEGORY:
                    return ATTRIBUTE_INFO_ARRAY[4];
                case ATTRIBUTE_ID_EXCEPTIONS:
                    return ATTRIBUTE_INFO_ARRAY[5];
                case ATTRIBUTE_ID_SUBCATEGORY:
                    return ATTRIBUTE_INFO_ARRAY[6];
                default: return null;
            }
        }

        // CREATORS
        public ResultCode() {
             init();
        }

        // IEncodable interface
        public virtual Object CreateNewInstance() {
            // Returns a new instance with init defaults, not a copy.
            return new ResultCode();
        }

        public void Reset() {
            init();
        }

        // IEncodableSequence interface
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // With the default UNKNOWN_ERROR the manipulator is handed int.MinValue. If it returns
            // an unrecognised int, say 99, d_result becomes UNKNOWN_ERROR. toInt needs a non-null
            // d_result; init and fromInt supply one.
            d_result = Result.fromInt(manip.manipulateAttribute(
                    d_result.toInt(),
                    ATTRIBUTE_INFO_ARRAY[0]));
            d_resultText = manip.manipulateAttribute(
                    d_resultText,
                    ATTRIBUTE_INFO_ARRAY[1]);
            d_sourceId = manip.manipulateAttribute(
                    d_sourceId,
                    ATTRIBUTE_INFO_ARRAY[2]);
            // Passed as int?, so a missing code can go in and come back as null.
            d_resultCode = manip.manipulateAttribute(
                    d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[3]);
            d_category = manip.manipulateAttribute(
                    d_category,
                    ATTRIBUTE_INFO_ARRAY[4]);
            // The return value is ignored. The existing d_exceptions list receives any decoded
            // entries.
            manip.manipulateAttribute(d_exceptions,
                    ATTRIBUTE_INFO_ARRAY[5]);
            d_subcategory = manip.manipulateAttribute(d_subcategory,
                    ATTRIBUTE_INFO_ARRAY[6]);

            // Returns 0 on every path that does not throw.
            return 0;
        }

        // MANIPULATORS
        public int ManipulateAttribute(
                AttributeManipulator manip,
                int attributeId)
        {
            // Each case repeats one statement of ManipulateAttributes for a single id. Any other
            // id throws ArgumentException.
            switch (attributeId)
            {
            case ATTRIBUTE_ID_RESULT:
            {
                // Like ManipulateAttributes, this starts from the current id, and d_result is
                // replaced by whatever int comes back.
                int i = d_result.toInt();
                i = manip.manipulateAttribute(
                        i,
                        ATTRIBUTE_INFO_ARRAY[0]);
                d_result = Result.fromInt(i);
                break;
            }
            case ATTRIBUTE_ID_RESULTTEXT:
            {
                d_resultText = manip.manipulateAttribute(
                        d_resultText,
                        ATTRIBUTE_INFO_ARRAY[1]);
                break;
            }
            case ATTRIBUTE_ID_SOURCEID:
            {
                d_sourceId = manip.manipulateAttribute(
                        d_sourceId,
                        ATTRIBUTE_INFO_ARRAY[2]);
                break;
            }
            case ATTRIBUTE_ID_RESULTCODE:
            {
                d_resultCode = manip.manipulateAttribute(
                        d_resultCode,
                        ATTRIBUTE_INFO_ARRAY[3]);
                break;
            }
            case ATTRIBUTE_ID_CATEGORY:
            {
                d_category = manip.manipulateAttribute(
                        d_category,
                        ATTRIBUTE_INFO_ARRAY[4]);
                break;
            }
            case ATTRIBUTE_ID_EXCEPTIONS:
            {
                // Same in-place rule as in ManipulateAttributes.
                manip.manipulateAttribute(d_exceptions,
                        ATTRIBUTE_INFO_ARRAY[5]);
                break;
            }
            case ATTRIBUTE_ID_SUBCATEGORY:
            {
                d_subcategory = manip.manipulateAttribute(d_subcategory,
                        ATTRIBUTE_INFO_ARRAY[6]);
                break;
            }
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Sets the Result attribute to the specified value.
        /// </summary>
        /// <param name="result">Value to set Result to</param>
        public void setResult(Result result)
        {
            // Pass a non-null Result, because every manipulate and access path calls toInt on
            // d_result.
            d_result = result;
        }

        /// <summary>
        /// Sets the ResultText attribute to the specified value.
        /// </summary>
        /// <param name="resultText">Value to set ResultText to</param>
        public void setResultText(string resultText)
        {
            d_resultText = resultText;
        }

        /// <summary>
        /// Sets the SourceId attribute to the specified value.
        /// </summary>
        /// <param name="sourceId">Value to set SourceId to</param>
        public void setSourceId(string sourceId)
        {
            d_sourceId = sourceId;
        }

        /// <summary>
        /// Sets the ResultCode attribute to the specified value.
        /// </summary>
        /// <param name="resultCode">Value to set ResultCode to</param>
        public void setResultCode(int resultCode)
        {
            // Takes a plain int and stores it as a non-null int?. Clearing it goes through Reset
            // or a codec pass.
            d_resultCode = resultCode;
        }

        /// <summary>
        /// Sets the Category attribute to the specified value.
        /// </summary>
        /// <param name="category">Value to set Category to</param>
        public void setCategory(string category)
        {
            d_category = category;
        }

        /// <summary>
        /// Sets the Exceptions attribute to the specified value.
        /// </summary>
        /// <param name="exceptions">Value to set Exceptions to</param>
        public void setExceptions(List<SubscriptionException> exceptions)
        {
            // Keeps the caller's list reference, so later codec passes add to that same list.
            d_exceptions = exceptions;
        }

        /// <summary>
        /// Sets the Subcategory attribute to the specified value.
        /// </summary>
        /// <param name="subcategory">Value to set Subcategory to</param>
        public void setSubcategory(string subcategory)
        {
            d_subcategory = subcategory;
        }

        // ACCESSORS

        public virtual int AccessAttribute(
                AttributeVisitor visitor,
                int attributeId) {
            // Read-only counterpart of ManipulateAttribute. The Result is visited as its int id,
            // and unknown ids throw ArgumentException.
            switch (attributeId)
            {
            case ATTRIBUTE_ID_RESULT:
            {
                visitor.visitAttribute(
                        d_result.toInt(),
                        ATTRIBUTE_INFO_ARRAY[0]);
                break;
            }
            case ATTRIBUTE_ID_RESULTTEXT:
            {
                visitor.visitAttribute(
                        d_resultText,
                        ATTRIBUTE_INFO_ARRAY[1]);
                break;
            }
            case ATTRIBUTE_ID_SOURCEID:
            {
                visitor.visitAttribute(
                        d_sourceId,
                        ATTRIBUTE_INFO_ARRAY[2]);
                break;
            }
            case ATTRIBUTE_ID_RESULTCODE:
            {
                visitor.visitAttribute(
                        d_resultCode,
                        ATTRIBUTE_INFO_ARRAY[3]);
                break;
            }
            case ATTRIBUTE_ID_CATEGORY:
            {
                visitor.visitAttribute(d_category,
                        ATTRIBUTE_INFO_ARRAY[4]);
                break;
            }
            case ATTRIBUTE_ID_EXCEPTIONS:
            {
                visitor.visitAttribute(
                        d_exceptions,
                        ATTRIBUTE_INFO_ARRAY[5]);
                break;
            }
            case ATTRIBUTE_ID_SUBCATEGORY:
            {
                visitor.visitAttribute(d_subcategory,
                        ATTRIBUTE_INFO_ARRAY[6]);
                break;
            }
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public virtual int AccessAttributes(AttributeVisitor visitor) {
            // Visits all seven attributes in id order, 0 through 6. The Result goes as its id, for
            // example SUCCESS as 0 and the default UNKNOWN_ERROR as int.MinValue.
            visitor.visitAttribute(d_result.toInt(),
                    ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_resultText,
                    ATTRIBUTE_INFO_ARRAY[1]);
            visitor.visitAttribute(d_sourceId,
                    ATTRIBUTE_INFO_ARRAY[2]);
            visitor.visitAttribute(d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[3]);
            visitor.visitAttribute(d_category,
                    ATTRIBUTE_INFO_ARRAY[4]);
            visitor.visitAttribute(d_exceptions,
                    ATTRIBUTE_INFO_ARRAY[5]);
            visitor.visitAttribute(d_subcategory,
                    ATTRIBUTE_INFO_ARRAY[6]);
            return 0;
        }

        /// <summary>
        /// Gets the value of the Result attribute.
        /// </summary>
        /// <returns>Value of Result attribute</returns>
        public Result result() {
            // Reflects Result.fromInt's mapping after a decode, so an unrecognised id reads as
            // UNKNOWN_ERROR.
            return d_result;
        }

        /// <summary>
        /// Gets the value of the resultText attribute.
        /// </summary>
        /// <returns>Value of resultText attribute</returns>
        public string resultText() {
            return d_resultText;
        }

        /// <summary>
        /// Gets the value of the sourceId attribute.
        /// </summary>
        /// <returns>Value of sourceId attribute</returns>
        public string sourceId() {
            return d_sourceId;
        }

        /// <summary>
        /// Gets the value of the ResultCode attribute.
        /// </summary>
        /// <returns>Value of ResultCode attribute</returns>
        public int? resultCode() {
            // Null when no code was set or decoded.
            return d_resultCode;
        }

        /// <summary>
        /// Gets the value of the Category attribute.
        /// </summary>
        /// <returns>Value of Category attribute</returns>
        public string category() {
            return d_category;
        }

        /// <summary>
        /// Gets the value of the Exceptions attribute.
        /// </summary>
        /// <returns>Value of Exceptions attribute</returns>
        public List<SubscriptionException> exceptions() {
            // Returns the live list, not a copy.
            return d_exceptions;
        }

        /// <summary>
        /// Gets the value of the Subcategory attribute.
        /// </summary>
        /// <returns>Value of Subcategory attribute</returns>
        public string subcategory() {
            return d_subcategory;
        }

        /// <summary>
        /// Private; only the constructor and Reset call it. Replacing d_exceptions detaches any
        /// list handed out earlier rather than clearing it.
        /// </summary>
        private void init() {
            d_result = Result.UNKNOWN_ERROR;
            d_resultText = "";
            d_sourceId = "";
            d_resultCode = null;
            d_category = null;
            d_exceptions = new List<SubscriptionException>();
            d_subcategory = null;
       }

        public override string ToString()
        {
            // With defaults this builds "Result = 'UNKNOWN_ERROR' ResultText = '' SourceId = ''
            // ResultCode = '' Category = '' Exceptions = { } Subcategory = '' ".
            StringBuilder builder = new StringBuilder();
            // {0} prints the Result's name through Result.ToString.
            builder.Append(String.Format("Result = '{0}' ", d_result));
            builder.Append("ResultText = '" + d_resultText + "' ");
            builder.Append("SourceId = '" + d_sourceId + "' ");
            // A null d_resultCode formats as empty text, so it shows as ''.
            builder.Append(String.Format("ResultCode = '{0}' ", d_resultCode));
            builder.Append("Category = '" + d_category + "' ");
            builder.Append("Exceptions = { ");
            // Each entry is printed between quotes through its own ToString. An empty list leaves
            // "Exceptions = { } ".
            foreach (SubscriptionException subscriptionException in d_exceptions.EmptyIfNull())
            {
                builder.Append(string.Format(" '{0}' ", subscriptionException));
            }
            builder.Append("} ");
            // Concatenating a null subcategory adds nothing, so null and "" print the same.
            builder.Append("Subcategory = '" + d_subcategory + "' ");
            return builder.ToString();
        }
    }
}
