/*
 * Turns the buffers collected by a ByteBufferOutputStream into one contiguous ByteBuffer and wraps
 * it in an input stream, so that DecodeOutputStream can decode the written bytes back into a fresh
 * IEncodable object through BerDecoderUtil.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using System.Linq;

namespace Talrotrolp.Bravelor.Internal.Common.Utilities
{
    internal static class StreamUtilities
    {
        public static T DecodeOutputStream<T>(ByteBufferOutputStream stream)
            where T : IEncodable
        {
            // T needs a public parameterless constructor; Activator.CreateInstance throws
            // otherwise.
            T data = (T)System.Activator.CreateInstance(typeof(T));
            BerDecoderUtil.Decode(ToInputStream(stream), data);
            return data;
        }

        public static ByteBuffer MergeBuffers(ByteBuffer[] byteBuffers)
        {
            if (byteBuffers == null || byteBuffers.Length == 0)
            {
                return null;
            }
            ByteBuffer buffers = ByteBuffer.Allocate(
                    byteBuffers.Sum(buffer => buffer.Limit));
            foreach (ByteBuffer receiveBuffer in byteBuffers)
            {
                // Copies each backing array from index 0 up to Limit, ignoring its Position;
                // limits 3 and 5 give an 8-byte result.
                buffers.Put(receiveBuffer.Array(), 0, receiveBuffer.Limit);
            }
            // Rewinds so readers start at the first merged byte.
            buffers.SetPosition(0);

            return buffers;
        }

        public static ByteBuffer ExtractByteBuffer(ByteBufferOutputStream outStream)
        {
            if (outStream == null)
            {
                return null;
            }
            ByteBuffer[] byteBuffers = outStream.Reset();
            return MergeBuffers(byteBuffers);
        }

        internal static ByteBufferInputStream ToInputStream(ByteBufferOutputStream stream)
        {
            return new ByteBufferInputStream(ExtractByteBuffer(stream));
        }
    }
}
