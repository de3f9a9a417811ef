/*
 * Handles incoming resolve and service requests, each tagged with a context ID and the
 * ConnectionContext it came in on, and sends responses, which may be marked partial. A
 * cancellation names a request by the same context ID and connection, while connectionDown takes
 * only the connection. The resolve identity fields uuid, applicationId and seatType are nullable.
 */
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
    interface ResponseManager
    {
        void handleResolveRequest(List<string> topicStringList, int? uuid, int? applicationId,
                int? seatType, string userName, string appName, string serviceName,
                string deviceAddress, long contextId, ConnectionContext ctx);

        void handleServiceRequest(ElementImpl requestField, ServiceImpl service, OperationImpl operation,
                long contextId, ConnectionContext ctx);

        void sendResponse(EventImpl eventImpl, bool isPartialResponse);
        void handleRequestCancelled(long contextId, ConnectionContext ctx);
        void connectionDown(ConnectionContext ctx);
    }
}
