/*
 * Gathers contribution messages for a RequestResponseContributor service into one request. The
 * first AppendMessage creates the request from the message type, and later appends must use that
 * same operation name. Each append adds a new entry to the request's "events" element, fills its
 * TOPIC field when the schema has one, wraps it in a PublishMessageInfoGeneric and registers it.
 * Only unsolicited recaps are accepted; they go through AppendMessage using the service's
 * unsolicited recap type. Iteration walks the entries of the events element rather than the base
 * message list.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class WritableContributionEvent : WritableEvent {
        public const string EventsName = "events";
        public static readonly Name TopicName = Name.GetName("TOPIC");

        /// <summary>
        /// Only contribution services are accepted; any other publisher type throws.
        /// </summary>
        public WritableContributionEvent([NotNull] ServiceImpl service) : base(service, Event.EventType.SUBSCRIPTION_DATA) {
            Precondition.ParameterNotNull(service, nameof(service));
            if (service.PublisherType != PublisherType.RequestResponseContributor) {
                throw new ArgumentException("Creating a contribution event with non-contribution service " + service.Name + ".");
            }
        }

        /// <summary>
        /// Null until the first AppendMessage; its operation then fixes the message type for the
        /// whole event.
        /// </summary>
        public RequestImpl Request { get; private set; }

        [NotNull]
        public override IPublishMessageInfo AppendMessage([NotNull] TopicImpl topic, [NotNull] Name messageType, int? sequenceNumber = null) {
            Precondition.ParameterNotNull(topic, nameof(topic));
            Precondition.ParameterNotNull(messageType, nameof(messageType));
            // The service named in the topic's resolved form must equal this event's service.
            var topicService = TopicString.Util.getServiceName(topic.ResolvedTopic);
            if (Service.Name != topicService) {
                throw new ArgumentException("Can not append message on service '" + topicService
                    + "' into event on service '" + Service.Name + "'.");
            }

            // The first call creates the request from messageType; later calls reuse it.
            if (Request == null) {
                Request = Service.CreateRequestImpl(messageType);
            }

            if (Request == null) {
                throw new ArgumentException(
                    $"Invalid message type name {messageType}."
                );
            }

            var op = Request.OperationImpl;
            var opName = op.Name;
            // Example: a first append of type A fixes the operation as A, so a later append of
            // type B throws here.
            if (!opName.Equals(messageType)) {
                throw new ArgumentException($"Can not append message of type '{messageType}', " +
                                            $"expecting type '{opName}'.");
            }

            // Each call appends a fresh entry to the events element.
            var requestMessage = GetEventsElement().appendElementImpl();
            // Uses the default header with only the sequence number set; the topic is written into
            // the TOPIC field below rather than into the header.
            var messageInfo = new PublishMessageInfoGeneric(requestMessage)
            {
              SequenceNumber = sequenceNumber
            };
            // TOPIC is filled only for composite entries whose type defines that field.
            if (requestMessage.IsComposite && requestMessage.typeImpl().findDefinitionByNameImpl(TopicName) != null) {
                messageInfo.SetValue(TopicName, topic.ResolvedTopic.ToString());
            }

            AddMessage(messageInfo);
            return messageInfo;
        }

        [NotNull]
        public override IPublishMessageInfo AppendRecapMessage([NotNull] TopicImpl topic, [CanBeNull] CorrelationID correlationId,
            RecapSubType recapSubType, [CanBeNull] Name messageType, int? sequenceNumber = null) {
            Precondition.ParameterNotNull(topic, nameof(topic));
            // A correlation id marks a solicited recap, which contribution events do not support.
            if (correlationId != null) {
                throw new ArgumentException("Cannot create a solicited Recap event for service "
                                            + Service.Name + ".");
            }

            var recapMessageTypeName = Service.UnSolicitedRecapEventName;
            if (recapMessageTypeName == null) {
                throw new ArgumentException("Recap event not specified for service " + Service.Name + ".");
            }

            // The recap is appended as an ordinary message, so the same service and operation-name
            // checks apply.
            return AppendMessage(topic, Name.GetName(recapMessageTypeName), sequenceNumber);
        }

        [NotNull]
        public override IPublishMessageInfo SetResponseMessage(Name responseType) {
            throw new NotSupportedException("SetResponseMessage is not supported for contribution events.");
        }

        [NotNull]
        internal override IMessageIterator iterator() {
            // Null when nothing has been appended, which gives an empty iterator.
            ElementImpl eventsElement = GetEventsElement();
            return new WritableContributionEventIterator(eventsElement, Service);
        }

        private ElementImpl GetEventsElement() {
            return Request?.GetElementImpl(EventsName);
        }
    }
}
