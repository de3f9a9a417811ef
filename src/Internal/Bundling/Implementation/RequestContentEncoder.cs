/*
 * Wraps an encodable request into an encoded payload with its message type and response handler,
 * and measures a request's encoded size with the same codec.
 */
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation
{
    internal class RequestContentEncoder : IRequestContentEncoder
    {
        public RequestContentEncoder(IEncodableCodec codec)
        {
            this.codec = codec;
        }

        public EncodedRequestWithHandler EncodeRequest(IEncodable request, IResponseHandler handler, MessageType messageType) =>
            new EncodedRequestWithHandler(
                codec.EncodeRequest(request),
                messageType,
                handler);

        /// <summary>
        /// The size comes from a full encoding whose payload is then discarded, so measuring costs
        /// as much as encoding.
        /// </summary>
        public int CalculatePayloadBytes(IEncodable request) =>
            codec.EncodeRequest(request).Size;

        private readonly IEncodableCodec codec;
    }
}
