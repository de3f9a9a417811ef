using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Walks the parts of a multipart payload in one forward pass over the stream. Each part is a
    /// 40-byte header followed by its data.
    /// </summary>
    internal class MultipartMsgIterator
    {
        private readonly ByteBufferInputStream d_bbis;
        private int d_currentPartId;
        private int d_currPartLength;
        private int d_currPartEncoding;
        private ByteBuffer d_currPartData;
        private bool d_isValid;
        private readonly int d_payloadNumBytes;
        private int d_numBytesConsumed;

        // Part header size is:
        //   lenPart: 4bytes
        //   partTypeCode: 1 byte
        //   flags: 3 bytes
        //   partId: 4bytes
        //   Reserved: 28bytes
        const int c_RESERVED_LENGTH = 28;
        /// <summary>
        /// 4 length + 1 encoding + 3 flags + 4 id + 28 reserved = 40 bytes.
        /// </summary>
        const int c_PART_HEADER_LENGTH = 40;

        public MultipartMsgIterator(ByteBufferInputStream bbis, int payloadNumBytes)
        {
            d_isValid = true;
            d_bbis = bbis;
            d_payloadNumBytes = payloadNumBytes;
            d_numBytesConsumed = 0;
            // Reads the first part right away, so isValid() on a new iterator tells whether any
            // part exists.
            advance();
        }

        public bool isValid()
        {
            return d_isValid;
        }

        public bool next()
        {
            if (!d_isValid)
            {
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
            if (!d_isValid)
            {
                // New iterators should be created
                return false;
            }

            try
            {
                // Stops once the bytes consumed reach the payload size given by the caller; the
                // stream itself may hold more.
                if (d_numBytesConsumed >= d_payloadNumBytes)
                {
                    // No more parts
                    d_isValid = false;
                    return false;
                }
                // Get the part header
                d_currPartLength = d_bbis.ReadInt();

                d_currPartEncoding = d_bbis.ReadByte();
                // The three flag bytes are read and ignored.
                d_bbis.ReadByte();
                d_bbis.ReadByte();
                d_bbis.ReadByte();

                d_currentPartId = d_bbis.ReadInt();

                d_bbis.Skip(c_RESERVED_LENGTH);

                // Add up the number of bytes read
                d_numBytesConsumed += c_PART_HEADER_LENGTH;

                // Check if the sufficient number of bytes are available in the underlying stream.
                if (d_bbis.Available() >= d_currPartLength)
                {
                    // Set the data in ByteBuffer
                    d_currPartData = d_bbis.ByteBuffer.Slice();
                    // The slice starts at the current stream position and is limited to the part
                    // length. Skipping afterwards leaves the returned buffer unchanged.
                    d_currPartData.SetLimit(d_currPartLength);
                    d_bbis.Skip(d_currPartLength);

                    d_numBytesConsumed += d_currPartLength;
                }
                else
                {
                    // Since all of message is already read into memory, getting
                    // to the below (false) case will never happen.
                    // However, for streaming, this might occur without
                    // damaging anything.
                    d_isValid = false;
                }
            }
            catch (System.IO.IOException)
            {
                // A read error inside a part header ends the iteration rather than passing the
                // exception on.
                d_isValid = false;
            }
            return d_isValid;
        }
    }
}
