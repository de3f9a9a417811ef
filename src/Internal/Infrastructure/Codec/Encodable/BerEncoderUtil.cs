/*
 * Encodes an IEncodable to BER through BerEncoderUtilUniversalVisitor, either into a caller's
 * stream or into a new one whose buffers are returned.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{

    sealed class BerEncoderUtil
    {

        public static int Encode(Infrastructure.Io.ByteBufferOutputStream bbos,
                                 IEncodable encodableObj)
        {
            bool isEmptySequenceYieldsNull = false;
            object defaultValue = null;
            System.Nullable<Schema.Datatype> datatype = null;
            DateTimeType dateTimeType = null;
            // Encoding always starts from a blank AttributeInfo: zeros, empty name, no default
            // value, no datatype and no date-time type.
            AttributeInfo ainfo = new AttributeInfo(0, 0,
                                                    string.Empty,
                                                    isEmptySequenceYieldsNull,
                                                    defaultValue,
                                                    datatype,
                                                    dateTimeType);
            BerEncoderUtilUniversalVisitor visitor =
            new BerEncoderUtilUniversalVisitor(
                                                bbos,
                                                ainfo);

            return (visitor.visit(encodableObj));
        }

      
        /// <summary>
        /// The int result of the stream overload is discarded; the caller gets the buffers that
        /// Reset returns.
        /// </summary>
        public static Infrastructure.Io.ByteBuffer[] Encode(IEncodable obj)
        {
            Infrastructure.Io.ByteBufferOutputStream bbos =
                new Infrastructure.Io.ByteBufferOutputStream();
            Encode(bbos, obj);
            return bbos.Reset();
        }
    }
}
