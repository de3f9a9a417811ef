/*
 * Holds an error code and an error message as a two-attribute encodable sequence, so the codec can
 * read and write it without knowing its fields. Visitors read the fields through AccessAttribute
 * or AccessAttributes. Manipulators replace them through the Manipulate methods, which store each
 * returned value back into the field. Both paths find each field's AttributeInfo in
 * ATTRIBUTE_INFO_ARRAY by its index constant, and Reset restores the defaults a new object has.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload
{
    using System;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using static Talrotrolp.Bravelor.Schema;

    internal class ErrorInfo : IEncodableSequence
    {
        public ErrorInfo()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        public int errorCode()
        {
            return d_errorCode;
        }

        public string errorMessage()
        {
            return d_errorMessage;
        }

        public void setErrorCode(int code)
        {
            d_errorCode = code;
        }

        /// <summary>
        /// Stores the value that errorMessage returns, not a separate name field.
        /// </summary>
        public void setErrorName(string errorMessage)
        {
            d_errorMessage = errorMessage;
        }

        /// <summary>
        /// Gives the codec a new object with default fields; nothing is copied from this one.
        /// </summary>
        public object CreateNewInstance()
        {
            return new ErrorInfo();
        }

        /// <summary>
        /// Unknown ids return null here, whereas AccessAttribute and ManipulateAttribute throw
        /// ArgumentException for them. For example, id 1 gives the ErrorMessage STRING entry and id
        /// 2 gives null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_ERROR_CODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR_CODE];
                case ATTRIBUTE_ID_ERROR_MESSAGE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR_MESSAGE];
            }
            return null;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ERROR_CODE:
                    visitor.visitAttribute(d_errorCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR_CODE]);
                    break;
                case ATTRIBUTE_ID_ERROR_MESSAGE:
                    visitor.visitAttribute(d_errorMessage, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR_MESSAGE]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Always visits the code before the message and always returns 0.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_errorCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR_CODE]);
            visitor.visitAttribute(d_errorMessage, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR_MESSAGE]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ERROR_CODE:
                    // The manipulator's return value replaces the field, so the manipulator
                    // decides the new value.
                    this.d_errorCode = manipulator.manipulateAttribute(
                    this.d_errorCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR_CODE]);
                    break;
                case ATTRIBUTE_ID_ERROR_MESSAGE:
                    this.d_errorMessage = manipulator.manipulateAttribute(
                    this.d_errorMessage,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR_MESSAGE]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            this.d_errorCode = manipulator.manipulateAttribute(
            this.d_errorCode,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR_CODE]);
            this.d_errorMessage = manipulator.manipulateAttribute(
            this.d_errorMessage,
            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERROR_MESSAGE]);
            return 0;
        }

        /// <summary>
        /// Each entry's position in ATTRIBUTE_INFO_ARRAY equals its id, so adding an attribute
        /// needs a matching id, index and array entry kept in that order, plus an updated count.
        /// </summary>
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_ERROR_CODE = 0;
        public const int ATTRIBUTE_ID_ERROR_MESSAGE = 1;

        public const int ATTRIBUTE_INDEX_ERROR_CODE = 0;
        public const int ATTRIBUTE_INDEX_ERROR_MESSAGE = 1;
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
        new AttributeInfo(ATTRIBUTE_ID_ERROR_CODE, Datatype.INT32, "ErrorCode"),
        new AttributeInfo(ATTRIBUTE_ID_ERROR_MESSAGE, Datatype.STRING, "ErrorMessage")
        };

        public const string CLASS_NAME = "ErrorInfo";// CLASS_NAME

        /// <summary>
        /// Shared by the constructor and Reset; the message starts as an empty string rather than
        /// null, and the code starts at 0.
        /// </summary>
        private void init()
        {
            d_errorCode = 0;
            d_errorMessage = "";
        }

        private string d_errorMessage;
        private int d_errorCode;
    }
}
