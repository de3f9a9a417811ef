/*
 * Holds the single result-code attribute of a response entry and exposes it to the codec through
 * visitor and manipulator callbacks. The constructor and reset both run init, so a new or reset
 * entry holds a fresh ResultCode rather than null. Codec code finds metadata by id with
 * LookupAttributeInfo, then reads the value with AccessAttribute(s) or fills it with
 * ManipulateAttribute(s). Both paths hand over the same field object together with its
 * AttributeInfo entry.
 */
using System;
using DataType = Schema.Datatype;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class RegisterRequestServiceResponseEntry : Talrotrolp.Bravelor.impl.infr.codec.encodeable.EncodeableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_RESULT_CODE = 0;
        public const int ATTRIBUTE_INDEX_RESULT_CODE = 0;

        /// <summary>
        /// Indexed by the ATTRIBUTE_INDEX_ constants. Id 0 and index 0 coincide, so the lookup
        /// switch and this array stay in step only while both constants agree.
        /// </summary>
        public static Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo[] {
            new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(ATTRIBUTE_ID_RESULT_CODE,  0, "resultCode")
        };

        public RegisterRequestServiceResponseEntry()
        {
            init();
        }

        public void reset()
        {
            init();
        }

        /// <summary>
        /// Replaces the field with a new ResultCode instead of clearing the old one, so a caller
        /// still holding the object from resultCode() is not affected by reset.
        /// </summary>
        private void init()
        {
            d_resultCode  = new ResultCode();
        }

        public ResultCode resultCode()
        {
            return d_resultCode;
        }

        public void setResultCode(ResultCode resultCode)
        {
            d_resultCode = resultCode;
        }

        public Object Clone()
        {
            // Always throws, so any codec path that calls Clone on this entry fails.
            throw new Exception("Clone not supported");
        }

        public Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo LookupAttributeInfo(int id)
        {
            // Unknown ids give null here, while the access and manipulate methods throw
            // ArgumentException for the same ids.
            switch (id)
            {
                case ATTRIBUTE_ID_RESULT_CODE:  return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
                default:
                    return null;
            }
        }

        public int AccessAttribute(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor visitor,
                                                int attributeId)
        {
            switch (attributeId) {
              case ATTRIBUTE_ID_RESULT_CODE :
              {
                visitor.visitAttribute(d_resultCode,
                                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                break;
              }
              default :
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            // Returns 0 on every path that does not throw.
            return 0;
        }

        public int AccessAttributes(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resultCode,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return 0;
        }

        public int ManipulateAttribute(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator manipulator,
                                                 int attributeId)
        {
            switch (attributeId) {
              case ATTRIBUTE_ID_RESULT_CODE :
              {
                // The manipulator's return value is not stored, so the field keeps the same
                // ResultCode object and any decoded data must be written into that object.
                manipulator.manipulateAttribute(d_resultCode,
                                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                break;
              }
              default :
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_resultCode,
                                               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return 0;
        }

        public const String CLASS_NAME = "RegisterRequestServiceRequestEntry";

        private ResultCode d_resultCode;
    }
}
