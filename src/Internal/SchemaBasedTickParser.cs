/*
 * Splits one tick's bytes into a schema-encoded part and an optional self-describing part.
 * setSchemaBasedTickStream runs from the constructor and can run again for later ticks. It reads a
 * header byte whose low four bits give the encoding and whose top bit marks self-describing
 * fields, works out how many schema-encoded bytes follow, records where they start and leaves the
 * caller's stream just past them. A duplicate of the buffer is kept for resetSchemaBasedTickData,
 * and the self-describing iterator is built once and then re-pointed at each new tick.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal
{
    internal class SchemaBasedTickParser
    {
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(SchemaBasedTickParser));
        private const int SCHEMA_ENCODED_BYTE_LENGTH_MASK = 0xffffff;
        private const byte ENCODING_FORMAT_MASK = 0x0f;
        private const byte SELF_DESCRIBING_BIT_SHIFT = 7;
        private const byte SELF_DESCRIBING_BIT_MASK = 0x80;
        private const int ENCODED_BYTE_LENGTH_FIELD_LENGTH = 3;
        /// <summary>
        /// Reused across calls; only its ByteBuffer is replaced each time a tick stream is set.
        /// </summary>
        private ByteBufferInputStream d_encodedBytesBbis = new ByteBufferInputStream(null);
        private Encoding d_encoding;
        private int d_encodedBytesPosition;
        private int d_schemaEncodedBytesLength;
        private bool d_selfDescFlag;
        private SelfDescribingTickFieldIterator d_selfDescribingFieldsIterator;
        public SchemaBasedTickParser(ByteBufferInputStream bbis, int dataLength)
        {
            setSchemaBasedTickStream(bbis, dataLength);
        }

        public ByteBufferInputStream resetSchemaBasedTickData()
        {
            // Relies on the start offset recorded by the most recent setSchemaBasedTickStream
            // call.
            d_encodedBytesBbis.Skip(0, d_encodedBytesPosition);
            return d_encodedBytesBbis;
        }

        public int schemaEncodedBytesLength()
        {
            return d_schemaEncodedBytesLength;
        }

        public Encoding encoding()
        {
            return d_encoding;
        }

        public bool hasSelfDescribingFields()
        {
            return d_selfDescFlag;
        }

        public SelfDescribingTickFieldIterator selfDescribingFieldsIterator()
        {
            return d_selfDescribingFieldsIterator;
        }

        public void setSchemaBasedTickStream(ByteBufferInputStream bbis, int dataLength)
        {
            // Taken before any read, so it marks the end of this tick's data and bounds the
            // self-describing iterator below.
            var endPosition = bbis.Position + dataLength;

            Logger.Verbose(
                "{0}: endposition: {1} bbis.position(): {2} dataLength: {3}",
                nameof(setSchemaBasedTickStream),
                endPosition,
                bbis.Position,
                dataLength);

            // Peeked, not read, because each branch below consumes the header byte itself.
            byte byteEncoding = bbis.PeekByte();
            d_encoding = (Encoding)(byte)(byteEncoding & ENCODING_FORMAT_MASK);
            d_selfDescFlag = ((byteEncoding & SELF_DESCRIBING_BIT_MASK) == SELF_DESCRIBING_BIT_MASK);

            Logger.Verbose("encoding: {0} selfDescFlag: {1}", d_encoding, d_selfDescFlag);

            if (d_selfDescFlag) {
                int schema = bbis.ReadInt();

                // ReadInt takes the header byte together with the length field, and the low 24
                // bits give a length that counts both the 3-byte field and the header. For
                // example, a masked value of 16 leaves 16 - 3 - 1 = 12 schema-encoded bytes.
                d_schemaEncodedBytesLength = (schema & SCHEMA_ENCODED_BYTE_LENGTH_MASK) - ENCODED_BYTE_LENGTH_FIELD_LENGTH - 1;
                Logger.Verbose("schemaEncodedBytesLength: {0}", d_schemaEncodedBytesLength);
            }
            else {
                bbis.ReadByte();
                // Without the flag, everything after the header byte is schema-encoded; for
                // example, a dataLength of 20 gives 19.
                d_schemaEncodedBytesLength = dataLength - 1;
            }

            d_encodedBytesPosition = bbis.Position;

            var encodedBytesBBuf = bbis.ByteBuffer.Duplicate();
            d_encodedBytesBbis.ByteBuffer = encodedBytesBBuf;
            // Leaves bbis at the first self-describing byte, which is where the iterator below
            // starts reading.
            bbis.Skip(d_schemaEncodedBytesLength);

            Logger.Verbose(
                "encodedBytesPosition: {0} d_schemaEncodedBytesLength: {1}", 
                d_encodedBytesPosition,
                d_schemaEncodedBytesLength);

            if (d_selfDescFlag) {
                // Only logged. For example, a dataLength of 30 with 12 schema-encoded bytes gives
                // 30 - 12 - 3 - 1 = 14.
                int selfDescDataLength = dataLength - d_schemaEncodedBytesLength - ENCODED_BYTE_LENGTH_FIELD_LENGTH - 1;
                Logger.Verbose("selfDescDataLength: {0}", selfDescDataLength);

                if (d_selfDescribingFieldsIterator == null) {
                    d_selfDescribingFieldsIterator = new SelfDescribingTickFieldIterator(bbis, endPosition);
                }
                else {
                    d_selfDescribingFieldsIterator.SetStream(bbis, endPosition);
                }
            }
        }
    }
}
