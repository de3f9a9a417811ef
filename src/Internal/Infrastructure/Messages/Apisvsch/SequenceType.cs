/*
 * Holds one sequence-type record: a name, an optional status, a description, lists of Property and
 * Element, and an optional constraints list. It exposes these fields to a generic codec through
 * IEncodableSequence, where each field is addressed by an integer attribute ID that is also its
 * index in AttributeInfoArray. An AttributeVisitor reads the fields, while an AttributeManipulator
 * supplies new values that are written back. Init sets the defaults, and both the constructor and
 * Reset use it, so a reused instance starts from the same state as a new one.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using static Talrotrolp.Bravelor.Schema;
using System;
using System.Collections.Generic;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    internal class SequenceType : IEncodableSequence, IEncodable
    {
        /// <summary>
        /// Matches the six IDs, 0 through 5, and the six entries of AttributeInfoArray.
        /// </summary>
        public const int NumAttributes = 6;

        #region Accessors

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

        #endregion Accessors

        #region Private Members

        /// <summary>
        /// After this runs, the strings are empty and the lists are new and empty, never null.
        /// Status and Constraint are null, which stands for an absent value.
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

        // Attribute IDs
        private const int AttributeIdName = 0;
        private const int AttributeIdStatus = 1;
        private const int AttributeIdDescription = 2;
        private const int AttributeIdProperty = 3;
        private const int AttributeIdElement = 4;
        private const int AttributeIdConstraint = 5;

        #endregion Private Members

        #region Public Members

        /// <summary>
        /// Each entry must sit at the index equal to its attribute ID, because every switch below
        /// reads the array by a fixed index. Of all six entries, only the two list entries carry a
        /// template instance and Datatype.SEQUENCE. The array is static, so all instances share the
        /// same objects.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = {
            new AttributeInfo(AttributeIdName, 4, "name"),
            new AttributeInfo(AttributeIdStatus, 0, "status"),
            new AttributeInfo(AttributeIdDescription, 4, "description"),
            new AttributeInfo(AttributeIdProperty, 0, "property", new Property(), Datatype.SEQUENCE),
            new AttributeInfo(AttributeIdElement, 0, "element", new Element(), Datatype.SEQUENCE),
            new AttributeInfo(AttributeIdConstraint, 0, "constraint")
        };

        public SequenceType()
        {
            Init();
        }

        #endregion Public Members

        #region IEncodable Overrides

        /// <summary>
        /// Gives callers that hold only an IEncodable a way to get a new, defaulted SequenceType.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new SequenceType();
        }

        /// <summary>
        /// Init replaces the lists with new ones rather than clearing them, so lists obtained
        /// before the reset keep their items.
        /// </summary>
        void IEncodable.Reset()
        {
            Init();
        }

        #endregion IEncodable Overrides

        /// <summary>
        /// Maps an ID to its metadata entry. Any other ID, such as 6 or -1, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    return AttributeInfoArray[0];

                case AttributeIdStatus:
                    return AttributeInfoArray[1];

                case AttributeIdDescription:
                    return AttributeInfoArray[2];

                case AttributeIdProperty:
                    return AttributeInfoArray[3];

                case AttributeIdElement:
                    return AttributeInfoArray[4];

                case AttributeIdConstraint:
                    return AttributeInfoArray[5];

                default:
                    throw new ArgumentOutOfRangeException(
                        string.Format("Unknown attributeId:{0}", attributeId)
                    );
            }
        }

        /// <summary>
        /// Passes a single field to the visitor and always returns 0. An unknown ID throws before
        /// anything is visited.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[0]);
                    break;
                case AttributeIdStatus:
                    // The enum is passed as its int value, or as null when no status is set.
                    visitor.visitAttribute((int?)(Status == null ? (Status?)null : Status.Value), AttributeInfoArray[1]);
                    break;
                case AttributeIdDescription:
                    visitor.visitAttribute(Description, AttributeInfoArray[2]);
                    break;
                case AttributeIdProperty:
                    visitor.visitAttribute<Property>(Property, AttributeInfoArray[3]);
                    break;
                case AttributeIdElement:
                    visitor.visitAttribute<Element>(Element, AttributeInfoArray[4]);
                    break;
                case AttributeIdConstraint:
                    visitor.visitAttribute(Constraint, AttributeInfoArray[5]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        string.Format("Unknown attributeId:{0}", attributeId)
                    );
            }
            return 0;
        }

        /// <summary>
        /// Visits all six fields in ID order, which is the same as calling AccessAttribute for IDs
        /// 0 through 5 in turn.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Name, AttributeInfoArray[0]);
            visitor.visitAttribute((int?)(Status == null ? (Status?)null : Status.Value), AttributeInfoArray[1]);
            visitor.visitAttribute(Description, AttributeInfoArray[2]);
            visitor.visitAttribute<Property>(Property, AttributeInfoArray[3]);
            visitor.visitAttribute<Element>(Element, AttributeInfoArray[4]);
            visitor.visitAttribute(Constraint, AttributeInfoArray[5]);
            return 0;
        }

        /// <summary>
        /// The string and status fields take whatever the manipulator returns. The Property and
        /// Element lists are passed as they are and never reassigned, so any change to them happens
        /// inside the existing list objects.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[0]);
                    break;
                case AttributeIdStatus:
                    // The current status is handed to the manipulator as int?, null when absent,
                    // and its return, cast back to the enum, becomes the new Status.
                    Status = (Status?)manipulator.manipulateAttribute((int?)(Status == null ? (Status?)null : Status.Value), AttributeInfoArray[1]);
                    break;
                case AttributeIdDescription:
                    Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[2]);
                    break;
                case AttributeIdProperty:
                    manipulator.manipulateAttribute(Property, AttributeInfoArray[3]);
                    break;
                case AttributeIdElement:
                    manipulator.manipulateAttribute(Element, AttributeInfoArray[4]);
                    break;
                case AttributeIdConstraint:
                    // Any previous constraints list is discarded first, so after this case
                    // Constraint is a new list and never null.
                    Constraint = new ConstraintsList();
                    manipulator.manipulateAttribute(Constraint, AttributeInfoArray[5]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        string.Format("Unknown attributeId:{0}", attributeId)
                    );
            }
            return 0;
        }

        /// <summary>
        /// Applies the same per-field steps as ManipulateAttribute for all six fields in ID order.
        /// This also replaces Constraint with a fresh ConstraintsList every time.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[0]);
            Status = (Status?)manipulator.manipulateAttribute((int?)(Status == null ? (Status?)null : Status.Value), AttributeInfoArray[1]);
            Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[2]);
            manipulator.manipulateAttribute(Property, AttributeInfoArray[3]);
            manipulator.manipulateAttribute(Element, AttributeInfoArray[4]);
            Constraint = new ConstraintsList();
            manipulator.manipulateAttribute(Constraint, AttributeInfoArray[5]);
            return 0;
        }

        /// <summary>
        /// Builds a one-line text form of the record. For a new instance whose Name is "a", the
        /// result is "SequenceType = {name: a, status: , description: , property: [], element: [],
        /// constraint: }", because a null Status or Constraint formats as an empty string.
        /// </summary>
        public override string ToString()
        {
            // Each item is rendered through its own ToString. A null list gives "[]", the same
            // output as an empty list.
            string strProperty = (Property != null)
                ? string.Join(", ", Property)
                : string.Empty;
            string strElement = (Element != null)
                ? string.Join(", ", Element)
                : string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append("SequenceType = {");
            sb.Append("name: " + Name + ", ");
            sb.Append(string.Format("status: {0}, ", Status));
            sb.Append("description: " + Description + ", ");
            sb.Append("property: [" + strProperty + "], ");
            sb.Append("element: [" + strElement + "], ");
            sb.Append(string.Format("constraint: {0}", Constraint));
            sb.Append("}");
            return sb.ToString();
        }
    }
}
