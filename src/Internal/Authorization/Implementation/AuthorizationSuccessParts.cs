/*
 * Captures what a successful authorization produced, namely the payload, event type, service and
 * operation, so it can be delivered later.
 */
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal class AuthorizationSuccessParts
    {
        public AuthorizationSuccessParts(
            ByteBuffer successPayload,
            Event.EventType successEventType,
            ServiceImpl successService,
            OperationImpl successOperation)
        {
            // Stores a duplicate of the payload rather than the caller's buffer object, so the
            // stored copy is kept apart from the caller's instance.
            SuccessPayload = successPayload.Duplicate();
            SuccessEventType = successEventType;
            SuccessService = successService;
            SuccessOperation = successOperation;
        }

        public ByteBuffer SuccessPayload { get; }
        public Event.EventType SuccessEventType { get; }
        public ServiceImpl SuccessService { get; }
        public OperationImpl SuccessOperation { get; }
    }
}
