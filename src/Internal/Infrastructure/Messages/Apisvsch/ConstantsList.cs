/*
 * Describes a named list of constants: a name, an optional status, a data type, a description and
 * a list of Constant entries. As an IEncodableSequence it lets the codec walk its five attributes
 * in a fixed id order. The codec can go either one attribute at a time by id or all at once,
 * passing each value with its AttributeInfo to a visitor for reading, or to a manipulator that
 * returns a replacement. The enum-valued Status and Type travel through the codec as integers and
 * are cast back on the manipulate path. Init supplies the defaults used by the constructor and by
 * Reset.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;

    internal class ConstantsList : IEncodableSequence
    {
        /// <summary>
        /// Matches the five entries of AttributeInfoArray and the ids 0 through 4.
        /// </summary>
        public const int NumAttributes = 5;

        private const int AttributeIdName = 0;
        private const int AttributeIdStatus = 1;
        private const int AttributeIdType = 2;
        private const int AttributeIdDescription = 3;
        private const int AttributeIdConstant = 4;

        /// <summary>
        /// Indexed by attribute id, so entry order must track the ids. Unlike the scalar entries,
        /// the constant entry carries a new Constant instance and the SEQUENCE datatype. Name and
        /// description use TEXT formatting.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = {
            new AttributeInfo(AttributeIdName, FormattingMode.TEXT, "name"),
            new AttributeInfo(AttributeIdStatus, FormattingMode.DEFAULT, "status"),
            new AttributeInfo(AttributeIdType, FormattingMode.DEFAULT, "type"),
            new AttributeInfo(AttributeIdDescription, FormattingMode.TEXT, "description"),
            new AttributeInfo(AttributeIdConstant, FormattingMode.DEFAULT, "constant", new Constant(),
                              Talrotrolp.Bravelor.Schema.Datatype.SEQUENCE)
        };

        public ConstantsList() { Init(); }

        [CodecXmlAttribute("name")]
        public string Name { get; set; }

        [CodecXmlAttribute("status")]
        public Status? Status { get; set; }

        [CodecXmlAttribute("type")]
        public DataType? Type { get; set; }

        [CodecXmlElement("description")]
        public string Description { get; set; }

        [CodecXmlElement("constant")]
        public List<Constant> Constant { get; set; }

        object IEncodable.CreateNewInstance()
        {
            return new ConstantsList();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Ids 0 to 4 map to their entries; any other id throws ArgumentOutOfRangeException.
            switch (attributeId)
            {
                case AttributeIdName: return AttributeInfoArray[AttributeIdName];
                case AttributeIdStatus: return AttributeInfoArray[AttributeIdStatus];
                case AttributeIdType: return AttributeInfoArray[AttributeIdType];
                case AttributeIdDescription: return AttributeInfoArray[AttributeIdDescription];
                case AttributeIdConstant: return AttributeInfoArray[AttributeIdConstant];
                default:
                    throw new ArgumentOutOfRangeException(
                        String.Format("Unknown attributeId:{0}", attributeId));
            }
        }

        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    // Status and Type are passed as int?, so the visitor sees the enum's integer
                    // value, or null when unset.
                    visitor.visitAttribute(
                        Status.HasValue ? (int?)Status.Value : null,
                        AttributeInfoArray[AttributeIdStatus]);
                    break;
                case AttributeIdType:
                    visitor.visitAttribute(
                        Type.HasValue ? (int?)Type.Value : null,
                        AttributeInfoArray[AttributeIdType]);
                    break;
                case AttributeIdDescription:
                    visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdConstant:
                    visitor.visitAttribute(Constant, AttributeInfoArray[AttributeIdConstant]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        String.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            // Visits all five attributes in id order (name, status, type, description, constant)
            // and always returns 0.
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute(
                Status.HasValue ? (int?)Status.Value : null,
                AttributeInfoArray[AttributeIdStatus]);
            visitor.visitAttribute(
                Type.HasValue ? (int?)Type.Value : null,
                AttributeInfoArray[AttributeIdType]);
            visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            visitor.visitAttribute(Constant, AttributeInfoArray[AttributeIdConstant]);
            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(
                        Name,
                        AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    // The manipulator starts from 0 rather than the current Status. A null result
                    // clears Status, and any other integer is cast to Status as it is; for
                    // example, 3 becomes (Status)3.
                    int? statusValue = 0;
                    statusValue = manipulator.manipulateAttribute(
                        statusValue,
                        AttributeInfoArray[AttributeIdStatus]);
                    Status? statusOpt = (statusValue != null)
                        ? (Status?)statusValue : default(Status?);
                    Status = statusOpt;

                    break;
                case AttributeIdType:
                    // Type also starts from 0, and its result is always cast back to DataType, so
                    // Type is set to a non-null value by this step.
                    int typeValue = 0;
                    typeValue = manipulator.manipulateAttribute(
                        (int)typeValue,
                        AttributeInfoArray[AttributeIdType]);
                    Type = (DataType)typeValue;
                    break;
                case AttributeIdDescription:
                    Description = manipulator.manipulateAttribute(
                        Description,
                        AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdConstant:
                    // The list reference is passed without reassignment, so Constant changes only
                    // if the manipulator alters the existing list object. Init creates that list
                    // empty.
                    manipulator.manipulateAttribute(
                        Constant,
                        AttributeInfoArray[AttributeIdConstant]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        String.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Applies the same conversions as ManipulateAttribute to all five attributes, in id
            // order.
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
            int? statusValue = 0;
            statusValue = manipulator.manipulateAttribute(
                statusValue,
                AttributeInfoArray[AttributeIdStatus]);
            Status? statusOpt = (statusValue != null)
                ? (Status?)statusValue : default(Status?);
            Status = statusOpt;

            int typeValue = 0;
            typeValue = manipulator.manipulateAttribute(
                (int)typeValue,
                AttributeInfoArray[AttributeIdType]);
            Type = (DataType)typeValue;
            Description = manipulator.manipulateAttribute(
                Description,
                AttributeInfoArray[AttributeIdDescription]);
            manipulator.manipulateAttribute(
                Constant,
                AttributeInfoArray[AttributeIdConstant]);
            return 0;
        }

        public override string ToString()
        {
            // Each element is joined using its own ToString; a null list prints as empty brackets.
            string constant = Constant!=null ? String.Join(", ", Constant) : String.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append("ConstantsList = {");
            sb.Append("name: " + Name + ", ");
            sb.Append(String.Format("status: {0}, ", Status));
            sb.Append(String.Format("type: {0}, ", Type));
            sb.Append("description: " + Description + ", ");
            sb.Append("constant: [" + constant + "]");
            sb.Append("}");
            return sb.ToString();
        }

        private void Init() {
            // Type defaults to DataType.Boolean while Status starts as null, so after Init only
            // Status reads as unset. Constant starts as an empty list rather than null.
            Name = string.Empty;
            Status = null;
            Type = DataType.Boolean;
            Description = string.Empty;
            Constant = new List<Constant>();
        }

    }

} // Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
