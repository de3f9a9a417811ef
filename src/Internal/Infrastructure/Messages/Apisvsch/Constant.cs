/*
 * Holds a named constant record with an optional status, a description and a value, as an
 * encodable sequence with four attributes. Every per-id method dispatches on the private
 * AttributeId constants, which double as indexes into AttributeInfoArray, and the All variants
 * walk ids 0 to 3 in that order. Reads go to a visitor. Writes come back from a manipulator whose
 * return replaces Name, Status and Description, while Value is passed as an object and no return
 * is stored. Init fills the defaults on construction and on Reset, including a non-null
 * ConstantValue.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    using System;
    using System.Text;

    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;

    internal class Constant : IEncodableSequence
    {
        /// <summary>
        /// The array order must match the AttributeId constants. Name and Description are marked
        /// OPTIONAL_REQUIRED, and Status and Value are marked OPTIONAL_NONE.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = {
                                                                        new AttributeInfo(AttributeIdName, "name",
                                                                                          CodecXmlAttribute.OPTIONAL_REQUIRED),
                                                                        new AttributeInfo(AttributeIdStatus, "status",
                                                                                          CodecXmlAttribute.OPTIONAL_NONE),
                                                                        new AttributeInfo(AttributeIdDescription,
                                                                                          "description",
                                                                                          CodecXmlAttribute.OPTIONAL_REQUIRED),
                                                                        new AttributeInfo(AttributeIdValue, "value",
                                                                                          CodecXmlAttribute.OPTIONAL_NONE)
                                                                    };

        /// <summary>
        /// Equals the array length and the count of AttributeId constants; all three must change
        /// together when an attribute is added.
        /// </summary>
        public const Int32 NumAttributes = 4;

        private const int AttributeIdName = 0;
        private const int AttributeIdStatus = 1;
        private const int AttributeIdDescription = 2;
        private const int AttributeIdValue = 3;

        public Constant()
        {
            Init();
        }

        [CodecXmlAttribute("name")]
        public String Name { get; set; }

        [CodecXmlAttribute("status")]
        public Status? Status { get; set; }

        [CodecXmlElement("description")]
        public String Description { get; set; }

        [CodecXmlElement("value")]
        public ConstantValue Value { get; set; }

        object IEncodable.CreateNewInstance()
        {
            return new Constant();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        /// <summary>
        /// Ids outside 0 to 3 throw ArgumentOutOfRangeException, as they do in the other per-id
        /// methods.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId) {
                case AttributeIdName:
                    return AttributeInfoArray[AttributeIdName];
                case AttributeIdStatus:
                    return AttributeInfoArray[AttributeIdStatus];
                case AttributeIdDescription:
                    return AttributeInfoArray[AttributeIdDescription];
                case AttributeIdValue:
                    return AttributeInfoArray[AttributeIdValue];
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
        }

        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId) {
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    // A null Status is visited as a null int?, and a set one as its integer value.
                    visitor.visitAttribute((int?)Status, AttributeInfoArray[AttributeIdStatus]);
                    break;
                case AttributeIdDescription:
                    visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdValue:
                    visitor.visitAttribute(Value, AttributeInfoArray[AttributeIdValue]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
            return Codes.Rc.SUCCESS;
        }

        /// <summary>
        /// Hands every attribute to the visitor in id order, including empty strings, a null Status
        /// and the default ConstantValue.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute((int?)Status, AttributeInfoArray[AttributeIdStatus]);
            visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            visitor.visitAttribute(Value, AttributeInfoArray[AttributeIdValue]);
            return Codes.Rc.SUCCESS;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId) {
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    // The current Status seeds the value and is replaced by the decoded value. Null
                    // clears Status, and an int is cast to the enum without a range check.
                    var s = (int?)Status;
                    s = manipulator.manipulateAttribute(s, AttributeInfoArray[AttributeIdStatus]);
                    Status = (s == null) ? new Status?() : (Status)s;
                    break;
                case AttributeIdDescription:
                    Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdValue:
                    // The return is not stored, so Value remains the same object; unlike
                    // ChoiceType's Constraint, it is not replaced by a new instance first.
                    manipulator.manipulateAttribute(Value, AttributeInfoArray[AttributeIdValue]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
            return Codes.Rc.SUCCESS;
        }

        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
            // Seeds the manipulator with the current Status, as the single-id path does, so an
            // unset Status goes in as null.
            var s = (int?)Status;
            s = manipulator.manipulateAttribute(s, AttributeInfoArray[AttributeIdStatus]);
            Status = (s == null) ? new Status?() : (Status)s;
            Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            manipulator.manipulateAttribute(Value, AttributeInfoArray[AttributeIdValue]);
            return Codes.Rc.SUCCESS;
        }

        /// <summary>
        /// A null Status formats as empty text and Value prints through its own ToString; for
        /// example, Name N, Description D and a value printing V give Constant = {name: N, status:
        /// , description: D, value: V}.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Constant = {");
            sb.Append("name: " + Name + ", ");
            sb.Append(string.Format("status: {0}, ", Status));
            sb.Append("description: " + Description + ", ");
            sb.Append(string.Format("value: {0}", Value));
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Value starts as a new ConstantValue rather than null, so the manipulate paths pass an
        /// object unless a caller has set Value to null.
        /// </summary>
        private void Init()
        {
            Name = string.Empty;
            Status = null;
            Description = string.Empty;
            Value = new ConstantValue();
        }
    }
}
