/*
 * Holds a service definition (a name, a version, a list of Service entries, a Schema and a
 * nullable flag) and exposes it to the codec through the IEncodableSequence hooks. The five id
 * constants double as positions in AttributeInfoArray, so each switch picks the property and
 * fetches its metadata with the same number. Name, Version and DeprecatedDontUse are replaced by
 * whatever the manipulator returns. The Service list and the Schema object are handed over and
 * kept, so their contents depend on the manipulator acting on those instances. Init supplies an
 * empty list and a new Schema, so both start non-null.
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
    internal class ServiceDefinition : IEncodableSequence
    {
        /// <summary>
        /// Equals the length of AttributeInfoArray and the count of id constants, 0 through 4.
        /// </summary>
        public const int NumAttributes = 5;

        /// <summary>
        /// The position in this array must equal the first argument of each entry, because the
        /// switches index it directly with the AttributeId constants; only the service entry also
        /// carries a Service instance and the SEQUENCE datatype.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = new AttributeInfo[]
        {
            new AttributeInfo(0, 4, "name"),
            new AttributeInfo(1, 4, "version"),
            new AttributeInfo(2, 0, "service", new Service(), Talrotrolp.Bravelor.Schema.Datatype.SEQUENCE),
            new AttributeInfo(3, 0, "schema"),
            new AttributeInfo(4, 1, "deprecated_dont_use"),
        }
        ;

        /// <summary>
        /// Used both as attribute ids and as array indexes; for example, AttributeIdSchema = 3
        /// selects the fourth entry, schema.
        /// </summary>
        private const int AttributeIdName = 0;
        private const int AttributeIdVersion = 1;
        private const int AttributeIdService = 2;
        private const int AttributeIdSchema = 3;
        private const int AttributeIdDeprecatedDontUse = 4;

        public ServiceDefinition()
        {
            Init();
        }

        /// <summary>
        /// name and version carry CodecXmlAttribute tags, while the other three properties carry
        /// CodecXmlElement tags.
        /// </summary>
        [CodecXmlAttribute("name")]
        public String Name { get; set; }
        [CodecXmlAttribute("version")]
        public String Version { get; set; }
        [CodecXmlElement("service")]
        public List<Service> Service { get; set; }
        [CodecXmlElement("schema")]
        public Schema Schema { get; set; }
        [CodecXmlElement("deprecated_dont_use")]
        public Boolean? DeprecatedDontUse { get; set; }


        object
        IEncodable.CreateNewInstance()
        {
            // Fresh instance in the Init state, with its own empty list and its own Schema.
            return new ServiceDefinition();
        }
        void
        IEncodable.Reset()
        {
            // Init assigns a new list and a new Schema rather than clearing the old ones, so code
            // still holding the previous objects keeps their contents.
            Init();
        }

        AttributeInfo
        IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Any id outside 0 to 4 reaches the default branch and throws
            // ArgumentOutOfRangeException; for example, id 7 gives Unknown attributeId:7.
            switch (attributeId)
            {
                case AttributeIdName: return AttributeInfoArray[AttributeIdName];
                case AttributeIdVersion: return AttributeInfoArray[AttributeIdVersion];
                case AttributeIdService: return AttributeInfoArray[AttributeIdService];
                case AttributeIdSchema: return AttributeInfoArray[AttributeIdSchema];
                case AttributeIdDeprecatedDontUse: return AttributeInfoArray[AttributeIdDeprecatedDontUse];
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}",
                                                          attributeId));
            }
        }

        int
        IEncodableSequence.AccessAttribute(AttributeVisitor visitor,
                                           int attributeId)
        {
            // Passes the current value as it stands; Service or Schema are null here only if a
            // caller set them so, and DeprecatedDontUse is null unless set; a known id always
            // returns 0.
            switch (attributeId)
            {
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdVersion:
                    visitor.visitAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
                    break;
                case AttributeIdService:
                    visitor.visitAttribute(Service, AttributeInfoArray[AttributeIdService]);
                    break;
                case AttributeIdSchema:
                    visitor.visitAttribute(Schema, AttributeInfoArray[AttributeIdSchema]);
                    break;
                case AttributeIdDeprecatedDontUse:
                    visitor.visitAttribute(DeprecatedDontUse, AttributeInfoArray[AttributeIdDeprecatedDontUse]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}",
                                                          attributeId));
            }

            return 0;
        }

        int
        IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            // Visits all five attributes in array order, without an id check.
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
            visitor.visitAttribute(Service, AttributeInfoArray[AttributeIdService]);
            visitor.visitAttribute(Schema, AttributeInfoArray[AttributeIdSchema]);
            visitor.visitAttribute(DeprecatedDontUse, AttributeInfoArray[AttributeIdDeprecatedDontUse]);
            return 0;
        }

        int
        IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator,
                                               int attributeId)
        {
            // Only the Name, Version and DeprecatedDontUse cases assign the result back; the
            // Service and Schema cases discard the return value.
            switch (attributeId)
            {
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdVersion:
                    Version = manipulator.manipulateAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
                    break;
                case AttributeIdService:
                    // The property keeps the same list object, and any entries come from the
                    // manipulator acting on it; if Service was set to null, null is what it
                    // receives.
                    manipulator.manipulateAttribute(Service, AttributeInfoArray[AttributeIdService]);
                    break;
                case AttributeIdSchema:
                    manipulator.manipulateAttribute(Schema, AttributeInfoArray[AttributeIdSchema]);
                    break;
                case AttributeIdDeprecatedDontUse:
                    DeprecatedDontUse = manipulator.manipulateAttribute(DeprecatedDontUse, AttributeInfoArray[AttributeIdDeprecatedDontUse]);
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
            // Applies the same order and assignment rules as ManipulateAttribute to every
            // attribute at once.
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
            Version = manipulator.manipulateAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
            manipulator.manipulateAttribute(Service, AttributeInfoArray[AttributeIdService]);
            manipulator.manipulateAttribute(Schema, AttributeInfoArray[AttributeIdSchema]);
            DeprecatedDontUse = manipulator.manipulateAttribute(DeprecatedDontUse, AttributeInfoArray[AttributeIdDeprecatedDontUse]);
            return 0;
        }

        public override string ToString()
        {
            // Guards against Service having been set to null; String.Join calls each entry's
            // ToString, so two entries print as service: [a, b].
            string serviceStr = Service != null
                                    ? String.Join(", ", Service)
                                    : String.Empty;

            var sb = new StringBuilder();
            sb.Append("ServiceDefinition = {");
            sb.Append("name: " + Name + ", ");
            sb.Append("version: " + Version + ", ");
            sb.Append("service: [" + serviceStr + "], ");
            // String.Format renders a null value as an empty string, so a fresh instance ends with
            // deprecated_dont_use: }.
            sb.Append(String.Format("schema: {0}, ", Schema));
            sb.Append(String.Format("deprecated_dont_use: {0}", DeprecatedDontUse));
            sb.Append("}");

            return sb.ToString();
        }

        private void Init()
        {
            // DeprecatedDontUse starts as null rather than false, while Service and Schema get
            // fresh objects on every call.
            Name = string.Empty;
            Version = string.Empty;
            Service = new List<Service>();
            Schema = new Schema();
            DeprecatedDontUse = null;
        }
    }
}
