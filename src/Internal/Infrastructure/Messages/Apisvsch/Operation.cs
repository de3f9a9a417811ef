/*
 * Describes one operation as twelve fields (name, status, service id, request and response text,
 * selections, pivot and timeout settings) and exposes them to a generic codec by integer id. The
 * codec can walk every field in id order through AccessAttributes or ManipulateAttributes, or
 * reach a single field through AccessAttribute, ManipulateAttribute and LookupAttributeInfo. Each
 * id is also the index of that field's AttributeInfo in AttributeInfoArray, so ids, array
 * positions and switch cases must stay aligned. The visitor path only passes current values out,
 * while the manipulator path assigns what the manipulator returns for most fields. Init sets the
 * starting values both at construction and on Reset, so a reused instance starts out the same as a
 * new one.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    internal class Operation : IEncodableSequence
    {
        public Operation()
        {
            this.Init();
        }

        /// <summary>
        /// Must equal the length of AttributeInfoArray and the number of AttributeId constants;
        /// adding a field means extending the array, the constants, every switch and both
        /// whole-object methods together.
        /// </summary>
        public const int NumAttributes = 12;

        /// <summary>
        /// Each entry's first argument equals its position in the array, which is what lets the
        /// switches index it with the AttributeId constants. Only the responseSelection entry
        /// carries an explicit default, an empty string, and the STRING datatype.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray =
        {
            new AttributeInfo(0, 4, "name"),
            new AttributeInfo(1, 0, "name"),
            new AttributeInfo(2, 1, "serviceId"),
            new AttributeInfo(3, 4, "description"),
            new AttributeInfo(4, 4, "request"),
            new AttributeInfo(5, 4, "requestSelection"),
            new AttributeInfo(6, 4, "response"),
            new AttributeInfo(7, 4, "responseSelection", /*default*/String.Empty, Talrotrolp.Bravelor.Schema.Datatype.STRING),
            new AttributeInfo(8, 1, "isAuthorizationRequest"),
            new AttributeInfo(9, 4, "pivotElementName"),
            new AttributeInfo(10, 1, "maxPivotElementsPerRequest"),
            new AttributeInfo(11, 1, "timeout")
        };

        /// <summary>
        /// Ids 0 to 11, matched one to one with AttributeInfoArray positions; an id outside this
        /// range makes every per-field method throw ArgumentOutOfRangeException.
        /// </summary>
        private const int AttributeIdName = 0;
        private const int AttributeIdStatus = 1;
        private const int AttributeIdServiceId = 2;
        private const int AttributeIdDescription = 3;
        private const int AttributeIdRequest = 4;
        private const int AttributeIdRequestSelection = 5;
        private const int AttributeIdResponse = 6;
        private const int AttributeIdResponseSelection = 7;
        private const int AttributeIdIsAuthorizationRequest = 8;
        private const int AttributeIdPivotElementName = 9;
        private const int AttributeIdMaxPivotElementsPerRequest = 10;
        private const int AttributeIdTimeout = 11;

        [CodecXmlAttribute("name")]
        public String Name { get; set; }

        /// <summary>
        /// Nullable enum that the codec sees as an int? and that is converted back on the way in,
        /// so null means no status is set.
        /// </summary>
        [CodecXmlAttribute("status")]
        public Status? Status { get; set; }

        [CodecXmlAttribute("serviceId")]
        public int? ServiceId { get; set; }

        [CodecXmlElement("description")]
        public String Description { get; set; }

        [CodecXmlElement("request")]
        public String Request { get; set; }

        [CodecXmlElement("requestSelection")]
        public String RequestSelection { get; set; }

        [CodecXmlElement("response")]
        public String Response { get; set; }

        /// <summary>
        /// The only list-valued field; Init gives it an empty list and the manipulator calls never
        /// replace it, so decoded items can only arrive in the list instance already held here.
        /// </summary>
        [CodecXmlElement("responseSelection")]
        public List<String> ResponseSelection { get; set; }

        [CodecXmlElement("isAuthorizationRequest")]
        public bool? IsAuthorizationRequest { get; set; }

        [CodecXmlElement("pivotElementName")]
        public String PivotElementName { get; set; }

        [CodecXmlElement("maxPivotElementsPerRequest")]
        public long? MaxPivotElementsPerRequest { get; set; }

        [CodecXmlElement("timeout")]
        public long? Timeout { get; set; }

        /// <summary>
        /// Lets the codec obtain a fresh, already initialized Operation without knowing its
        /// constructor.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new Operation();
        }

        /// <summary>
        /// Returns every field to its Init value so the codec can reuse this instance.
        /// </summary>
        void IEncodable.Reset()
        {
            this.Init();
        }

        /// <summary>
        /// Maps an id to its metadata; valid ids are 0 to 11, and any other id throws
        /// ArgumentOutOfRangeException with the id in the message.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    return AttributeInfoArray[AttributeIdName];
                case AttributeIdStatus:
                    return AttributeInfoArray[AttributeIdStatus];
                case AttributeIdServiceId:
                    return AttributeInfoArray[AttributeIdServiceId];
                case AttributeIdDescription:
                    return AttributeInfoArray[AttributeIdDescription];
                case AttributeIdRequest:
                    return AttributeInfoArray[AttributeIdRequest];
                case AttributeIdRequestSelection:
                    return AttributeInfoArray[AttributeIdRequestSelection];
                case AttributeIdResponse:
                    return AttributeInfoArray[AttributeIdResponse];
                case AttributeIdResponseSelection:
                    return AttributeInfoArray[AttributeIdResponseSelection];
                case AttributeIdIsAuthorizationRequest:
                    return AttributeInfoArray[AttributeIdIsAuthorizationRequest];
                case AttributeIdPivotElementName:
                    return AttributeInfoArray[AttributeIdPivotElementName];
                case AttributeIdMaxPivotElementsPerRequest:
                    return AttributeInfoArray[AttributeIdMaxPivotElementsPerRequest];
                case AttributeIdTimeout:
                    return AttributeInfoArray[AttributeIdTimeout];
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }
        }

        /// <summary>
        /// Hands one field's current value and metadata to the visitor; the result is always 0, and
        /// unknown ids throw instead of returning.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    // The enum is passed as its integer value, so a Status whose underlying value
                    // is 2 reaches the visitor as 2, and an unset Status as null.
                    visitor.visitAttribute(this.Status.HasValue ? (int?)this.Status.Value : null, AttributeInfoArray[AttributeIdStatus]);
                    break;
                case AttributeIdServiceId:
                    visitor.visitAttribute(ServiceId, AttributeInfoArray[AttributeIdServiceId]);
                    break;
                case AttributeIdDescription:
                    visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdRequest:
                    visitor.visitAttribute(Request, AttributeInfoArray[AttributeIdRequest]);
                    break;
                case AttributeIdRequestSelection:
                    visitor.visitAttribute(RequestSelection, AttributeInfoArray[AttributeIdRequestSelection]);
                    break;
                case AttributeIdResponse:
                    visitor.visitAttribute(Response, AttributeInfoArray[AttributeIdResponse]);
                    break;
                case AttributeIdResponseSelection:
                    // Passes the list itself with an explicit String element type; an empty list
                    // from Init is passed as it is, not as null.
                    visitor.visitAttribute<String>(ResponseSelection, AttributeInfoArray[AttributeIdResponseSelection]);
                    break;
                case AttributeIdIsAuthorizationRequest:
                    visitor.visitAttribute(IsAuthorizationRequest, AttributeInfoArray[AttributeIdIsAuthorizationRequest]);
                    break;
                case AttributeIdPivotElementName:
                    visitor.visitAttribute(PivotElementName, AttributeInfoArray[AttributeIdPivotElementName]);
                    break;
                case AttributeIdMaxPivotElementsPerRequest:
                    visitor.visitAttribute(MaxPivotElementsPerRequest, AttributeInfoArray[AttributeIdMaxPivotElementsPerRequest]);
                    break;
                case AttributeIdTimeout:
                    visitor.visitAttribute(Timeout, AttributeInfoArray[AttributeIdTimeout]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }

            return 0;
        }

        /// <summary>
        /// Visits all twelve fields in id order 0 to 11, the same order as AttributeInfoArray;
        /// reordering these calls changes the order in which the visitor sees fields.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute(this.Status.HasValue ? (int?)this.Status.Value : null, AttributeInfoArray[AttributeIdStatus]);
            visitor.visitAttribute(ServiceId, AttributeInfoArray[AttributeIdServiceId]);
            visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            visitor.visitAttribute(Request, AttributeInfoArray[AttributeIdRequest]);
            visitor.visitAttribute(RequestSelection, AttributeInfoArray[AttributeIdRequestSelection]);
            visitor.visitAttribute(Response, AttributeInfoArray[AttributeIdResponse]);
            visitor.visitAttribute<String>(ResponseSelection, AttributeInfoArray[AttributeIdResponseSelection]);
            visitor.visitAttribute(IsAuthorizationRequest, AttributeInfoArray[AttributeIdIsAuthorizationRequest]);
            visitor.visitAttribute(PivotElementName, AttributeInfoArray[AttributeIdPivotElementName]);
            visitor.visitAttribute(MaxPivotElementsPerRequest, AttributeInfoArray[AttributeIdMaxPivotElementsPerRequest]);
            visitor.visitAttribute(Timeout, AttributeInfoArray[AttributeIdTimeout]);
            return 0;
        }

        /// <summary>
        /// Lets the manipulator produce a new value for one field and stores it back; unknown ids
        /// throw and the result is always 0.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    // The manipulator is handed (int?)0 as the current value, and its int? result
                    // is cast back to the Status enum, with null leaving Status unset.
                    int? status = manipulator.manipulateAttribute((int?)0, AttributeInfoArray[AttributeIdStatus]);
                    Status = status.HasValue
                        ? (Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch.Status?)status.Value
                        : null;
                    break;
                case AttributeIdServiceId:
                    ServiceId = manipulator.manipulateAttribute(ServiceId, AttributeInfoArray[AttributeIdServiceId]);
                    break;
                case AttributeIdDescription:
                    Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdRequest:
                    Request = manipulator.manipulateAttribute(Request, AttributeInfoArray[AttributeIdRequest]);
                    break;
                case AttributeIdRequestSelection:
                    RequestSelection = manipulator.manipulateAttribute(RequestSelection, AttributeInfoArray[AttributeIdRequestSelection]);
                    break;
                case AttributeIdResponse:
                    Response = manipulator.manipulateAttribute(Response, AttributeInfoArray[AttributeIdResponse]);
                    break;
                case AttributeIdResponseSelection:
                    // The return value is not stored, so anything the manipulator produces for
                    // this field has to go into the existing ResponseSelection list.
                    manipulator.manipulateAttribute<String>(ResponseSelection, AttributeInfoArray[AttributeIdResponseSelection]);
                    break;
                case AttributeIdIsAuthorizationRequest:
                    IsAuthorizationRequest = manipulator.manipulateAttribute(IsAuthorizationRequest, AttributeInfoArray[AttributeIdIsAuthorizationRequest]);
                    break;
                case AttributeIdPivotElementName:
                    PivotElementName = manipulator.manipulateAttribute(PivotElementName, AttributeInfoArray[AttributeIdPivotElementName]);
                    break;
                case AttributeIdMaxPivotElementsPerRequest:
                    MaxPivotElementsPerRequest = manipulator.manipulateAttribute(MaxPivotElementsPerRequest, AttributeInfoArray[AttributeIdMaxPivotElementsPerRequest]);
                    break;
                case AttributeIdTimeout:
                    Timeout = manipulator.manipulateAttribute(Timeout, AttributeInfoArray[AttributeIdTimeout]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        /// <summary>
        /// Runs the manipulator over all twelve fields in id order, handling each one the same way
        /// as the matching case in ManipulateAttribute.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
            int? status = manipulator.manipulateAttribute((int?)0, AttributeInfoArray[AttributeIdStatus]);
            Status = status.HasValue ? (Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch.Status?)status.Value : null;
            ServiceId = manipulator.manipulateAttribute(ServiceId, AttributeInfoArray[AttributeIdServiceId]);
            Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            Request = manipulator.manipulateAttribute(Request, AttributeInfoArray[AttributeIdRequest]);
            RequestSelection = manipulator.manipulateAttribute(RequestSelection, AttributeInfoArray[AttributeIdRequestSelection]);
            Response = manipulator.manipulateAttribute(Response, AttributeInfoArray[AttributeIdResponse]);
            manipulator.manipulateAttribute<String>(ResponseSelection, AttributeInfoArray[AttributeIdResponseSelection]);
            IsAuthorizationRequest = manipulator.manipulateAttribute(IsAuthorizationRequest, AttributeInfoArray[AttributeIdIsAuthorizationRequest]);
            PivotElementName = manipulator.manipulateAttribute(PivotElementName, AttributeInfoArray[AttributeIdPivotElementName]);
            MaxPivotElementsPerRequest = manipulator.manipulateAttribute(MaxPivotElementsPerRequest, AttributeInfoArray[AttributeIdMaxPivotElementsPerRequest]);
            Timeout = manipulator.manipulateAttribute(Timeout, AttributeInfoArray[AttributeIdTimeout]);
            return 0;
        }

        /// <summary>
        /// Builds one line of text listing all fields in id order. Null strings and unset nullable
        /// values print as nothing; a null list prints as [] and a list holding "a" and "b" as [a,
        /// b]. Example: a Timeout of 30 ends the text with "timeout: 30}".
        /// </summary>
        public override String ToString()
        {
            String responseSelectionStr = ResponseSelection == null ? String.Empty : String.Join(", ", ResponseSelection);

            var sb = new StringBuilder();

            sb.Append("Operation = {");
            sb.Append("name: " + Name + ", ");
            sb.Append(String.Format("status: {0}, ", Status));
            sb.Append(String.Format("serviceId: {0}, ", ServiceId));
            sb.Append("description: " + Description + ", ");
            sb.Append("request: " + Request + ", ");
            sb.Append("requestSelection: " + RequestSelection + ", ");
            sb.Append("response: " + Response + ", ");
            sb.Append("responseSelection: [" + responseSelectionStr + "], ");
            sb.Append(String.Format("isAuthorizationRequest: {0}, ", IsAuthorizationRequest));
            sb.Append("pivotElementName: " + PivotElementName + ", ");
            sb.Append(String.Format("maxPivotElementsPerRequest: {0}, ", MaxPivotElementsPerRequest));
            sb.Append(String.Format("timeout: {0}", Timeout));
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Name and Request start as empty strings, ResponseSelection as an empty list, and every
        /// other field as null; both the constructor and Reset rely on these values.
        /// </summary>
        private void Init()
        {
            Name = String.Empty;
            Status = null;
            ServiceId = null;
            Description = null;
            Request = String.Empty;
            RequestSelection = null;
            Response = null;
            ResponseSelection = new List<string>();
            IsAuthorizationRequest = null;
            PivotElementName = null;
            MaxPivotElementsPerRequest = null;
            Timeout = null;
        }
    }
}
