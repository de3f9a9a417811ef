/*
 * Walks a payload made of consecutive parts, each a 40-byte header followed by its data, and
 * exposes one part at a time. The constructor reads the first part at once, so callers check
 * isValid() before reading the part fields and call next() to move on. Once a read fails, the
 * caller's byte count is reached or a part's data runs short, the iterator stays invalid and
 * next() keeps returning false.
 */
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    internal class MultipartMsgIterator
    {
        const int RESERVED_LENGTH = 28;
        /// <summary>
        /// The header is a 4-byte length, a 1-byte encoding, 3 skipped bytes, a 4-byte part id and
        /// 28 reserved bytes: 12 + 28 = 40.
        /// </summary>
        const int PART_HEADER_LENGTH = 3 * 4 + RESERVED_LENGTH;
        private ByteBufferInputStream d_bbis;

        private int d_currentPartId;
        private int d_currPartLength; // The length of the data portion
        private int d_currPartEncoding;
        private ByteBuffer d_currPartData;
        private bool d_isValid;

        private int d_payloadNumBytes;
        private int d_numBytesConsumed;

        public MultipartMsgIterator(ByteBufferInputStream bbis,
                      int payloadNumBytes)
        {
            d_isValid = true;
            d_bbis = bbis;
            d_payloadNumBytes = payloadNumBytes;
            d_numBytesConsumed = 0;

            advance();
        }

        public bool isValid()
        {
            return d_isValid;
        }

        public bool next()
        {
            if (!d_isValid) {
                return false;
            }

            return advance();
        }

        public int partId()
        {
            return d_currentPartId;
        }

        public int partLength()
        {
            return d_currPartLength;
        }

        public int partEncoding()
        {
            return d_currPartEncoding;
        }

        public ByteBuffer partData()
        {
            return d_currPartData;
        }

        private bool advance()
        {
            if (!d_isValid) {
                return false;
            }

            try {
                // Stops on the byte count given by the caller, not on the stream's end. For
                // example, a payload of 100 with a first part of 20 data bytes leaves 60 consumed,
                // so a second header is read.
                if (d_numBytesConsumed >= d_payloadNumBytes) {
                    return d_isValid = false;
                }
                d_currPartLength = d_bbis.readInt();
                d_currPartEncoding = d_bbis.readByte();
                d_bbis.readByte();
                d_bbis.readByte();
                d_bbis.readByte();
                d_currentPartId = d_bbis.readInt();
                d_bbis.skip(RESERVED_LENGTH);
                d_numBytesConsumed += PART_HEADER_LENGTH;

                if (d_bbis.available() >= d_currPartLength) {
                    // The slice is taken before the stream skips past the data, and its limit is
                    // cut to the part length so it exposes only this part.
                    d_currPartData = d_bbis.byteBuffer().slice();
                    d_currPartData.SetLimit(d_currPartLength);

                    d_bbis.skip(d_currPartLength);
                    d_numBytesConsumed += d_currPartLength;
                } else {
                    d_isValid = false;
                }

            } catch (System.IO.IOException) {
                d_isValid = false;
            }


            return d_isValid;
        }
    }
}
