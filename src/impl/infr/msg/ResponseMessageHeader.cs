/*
 * Parses a response message header from a ByteBufferInputStream in a fixed order. The fields are a
 * version byte, a header-length byte, a 16-bit schema length, one byte split into schema and
 * payload encodings, a name-length byte, then that many ASCII bytes of top-level element name.
 * streamIn must run before the accessors mean anything; until then they return field defaults.
 */
using System.Text;

using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class ResponseMessageHeader
    {
        public class SchemaEncoding
        {
            /// <summary>
            /// Named values for the 4-bit schema encoding that streamIn reads.
            /// </summary>
            public const byte XSD = 0;
            public const byte BDEM = 1;
            public const byte APISCHEMA_BER = 2;
        }

        public void streamIn(ByteBufferInputStream bbis)
        {
            d_version = bbis.readByte();
            d_headerNumBytes = bbis.readByte();
            d_schemaNumBytes = bbis.readUshort();

            byte b = bbis.readByte();
            // The high nibble is the schema encoding and the low nibble the payload encoding; byte
            // 0x21 gives schema 2 and payload 1.
            d_schemaEncoding = (byte)((b & SCHEMA_ENCODING_MASK) >> SCHEMA_ENCODING_SHIFT);
            d_payloadEncoding = (byte)(b & PAYLOAD_ENCODING);

            d_topLevelNameLength = bbis.readByte();

            // A buffer of the advertised length is filled by read and decoded as ASCII, and a
            // length of 0 yields an empty name.
            byte[] rawElementName = new byte[d_topLevelNameLength];
            bbis.read(rawElementName);
            d_topLevelElementName = System.Text.Encoding.ASCII.GetString(rawElementName);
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

        public string topLevelElementName()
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

        const int SCHEMA_ENCODING_MASK = 0xf0;
        const int SCHEMA_ENCODING_SHIFT = 4;
        const int PAYLOAD_ENCODING = 0xf;

        // Attributes:
        short d_version;                // header version
        short d_headerNumBytes;         // header's length in bytes
        int d_schemaNumBytes;           // schema's length in bytes
        byte d_schemaEncoding;          // schema encoding
        byte d_payloadEncoding;         // payload encoding
        short d_topLevelNameLength;     // length of top level element's name
        string d_topLevelElementName;   // Top level element's name
    }
}
