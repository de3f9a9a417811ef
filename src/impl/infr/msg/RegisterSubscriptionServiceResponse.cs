/*
 * Defines a response message whose only field is a ResultCode, exposed to the codec as attribute
 * index 0 of type Sequence. Neither the visitor path nor the manipulator path replaces
 * d_resultCode, so visitors read the ResultCode object and manipulators work on it in place.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class RegisterSubscriptionServiceResponse : EncodeableSequence
    {
        public RegisterSubscriptionServiceResponse()
            : base()
        {
            init();
        }

        public override void reset()
        {
            init();
        }

        /// <summary>
        /// A new or reset response holds a fresh ResultCode, so resultCode() returns null only
        /// after setResultCode(null).
        /// </summary>
        private void init()
        {
            d_resultCode = new ResultCode();
        }

        public ResultCode resultCode()
        {
            return d_resultCode;
        }

        /// <summary>
        /// Replaces the held object, so the codec then works on the caller's instance itself.
        /// </summary>
        public void setResultCode(ResultCode resultCode)
        {
            d_resultCode = resultCode;
        }

        public override Object Clone()
        {
            throw new Exception("Clone not supported");
        }

        /// <summary>
        /// Returns null for unknown ids instead of throwing, unlike AccessAttribute and
        /// ManipulateAttribute.
        /// </summary>
        public override AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_INDEX_RESULT_CODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
                default:
                    return null;
            }
        }

        public override int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_INDEX_RESULT_CODE:
                    visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;

                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public override int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return 0;
        }

        public override int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_INDEX_RESULT_CODE:
                    // The reference is passed and the result is discarded, so decoding must fill
                    // the existing ResultCode.
                    manipulator.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public override int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // No exception guarantee
            manipulator.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);

            return 0;
        }


        public const int NUM_ATTRIBUTES = 1;

        public const int ATTRIBUTE_ID_RESULT_CODE = ATTRIBUTE_INDEX_RESULT_CODE;

        public const int ATTRIBUTE_INDEX_RESULT_CODE = 0;

        public const string CLASS_NAME = "RegisterSubscriptionServiceResponse";

        /// <summary>
        /// Single entry at index 0; ATTRIBUTE_ID_RESULT_CODE has the same value, so either constant
        /// indexes this array.
        /// </summary>
        static public readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
            new AttributeInfo( ATTRIBUTE_INDEX_RESULT_CODE, Encodeable.Types.Sequence, "ResultCode")
        };
        
        private ResultCode d_resultCode;
    }
}
