/*
 * Pairs an encoded request payload with its message type and with the handler that will receive
 * its response; the unsubscription manager gathers one such object per bundled request from the
 * encoder.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal class EncodedRequestWithHandler
    {
        public EncodedRequestWithHandler(ByteBufferOutputStream payload, MessageType messageType,
                                         IResponseHandler handler)
        {
            Payload = payload;
            MessageType = messageType;
            Handler = handler;
        }

        public ByteBufferOutputStream Payload { get; }
        public MessageType MessageType { get; }
        public IResponseHandler Handler { get; }
    }
}
