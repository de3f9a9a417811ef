/*
 * An event with no service whose messages are built straight from a schema. Caller-supplied
 * MessageProperties are kept in a list in step with the messages, so entry i of each list belongs
 * together. The standard append methods all throw; the iterator pairs each message with its
 * properties by index.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Test;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class WritableGenericEvent : WritableEvent {
        private readonly List<MessageProperties> propertiesList = new List<MessageProperties>();

        public WritableGenericEvent(Event.EventType eventType) : base(null, eventType) {
        }

        [NotNull]
        public PublishMessageInfoGeneric AppendGenericMessage([NotNull] SchemaElementDefinitionImpl schema,
            [NotNull] MessageProperties properties) {
            Precondition.ParameterNotNull(schema, nameof(schema));
            Precondition.ParameterNotNull(properties, nameof(properties));
            // Properties are added in the same call as the message, keeping both lists aligned by
            // index.
            propertiesList.Add(properties);
            var root = ElementImplFactory.createField(schema);
            // The schema's ID is used as the tick id.
            var tickId = schema.ID();
            // Header with no sequence number, no topic and default flags (0x10).
            var messageInfo = new PublishMessageInfoGeneric(root, tickId, null, null, new PublishMessageInfoExtended2Flags());
            AddMessage(messageInfo);
            return messageInfo;
        }

        [NotNull]
        public override IPublishMessageInfo AppendMessage(TopicImpl topic, Name messageType, int? sequenceNumber = null) {
            throw new NotSupportedException("AppendMessage is not supported for test events.");
        }

        [NotNull]
        public override IPublishMessageInfo AppendRecapMessage(TopicImpl topic, CorrelationID correlationId,
            RecapSubType recapSubType, Name name, int? sequenceNumber = null) {
            throw new NotSupportedException("AppendRecapMessage is not supported for test events.");
        }

        [NotNull]
        public override IPublishMessageInfo SetResponseMessage(Name responseType) {
            throw new NotSupportedException("SetResponseMessage is not supported for test events.");
        }

        [NotNull]
        internal override IMessageIterator iterator() {
            // Passes a copy of the messages together with the properties so that the two are
            // paired by index.
            return new WritableGenericEventIterator(Messages, propertiesList);
        }
    }
}
