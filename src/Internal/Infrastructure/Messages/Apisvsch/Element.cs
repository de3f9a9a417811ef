/*
 * Models one schema element entry as an encodable sequence with fifteen attributes. Ids 0 to 14
 * serve both as switch keys and as indexes into AttributeInfoArray, so the constants, the table
 * order and NumAttributes must stay in step. The single-id access and manipulate methods dispatch
 * one id through a switch, while the plural forms walk every id from 0 to 14 in order. Scalar
 * properties are reassigned from the manipulator's result, but the four list properties are passed
 * without reassignment. Init sets the starting values for both the constructor and Reset.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
    using static Talrotrolp.Bravelor.Schema;

    internal class Element : IEncodableSequence
    {
        /// <summary>
        /// Equals the number of table entries and of the ids 0 to 14 below. Adding an attribute
        /// means updating this count and adding a constant, a table entry and a case in every
        /// switch.
        /// </summary>
        public const int NumAttributes = 15;
        private const int AttributeIdName = 0;
        private const int AttributeIdId = 1;
        private const int AttributeIdType = 2;
        private const int AttributeIdMinOccurs = 3;
        private const int AttributeIdMaxOccurs = 4;
        private const int AttributeIdStatus = 5;
        private const int AttributeIdDescription = 6;
        private const int AttributeIdAlternateId = 7;
        private const int AttributeIdAlternateName = 8;
        private const int AttributeIdProperty = 9;
        private const int AttributeIdDeprecatedDontUse = 10;
        private const int AttributeIdNillable = 11;
        private const int AttributeIdFieldset = 12;
        private const int AttributeIdCacheable = 13;
        private const int AttributeIdCachedOnlyOnInitialPaint = 14;

        /// <summary>
        /// Entry order must match the id constants because every lookup indexes this array by id;
        /// for example, AttributeIdFieldset is 12 and reads the thirteenth entry, "fieldset". Only
        /// the four list-valued attributes use the five-argument form, which pairs the name with an
        /// item value and a Datatype: 0L with INT64, string.Empty with STRING, and new Property()
        /// or new ElementFieldset() with SEQUENCE.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = new[]
                                                      {
                new AttributeInfo(
                    AttributeIdName,
                    ElementFlags.IsNillable,
                    "name"),
                new AttributeInfo(
                    AttributeIdId,
                    ElementFlags.IsOptional,
                    "id"),
                new AttributeInfo(
                    AttributeIdType,
                    ElementFlags.IsNillable,
                    "type"),
                new AttributeInfo(
                    AttributeIdMinOccurs,
                    ElementFlags.IsNillable,
                    "minOccurs"),
                new AttributeInfo(
                    AttributeIdMaxOccurs,
                    ElementFlags.IsNillable,
                    "maxOccurs"),
                new AttributeInfo(
                    AttributeIdStatus,
                    ElementFlags.None,
                    "status"),
                new AttributeInfo(
                    AttributeIdDescription,
                    ElementFlags.IsNillable,
                    "description"),
                new AttributeInfo(
                    AttributeIdAlternateId,
                    ElementFlags.IsOptional,
                    "alternateId",
                    0L,
                    Datatype.INT64),
                new AttributeInfo(
                    AttributeIdAlternateName,
                    ElementFlags.IsNillable,
                    "alternateName",
                    string.Empty,
                    Datatype.STRING),
                new AttributeInfo(
                    AttributeIdProperty,
                    ElementFlags.None,
                    "property",
                    new Property(),
                    Datatype.SEQUENCE),
                new AttributeInfo(
                    AttributeIdDeprecatedDontUse,
                    ElementFlags.IsOptional,
                    "deprecated_dont_use"),
                new AttributeInfo(
                    AttributeIdNillable,
                    ElementFlags.IsOptional,
                    "nillable"),
                new AttributeInfo(
                    AttributeIdFieldset,
                    ElementFlags.None,
                    "fieldset",
                    new ElementFieldset(),
                    Datatype.SEQUENCE),
                new AttributeInfo(
                    AttributeIdCacheable,
                    ElementFlags.IsOptional,
                    "cacheable"),
                new AttributeInfo(
                    AttributeIdCachedOnlyOnInitialPaint,
                    ElementFlags.IsOptional,
                    "cachedOnlyOnInitialPaint")
                                                      };

        /// <summary>
        /// Runs Init so that every list property is non-null and each scalar holds its starting
        /// value before any codec call.
        /// </summary>
        public Element()
        {
            Init();
        }

        /// <summary>
        /// Name, Id, Type, MinOccurs, MaxOccurs and Status carry CodecXmlAttribute, and every later
        /// property carries CodecXmlElement.
        /// </summary>
        [CodecXmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Because Id is a long?, null stays distinct from 0. Init leaves it null, and ToString
        /// then prints "id: " with nothing after it.
        /// </summary>
        [CodecXmlAttribute("id")]
        public long? Id
        {
            get;
            set;
        }

        [CodecXmlAttribute("type")]
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// MinOccurs and MaxOccurs are strings, not numbers. Init sets them to null, whereas Name
        /// and Type start as empty strings.
        /// </summary>
        [CodecXmlAttribute("minOccurs")]
        public string MinOccurs
        {
            get;
            set;
        }

        [CodecXmlAttribute("maxOccurs")]
        public string MaxOccurs
        {
            get;
            set;
        }

        /// <summary>
        /// Status is the only non-list entry flagged ElementFlags.None in the table, and Init sets
        /// it to null.
        /// </summary>
        [CodecXmlAttribute("status")]
        public string Status
        {
            get;
            set;
        }

        [CodecXmlElement("description")]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// For AlternateId, AlternateName, Property and Fieldset, Init installs new empty lists.
        /// Access and manipulation pass the list object itself.
        /// </summary>
        [CodecXmlElement("alternateId")]
        public List<long> AlternateId
        {
            get;
            set;
        }

        [CodecXmlElement("alternateName")]
        public List<string> AlternateName
        {
            get;
            set;
        }

        [CodecXmlElement("property")]
        public List<Property> Property
        {
            get;
            set;
        }

        /// <summary>
        /// DeprecatedDontUse, Nillable, Cacheable and CachedOnlyOnInitialPaint are all bool? and
        /// all flagged IsOptional in the table.
        /// </summary>
        [CodecXmlElement("deprecated_dont_use")]
        public bool? DeprecatedDontUse
        {
            get;
            set;
        }

        [CodecXmlElement("nillable")]
        public bool? Nillable
        {
            get;
            set;
        }

        /// <summary>
        /// Holds ElementFieldset items, matching the new ElementFieldset() value in the fieldset
        /// table entry.
        /// </summary>
        [CodecXmlElement("fieldset")]
        public List<ElementFieldset> Fieldset
        {
            get;
            set;
        }

        /// <summary>
        /// Cacheable and CachedOnlyOnInitialPaint start as false, whereas DeprecatedDontUse and
        /// Nillable start as null. On a fresh instance, ToString therefore prints "cacheable:
        /// False" but "nillable: " with nothing after it.
        /// </summary>
        [CodecXmlElement("cacheable")]
        public bool? Cacheable
        {
            get;
            set;
        }

        [CodecXmlElement("cachedOnlyOnInitialPaint")]
        public bool? CachedOnlyOnInitialPaint
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a new Element already initialised by its constructor; nothing is copied from
        /// this instance.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new Element();
        }

        /// <summary>
        /// Restores the state the constructor gives. Lists are replaced, not cleared, so code
        /// holding the old lists still sees their items.
        /// </summary>
        void IEncodable.Reset()
        {
            Init();
        }

        /// <summary>
        /// Each case returns the entry whose index equals its id. Ids outside 0 to 14, such as -1
        /// or 15, reach default and throw ArgumentOutOfRangeException.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
            case AttributeIdName:
                return AttributeInfoArray[AttributeIdName];
            case AttributeIdId:
                return AttributeInfoArray[AttributeIdId];
            case AttributeIdType:
                return AttributeInfoArray[AttributeIdType];
            case AttributeIdMinOccurs:
                return AttributeInfoArray[AttributeIdMinOccurs];
            case AttributeIdMaxOccurs:
                return AttributeInfoArray[AttributeIdMaxOccurs];
            case AttributeIdStatus:
                return AttributeInfoArray[AttributeIdStatus];
            case AttributeIdDescription:
                return AttributeInfoArray[AttributeIdDescription];
            case AttributeIdAlternateId:
                return AttributeInfoArray[AttributeIdAlternateId];
            case AttributeIdAlternateName:
                return AttributeInfoArray[AttributeIdAlternateName];
            case AttributeIdProperty:
                return AttributeInfoArray[AttributeIdProperty];
            case AttributeIdDeprecatedDontUse:
                return AttributeInfoArray[AttributeIdDeprecatedDontUse];
            case AttributeIdNillable:
                return AttributeInfoArray[AttributeIdNillable];
            case AttributeIdFieldset:
                return AttributeInfoArray[AttributeIdFieldset];
            case AttributeIdCacheable:
                return AttributeInfoArray[AttributeIdCacheable];
            case AttributeIdCachedOnlyOnInitialPaint:
                return AttributeInfoArray[AttributeIdCachedOnlyOnInitialPaint];
            default:
                throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
        }

        /// <summary>
        /// Passes the current value of one property, together with its table entry, to the visitor
        /// and returns Error.NONE. An unknown id throws before anything is visited.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
            case AttributeIdName:
                visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                break;
            case AttributeIdId:
                visitor.visitAttribute(
                    Id,
                    AttributeInfoArray[AttributeIdId]);
                break;
            case AttributeIdType:
                visitor.visitAttribute(Type, AttributeInfoArray[AttributeIdType]);
                break;
            case AttributeIdMinOccurs:
                visitor.visitAttribute(
                    MinOccurs,
                    AttributeInfoArray[AttributeIdMinOccurs]);
                break;
            case AttributeIdMaxOccurs:
                visitor.visitAttribute(
                    MaxOccurs,
                    AttributeInfoArray[AttributeIdMaxOccurs]);
                break;
            case AttributeIdStatus:
                visitor.visitAttribute(Status, AttributeInfoArray[AttributeIdStatus]);
                break;
            case AttributeIdDescription:
                visitor.visitAttribute(
                    Description,
                    AttributeInfoArray[AttributeIdDescription]);
                break;
            // A list property is handed over as the list object, so the visitor sees its current
            // contents rather than a snapshot taken here.
            case AttributeIdAlternateId:
                visitor.visitAttribute(
                    AlternateId,
                    AttributeInfoArray[AttributeIdAlternateId]);
                break;
            case AttributeIdAlternateName:
                visitor.visitAttribute(
                    AlternateName,
                    AttributeInfoArray[AttributeIdAlternateName]);
                break;
            case AttributeIdProperty:
                visitor.visitAttribute(
                    Property,
                    AttributeInfoArray[AttributeIdProperty]);
                break;
            case AttributeIdDeprecatedDontUse:
                visitor.visitAttribute(
                    DeprecatedDontUse,
                    AttributeInfoArray[AttributeIdDeprecatedDontUse]);
                break;
            case AttributeIdNillable:
                visitor.visitAttribute(
                    Nillable,
                    AttributeInfoArray[AttributeIdNillable]);
                break;
            case AttributeIdFieldset:
                visitor.visitAttribute(
                    Fieldset,
                    AttributeInfoArray[AttributeIdFieldset]);
                break;
            case AttributeIdCacheable:
                visitor.visitAttribute(
                    Cacheable,
                    AttributeInfoArray[AttributeIdCacheable]);
                break;
            case AttributeIdCachedOnlyOnInitialPaint:
                visitor.visitAttribute(
                    CachedOnlyOnInitialPaint,
                    AttributeInfoArray[AttributeIdCachedOnlyOnInitialPaint]);
                break;
            default:
                // Reached for any id outside 0 to 14; nothing is visited on this path.
                throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }

            return Error.NONE;
        }

        /// <summary>
        /// Visits all fifteen properties once each, in ascending id order from Name to
        /// CachedOnlyOnInitialPaint. Reordering these calls changes the order in which the visitor
        /// receives them.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute(
                Id,
                AttributeInfoArray[AttributeIdId]);
            visitor.visitAttribute(Type, AttributeInfoArray[AttributeIdType]);
            visitor.visitAttribute(
                MinOccurs,
                AttributeInfoArray[AttributeIdMinOccurs]);
            visitor.visitAttribute(
                MaxOccurs,
                AttributeInfoArray[AttributeIdMaxOccurs]);
            visitor.visitAttribute(Status, AttributeInfoArray[AttributeIdStatus]);
            visitor.visitAttribute(
                Description,
                AttributeInfoArray[AttributeIdDescription]);
            visitor.visitAttribute(
                AlternateId,
                AttributeInfoArray[AttributeIdAlternateId]);
            visitor.visitAttribute(
                AlternateName,
                AttributeInfoArray[AttributeIdAlternateName]);
            visitor.visitAttribute(
                Property,
                AttributeInfoArray[AttributeIdProperty]);
            visitor.visitAttribute(
                DeprecatedDontUse,
                AttributeInfoArray[AttributeIdDeprecatedDontUse]);
            visitor.visitAttribute(
                Nillable,
                AttributeInfoArray[AttributeIdNillable]);
            visitor.visitAttribute(
                Fieldset,
                AttributeInfoArray[AttributeIdFieldset]);
            visitor.visitAttribute(
                Cacheable,
                AttributeInfoArray[AttributeIdCacheable]);
            visitor.visitAttribute(
                CachedOnlyOnInitialPaint,
                AttributeInfoArray[AttributeIdCachedOnlyOnInitialPaint]);
            // Error.NONE is returned after the fifteenth visit; this method has no other status
            // path.
            return Error.NONE;
        }

        /// <summary>
        /// For scalar and nullable properties, the manipulator's return value replaces the property
        /// as is, null included. For example, if null comes back for Id, Id becomes null.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
            case AttributeIdName:
                Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                break;
            case AttributeIdId:
                Id =
                    manipulator.manipulateAttribute(
                        Id,
                        AttributeInfoArray[AttributeIdId]);
                break;
            case AttributeIdType:
                Type = manipulator.manipulateAttribute(Type, AttributeInfoArray[AttributeIdType]);
                break;
            case AttributeIdMinOccurs:
                MinOccurs =
                    manipulator.manipulateAttribute(
                        MinOccurs,
                        AttributeInfoArray[AttributeIdMinOccurs]);
                break;
            case AttributeIdMaxOccurs:
                MaxOccurs =
                    manipulator.manipulateAttribute(
                        MaxOccurs,
                        AttributeInfoArray[AttributeIdMaxOccurs]);
                break;
            case AttributeIdStatus:
                Status = manipulator.manipulateAttribute(Status, AttributeInfoArray[AttributeIdStatus]);
                break;
            case AttributeIdDescription:
                Description =
                    manipulator.manipulateAttribute(
                        Description,
                        AttributeInfoArray[AttributeIdDescription]);
                break;
            // Unlike the scalar cases, this return value is not assigned. AlternateId keeps the
            // same list object, and only changes made to that object remain. The Property and
            // Fieldset cases below follow the same pattern.
            case AttributeIdAlternateId:
                manipulator.manipulateAttribute(
                    AlternateId,
                    AttributeInfoArray[AttributeIdAlternateId]);
                break;
            case AttributeIdAlternateName:
                manipulator.manipulateAttribute(
                    AlternateName,
                    AttributeInfoArray[AttributeIdAlternateName]);
                break;
            case AttributeIdProperty:
                manipulator.manipulateAttribute(
                    Property,
                    AttributeInfoArray[AttributeIdProperty]);
                break;
            case AttributeIdDeprecatedDontUse:
                DeprecatedDontUse =
                    manipulator.manipulateAttribute(
                        DeprecatedDontUse,
                        AttributeInfoArray[AttributeIdDeprecatedDontUse]);
                break;
            case AttributeIdNillable:
                Nillable =
                    manipulator.manipulateAttribute(
                        Nillable,
                        AttributeInfoArray[AttributeIdNillable]);
                break;
            case AttributeIdFieldset:
                manipulator.manipulateAttribute(
                    Fieldset,
                    AttributeInfoArray[AttributeIdFieldset]);
                break;
            case AttributeIdCacheable:
                Cacheable =
                    manipulator.manipulateAttribute(
                        Cacheable,
                        AttributeInfoArray[AttributeIdCacheable]);
                break;
            case AttributeIdCachedOnlyOnInitialPaint:
                CachedOnlyOnInitialPaint =
                    manipulator.manipulateAttribute(
                        CachedOnlyOnInitialPaint,
                        AttributeInfoArray[AttributeIdCachedOnlyOnInitialPaint]);
                break;
            default:
                // An unknown id throws before any property is touched, so the instance is left
                // exactly as it was.
                throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }

            return Error.NONE;
        }

        /// <summary>
        /// Applies the manipulator to all fifteen properties in the same id order as
        /// AccessAttributes. It splits them the same way ManipulateAttribute does: scalars are
        /// reassigned, and the four lists are passed in place.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            Name = manipulator.manipulateAttribute(
                Name,
                AttributeInfoArray[AttributeIdName]);
            Id = manipulator.manipulateAttribute(
                    Id,
                    AttributeInfoArray[AttributeIdId]);
            Type = manipulator.manipulateAttribute(
                Type,
                AttributeInfoArray[AttributeIdType]);
            MinOccurs = manipulator.manipulateAttribute(
                    MinOccurs,
                    AttributeInfoArray[AttributeIdMinOccurs]);
            MaxOccurs = manipulator.manipulateAttribute(
                    MaxOccurs,
                    AttributeInfoArray[AttributeIdMaxOccurs]);
            Status = manipulator.manipulateAttribute(
                Status,
                AttributeInfoArray[AttributeIdStatus]);
            Description = manipulator.manipulateAttribute(
                    Description,
                    AttributeInfoArray[AttributeIdDescription]);
            // With no assignment here, AlternateId, AlternateName, Property and Fieldset keep
            // their current list objects throughout this method.
            manipulator.manipulateAttribute(
                    AlternateId,
                    AttributeInfoArray[AttributeIdAlternateId]);
            manipulator.manipulateAttribute(
                    AlternateName,
                    AttributeInfoArray[AttributeIdAlternateName]);
            manipulator.manipulateAttribute(
                    Property,
                    AttributeInfoArray[AttributeIdProperty]);
            DeprecatedDontUse = manipulator.manipulateAttribute(
                    DeprecatedDontUse,
                    AttributeInfoArray[AttributeIdDeprecatedDontUse]);
            Nillable = manipulator.manipulateAttribute(
                    Nillable,
                    AttributeInfoArray[AttributeIdNillable]);
            manipulator.manipulateAttribute(
                    Fieldset,
                    AttributeInfoArray[AttributeIdFieldset]);
            Cacheable = manipulator.manipulateAttribute(
                    Cacheable,
                    AttributeInfoArray[AttributeIdCacheable]);
            CachedOnlyOnInitialPaint = manipulator.manipulateAttribute(
                    CachedOnlyOnInitialPaint,
                    AttributeInfoArray[AttributeIdCachedOnlyOnInitialPaint]);
            return Error.NONE;
        }

        /// <summary>
        /// Builds a one-line summary in id order. Null strings and null nullables print as nothing,
        /// so a fresh instance shows "id: , ". The list properties go through
        /// List&lt;T&gt;.ToString, which yields the type name rather than the items.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Element = {");
            sb.Append("name: " + Name + ", ");
            sb.Append(string.Format("id: {0}, ", Id));
            sb.Append("type: " + Type + ", ");
            sb.Append("minOccurs: " + MinOccurs + ", ");
            sb.Append("maxOccurs: " + MaxOccurs + ", ");
            sb.Append("status: " + Status + ", ");
            sb.Append("description: " + Description + ", ");
            sb.Append(string.Format("alternateId: {0}, ", AlternateId));
            sb.Append(string.Format("alternateName: {0}, ", AlternateName));
            sb.Append(string.Format("property: {0}, ", Property));
            sb.Append(string.Format("deprecated_dont_use: {0}, ", DeprecatedDontUse));
            sb.Append(string.Format("nillable: {0}, ", Nillable));
            sb.Append(string.Format("fieldset: {0}, ", Fieldset));
            sb.Append(string.Format("cacheable: {0}, ", Cacheable));
            // This last field has no trailing separator, so the closing brace follows it directly.
            sb.Append(string.Format("cachedOnlyOnInitialPaint: {0}", CachedOnlyOnInitialPaint));
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Sets the baseline for both the constructor and Reset. Name, Type and Description start
        /// empty. Id, MinOccurs, MaxOccurs, Status, DeprecatedDontUse and Nillable start null. The
        /// four lists start empty, and Cacheable and CachedOnlyOnInitialPaint start false.
        /// </summary>
        private void Init()
        {
            Name = string.Empty;
            Id = default(long?);
            Type = string.Empty;
            MinOccurs = default(string);
            MaxOccurs = default(string);
            Status = default(string);
            Description = string.Empty;
            // Each call creates new list objects, so two instances never share a list through
            // Init.
            AlternateId = new List<long>();
            AlternateName = new List<string>();
            Property = new List<Property>();
            DeprecatedDontUse = default(bool?);
            Nillable = default(bool?);
            Fieldset = new List<ElementFieldset>();
            Cacheable = false;
            CachedOnlyOnInitialPaint = false;
        }
    }
}
