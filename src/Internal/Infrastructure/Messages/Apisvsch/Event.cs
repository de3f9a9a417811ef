/*
 * Holds one event definition (a name, an optional status, an event type, a description, a list of
 * long ids, a list of Property entries and a cacheable flag) and exposes it to the codec as an
 * IEncodableSequence of seven numbered attributes. Each attribute id is also the index of its
 * metadata in AttributeInfoArray, so lookup, visiting and manipulation all pair a field with its
 * entry by that number. Visitors read current values, while manipulators replace the scalar fields
 * and work in place on the two lists. Init supplies the defaults for both the constructor and
 * Reset, and Status crosses the codec boundary as a nullable int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
    internal class Event : IEncodableSequence
    {
        /// <summary>
        /// Matches ids 0 through 6 and the length of AttributeInfoArray, so all three must change
        /// together.
        /// </summary>
        public const int NumAttributes = 7;

        /// <summary>
        /// Dense zero-based ids, used directly as indexes into AttributeInfoArray.
        /// </summary>
        private const int AttributeIdName = 0;
        private const int AttributeIdStatus = 1;
        private const int AttributeIdEventType = 2;
        private const int AttributeIdDescription = 3;
        private const int AttributeIdEventId = 4;
        private const int AttributeIdProperty = 5;
        private const int AttributeIdCacheable = 6;

        /// <summary>
        /// Init runs here as well as in Reset, so a new event and a reset one start out identical.
        /// </summary>
        public Event()
        {
            Init();
        }

        [CodecXmlAttribute("name")]
        public string Name { get; set; }

        [CodecXmlAttribute("status")]
        public Status? Status { get; set; }

        [CodecXmlAttribute("eventType")]
        public string EventType { get; set; }

        [CodecXmlElement("description")]
        public string Description { get; set; }

        [CodecXmlElement("eventId")]
        public List<long> EventId { get; set; }

        [CodecXmlElement("property")]
        public List<Property> Property { get; set; }

        [CodecXmlElement("cacheable")]
        public bool? Cacheable { get; set; }

        /// <summary>
        /// Returns the metadata entry whose index equals the id, and ids outside 0 to 6 throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    return AttributeInfoArray[AttributeIdName];
                case AttributeIdStatus:
                    return AttributeInfoArray[AttributeIdStatus];
                case AttributeIdEventType:
                    return AttributeInfoArray[AttributeIdEventType];
                case AttributeIdDescription:
                    return AttributeInfoArray[AttributeIdDescription];
                case AttributeIdEventId:
                    return AttributeInfoArray[AttributeIdEventId];
                case AttributeIdProperty:
                    return AttributeInfoArray[AttributeIdProperty];
                case AttributeIdCacheable:
                    return AttributeInfoArray[AttributeIdCacheable];
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}",attributeId));
            }
        }

        /// <summary>
        /// Sends one field and its metadata to the visitor without changing the object, and always
        /// returns 0.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    // A null Status is passed as null and any other value as its underlying int.
                    visitor.visitAttribute(Status == null ? null : (int?)Status, AttributeInfoArray[AttributeIdStatus]);
                    break;
                case AttributeIdEventType:
                    visitor.visitAttribute(EventType, AttributeInfoArray[AttributeIdEventType]);
                    break;
                case AttributeIdDescription:
                    visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdEventId:
                    visitor.visitAttribute(EventId, AttributeInfoArray[AttributeIdEventId]);
                    break;
                case AttributeIdProperty:
                    visitor.visitAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
                    break;
                case AttributeIdCacheable:
                    visitor.visitAttribute(Cacheable, AttributeInfoArray[AttributeIdCacheable]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        /// <summary>
        /// Visits every field in id order, from Name first to Cacheable last, mirroring the array
        /// order.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute(Status == null ? null : (int?)Status, AttributeInfoArray[AttributeIdStatus]);
            visitor.visitAttribute(EventType, AttributeInfoArray[AttributeIdEventType]);
            visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            visitor.visitAttribute(EventId, AttributeInfoArray[AttributeIdEventId]);
            visitor.visitAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
            visitor.visitAttribute(Cacheable, AttributeInfoArray[AttributeIdCacheable]);
            return 0;
        }

        /// <summary>
        /// Replaces one field with the manipulator's result, and always returns 0.
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;
                case AttributeIdStatus:
                    // The manipulator starts from 0 rather than the current Status; a null result
                    // clears Status, and any other int is cast to the enum even if no member has
                    // that value.
                    int? status = 0;
                    status = manipulator.manipulateAttribute(status, AttributeInfoArray[AttributeIdStatus]);
                    Status = status == null ? (Status?)null : (Status)status;
                    break;
                case AttributeIdEventType:
                    EventType = manipulator.manipulateAttribute(EventType, AttributeInfoArray[AttributeIdEventType]);
                    break;
                case AttributeIdDescription:
                    Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;
                case AttributeIdEventId:
                    // EventId and Property are handed over as the existing list objects and
                    // nothing is assigned back, so changes must happen inside those lists; Init
                    // starts both as empty lists.
                    manipulator.manipulateAttribute(EventId, AttributeInfoArray[AttributeIdEventId]);
                    break;
                case AttributeIdProperty:
                    manipulator.manipulateAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
                    break;
                case AttributeIdCacheable:
                    // The result is stored as it comes back, so a null from the manipulator leaves
                    // Cacheable null.
                    Cacheable = manipulator.manipulateAttribute(Cacheable, AttributeInfoArray[AttributeIdCacheable]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
            return 0;
        }

        /// <summary>
        /// Runs the per-field steps of ManipulateAttribute for all seven ids in order and returns
        /// 0.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
            int? status = 0;
            status = manipulator.manipulateAttribute(status, AttributeInfoArray[AttributeIdStatus]);
            Status = status == null ? (Status?)null : (Status)status;

            EventType = manipulator.manipulateAttribute(EventType, AttributeInfoArray[AttributeIdEventType]);
            Description =
                manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            manipulator.manipulateAttribute(EventId, AttributeInfoArray[AttributeIdEventId]);
            manipulator.manipulateAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
            Cacheable = manipulator.manipulateAttribute(Cacheable, AttributeInfoArray[AttributeIdCacheable]);
            return 0;
        }

        /// <summary>
        /// Returns a fresh instance with Init defaults, not a copy of this one.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new Event();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        public override string ToString()
        {
            // Both lists are joined with ", " using their elements' ToString, and a null list
            // shows as [].
            string eventIdStr = EventId != null ? string.Join(", ", EventId) : string.Empty;
            string propertyStr = Property != null ? string.Join(", ", Property) : string.Empty;

            StringBuilder builder = new StringBuilder();
            // With Name "Tick", no Status, EventType "x", null Description, EventId [1, 2], no
            // properties and Cacheable false, the result is Event = {name: Tick, status: ,
            // eventType: x, description: , eventId: [1, 2], property: [], cacheable: False}.
            builder.Append("Event = {");
            builder.Append("name: " + Name + ", ");
            builder.Append(string.Format("status: {0}, " , Status));
            builder.Append("eventType: " + EventType + ", ");
            builder.Append("description: " + Description + ", ");
            builder.Append("eventId: [" + eventIdStr + "], ");
            builder.Append("property: [" + propertyStr + "], ");
            builder.Append(string.Format("cacheable: {0}", Cacheable));
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// Unlike Name and EventType, Description defaults to null; Cacheable starts as false
        /// rather than null, and both lists start empty.
        /// </summary>
        private void Init()
        {
            Name = string.Empty;
            Status = null;
            EventType = string.Empty;
            Description = null;
            EventId = new List<long>();
            Property = new List<Property>();
            Cacheable = false;
        }

        /// <summary>
        /// Entries must stay in id order because every method indexes by id; the EventId entry also
        /// records 0L with Datatype.INT64, and the Property entry records a Property instance with
        /// Datatype.SEQUENCE for its elements.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = new[]
        {
              new AttributeInfo(AttributeIdName,        4, "name")
            , new AttributeInfo(AttributeIdStatus,      0, "status")
            , new AttributeInfo(AttributeIdEventType,   4, "eventType")
            , new AttributeInfo(AttributeIdDescription, 4, "description")
            , new AttributeInfo(AttributeIdEventId,     1, "eventId", 0L, Datatype.INT64)
            , new AttributeInfo(AttributeIdProperty,    0, "property", new Property(), Datatype.SEQUENCE)
            , new AttributeInfo(AttributeIdCacheable,   1, "cacheable")
        };
    }
}
