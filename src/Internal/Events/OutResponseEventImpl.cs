/*
 * Builds the single reply message of a request/response event, typed RESPONSE for a final response
 * and PARTIAL_RESPONSE otherwise. SetResponseMessage may run once per event. It makes the root
 * element from the admin service's permission-request schema for PermissionResponse, or from the
 * service operation's response definition for any other name. It then stores the result as
 * Message, wraps it in a PublishMessageInfoGeneric for the caller and registers it with
 * AddMessage. Iteration goes through ResponseEventIterator, which yields Message, not the base
 * message list.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class OutResponseEventImpl : WritableEvent {
        public OutResponseEventImpl([CanBeNull] CorrelationID correlationId, [CanBeNull] ServiceImpl service)
            : this(correlationId, service, ResponseType.FinalResponse) {
        }

        /// <summary>
        /// FinalResponse maps to RESPONSE; every other ResponseType value maps to PARTIAL_RESPONSE.
        /// </summary>
        public OutResponseEventImpl([CanBeNull] CorrelationID correlationId, [CanBeNull] ServiceImpl service,
            ResponseType responseType) : base(service, responseType == ResponseType.FinalResponse
            ? Event.EventType.RESPONSE
            : Event.EventType.PARTIAL_RESPONSE) {
            CorrelationId = correlationId;
        }

        public static readonly Name PermissionResponse = Name.GetName("PermissionResponse");

        /// <summary>
        /// False until SetResponseMessage has succeeded.
        /// </summary>
        public override bool IsValid => Message != null;
        [CanBeNull]
        public CorrelationID CorrelationId { get; }
        [CanBeNull]
        public MessageImpl Message { get; private set; }

        /// <summary>
        /// Set only on the non-permission path of SetResponseMessage; it stays null for permission
        /// responses.
        /// </summary>
        public OperationImpl Operation { get; private set; }

        /// <summary>
        /// The check is made on the root element's name, so it is false while no message is set.
        /// </summary>
        public bool IsPermissionResponse => Message != null && Message.AsElement.Name.Equals(PermissionResponse);

        public override IPublishMessageInfo AppendMessage(TopicImpl topic, Name messageType, int? sequenceNumber = null) {
            throw new NotSupportedException("AppendMessage is not supported for response events.");
        }

        public override IPublishMessageInfo AppendRecapMessage(TopicImpl topic, CorrelationID correlationId,
            RecapSubType recapSubType,
            Name name, int? sequenceNumber = null) {
            throw new NotSupportedException("AppendRecapMessage is not supported for response events.");
        }

        [NotNull]
        public override IPublishMessageInfo SetResponseMessage([NotNull] Name responseType) {
            Precondition.ParameterNotNull(responseType, nameof(responseType));
            // Each event carries at most one response message; a second call throws before
            // anything is built.
            if (Message != null)
                throw new InvalidOperationException(
                    "Appending multiple response messages is not supported for response events");
            ElementImpl root;
            DateTime timeReceived;
            // The permission response schema is looked up in the admin service definition, not in
            // this event's Service, and gets no received time.
            if (PermissionResponse.Equals(responseType)) {
                var typeDefinition =
                    AdminEvents.AdminEventsUtil.AdminServiceDefinition().Schema().getTypeDefinitionImpl(
                        AdminEvents.AdminEventsUtil.PermissionRequestOperation);
                var resultDefinition = typeDefinition.findDefinitionByName(responseType);
                root = ElementImplFactory.createField(resultDefinition);
                timeReceived = MessageImpl.NONE_TIME_RECEIVED;
            } else {
                try {
                    // The NotFoundException is rethrown with the message type in its text and the
                    // original kept as the inner exception.
                    Operation = Service.OperationImpl(responseType);
                } catch (NotFoundException notFoundException) {
                    throw new NotFoundException(
                        $"Message type {responseType} is not supported for response events.",
                        notFoundException);
                }

                root = ElementImplFactory.createField(Operation.ResponseElementDefinition());
                // Ordinary responses are stamped with the current UTC time.
                timeReceived = DateTime.UtcNow;
            }

            // The message takes the correlation id given to the constructor, which may be null.
            Message = new MessageImpl(root, CorrelationId, timeReceived, null, "", null);
            var result = new PublishMessageInfoGeneric(Message.rootElement());
            // The message is also added to the base list, so MessageCount becomes 1, although
            // iteration uses Message directly.
            AddMessage(result);
            return result;
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        internal override Interfaces.IMessageIterator iterator() {
            return new ResponseEventIterator(Message);
        }
    }
}
