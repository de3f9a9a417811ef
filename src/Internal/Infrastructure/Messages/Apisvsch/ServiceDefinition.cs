using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    /// <summary>
    /// Root of a service definition document: a name, a version, the services it defines and the
    /// schema of their types. The ids follow the ServiceDefinition type of ServiceDefinitionSchema,
    /// which the parser reads the encoded form with.
    /// </summary>
    internal class ServiceDefinition : IEncodableSequence
    {
        public ServiceDefinition()
        {
            this.Init();
        }

        /// <summary>
        /// Must match the array length and the AttributeId constants 0 to 4.
        /// </summary>
        public const int NumAttributes = 5;

        public static readonly AttributeInfo[] AttributeInfoArray =
        {
            new AttributeInfo(0, 4, "name"),
            new AttributeInfo(1, 4, "version"),
            new AttributeInfo(2, 0, "service", new Service(), Talrotrolp.Bravelor.Schema.Datatype.SEQUENCE),
            new AttributeInfo(3, 0, "schema"),
            new AttributeInfo(4, 1, "deprecated_dont_use")
        };

        private const int AttributeIdName = 0;
        private const int AttributeIdVersion = 1;
        private const int AttributeIdService = 2;
        private const int AttributeIdSchema = 3;
        private const int AttributeIdDeprecatedDontUse = 4;

        [CodecXmlAttribute("name")]
        public String Name { get; set; }

        [CodecXmlAttribute("version")]
        public String Version { get; set; }

        [CodecXmlElement("service")]
        public List<Service> Service { get; set; }

        [CodecXmlElement("schema")]
        public Schema Schema { get; set; }

        [CodecXmlElement("deprecated_dont_use")]
        public bool? DeprecatedDontUse { get; set; }

        object IEncodable.CreateNewInstance()
        {
            return new ServiceDefinition();
        }

        void IEncodable.Reset()
        {
            this.Init();
        }

        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            if (attributeId < 0 || attributeId >= NumAttributes)
            {
                throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }
            return AttributeInfoArray[attributeId];
        }

        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdVersion:
                    visitor.visitAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
                    break;
                case AttributeIdService:
                    visitor.visitAttribute<Service>(this.Service, AttributeInfoArray[AttributeIdService]);
                    break;
                case AttributeIdSchema:
                    visitor.visitAttribute((IEncodable)this.Schema, AttributeInfoArray[AttributeIdSchema]);
                    break;
                case AttributeIdDeprecatedDontUse:
                    visitor.visitAttribute(DeprecatedDontUse, AttributeInfoArray[AttributeIdDeprecatedDontUse]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }

            return 0;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
            visitor.visitAttribute<Service>(this.Service, AttributeInfoArray[AttributeIdService]);
            visitor.visitAttribute((IEncodable)this.Schema, AttributeInfoArray[AttributeIdSchema]);
            visitor.visitAttribute(DeprecatedDontUse, AttributeInfoArray[AttributeIdDeprecatedDontUse]);
            return 0;
        }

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
                case AttributeIdService:
                    manipulator.manipulateAttribute<Service>(this.Service, AttributeInfoArray[AttributeIdService]);
                    break;
                case AttributeIdSchema:
                    manipulator.manipulateAttribute((IEncodable)this.Schema, AttributeInfoArray[AttributeIdSchema]);
                    break;
                case AttributeIdDeprecatedDontUse:
                    DeprecatedDontUse = manipulator.manipulateAttribute(DeprecatedDontUse, AttributeInfoArray[AttributeIdDeprecatedDontUse]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(String.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
            Version = manipulator.manipulateAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
            manipulator.manipulateAttribute<Service>(this.Service, AttributeInfoArray[AttributeIdService]);
            manipulator.manipulateAttribute((IEncodable)this.Schema, AttributeInfoArray[AttributeIdSchema]);
            DeprecatedDontUse = manipulator.manipulateAttribute(DeprecatedDontUse, AttributeInfoArray[AttributeIdDeprecatedDontUse]);
            return 0;
        }

        public override String ToString()
        {
            String serviceStr = Service == null ? String.Empty : String.Join(", ", Service);

            var sb = new StringBuilder();

            sb.Append("ServiceDefinition = {");
            sb.Append("name: " + Name + ", ");
            sb.Append("version: " + Version + ", ");
            sb.Append("service: [" + serviceStr + "], ");
            sb.Append("schema: " + Schema);
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// The schema starts as an empty instance, so a document without one still encodes.
        /// </summary>
        private void Init()
        {
            Name = null;
            Version = null;
            Service = new List<Service>();
            Schema = new Schema();
            DeprecatedDontUse = null;
        }
    }
}
