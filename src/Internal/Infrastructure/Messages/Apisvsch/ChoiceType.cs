/*
 * Holds a named record with an optional status, a description, lists of properties and elements,
 * and constraints, as an encodable sequence with six attributes. Every per-id method pairs a
 * property with its AttributeInfoArray entry, and the All variants walk ids 0 to 5 in array order.
 * Encoding reads the properties through the Access methods. Decoding goes through the Manipulate
 * methods, which store returned values for the scalar properties but pass the two lists and the
 * constraint object without keeping any return. Init sets the defaults on construction and on
 * Reset.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
    using static Talrotrolp.Bravelor.Schema;

    internal class ChoiceType : IEncodableSequence
    {
        /// <summary>
        /// Positions in this array must equal the private AttributeId constants, since every method
        /// indexes it by id. The property and element entries carry a Property and an Element
        /// instance created once when the type is initialised, together with Datatype.SEQUENCE, so
        /// those instances are shared by all ChoiceType objects.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = {
                                                                        new AttributeInfo(AttributeIdName, "name",
                                                                                          CodecXmlAttribute.OPTIONAL_REQUIRED),
                                                                        new AttributeInfo(AttributeIdStatus, "status",
                                                                                          CodecXmlAttribute.OPTIONAL_NONE),
                                                                        new AttributeInfo(AttributeIdDescription,
                                                                                          "description",
                                                                                          CodecXmlAttribute.OPTIONAL_REQUIRED),
                                                                        new AttributeInfo(AttributeIdProperty, "property",
                                                                                          CodecXmlAttribute.OPTIONAL_NONE,
                                                                                          new Property(),
                                                                                          Datatype.SEQUENCE),
                                                                        new AttributeInfo(AttributeIdElement, "element",
                                                                                          CodecXmlAttribute.OPTIONAL_NONE,
                                                                                          new Element(),
                                                                                          Datatype.SEQUENCE),
                                                                        new AttributeInfo(AttributeIdConstraint, "constraint",
                                                                                          CodecXmlAttribute.OPTIONAL_NONE)
                                                                    };

        /// <summary>
        /// Must stay equal to the array length and to the number of AttributeId constants; nothing
        /// in this class checks that.
        /// </summary>
        public const int NumAttributes = 6;

        private const int AttributeIdName = 0;
        private const int AttributeIdStatus = 1;
        private const int AttributeIdDescription = 2;
        private const int AttributeIdProperty = 3;
        private const int AttributeIdElement = 4;
        private const int AttributeIdConstraint = 5;

        public ChoiceType()
        {
            Init();
        }

        [CodecXmlAttribute("name")]
        public string Name { get; set; }

        [CodecXmlAttribute("status")]
        public Status? Status { get; set; }

        [CodecXmlElement("description")]
        public string Description { get; set; }

        [CodecXmlElement("property")]
        public List<Property> Property { get; set; }

        [CodecXmlElement("element")]
        public List<Element> Element { get; set; }

        [CodecXmlElement("constraint")]
        public ConstraintsList Constraint { get; set; }

        object IEncodable.CreateNewInstance()
        {
            return new ChoiceType();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        /// <summary>
        /// An unknown id throws ArgumentOutOfRangeException here and in the other per-id methods,
        /// instead of returning a code as the choice classes do.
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
                case AttributeIdProperty:
                    return AttributeInfoArray[AttributeIdProperty];
                case AttributeIdElement:
                    return AttributeInfoArray[AttributeIdElement];
                case AttributeIdConstraint:
                    return AttributeInfoArray[AttributeIdConstraint];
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
                    // The cast keeps a null Status as null; a set Status becomes its underlying
                    // integer.
                    visitor.visitAttribute((int?)Status, AttributeInfoArray[AttributeIdStatus]);
                    break;
                case AttributeIdDescription:
                    visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdProperty:
                    visitor.visitAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
                    break;
                case AttributeIdElement:
                    visitor.visitAttribute(Element, AttributeInfoArray[AttributeIdElement]);
                    break;
                case AttributeIdConstraint:
                    visitor.visitAttribute(Constraint, AttributeInfoArray[AttributeIdConstraint]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
            return Codes.Rc.SUCCESS;
        }

        /// <summary>
        /// Visits all six attributes in array order whatever their values, so empty strings, empty
        /// lists and a null Constraint are still handed to the visitor.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute((int?)Status, AttributeInfoArray[AttributeIdStatus]);
            visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            visitor.visitAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
            visitor.visitAttribute(Element, AttributeInfoArray[AttributeIdElement]);
            visitor.visitAttribute(Constraint, AttributeInfoArray[AttributeIdConstraint]);

            return Codes.Rc.SUCCESS;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId) {
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    {
                        // The manipulator is seeded with 0, not with the current Status, and its
                        // result replaces Status: a null result clears it, and a result of 2, for
                        // example, becomes (Status)2 with no check that 2 is a defined member.
                        var s = new int?(0);
                        s = manipulator.manipulateAttribute(s, AttributeInfoArray[AttributeIdStatus]);
                        Status = (s == null) ? new Status?() : (Status)s;
                        break;
                    }
                case AttributeIdDescription:
                    Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdProperty:
                    // The return value is not stored, so Property keeps the list reference that
                    // Init or a caller set; the same holds for Element below.
                    manipulator.manipulateAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
                    break;
                case AttributeIdElement:
                    manipulator.manipulateAttribute(Element, AttributeInfoArray[AttributeIdElement]);
                    break;
                case AttributeIdConstraint:
                    // A fresh ConstraintsList replaces any existing one before it is passed, so
                    // after this step Constraint is non-null even though Init leaves it null.
                    Constraint = new ConstraintsList();
                    manipulator.manipulateAttribute(Constraint, AttributeInfoArray[AttributeIdConstraint]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
            return Codes.Rc.SUCCESS;
        }

        /// <summary>
        /// Runs the same steps as ManipulateAttribute for ids 0 to 5 in order, so it also seeds
        /// Status with 0 and always replaces Constraint with a new list.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
            var s = new int?(0);
            s = manipulator.manipulateAttribute(s, AttributeInfoArray[AttributeIdStatus]);
            Status = (s == null) ? new Status?() : (Status)s;
            Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            manipulator.manipulateAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
            manipulator.manipulateAttribute(Element, AttributeInfoArray[AttributeIdElement]);
            Constraint = new ConstraintsList();
            manipulator.manipulateAttribute(Constraint, AttributeInfoArray[AttributeIdConstraint]);
            return Codes.Rc.SUCCESS;
        }

        /// <summary>
        /// Each list is joined through its items' own ToString, and null parts print as empty text.
        /// For example, Name x with no status, empty description, two properties printing p1 and p2
        /// and nothing else gives ChoiceType = {name: x, status: , description: , property: [p1,
        /// p2], element: [], constraint: }.
        /// </summary>
        public override string ToString()
        {
            var property = Property != null ? string.Join(", ", Property) : string.Empty;
            var element = Element != null ? string.Join(", ", Element) : string.Empty;

            var sb = new StringBuilder();
            sb.Append("ChoiceType = {");
            sb.Append("name: " + Name + ", ");
            sb.Append(string.Format("status: {0}, ", Status));
            sb.Append("description: " + Description + ", ");
            sb.Append("property: [" + property + "], ");
            sb.Append("element: [" + element + "], ");
            sb.Append(string.Format("constraint: {0}", Constraint));
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// The lists start empty rather than null, while Constraint starts null and only gets an
        /// object during manipulation.
        /// </summary>
        private void Init()
        {
            Name = string.Empty;
            Status = null;
            Description = string.Empty;
            Property = new List<Property>();
            Element = new List<Element>();
            Constraint = null;
        }
    }
}
