/*
 * Holds an integer service code and a service name so the encodable codec can move them. A codec
 * reads each field's metadata from the static attribute table, reads values through an
 * AttributeVisitor and writes them back through an AttributeManipulator. Every codec entry point
 * below is an explicit interface implementation, so it can only be called through an IEncodable or
 * IEncodableSequence reference, never on the class type itself.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Api
{
    sealed internal class RegisterResolveServiceRequest : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 2;
        private const int ATTRIBUTE_ID_SERVICECODE = 0;
        private const int ATTRIBUTE_ID_SERVICENAME = 1;
        private const int ATTRIBUTE_INDEX_SERVICECODE = 0;
        private const int ATTRIBUTE_INDEX_SERVICENAME = 1;

        /// <summary>
        /// Field metadata, indexed by the ATTRIBUTE_INDEX constants. Each switch maps an attribute
        /// id to its index, so ids and array positions stay independent as long as both constant
        /// sets agree.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
            new AttributeInfo(ATTRIBUTE_ID_SERVICECODE, Schema.Datatype.INT32, "ServiceCode", false),
            new AttributeInfo(ATTRIBUTE_ID_SERVICENAME, Schema.Datatype.STRING, "ServiceName", false)
        };

        /// <summary>
        /// The constructor and Reset both go through Init, so a reused instance starts out the same
        /// as a new one: code 0 and a null name.
        /// </summary>
        public RegisterResolveServiceRequest()
        {
            Init();
        }

        public int ServiceCode { get; set; }
        public string ServiceName { get; set; }

        /// <summary>
        /// For example, ServiceCode 7 and ServiceName "abc" give "RegisterResolveServiceRequest =
        /// {ServiceCode: 7, ServiceName: abc}". A null name concatenates as empty text, which
        /// yields "ServiceName: }".
        /// </summary>
        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("RegisterResolveServiceRequest = {");
            builder.Append(String.Format("ServiceCode: {0}, ", ServiceCode));
            builder.Append("ServiceName: " + ServiceName);
            builder.Append("}");
            return builder.ToString();
        }

        private void Init()
        {
            ServiceCode = 0;
            ServiceName = null;
        }

        /// <summary>
        /// Gives the codec a fresh default instance of the same type to decode into.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new RegisterResolveServiceRequest();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        /// <summary>
        /// Unknown ids throw ArgumentOutOfRangeException here rather than returning null.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SERVICECODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICECODE];
                case ATTRIBUTE_ID_SERVICENAME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME];
                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
        }

        /// <summary>
        /// Hands exactly one field to the visitor. It returns 0 for both known ids and throws for
        /// any other id.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SERVICECODE:
                    visitor.visitAttribute(ServiceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICECODE]);
                    break;
                case ATTRIBUTE_ID_SERVICENAME:
                    visitor.visitAttribute(ServiceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits both fields in table order, code first and then name.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(ServiceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICECODE]);
            visitor.visitAttribute(ServiceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
            return 0;
        }

        /// <summary>
        /// The manipulator's result is assigned back to the property, so the manipulator can
        /// replace the value as well as read it.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SERVICECODE:
                    ServiceCode = manipulator.manipulateAttribute(ServiceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICECODE]);
                    break;
                case ATTRIBUTE_ID_SERVICENAME:
                    ServiceName = manipulator.manipulateAttribute(ServiceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Runs the manipulator over both fields in table order and stores each result.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            ServiceCode = manipulator.manipulateAttribute(ServiceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICECODE]);
            ServiceName = manipulator.manipulateAttribute(ServiceName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICENAME]);
            return 0;
        }
    }
}
