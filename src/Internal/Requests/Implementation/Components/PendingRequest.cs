/*
 * Records one outstanding request: its id, prolog, payload buffers, failover and registration
 * options, the owning handle, and the connection chosen for it. Only RequestId and Connection can
 * change after construction.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

using Talrotrolp.Bravelor.Internal.Infrastructure.Io;


using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Requests.Implementation.Components
{
    internal class PendingRequest
    {

        public PendingRequest(RequestId requestId, MessageProlog prolog, ByteBuffer[] payload,
                              RequestFailoverOptions needFailover, RequestHandle handle, RequestRegistrationOptions registerRequest)
        {
            // Only the handle is checked for null; the other arguments are stored as given.
            Precondition.ParameterNotNull(handle, "handle");
            this.RequestId = requestId;
            Prolog = prolog;
            Payload = payload;
            NeedFailover = needFailover;
            Handle = handle;
            RegisterRequest = registerRequest;
        }

        /// <summary>
        /// PendingRequestList keys its dictionary by this id when the request is added. Changing it
        /// afterwards leaves the entry filed under the old id.
        /// </summary>
        public RequestId RequestId { get; set; }

        public MessageProlog Prolog { get; }

        public ByteBuffer[] Payload { get; }

        public RequestFailoverOptions NeedFailover { get;}

        public RequestHandle Handle { get; }

        public RequestRegistrationOptions RegisterRequest { get; }

        public ConnectionContext Connection { get; set; }
    }
}
