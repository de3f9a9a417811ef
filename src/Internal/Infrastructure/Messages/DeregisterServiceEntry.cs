/*
 * Wraps a single integer service code as one sequence element for the encodable codec, with
 * attribute id 0 mapped to slot 0 of ATTRIBUTE_INFO_ARRAY. Callers set the value with
 * setServiceCode, or a manipulator writes it through ManipulateAttribute or ManipulateAttributes,
 * each of which stores the manipulator's return value. Visitors read it through the access
 * methods. The constructor and Reset share init, which puts the code back to 0.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class DeregisterServiceEntry : IEncodableSequence
    {
        /// <summary>
        /// Must match the single entry in ATTRIBUTE_INFO_ARRAY and the single case handled by each
        /// switch.
        /// </summary>
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_SERVICE_CODE = 0;
        public const int ATTRIBUTE_INDEX_SERVICE_CODE = 0;

        public const String CLASS_NAME = "RegisterRequestServiceRequestEntry";

        /// <summary>
        /// A static, one-entry table shared by all instances; slot 0 describes serviceCode.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            {
                new AttributeInfo(
                    ATTRIBUTE_ID_SERVICE_CODE,
                    1,
                    "serviceCode")
            };

        private int d_serviceCode;

        public DeregisterServiceEntry()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Shared by the constructor and Reset, so a reset entry is indistinguishable from a new
        /// one with code 0.
        /// </summary>
        private void init()
        {
            d_serviceCode = 0;
        }

        public int serviceCode()
        {
            return d_serviceCode;
        }

        /// <summary>
        /// Stores any int without a range check; 0 here looks the same as the default that init
        /// leaves.
        /// </summary>
        public void setServiceCode(int serviceCode)
        {
            d_serviceCode = serviceCode;
        }

        public Object CreateNewInstance()
        {
            return new DeregisterServiceEntry();
        }

        /// <summary>
        /// Any id other than 0 returns null instead of throwing.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id) {
            case ATTRIBUTE_ID_SERVICE_CODE:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE];
            default:
                return null;
            }
        }

        /// <summary>
        /// Hands d_serviceCode and ATTRIBUTE_INFO_ARRAY[0] to the visitor; every other id throws
        /// ArgumentException.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_SERVICE_CODE:
                visitor.visitAttribute(
                        d_serviceCode,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                break;
            default:
                throw new ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(
                d_serviceCode,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            return 0;
        }

        /// <summary>
        /// Unlike the list and result-code fields elsewhere, this int is overwritten with the
        /// manipulator's return value.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator,
                                              int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_SERVICE_CODE:
                d_serviceCode = manipulator.manipulateAttribute(
                        d_serviceCode,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                break;
            default:
                throw new ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Equivalent to ManipulateAttribute with id 0, and returns 0 after storing the
        /// manipulator's result.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_serviceCode = manipulator.manipulateAttribute(
                d_serviceCode,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            return 0;
        }
    }
}
