/*
 * Mutable record of one incoming payload, with the connection it came through and a timestamp.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal class ReceivedData
    {
        public ByteBuffer Payload;
        public ConnectionContext ConnectionContext;
        public DateTime Timestamp;
    }
}
