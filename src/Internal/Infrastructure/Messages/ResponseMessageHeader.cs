/*
 * Reads the fixed front of a response message from a ByteBufferInputStream and keeps the fields
 * for later reads through its accessors. streamIn must run first; until then every accessor
 * returns a default value of 0 or null.
 */
using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class ResponseMessageHeader
    {
        /// <summary>
        /// Values to compare against schemaEncoding().
        /// </summary>
        public class SchemaEncoding
        {
            public const Byte XSD = 0x0;
            public const Byte BDEM = 0x1;
            public const Byte APISCHEMA_BER = 0x2;
        }

        /// <summary>
        /// Field order on the wire: a version byte, a header length byte, the schema length as an
        /// unsigned short, one byte packing both encodings, a name length byte, then that many
        /// UTF-8 name bytes.
        /// </summary>
        public void streamIn(ByteBufferInputStream bbis)
        {
            d_version = bbis.ReadByte();
            d_headerNumBytes = (short)bbis.ReadByte();
            d_schemaNumBytes = bbis.ReadUnsignedShort();
            byte schemaEncodingAndPayloadEncoding = bbis.ReadByte();
            // The high nibble is the schema encoding and the low nibble the payload encoding. For
            // 0x21, (0x21 & 0xF0) >> 4 = 2 and 0x21 & 0x0F = 1.
            d_schemaEncoding = (byte)((schemaEncodingAndPayloadEncoding & SCHEMA_ENCODING_MASK) >> SCHEMA_ENCODING_SHIFT);
            d_payloadEncoding = (byte)(schemaEncodingAndPayloadEncoding & PAYLOAD_ENCODING);
            d_topLevelNameLength = (short)bbis.ReadByte();

            // A zero length gives an empty array and therefore an empty name.
            byte[] result = new byte[d_topLevelNameLength];
            bbis.Read(result);

            d_topLevelElementName = System.Text.Encoding.UTF8.GetString(result);
        }

        public short headerNumBytes() 
        {
            return d_headerNumBytes;
        }

        public byte payloadEncoding()
        {
            return d_payloadEncoding;
        }

        public byte schemaEncoding()
        {
            return d_schemaEncoding;
        }

        public int schemaNumBytes()
        {
            return d_schemaNumBytes;
        }

        public String topLevelElementName()
        {
            return d_topLevelElementName;
        }

        public short topLevelNameLength()
        {
            return d_topLevelNameLength;
        }

        public short version()
        {
            return d_version;
        }
        #region Private

        /// <summary>
        /// Equals 0xF0, the top four bits of the byte; PAYLOAD_ENCODING below equals 0x0F, the
        /// bottom four.
        /// </summary>
        const int SCHEMA_ENCODING_MASK = (1 << 7) + (1 << 6) + (1 << 5) + (1 << 4);
        const int SCHEMA_ENCODING_SHIFT = 4;
        const int PAYLOAD_ENCODING = (1 << 3) + (1 << 2) + (1 << 1) + (1 << 0);

        short d_version;
        short d_headerNumBytes;
        int d_schemaNumBytes;

        byte d_schemaEncoding;
        byte d_payloadEncoding;

        short d_topLevelNameLength;
        string d_topLevelElementName;

        #endregion
    }
}
