/*
 * Walks the contents of one BER constructed value. Call begin after the tag, then ask
 * shouldContinue before each member with the bytes read so far, then call end. A length of -1 is
 * handled as the indefinite form, closed by end-of-content octets, and every byte is charged to
 * the parent's counter.
 */
namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable {

    using Talrotrolp.Bravelor.impl.infr.io;
    using Talrotrolp.Bravelor.impl.infr.codec.ber;

    internal class BerDecoderUtil_ConstructedObjectIterator {

        private long d_objectLength;
        private ByteBufferInputStream d_bbis;
        private BerUtil.BytesConsumedCounter d_parentBytesConsumed;

        public BerDecoderUtil_ConstructedObjectIterator(ByteBufferInputStream bbis,
                BerUtil.BytesConsumedCounter parentBytesConsumed) {
            d_objectLength = 0;
            d_bbis = bbis;
            d_parentBytesConsumed = parentBytesConsumed;
        }

        /// <summary>
        /// For a non-constructed tag type it returns -1 without reading anything, so the caller
        /// must check the result before looping.
        /// </summary>
        public virtual int begin(int tagType) {
            if (tagType != BerUtil.TYPE_CONSTRUCTED) {
                return -1;
            }

            d_objectLength = BerUtil.getLength(d_bbis,
                                               d_parentBytesConsumed);
            return 0;
        }

        /// <summary>
        /// With length 10, shouldContinue(7) is true and shouldContinue(10) is false. In the -1
        /// case, the loop stops when the peeked next byte is zero.
        /// </summary>
        public virtual bool shouldContinue(int numBytesConsumed) {
            if (d_objectLength != -1) {
                return (numBytesConsumed < d_objectLength);
            } else {
                return (d_bbis.peekByte() != 0);
            }
        }

        public virtual void end(int numBytesConsumed) {
            d_parentBytesConsumed.d_bytesConsumed += numBytesConsumed;
            if (d_objectLength == -1) {
                BerUtil.getEndOfContentOctets(d_bbis,
                                              d_parentBytesConsumed);
            }
            else if (numBytesConsumed != d_objectLength) {
                throw new System.IO.IOException("Constructed Object decode incomplete");
            }
        }
    }
}
