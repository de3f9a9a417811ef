/*
 * Declares conversion between IEncodable objects and wire data: encoding yields a request stream
 * or a response buffer, and decoding builds a new instance of the requested type, which its new()
 * constraint allows.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Requests
{
    internal interface IEncodableCodec
    {
        ByteBufferOutputStream EncodeRequest( IEncodable encodable );

        ByteBuffer EncodeResponse( IEncodable encodable );

        TRequest DecodeRequest<TRequest>( ByteBuffer buffer ) where TRequest : IEncodable, new();

        TResponse DecodeResponse<TResponse>( ByteBuffer buffer ) where TResponse : IEncodable, new();
    }
}
