using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Store state during iteration of constructed object.
    /// </summary>
    internal class BerDecoderUtil_ConstructedObjectIterator
    {
        /// <summary>
        /// Holds the declared content length, or -1 for an indefinite-length object.
        /// </summary>
        private long d_objectLength = 0; // length of the constructed object
        //                               // in the encoded byte stream.
        // This will be positive if length specification is for a
        // finite length object, or -1 if is specification is for an
        // indefinite length object.

        private ByteBufferInputStream d_bbis;

        // This will count how many bytes have been consumed.
        private BytesConsumedCounter d_parentBytesConsumed;

        public BerDecoderUtil_ConstructedObjectIterator(ByteBufferInputStream bbis,
            BytesConsumedCounter parentBytesConsumed)
        {
            d_bbis = bbis;
            d_parentBytesConsumed = parentBytesConsumed;
        }

        /// <summary>
        /// Returns -1 without reading anything for a non-constructed tag. Otherwise it reads the
        /// length octets and returns 0.
        /// </summary>
        public virtual int begin(int tagType)
        {
            if (tagType != BerConstants.BER_CONSTRUCTED)
            {
                return (-1);
            }
            // The length octets are charged to the parent's consumed-byte counter.
            d_objectLength = BerUtil.GetLength(d_bbis, d_parentBytesConsumed);
            return 0;
        }

        /// <summary>
        /// In indefinite-length mode this only peeks. A zero byte is taken as the start of the
        /// end-of-content octets and is not consumed.
        /// </summary>
        public virtual bool shouldContinue(int numBytesConsumed)
        {
            if (d_objectLength != -1)
            {
                // For a definite length of 10, iteration continues while 0 to 9 bytes have been
                // consumed.
                return numBytesConsumed < d_objectLength;
            }
            else
            {
                // Searching for end-of-content delimiter: 2 bytes of 0
                return (d_bbis.PeekByte() != 0);
            }
        }

        public virtual void end(int numBytesConsumed)
        {
            // Content bytes are added to the parent before the end-of-content octets are read. The
            // parent therefore counts the content plus those octets.
            d_parentBytesConsumed.BytesConsumed += numBytesConsumed;
            if (d_objectLength == -1)
            {
                BerUtil.GetEndOfContentOctets(d_bbis, d_parentBytesConsumed);
                return;
            }

            // Both overshoot and undershoot of the declared length throw.
            if (numBytesConsumed != d_objectLength)
            {
                throw new IOException("Constructed Object decode incomplete");
            }
        }
    }
}
