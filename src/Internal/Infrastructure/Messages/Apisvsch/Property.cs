/*
 * Holds a name and value pair of strings and exposes both to the generic codec under ids 0 and 1,
 * through the same lookup, visit and manipulate methods that the other message types use. Init
 * sets both strings to empty at construction and again on Reset, and ToString hands the object to
 * the shared plain-text encoder.
 */
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    internal class Property : IEncodableSequence
    {
        public Property()
        {
            this.Init();
        }

        /// <summary>
        /// Matches the two entries of AttributeInfoArray and the two AttributeId constants; extend
        /// all three together.
        /// </summary>
        public const int NumAttributes = 2;

        public static readonly AttributeInfo[] AttributeInfoArray =
        {
            new AttributeInfo(0, 4, "name"),
            new AttributeInfo(1, 4, "value")
        };

        private const int AttributeIdName = 0;
        private const int AttributeIdValue = 1;

        [CodecXmlAttribute("name")]
        public String Name { get; set; }

        /// <summary>
        /// The encoder callbacks find this field by id 1, the XML reader by the "value" attribute.
        /// </summary>
        [CodecXmlAttribute("value")]
        public String Value { get; set; }

        /// <summary>
        /// Returns the metadata for id 0 or 1 and throws ArgumentOutOfRangeException for any other
        /// id.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    return AttributeInfoArray[AttributeIdName];
                case AttributeIdValue:
                    return AttributeInfoArray[AttributeIdValue];
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }
        }

        /// <summary>
        /// Passes one field's current value to the visitor and always returns 0.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdValue:
                    visitor.visitAttribute(Value, AttributeInfoArray[AttributeIdValue]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }

            return 0;
        }

        /// <summary>
        /// Visits Name then Value, in id order.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute(Value, AttributeInfoArray[AttributeIdValue]);
            return 0;
        }

        /// <summary>
        /// Stores the manipulator's result into the chosen field; both fields are plain strings, so
        /// no conversion step is needed.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdValue:
                    Value = manipulator.manipulateAttribute(Value, AttributeInfoArray[AttributeIdValue]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
            Value = manipulator.manipulateAttribute(Value, AttributeInfoArray[AttributeIdValue]);
            return 0;
        }

        object IEncodable.CreateNewInstance()
        {
            return new Property();
        }

        void IEncodable.Reset()
        {
            this.Init();
        }

       /// <summary>
       /// The text comes from PlainTextEncoderUtil.encodeToString, which receives this object,
       /// rather than being assembled here by hand.
       /// </summary>
       public override String ToString()
        {
            return PlainTextEncoderUtil.encodeToString(this);
        }

        /// <summary>
        /// Both fields start as empty strings rather than null.
        /// </summary>
        private void Init()
        {
            Name = String.Empty;
            Value = String.Empty;
        }
    }
}
