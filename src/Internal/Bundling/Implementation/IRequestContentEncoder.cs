/*
 * Turns an IEncodable request and its response handler into an EncodedRequestWithHandler for a
 * given MessageType. It also measures a request's payload size in bytes as an int.
 */
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation
{
    internal interface IRequestContentEncoder
    {
        EncodedRequestWithHandler EncodeRequest(IEncodable request, IResponseHandler handler, MessageType messageType);

        int CalculatePayloadBytes(IEncodable request);
    }
}
