/*
 * Holds a simple type description (a name, nullable Status and DataType enums, a description, a
 * list of Property entries and a ConstraintsList) and exposes it to the codec through the
 * IEncodableSequence hooks. The six id constants also index AttributeInfoArray, so each switch
 * reads the property and its metadata with the same number. The two enums cross the codec boundary
 * as int? values and are cast back on the way in. On the manipulate path, scalar fields take the
 * manipulator's return value and the Property list is handed over as is. Constraint is replaced by
 * a new ConstraintsList before it is handed over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.
Messages.Apisvsch
{
    [SuppressMessage("Microsoft.Style", "CC0021:UseNameof", Justification = "Because this is method must be available on .NET 3.5")]
    internal class SimpleType : IEncodableSequence
    {
        /// <summary>
        /// Matches the six entries of AttributeInfoArray and ids 0 through 5.
        /// </summary>
        public const int NumAttributes = 6;

        /// <summary>
        /// The switches index this array with the AttributeId constants, so each entry must sit at
        /// the position given by its first argument; property is the only entry that carries an
        /// element instance and the SEQUENCE datatype.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = new AttributeInfo[]
        {
            new AttributeInfo(0, 4, "name"),
            new AttributeInfo(1, 0, "status"),
            new AttributeInfo(2, 0, "type"),
            new AttributeInfo(3, 4, "description"),
            new AttributeInfo(4, 0, "property", new Property(), Talrotrolp.Bravelor.Schema.Datatype.SEQUENCE),
            new AttributeInfo(5, 0, "constraint"),
        }
        ;

        /// <summary>
        /// The ids double as array indexes; AttributeIdProperty = 4 picks the fifth entry,
        /// property.
        /// </summary>
        private const int AttributeIdName = 0;
        private const int AttributeIdStatus = 1;
        private const int AttributeIdType = 2;
        private const int AttributeIdDescription = 3;
        private const int AttributeIdProperty = 4;
        private const int AttributeIdConstraint = 5;

        public SimpleType()
        {
            Init();
        }

        /// <summary>
        /// name, status and type are tagged as XML attributes, and the last three properties as
        /// elements.
        /// </summary>
        [CodecXmlAttribute("name")]
        public String Name { get; set; }
        [CodecXmlAttribute("status")]
        public Status? Status { get; set; }
        [CodecXmlAttribute("type")]
        public DataType? Type { get; set; }
        [CodecXmlElement("description")]
        public String Description { get; set; }
        [CodecXmlElement("property")]
        public List<Property> Property { get; set; }
        [CodecXmlElement("constraint")]
        public ConstraintsList Constraint { get; set; }

        object
        IEncodable.CreateNewInstance()
        {
            // New object in the Init state: Type is already Boolean, and Status and Constraint are
            // null.
            return new SimpleType();
        }
        void
        IEncodable.Reset()
        {
            // Restores the defaults, which replaces the Property list with a new one and sets any
            // Constraint back to null.
            Init();
        }

        AttributeInfo
        IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Ids outside 0 to 5 throw ArgumentOutOfRangeException; for example, id 6 gives
            // Unknown attributeId:6.
            switch (attributeId)
            {
                case AttributeIdName: return AttributeInfoArray[AttributeIdName];
                case AttributeIdStatus: return AttributeInfoArray[AttributeIdStatus];
                case AttributeIdType: return AttributeInfoArray[AttributeIdType];
                case AttributeIdDescription: return AttributeInfoArray[AttributeIdDescription];
                case AttributeIdProperty: return AttributeInfoArray[AttributeIdProperty];
                case AttributeIdConstraint: return AttributeInfoArray[AttributeIdConstraint];
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}",
                                                          attributeId));
            }
        }

        int
        IEncodableSequence.AccessAttribute(AttributeVisitor visitor,
                                           int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    // Enums are visited as int?: a null Status stays null, and a set value goes as
                    // its underlying number.
                    visitor.visitAttribute((int?)Status, AttributeInfoArray[AttributeIdStatus]);
                    break;
                case AttributeIdType:
                    visitor.visitAttribute((int?)Type, AttributeInfoArray[AttributeIdType]);
                    break;
                case AttributeIdDescription:
                    visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdProperty:
                    // The list goes to the visitor as it stands, empty after Init.
                    visitor.visitAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
                    break;
                case AttributeIdConstraint:
                    // Constraint is null after Init, so until a manipulate pass has run, the
                    // visitor receives null here.
                    visitor.visitAttribute(Constraint, AttributeInfoArray[AttributeIdConstraint]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}",
                                                          attributeId));
            }

            return 0;
        }

        /// <summary>
        /// Visits all six attributes in array order with the same int? conversion, and without an
        /// id check.
        /// </summary>
        int
        IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute((int?)Status, AttributeInfoArray[AttributeIdStatus]);
            visitor.visitAttribute((int?)Type, AttributeInfoArray[AttributeIdType]);
            visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            visitor.visitAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
            visitor.visitAttribute(Constraint, AttributeInfoArray[AttributeIdConstraint]);

            return 0;
        }

        /// <summary>
        /// Ids outside 0 to 5 throw here too; a known id always returns 0.
        /// </summary>
        int
        IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator,
                                               int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    // As with the string fields, the current value is passed in as int?, and the
                    // manipulator's result is cast back to the enum. For example,
                    // if it returns 3, Status becomes (Status)3, even if no member has that value.
                    this.Status = (Status?)manipulator.manipulateAttribute((int?)Status, AttributeInfoArray[AttributeIdStatus]);
                    break;
                case AttributeIdType:
                    // Same pattern as Status: seeded with the current value, which starts as the
                    // Init default of DataType.Boolean.
                    this.Type = (DataType?)manipulator.manipulateAttribute((int?)Type, AttributeInfoArray[AttributeIdType]);
                    break;
                case AttributeIdDescription:
                    Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdProperty:
                    // The list is not reassigned and the return value is discarded, so entries
                    // arrive only through the manipulator acting on this list.
                    manipulator.manipulateAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
                    break;
                case AttributeIdConstraint:
                    // A new ConstraintsList replaces any earlier one before the manipulator sees
                    // it, so constraints from a previous pass are not kept; the return value is
                    // discarded.
                    Constraint = new ConstraintsList();
                    manipulator.manipulateAttribute(Constraint, AttributeInfoArray[AttributeIdConstraint]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}",
                                                          attributeId));
            }

            return 0;
        }

        int
        IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Applies the same per-field rules as ManipulateAttribute, in array order.
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
            // Status and Type are seeded with their current values here as well.
            this.Status = (Status?)manipulator.manipulateAttribute((int?)Status, AttributeInfoArray[AttributeIdStatus]);
            this.Type = (DataType?)manipulator.manipulateAttribute((int?)Type, AttributeInfoArray[AttributeIdType]);
            Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            manipulator.manipulateAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
            // As on the single-attribute path, Constraint is always a fresh ConstraintsList after
            // this call.
            Constraint = new ConstraintsList();
            manipulator.manipulateAttribute(Constraint, AttributeInfoArray[AttributeIdConstraint]);
            return 0;
        }

        public override string ToString()
        {
            // Guards against Property having been set to null; String.Join uses each entry's
            // ToString.
            string propertyStr = Property != null
                                    ? String.Join(", ", Property)
                                    : String.Empty;

            var sb = new StringBuilder();
            sb.Append("SimpleType = {");
            sb.Append("name: " + Name + ", ");
            // Enums print by member name through String.Format, or as a number when no member
            // matches, and null prints as nothing; a fresh instance shows status: , type: Boolean.
            sb.Append(String.Format("status: {0}, ", Status));
            sb.Append(String.Format("type: {0}, ", Type));
            sb.Append("description: " + Description + ", ");
            sb.Append("property: [" + propertyStr + "], ");
            // A null Constraint, as after Init, prints as constraint: followed by nothing.
            sb.Append(String.Format("constraint: {0}", Constraint));
            sb.Append("}");

            return sb.ToString();
        }

        private void Init()
        {
            Name = string.Empty;
            Status = null;
            // Type is the only enum given a non-null default; Status and Constraint start null,
            // while Property starts as an empty list.
            Type = DataType.Boolean;
            Description = string.Empty;
            Property = new List<Property>();
            Constraint = null;
        }
    }
}
