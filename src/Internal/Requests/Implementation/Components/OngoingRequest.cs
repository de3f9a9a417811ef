/*
 * Holds one sent message, its prolog, payload buffers and request id, together with the connection
 * it is bound to. A request counts as failover-eligible only while Connection equals
 * ConnectionContext.NullConnection, and the overload also requires a matching service code.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;

namespace Talrotrolp.Bravelor.Internal.Requests.Implementation.Components
{
    internal class OngoingRequest
    {
        public OngoingRequest(MessageProlog prolog,
            ByteBuffer[] payload,
            RequestId requestId,
            ConnectionContext ctx)
        {
            RequestId = requestId;

            Prolog = prolog;
            Payload = payload;
            Connection = ctx;
        }

        public RequestId RequestId { get; }
        public MessageProlog Prolog { get; }
        public ByteBuffer[] Payload { get; }
        /// <summary>
        /// The only settable property; CanBeFailedOver reads its current value each time.
        /// </summary>
        public ConnectionContext Connection { get; set; }

        public uint ServiceCode()
        {
            return Prolog.ServiceCode;
        }

        public bool CanBeFailedOver()
        {
            return Connection.Equals(ConnectionContext.NullConnection);
        }

        public bool CanBeFailedOver(uint serviceCode)
        {
            return CanBeFailedOver() && ServiceCode() == serviceCode;
        }
    }
}
