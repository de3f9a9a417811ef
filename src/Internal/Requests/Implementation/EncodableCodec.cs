/*
 * Turns IEncodable objects into bytes through BerEncoderUtil and back through BerDecoderUtil, for
 * both requests and responses. Encoded requests stay as an output stream, while encoded responses
 * are extracted into a ByteBuffer. Decoding creates a new instance through its parameterless
 * constructor and fills it from the buffer. Any failure in either direction becomes an
 * EncodingErrorException that wraps the original error.
 */
using System;
using Talrotrolp.Bravelor.Internal.Common.Utilities;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Requests.Implementation
{
  internal class EncodableCodec : IEncodableCodec
  {
    public ByteBufferOutputStream EncodeRequest(IEncodable encodable)
    {
      return Encode(encodable);
    }

    public ByteBuffer EncodeResponse(IEncodable encodable)
    {
      return StreamUtilities.ExtractByteBuffer(Encode(encodable));
    }

    public TRequest DecodeRequest<TRequest>(ByteBuffer buffer) where TRequest : IEncodable, new()
    {
      return Decode<TRequest>(buffer);
    }

    public TResponse DecodeResponse<TResponse>(ByteBuffer buffer) where TResponse : IEncodable, new()
    {
      return Decode<TResponse>(buffer);
    }

    private static TDecodedResponse Decode<TDecodedResponse>(ByteBuffer buffer) where TDecodedResponse : IEncodable, new()
    {
      var decodable = new TDecodedResponse();
      var inputStream = new ByteBufferInputStream(buffer);
      try
      {
        BerDecoderUtil.Decode(inputStream, decodable);
      }
      catch (Exception ex)
      {
        throw new EncodingErrorException("Internal error: failed to decode", ex);
      }
      return decodable;
    }

    private static ByteBufferOutputStream Encode(IEncodable encodable)
    {
      var stream = new ByteBufferOutputStream();
      try
      {
        int num = BerEncoderUtil.Encode(stream, encodable);
        // A positive return code counts as failure, while zero or negative passes. The
        // ArgumentException thrown here is caught just below and wrapped like any other error.
        if (num > 0)
          throw new ArgumentException($"Encoding failed with code '{num}'.");
      }
      catch (Exception ex)
      {
        throw new EncodingErrorException("Internal error: failed to encode", ex);
      }
      return stream;
    }
  }
}
