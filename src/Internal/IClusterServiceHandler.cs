/*
 * Handles per-connection traffic for a service cluster. Subscription data, lost-subscription and
 * update-stream messages arrive as a prolog plus a payload buffer with their connection.
 * Connection up and down and route up and down per service code signal availability changes.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface IClusterServiceHandler
    {
        void ProcessSubscriptionDataMessage(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx);
        void HandleSubscriptionLost(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx);
        void ProcessUpdateStream(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx);
        void OnConnectionDown(ConnectionContext ctx);
        void OnConnectionUp(ConnectionContext ctx);
        void Stop();
        void RouteDown(ConnectionContext ctx, uint serviceCode);
        void RouteUp(ConnectionContext ctx, uint serviceCode);
    }
}
