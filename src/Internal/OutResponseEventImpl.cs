/*
 * Builds a response event that carries at most one message. The constructor stores a correlation
 * ID and a service. setMessage then picks a schema definition by message type and creates an empty
 * message field from it, and the iterator yields that message. Until setMessage runs, IsValid is
 * false and the iterator yields nothing. A permission response takes its schema from the admin
 * service definition, while any other type must name an operation of the stored service.
 */
using Name = Talrotrolp.Bravelor.Name;

namespace Talrotrolp.Bravelor.Internal {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Event = Talrotrolp.Bravelor.Event;
    using MessageIteratorImpl = Interfaces.MessageIteratorImpl;
    using ServiceImpl = ServiceImplementation.ServiceImpl;

    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1309:FieldNamesMustNotBeginWithUnderscore", Justification = "Consistency with native library")]
    internal class OutResponseEventImpl : Interfaces.EventImpl {
        static readonly Name PERMISSION_RESPONSE = Name.GetName("PermissionResponse");
        static readonly Name PERMISSION_REQUEST_OPERATION = Name.GetName("PermissionRequestOperation");
        private CorrelationID d_correlationId;
        private MessageImpl d_message;
        private ServiceImpl d_service;
        private OperationImpl d_operation;

        public OutResponseEventImpl(CorrelationID correlationId, ServiceImpl service) {
            d_correlationId = correlationId;
            d_service = service;
        }

        /// <summary>
        /// A permission response is looked up as a definition inside the admin service's
        /// permission-request operation type; every other name must be an operation of the stored
        /// service, whose response definition shapes the field. Calling this again replaces the
        /// message.
        /// </summary>
        public void setMessage(Name messageType) {
            if (PERMISSION_RESPONSE.Equals(messageType)) {
                ElementImpl content = ElementImplFactory
                    .createField(AdminEvents.AdminEventsUtil
                        .AdminServiceDefinition()
                        .Schema()
                        .getTypeDefinitionImpl(PERMISSION_REQUEST_OPERATION)
                        .findDefinitionByName(messageType), false);
                d_message = new MessageImpl(content, d_correlationId);
            }
            else {
                try {
                    d_operation = d_service.OperationImpl(messageType);
                } catch (NotFoundException) {
                    throw new NotFoundException("Unknown messageType " + messageType);
                }

                ElementImpl content = ElementImplFactory
                    .createField(d_operation.responseElementDefinition(), false);
                d_message = new MessageImpl(content, d_correlationId);
            }
        }

        public MessageImpl message() {
            return d_message;
        }

        /// <summary>
        /// Stays null for permission responses, because only the operation branch of setMessage
        /// sets it.
        /// </summary>
        public OperationImpl operation() {
            return d_operation;
        }

        internal CorrelationID correlationId() {
            return d_correlationId;
        }

        public override Event.EventType Type {
            get {
                return Event.EventType.RESPONSE;
            }
        }

        public override bool IsValid {
            get {
                return (d_message == null) ? false : true;
            }
        }

        internal override MessageIteratorImpl iterator() {
            return new ResponseEventIterator(d_message);
        }

        internal class ResponseEventIterator : MessageIteratorImpl {
            /// <summary>
            /// maxIndex is 1 when a message exists and 0 otherwise, so with a message isValid is
            /// true until the first next, which moves the index to 1 and returns false; without a
            /// message isValid is false from the start.
            /// </summary>
            private int d_currentIndex = 0;
            private MessageImpl d_message;

            public ResponseEventIterator(MessageImpl message) {
                d_message = message;
            }

            public bool isValid() {
                return d_currentIndex < maxIndex();
            }

            public bool next() {
                return (++d_currentIndex) < maxIndex();
            }

            /// <summary>
            /// Returns the message whatever the index is, so callers check isValid first.
            /// </summary>
            public MessageImpl value() {
                return d_message;
            }

            private int maxIndex() {
                return (d_message == null) ? 0 : 1;
            }
        }
    }
}
