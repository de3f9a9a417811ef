/*
 * Receives a request's outcome through two calls: a response as message prolog plus payload
 * buffer, or a failure as a DetailedResult.
 */
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl
{
    interface RequestHandleCb
    {
        void onResponseReceived(MessageProlog prolog, ByteBuffer payload);
        void onRequestFailed(DetailedResult result);
    }
}
