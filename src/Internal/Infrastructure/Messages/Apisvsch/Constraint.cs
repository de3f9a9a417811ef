/*
 * Pairs a text type with a ConstantsList value and exposes both to the codec as a two-attribute
 * IEncodableSequence. The visitor and manipulator receive the value cast to IEncodable, so they
 * deal with it through that interface rather than as its concrete type. Init sets an empty type
 * string and a fresh ConstantsList, so Value is non-null after construction or Reset unless it is
 * later assigned null.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;

    internal class Constraint : IEncodableSequence
    {
        /// <summary>
        /// Matches the two entries of AttributeInfoArray.
        /// </summary>
        public const int NumAttributes = 2;

        private const int AttributeIdType = 0;
        private const int AttributeIdValue = 1;

        /// <summary>
        /// Entry order must follow the ids, because every lookup indexes this array by id; type
        /// uses TEXT formatting.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = {
            new AttributeInfo(AttributeIdType, FormattingMode.TEXT, "type"),
            new AttributeInfo(AttributeIdValue, FormattingMode.DEFAULT, "value")
        };

        public Constraint() { Init(); }

        [CodecXmlAttribute("type")]
        public string Type { get; set; }

        [CodecXmlElement("value")]
        public ConstantsList Value { get; set; }

        object IEncodable.CreateNewInstance()
        {
            return new Constraint();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Only ids 0 and 1 are valid; any other id throws ArgumentOutOfRangeException.
            switch (attributeId)
            {
                case AttributeIdType: return AttributeInfoArray[AttributeIdType];
                case AttributeIdValue: return AttributeInfoArray[AttributeIdValue];
                default:
                    throw new ArgumentOutOfRangeException(
                        String.Format("Unknown attributeId:{0}", attributeId));
            }
        }

        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdType:
                    visitor.visitAttribute(Type, AttributeInfoArray[AttributeIdType]);
                    break;
                case AttributeIdValue:
                    // The cast makes the call bind with an IEncodable argument rather than a
                    // ConstantsList one.
                    visitor.visitAttribute((IEncodable)Value, AttributeInfoArray[AttributeIdValue]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        String.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Type, AttributeInfoArray[AttributeIdType]);
            visitor.visitAttribute((IEncodable)Value, AttributeInfoArray[AttributeIdValue]);
            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdType:
                    Type = manipulator.manipulateAttribute(Type,
                                                           AttributeInfoArray[AttributeIdType]);
                    break;
                case AttributeIdValue:
                    // The result is not assigned back, so Value keeps the same object and any
                    // change has to be made to that object.
                    manipulator.manipulateAttribute((IEncodable)Value,
                                                    AttributeInfoArray[AttributeIdValue]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        String.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Handles type and then value, in id order, and returns 0.
            Type = manipulator.manipulateAttribute(Type, AttributeInfoArray[AttributeIdType]);
            manipulator.manipulateAttribute((IEncodable)Value, AttributeInfoArray[AttributeIdValue]);
            return 0;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Constraint = {");
            sb.Append("type: " + this.Type + ", ");
            // Value is formatted through ConstantsList.ToString, so the whole nested list appears
            // in the output; a null Value prints as empty.
            sb.Append(String.Format("value: {0}", this.Value));
            sb.Append("}");
            return sb.ToString();
        }

        private void Init() {
            Type = string.Empty;
            Value = new ConstantsList();
        }

    }

} // Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
