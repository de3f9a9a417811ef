/*
 * Wraps one ResultCode as a single-attribute encodable sequence, so codec visitors and
 * manipulators can reach it by id 0, which also indexes the one-element descriptor array. init
 * runs from both the constructor and Reset, so the field starts and restarts as a new ResultCode.
 * The accessor, setter and attribute methods all share that one field.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{

    class RegisterResolveServiceResponse : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_RESULT_CODE = 0;
        public const int ATTRIBUTE_INDEX_RESULT_CODE = 0;
        public const String CLASS_NAME = "RegisterResolveServiceResponse";
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]{
            new AttributeInfo(ATTRIBUTE_ID_RESULT_CODE, 0, "ResultCode", false, null, null)};
        /// <summary>
        /// Shared by the getter, setter and all four attribute methods; after setResultCode it
        /// holds whatever reference was passed.
        /// </summary>
        private ResultCode d_resultCode;
        public RegisterResolveServiceResponse()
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

        public void setResultCode(ResultCode resultCode)
        {
            d_resultCode = resultCode;
        }

        public object CreateNewInstance()
        {
            return new RegisterResolveServiceResponse();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Ids other than 0 return null rather than throwing, unlike the Access and Manipulate
            // methods below.
            if (id == ATTRIBUTE_ID_RESULT_CODE)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
            }
            return null;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_RESULT_CODE)
            {
                visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            }
            else
            {
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            // Always returns 0; the result carries no error information in this class.
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_RESULT_CODE)
            {
                // d_resultCode is not reassigned from this call, so the manipulator acts on the
                // object already held, for example the fresh one init creates.
                manipulator.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            }
            else
            {
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return 0;
        }
    }
}
