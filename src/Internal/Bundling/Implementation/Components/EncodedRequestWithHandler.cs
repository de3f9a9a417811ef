/*
 * Keeps an encoded request payload together with its message type and the handler that receives
 * the response to it.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
  internal class EncodedRequestWithHandler
  {
    public EncodedRequestWithHandler([NotNull] ByteBufferOutputStream payload, MessageType messageType, [NotNull] IResponseHandler handler)
    {
      Payload = payload;
      MessageType = messageType;
      Handler = handler;
    }

    [NotNull]
    public ByteBufferOutputStream Payload { get; }

    public MessageType MessageType { get; }

    [NotNull]
    public IResponseHandler Handler { get; }
  }
}
