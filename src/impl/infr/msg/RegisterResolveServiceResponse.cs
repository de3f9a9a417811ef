/*
 * Carries a single result code as an encodeable message. The static ATTRIBUTE_INFO_ARRAY holds one
 * descriptor, and the lookup, access and manipulate methods route id 0 to d_resultCode paired with
 * that descriptor. Any other id gives null from LookupAttributeInfo but an ArgumentException from
 * AccessAttribute and ManipulateAttribute. Construction and reset both replace the field with a
 * new ResultCode, so reset drops any code set earlier.
 */
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.msg;
namespace Talrotrolp.Bravelor.impl.infr.msg
{
    internal class RegisterResolveServiceResponse : EncodeableSequence, Encodeable, System.ICloneable
    {

        public RegisterResolveServiceResponse()
        {
            init();
        }

        public void reset()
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

        /// <summary>
        /// Always throws, so a caller holding this object as ICloneable gets an exception instead
        /// of a copy.
        /// </summary>
        public object Clone()
        {
            throw new System.Exception("Clone not supported");
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
                default:
                    return null;
            }
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return SUCCESS;
        }

        /// <summary>
        /// With only one attribute, this does the same work as AccessAttribute with id 0.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return SUCCESS;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    // The return value is not assigned back to d_resultCode, so any change from
                    // the manipulator has to land on the ResultCode object passed in; calling
                    // setResultCode first changes which object that is.
                    manipulator.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return SUCCESS;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return SUCCESS;
        }

        /// <summary>
        /// Evaluates to 1, matching the single entry in ATTRIBUTE_INFO_ARRAY.
        /// </summary>
        public const int NUM_ATTRIBUTES = 2 - 1;
        public const int ATTRIBUTE_ID_RESULT_CODE = 0;
        public const int ATTRIBUTE_INDEX_RESULT_CODE = 0;
        public const string CLASS_NAME = "RegisterResolveServiceResponse";
        private ResultCode d_resultCode;
        /// <summary>
        /// Shared by all instances. Id 0 and index 0 coincide, so each switch case can index the
        /// array directly.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
 { 
 new AttributeInfo(ATTRIBUTE_ID_RESULT_CODE, FormattingModeUtil.getTraditionalAutoFormattingMode(), "ResultCode")}
 ;
    };
}
