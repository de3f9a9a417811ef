/*
 * Groups a name, a version and four lists of type definitions (simple, sequence, choice and
 * enumeration types) and exposes them to the generic codec under ids 0 to 5. Name and Version are
 * single strings that the manipulator path replaces, while the four lists are handed to the
 * visitor and manipulator as they are and never reassigned, so decoded entries can only arrive in
 * the list instances created by Init. Each id doubles as the index into AttributeInfoArray, where
 * every list entry carries an instance of its element type and the SEQUENCE datatype. Reset reruns
 * Init, which replaces the lists rather than clearing them.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    internal class Schema : IEncodableSequence
    {
        public Schema()
        {
            this.Init();
        }

        /// <summary>
        /// Must match the six AttributeInfoArray entries and the six AttributeId constants.
        /// </summary>
        public const int NumAttributes = 6;

        /// <summary>
        /// Built once by the static initializer, so the SimpleType, SequenceType, ChoiceType and
        /// EnumerationType instances placed here are shared by every Schema rather than created per
        /// object.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray =
        {
            new AttributeInfo(0, 4, "name"),
            new AttributeInfo(1, 4, "version"),
            new AttributeInfo(2, 0, "simpleType", new SimpleType(), Talrotrolp.Bravelor.Schema.Datatype.SEQUENCE),
            new AttributeInfo(3, 0, "sequenceType", new SequenceType(), Talrotrolp.Bravelor.Schema.Datatype.SEQUENCE),
            new AttributeInfo(4, 65536, "choiceType", new ChoiceType(), Talrotrolp.Bravelor.Schema.Datatype.SEQUENCE),
            new AttributeInfo(5, 0, "enumerationType", new EnumerationType(), Talrotrolp.Bravelor.Schema.Datatype.SEQUENCE)
        };

        /// <summary>
        /// Ids 0 to 5, each equal to its entry's index in AttributeInfoArray.
        /// </summary>
        private const int AttributeIdName = 0;
        private const int AttributeIdVersion = 1;
        private const int AttributeIdSimpleType = 2;
        private const int AttributeIdSequenceType = 3;
        private const int AttributeIdChoiceType = 4;
        private const int AttributeIdEnumerationType = 5;

        [CodecXmlAttribute("name")]
        public String Name { get; set; }

        [CodecXmlAttribute("version")]
        public String Version { get; set; }

        /// <summary>
        /// Each of the four lists is created empty by Init; the codec methods below pass whatever
        /// list instance is set here and never assign a new one.
        /// </summary>
        [CodecXmlElement("simpleType")]
        public List<SimpleType> SimpleType { get; set; }

        [CodecXmlElement("sequenceType")]
        public List<SequenceType> SequenceType { get; set; }

        [CodecXmlElement("choiceType")]
        public List<ChoiceType> ChoiceType { get; set; }

        [CodecXmlElement("enumerationType")]
        public List<EnumerationType> EnumerationType { get; set; }

        /// <summary>
        /// Gives the codec a fresh, initialized Schema without it knowing the constructor.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new Schema();
        }

        void IEncodable.Reset()
        {
            this.Init();
        }

        /// <summary>
        /// Valid ids are 0 to 5; any other id throws ArgumentOutOfRangeException naming the id.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    return AttributeInfoArray[AttributeIdName];
                case AttributeIdVersion:
                    return AttributeInfoArray[AttributeIdVersion];
                case AttributeIdSimpleType:
                    return AttributeInfoArray[AttributeIdSimpleType];
                case AttributeIdSequenceType:
                    return AttributeInfoArray[AttributeIdSequenceType];
                case AttributeIdChoiceType:
                    return AttributeInfoArray[AttributeIdChoiceType];
                case AttributeIdEnumerationType:
                    return AttributeInfoArray[AttributeIdEnumerationType];
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }
        }

        /// <summary>
        /// List fields are passed with an explicit element type argument, and the result is always
        /// 0.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch(attributeId)
            {
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdVersion:
                    visitor.visitAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
                    break;
                case AttributeIdSimpleType:
                    visitor.visitAttribute<SimpleType>(this.SimpleType, AttributeInfoArray[AttributeIdSimpleType]);
                    break;
                case AttributeIdSequenceType:
                    visitor.visitAttribute<SequenceType>(this.SequenceType, AttributeInfoArray[AttributeIdSequenceType]);
                    break;
                case AttributeIdChoiceType:
                    visitor.visitAttribute<ChoiceType>(this.ChoiceType, AttributeInfoArray[AttributeIdChoiceType]);
                    break;
                case AttributeIdEnumerationType:
                    visitor.visitAttribute<EnumerationType>(this.EnumerationType, AttributeInfoArray[AttributeIdEnumerationType]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }

            return 0;
        }

        /// <summary>
        /// Visits all six fields in id order: the two strings first, then the four lists.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
            visitor.visitAttribute<SimpleType>(this.SimpleType, AttributeInfoArray[AttributeIdSimpleType]);
            visitor.visitAttribute<SequenceType>(this.SequenceType, AttributeInfoArray[AttributeIdSequenceType]);
            visitor.visitAttribute<ChoiceType>(this.ChoiceType, AttributeInfoArray[AttributeIdChoiceType]);
            visitor.visitAttribute<EnumerationType>(this.EnumerationType, AttributeInfoArray[AttributeIdEnumerationType]);
            return 0;
        }

        /// <summary>
        /// The two strings receive the manipulator's returned value; for the four lists the return
        /// value is discarded, so results have to land in the existing list instances.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdVersion:
                    Version = manipulator.manipulateAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
                    break;
                case AttributeIdSimpleType:
                    manipulator.manipulateAttribute<SimpleType>(this.SimpleType, AttributeInfoArray[AttributeIdSimpleType]);
                    break;
                case AttributeIdSequenceType:
                    manipulator.manipulateAttribute<SequenceType>(this.SequenceType, AttributeInfoArray[AttributeIdSequenceType]);
                    break;
                case AttributeIdChoiceType:
                    manipulator.manipulateAttribute<ChoiceType>(this.ChoiceType, AttributeInfoArray[AttributeIdChoiceType]);
                    break;
                case AttributeIdEnumerationType:
                    manipulator.manipulateAttribute<EnumerationType>(this.EnumerationType, AttributeInfoArray[AttributeIdEnumerationType]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        /// <summary>
        /// Same order and handling as the per-id version, run over all six ids.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
            Version = manipulator.manipulateAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
            manipulator.manipulateAttribute<SimpleType>(this.SimpleType, AttributeInfoArray[AttributeIdSimpleType]);
            manipulator.manipulateAttribute<SequenceType>(this.SequenceType, AttributeInfoArray[AttributeIdSequenceType]);
            manipulator.manipulateAttribute<ChoiceType>(this.ChoiceType, AttributeInfoArray[AttributeIdChoiceType]);
            manipulator.manipulateAttribute<EnumerationType>(this.EnumerationType, AttributeInfoArray[AttributeIdEnumerationType]);
            return 0;
        }

       /// <summary>
       /// Each list element prints through its own ToString, joined with ", "; a null list prints
       /// as [] and a null Name or Version as nothing. Example: two simple types print as
       /// simpleType: [first, second] with each item's own text.
       /// </summary>
       public override String ToString()
        {
            String simpleTypeStr = SimpleType == null ? String.Empty : String.Join(", ", SimpleType);
            String sequenceTypeStr = SequenceType == null ? String.Empty : String.Join(", ", SequenceType);
            String choiceTypeStr = ChoiceType == null ? String.Empty : String.Join(", ", ChoiceType);
            String enumerationTypeStr = EnumerationType == null ? String.Empty : String.Join(", ", EnumerationType);

            var sb = new StringBuilder();

            sb.Append("Schema = {");
            sb.Append("name: " + Name + ", ");
            sb.Append("version: " + Version + ", ");
            sb.Append("simpleType: [" + simpleTypeStr + "], ");
            sb.Append("sequenceType: [" + sequenceTypeStr + "], ");
            sb.Append("choiceType: [" + choiceTypeStr + "], ");
            sb.Append("enumerationType: [" + enumerationTypeStr + "]");
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Name and Version start as null, unlike the empty strings Property uses; the four lists
        /// start empty, and on Reset new lists replace the old ones, so any outside reference to an
        /// old list keeps its items.
        /// </summary>
        private void Init()
        {
            Name = null;
            Version = null;
            SimpleType = new List<SimpleType>();
            SequenceType = new List<SequenceType>();
            ChoiceType = new List<ChoiceType>();
            EnumerationType = new List<EnumerationType>();
        }
    }
}
