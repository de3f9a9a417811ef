/*
 * Pairs a request id with a pending request, both fixed at construction. The id is stored
 * separately from Request.RequestId, which stays settable.
 */
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Requests.Implementation.Components
{
    internal class SendContextFailover
    {
        internal RequestId RequestId { get; }

        internal PendingRequest Request { get; }

        public SendContextFailover(RequestId requestId, PendingRequest pendingRequest)
        {
            RequestId = requestId;
            Request = pendingRequest;
        }
    }
}
