namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    using System;
    using System.Text;

    using Talrotrolp.Bravelor;
    using Talrotrolp.Bravelor.Internal;
    using Talrotrolp.Bravelor.Internal.Infrastructure;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

    /// <summary>
    /// Class Error
    /// </summary>
    internal sealed class Error : IEncodableSequence
    {
        //
        // Members
        //

        /// <summary>
        /// The exact numerical error code.
        /// This attribute is 'required'.
        /// </summary>
        private long d_code;

        /// <summary>
        /// Human-readable text describing details about the error.
        /// This attribute is 'required'.
        /// </summary>
        private string d_message;

        /// <summary>
        /// The ID of the service that originally generated the error.
        /// This attribute is 'required'.
        /// </summary>
        private string d_sourceId;

        /// <summary>
        /// The aggregated error class of this error.
        /// This attribute is 'required'.
        /// </summary>
        private string d_category;

        /// <summary>
        /// An opaque subcategory of this error. If this string is empty the
        /// field will be omitted.
        /// This attribute is 'optional'.
        /// </summary>
        private string d_subcategory;

        /// <summary>
        /// NUM_ATTRIBUTES
        /// </summary>
        public const int NUM_ATTRIBUTES = 5;

        /// <summary>
        /// ATTRIBUTE_INDEX_CODE
        /// </summary>
        private const int ATTRIBUTE_INDEX_CODE = 0;

        /// <summary>
        /// ATTRIBUTE_INDEX_MESSAGE
        /// </summary>
        private const int ATTRIBUTE_INDEX_MESSAGE = 1;

        /// <summary>
        /// ATTRIBUTE_INDEX_SOURCEID
        /// </summary>
        private const int ATTRIBUTE_INDEX_SOURCEID = 2;

        /// <summary>
        /// ATTRIBUTE_INDEX_CATEGORY
        /// </summary>
        private const int ATTRIBUTE_INDEX_CATEGORY = 3;

        /// <summary>
        /// ATTRIBUTE_INDEX_SUBCATEGORY
        /// </summary>
        private const int ATTRIBUTE_INDEX_SUBCATEGORY = 4;

        /// <summary>
        /// ATTRIBUTE_ID_CODE
        /// </summary>
        private const int ATTRIBUTE_ID_CODE = 0;

        /// <summary>
        /// ATTRIBUTE_ID_MESSAGE
        /// </summary>
        private const int ATTRIBUTE_ID_MESSAGE = 1;

        /// <summary>
        /// ATTRIBUTE_ID_SOURCEID
        /// </summary>
        private const int ATTRIBUTE_ID_SOURCEID = 2;

        /// <summary>
        /// ATTRIBUTE_ID_CATEGORY
        /// </summary>
        private const int ATTRIBUTE_ID_CATEGORY = 3;

        /// <summary>
        /// ATTRIBUTE_ID_SUBCATEGORY
        /// </summary>
        private const int ATTRIBUTE_ID_SUBCATEGORY = 4;

        /// <summary>
        /// ATTRIBUTE_INFO_ARRAY
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_CODE, 
                        1,
                        "code",
                        false),
            new AttributeInfo(ATTRIBUTE_ID_MESSAGE, 
                        4,
                        "message",
                        false),
            new AttributeInfo(ATTRIBUTE_ID_SOURCEID, 
                        4,
                        "sourceId",
                        false),
            new AttributeInfo(ATTRIBUTE_ID_CATEGORY, 
                        4,
                        "category",
                        false),
            new AttributeInfo(ATTRIBUTE_ID_SUBCATEGORY, 
                        4,
                        "subcategory",
                        false)
            };

        /// <summary>
        /// CLASS_NAME
        /// </summary>
        public const string CLASS_NAME = "Error";

        //
        // Constructors
        //

        /// <summary>
        /// Initializes a new instance of the <see cref="Error"/> class.
        /// </summary>
        public Error()
        {
            // Every field starts at zero or an empty string, never null, so ToString and the
            // visitors always see a value.
            init();
        }

        //
        // Methods
        //

        #region IEncodable Interface Implementation

        /// <summary>
        /// Creates a new instance of the specified class.
        /// </summary>
        /// <returns>Object</returns>
        public Object CreateNewInstance()
        {
            return new Error();
        }

        /// <summary>
        /// Resets this <see cref="Error"/>.
        /// </summary>
        public void Reset()
        {
            init();
        }

        #endregion

        #region IEncodableSequenceElement Interface Implementation

        /// <summary>
        /// Lookups the attribute info.
        /// </summary>
        /// <param name="id">Id to lookup</param>
        /// <returns>AttributeInfo</returns>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_CODE:
                    {
                        // Each id maps to the info entry at the same position; adding a field
                        // needs a new id, index, array entry and case in every switch.
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE];
                    }
                case ATTRIBUTE_ID_MESSAGE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE];
                    }
                case ATTRIBUTE_ID_SOURCEID:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID];
                    }
                case ATTRIBUTE_ID_CATEGORY:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY];
                    }
                case ATTRIBUTE_ID_SUBCATEGORY:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY];
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        #endregion

        #region IEncodableSequence Interface Implementation

        /// <summary>
        /// Manipulates the attributes using the specified Manip.
        /// </summary>
        /// <param name="manip">Manip</param>
        /// <returns>0</returns>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Fields are handled in declaration order (code, message, sourceId, category,
            // subcategory), which matches the order of the info array.
            d_code = manip.manipulateAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            d_message = manip.manipulateAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            d_sourceId = manip.manipulateAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
            d_category = manip.manipulateAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            // The subcategory is passed on even when it is empty; dropping an empty value is left
            // to the manipulator.
            d_subcategory = manip.manipulateAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
            return 0;
        }

        /// <summary>
        /// Manipulates the attribute having the specified id using the <paramref name="manip"/>.
        /// </summary>
        /// <param name="manip">Manip</param>
        /// <param name="attributeId">AttributeId</param>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CODE:
                    {
                        d_code = manip.manipulateAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
                    }
                    break;
                case ATTRIBUTE_ID_MESSAGE:
                    {
                        d_message = manip.manipulateAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
                    }
                    break;
                case ATTRIBUTE_ID_SOURCEID:
                    {
                        d_sourceId = manip.manipulateAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
                    }
                    break;
                case ATTRIBUTE_ID_CATEGORY:
                    {
                        d_category = manip.manipulateAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
                    }
                    break;
                case ATTRIBUTE_ID_SUBCATEGORY:
                    {
                        d_subcategory = manip.manipulateAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
                    }
                    break;
                default:
                    {
                        // Ids outside 0 to 4 throw, while LookupAttributeInfo returns null for
                        // them.
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }

            return 0;
        }

        /// <summary>
        /// Accesses the attribute having the specified id using the <paramref name="visitor"/>.
        /// </summary>
        /// <param name="visitor">Visitor</param>
        /// <param name="attributeId">AttributeId</param>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CODE:
                    {
                        visitor.visitAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
                    }
                    break;
                case ATTRIBUTE_ID_MESSAGE:
                    {
                        visitor.visitAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
                    }
                    break;
                case ATTRIBUTE_ID_SOURCEID:
                    {
                        visitor.visitAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
                    }
                    break;
                case ATTRIBUTE_ID_CATEGORY:
                    {
                        visitor.visitAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
                    }
                    break;
                case ATTRIBUTE_ID_SUBCATEGORY:
                    {
                        visitor.visitAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        /// <summary>
        /// Accesses the attributes using the <paramref name="visitor"/>.
        /// </summary>
        /// <param name="visitor">Visitor</param>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            visitor.visitAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            visitor.visitAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
            visitor.visitAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            visitor.visitAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
            return 0;
        }

        /// <summary>
        /// Sets the code. 
        /// </summary>
        /// <value>Code</value>
        public void setCode(long value)
        {
            d_code = value;
        }

        /// <summary>
        /// Retrieves the code.
        /// </summary>
        public long code()
        {
            return d_code;
        }

        /// <summary>
        /// Sets the message. 
        /// </summary>
        /// <value>Message</value>
        public void setMessage(string value)
        {
            d_message = value;
        }

        /// <summary>
        /// Retrieves the message.
        /// </summary>
        public string message()
        {
            return d_message;
        }

        /// <summary>
        /// Sets the source id. 
        /// </summary>
        /// <value>SourceId</value>
        public void setSourceId(string value)
        {
            d_sourceId = value;
        }

        /// <summary>
        /// Retrieves the source id.
        /// </summary>
        public string sourceId()
        {
            return d_sourceId;
        }

        /// <summary>
        /// Sets the category. 
        /// </summary>
        /// <value>Category</value>
        public void setCategory(string value)
        {
            d_category = value;
        }

        /// <summary>
        /// Retrieves the category.
        /// </summary>
        public string category()
        {
            return d_category;
        }

        /// <summary>
        /// Sets the subcategory. 
        /// </summary>
        /// <value>Subcategory</value>
        public void setSubcategory(string value)
        {
            d_subcategory = value;
        }

        /// <summary>
        /// Retrieves the subcategory.
        /// </summary>
        public string subcategory()
        {
            return d_subcategory;
        }

        /// <summary>
        /// Strings this instance.
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();

            // Code 42 with message "x" gives "Code = '42 'Message = 'x '" followed by the other
            // fields, each ending in "' ".
            text.Append(String.Format("Code = '{0} '", d_code));
            text.Append("Message = '" + d_message + " '");
            text.Append("SourceId = '" + d_sourceId + "' ");
            text.Append("Category = '" + d_category + "' ");
            text.Append("SubCategory = '" + d_subcategory + "' ");

            return text.ToString();
        } 
        #endregion

        /// <summary>
        /// Inits this <see cref="Error"/>.
        /// </summary>
        private void init()
        {
            d_code = 0;
            d_message = "";
            d_sourceId = "";
            d_category = "";
            // Every string field, including the optional subcategory, resets to empty rather than
            // null.
            d_subcategory = "";
        }

    }
}
