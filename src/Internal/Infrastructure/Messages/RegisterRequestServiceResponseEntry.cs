/*
 * Holds one ResultCode as an encodable sequence with a single attribute, id 0, stored at index 0
 * of a shared static descriptor array. Codec code reads it through the visitor methods and fills
 * it through the manipulator methods; both pass the stored ResultCode object together with its
 * descriptor. Construction and Reset both go through init, so a fresh or reset entry always holds
 * a new ResultCode rather than null.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class RegisterRequestServiceResponseEntry : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_RESULT_CODE = 0;
        public const int ATTRIBUTE_INDEX_RESULT_CODE = 0;
        public const String CLASS_NAME = "RegisterRequestServiceRequestEntry";
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]{
            new AttributeInfo(ATTRIBUTE_ID_RESULT_CODE, 0, "resultCode", false, null, null)};
        /// <summary>
        /// Replaced with a new object by init, so a caller still holding the object returned by
        /// resultCode() keeps the old one after Reset.
        /// </summary>
        private ResultCode d_resultCode;

        public RegisterRequestServiceResponseEntry()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_resultCode = new ResultCode();
        }

        public ResultCode resultCode()
        {
            return d_resultCode;
        }

        /// <summary>
        /// Stores the reference as given, including null, and the visitor and manipulator methods
        /// then pass it on unchanged.
        /// </summary>
        public void setResultCode(ResultCode resultCode)
        {
            d_resultCode = resultCode;
        }

        public object CreateNewInstance()
        {
            return new RegisterRequestServiceResponseEntry();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
                    }
            }
            // Unknown ids give null here, whereas AccessAttribute and ManipulateAttribute throw
            // ArgumentException for the same ids.
            return null;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    visitor.visitAttribute(d_resultCode,
                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resultCode,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    // Unlike the scalar fields in other messages, nothing is assigned back to
                    // d_resultCode here, so the manipulator works on the existing ResultCode
                    // object.
                    manipulator.manipulateAttribute(d_resultCode,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return 0;
        }
    }
}
