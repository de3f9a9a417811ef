/*
 * Holds a tag and a name as an encodable sequence with two attributes. Ids 0 and 1 index
 * AttributeInfoArray. The single-id methods dispatch through a switch, while the plural methods
 * handle Tag and then Name. The constructor and Reset both run Init, which sets both values to
 * empty strings.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    using System;
    using System.Linq;
    using System.Text;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
    using static Talrotrolp.Bravelor.Schema;

    internal class ElementFieldset : IEncodableSequence
    {
        /// <summary>
        /// Must equal the two entries in AttributeInfoArray.
        /// </summary>
        public const int NumAttributes = 2;
        private const int AttributeIdTag = 0;
        private const int AttributeIdName = 1;

        /// <summary>
        /// Entry order follows id 0 and then id 1, because every lookup indexes this array by id.
        /// Both entries are flagged IsNillable, and, with no list values, both use the
        /// three-argument form.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = new[]
                                                      {
                new AttributeInfo(
                    AttributeIdTag,
                    ElementFlags.IsNillable,
                    "tag"),
                new AttributeInfo(
                    AttributeIdName,
                    ElementFlags.IsNillable,
                    "name")
                                                      };

        public ElementFieldset()
        {
            Init();
        }

        /// <summary>
        /// Both properties carry CodecXmlAttribute; this type has no CodecXmlElement property.
        /// </summary>
        [CodecXmlAttribute("tag")]
        public string Tag
        {
            get;
            set;
        }

        [CodecXmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        object IEncodable.CreateNewInstance()
        {
            return new ElementFieldset();
        }

        /// <summary>
        /// Shares Init with the constructor, so a reset instance matches a new one, with Tag and
        /// Name both empty.
        /// </summary>
        void IEncodable.Reset()
        {
            Init();
        }

        /// <summary>
        /// Any id other than 0 or 1, for example 2, reaches default and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
            case AttributeIdTag:
                return AttributeInfoArray[AttributeIdTag];
            case AttributeIdName:
                return AttributeInfoArray[AttributeIdName];
            default:
                throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
        }

        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
            case AttributeIdTag:
                visitor.visitAttribute(Tag, AttributeInfoArray[AttributeIdTag]);
                break;
            case AttributeIdName:
                visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                break;
            default:
                throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }

            return Error.NONE;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Tag, AttributeInfoArray[AttributeIdTag]);
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            return Error.NONE;
        }

        /// <summary>
        /// The manipulator's return value replaces the chosen property as is, null included. An
        /// unknown id throws before either property changes.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
            case AttributeIdTag:
                Tag = manipulator.manipulateAttribute(Tag, AttributeInfoArray[AttributeIdTag]);
                break;
            case AttributeIdName:
                Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                break;
            default:
                throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }

            return Error.NONE;
        }

        /// <summary>
        /// Tag is handled before Name, the same order used by AccessAttributes and the table.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            Tag = manipulator.manipulateAttribute(
                Tag,
                AttributeInfoArray[AttributeIdTag]);
            Name = manipulator.manipulateAttribute(
                Name,
                AttributeInfoArray[AttributeIdName]);
            return Error.NONE;
        }

        /// <summary>
        /// Produces text such as "ElementFieldset = {tag: X, name: Y}". A null Tag or Name leaves
        /// its slot empty, so a fresh instance gives "ElementFieldset = {tag: , name: }".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ElementFieldset = {");
            sb.Append("tag: " + Tag + ", ");
            sb.Append("name: " + Name);
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Empty strings rather than null, so a fresh or reset instance prints and compares as ""
        /// for both values.
        /// </summary>
        private void Init()
        {
            Tag = string.Empty;
            Name = string.Empty;
        }
    }
}
