/*
 * Per-request callback: a response arrives as a prolog plus a payload buffer, and a failure
 * arrives as a DetailedResult.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface RequestHandleCb
    {
        void OnResponseReceived(MessageProlog prolog, ByteBuffer payload);
        void onRequestFailed(DetailedResult result);
    }
}
