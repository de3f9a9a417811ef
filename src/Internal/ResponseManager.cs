/*
 * Provider-side handling of incoming requests and outgoing responses. Resolve and service requests
 * arrive with their prolog and connection, and SendResponse emits full or partial responses.
 * Cancellation by context id, connection loss and service removal are reported separately.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface ResponseManager
    {
        void HandleResolveRequest(MessageProlog prolog, List<string> topicStringList, ConnectionContext ctx);

        void HandleServiceRequest(
            MessageProlog prolog,
            ElementImpl requestField,
            ServiceImpl service,
            OperationImpl operation,
            ConnectionContext ctx);

        void SendResponse(EventImpl eventImpl, bool isPartialResponse);
        void HandleRequestCancelled(long contextId, ConnectionContext ctx);
        void ConnectionDown(ConnectionContext ctx);
        void RemoveRequests(ServiceImpl service);
    }
}
