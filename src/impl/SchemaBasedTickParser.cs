/*
 * Splits one schema-based tick in a caller's stream into a schema-encoded part and, when flagged,
 * a trailing self-describing part. setSchemaBasedTickStream reads the header and works out how
 * many bytes are schema-encoded. It then points a private stream at those bytes, moves the
 * caller's stream past them, and hands any rest of the tick, up to the end position, to a reused
 * field iterator. The getters and resetSchemaBasedTickData only report on the most recent
 * setSchemaBasedTickStream call.
 */
using System;
using System.Diagnostics;

using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl
{
    class SchemaBasedTickParser
    {
        /// <summary>
        /// Keeps the low 24 bits of the int read in self-describing mode, which is the 3-byte
        /// length field; the header byte in the top 8 bits is dropped.
        /// </summary>
        private const int SCHEMA_ENCODED_BYTE_LENGTH_MASK = 0x00FFFFFF;
        /// <summary>
        /// The low nibble of the header byte gives the encoding, so a header byte of 0x83 yields
        /// encoding 3.
        /// </summary>
        private const Byte ENCODING_FORMAT_MASK = 0x0F;

        //bit values for format identification
        private const byte SELF_DESCRIBING_BIT_SHIFT = 7;
        /// <summary>
        /// 1 &lt;&lt; 7 is 0x80, the top bit of the header byte; 0x83 has it set and 0x03 does not.
        /// </summary>
        private const byte SELF_DESCRIBING_BIT_MASK = (1 << SELF_DESCRIBING_BIT_SHIFT);


        private const int ENCODED_BYTE_LENGTH_FIELD_LENGTH = 3;

        /// <summary>
        /// Created once in the constructor with no buffer, then pointed at a duplicate of the
        /// caller's buffer on every setSchemaBasedTickStream call.
        /// </summary>
        private ByteBufferInputStream d_encodedBytesBbis;
        private Encoding d_encoding;
        /// <summary>
        /// Stream position just after the header, where the schema-encoded bytes begin, in both
        /// modes.
        /// </summary>
        private int d_encodedBytesPosition;
        private int d_schemaEncodedBytesLength;
        private bool d_selfDescFlag;
        private SelfDescribingTickFieldIterator d_selfDescribingFieldsIterator;
        public SchemaBasedTickParser(ByteBufferInputStream bbis, int dataLength)
        {
            // Must exist before setSchemaBasedTickStream runs, because that method calls
            // setByteBuffer on it.
            d_encodedBytesBbis = new ByteBufferInputStream(null);
            setSchemaBasedTickStream(bbis, dataLength);
        }
        /// <summary>
        /// Hands back the private stream after calling skip with the offset saved by
        /// setSchemaBasedTickStream.
        /// </summary>
        public ByteBufferInputStream resetSchemaBasedTickData()
        {
            try {
                d_encodedBytesBbis.skip(0L, d_encodedBytesPosition);
            } catch(Exception e) {
                // Any failure from the stream becomes a SystemException that keeps the original as
                // its inner exception.
                throw new SystemException(e.Message, e);
            }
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
            // Taken before anything is read, so it marks the end of the whole tick, header
            // included.
            int endPosition = bbis.position() + dataLength;
            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                s_logger.verbose("setSchemaBasedTickStream: ");
                s_logger.verbose("endposition: " + endPosition + " bbis.position() = " + bbis.position() + " dataLength: " + dataLength);
            }
            // Peeked rather than read so that, in self-describing mode, readInt below still takes
            // this byte as part of its int.
            byte firstByte = bbis.peekByte();

            d_encoding = (Encoding)(byte)(firstByte & ENCODING_FORMAT_MASK);
            d_selfDescFlag = ((firstByte & SELF_DESCRIBING_BIT_MASK) == SELF_DESCRIBING_BIT_MASK);
            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                s_logger.verbose("setSchemaBasedTickStream: ");
                s_logger.verbose("d_encoding: " + d_encoding
                        + " d_selfDescFlag = " + d_selfDescFlag);
            }

            if (d_selfDescFlag)
            {
                // Takes the header byte together with the 3-byte length field. Example: if the
                // masked length is 14, the schema-encoded length becomes 14 - 3 - 1 = 10.
                int lengthField = bbis.readInt();
                //self-describing-bit, encoding type and field Length + byteLength
                //all fields belong to field "Length", so subtract byteLength as well.
                d_schemaEncodedBytesLength = 
                    (lengthField & SCHEMA_ENCODED_BYTE_LENGTH_MASK)
                    - ENCODED_BYTE_LENGTH_FIELD_LENGTH
                    - 1; //firstByte skipped for self-describing

                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    s_logger.verbose("setSchemaBasedTickStream: ");
                    s_logger.verbose("d_schemaEncodedBytesLength: " 
                            + d_schemaEncodedBytesLength);
                }

            }
            else
            {
                // In this mode the header is a single byte, so all of the remaining dataLength - 1
                // bytes are schema-encoded.
                bbis.readByte(); //This is the first byte(version, byte lengths bits, encoding) consumed
                d_schemaEncodedBytesLength = dataLength - 1;
            }

            // Recorded after the header is consumed and before the skip, so it always points at
            // the first encoded byte.
            d_encodedBytesPosition = bbis.position();
            ByteBuffer byteBuffer = bbis.byteBuffer().duplicate();
            d_encodedBytesBbis.setByteBuffer(byteBuffer);
            // Moves the caller's stream past the encoded bytes; in self-describing mode it then
            // sits at the first self-describing field.
            bbis.skip(d_schemaEncodedBytesLength);
            if (Logger.isLoggable(TraceLevel.Verbose))
            {
                s_logger.verbose("setSchemaBasedTickStream: ");
                s_logger.verbose("d_encodedBytesPosition: " + 
                        d_encodedBytesPosition 
                        + "d_schemaEncodedBytesLength: " 
                        + d_schemaEncodedBytesLength);
            }
            //for self-describing all fields till the end of event should be read
            if (d_selfDescFlag)
            {
                //41(dataLength) - 21(d_schemaEncodedBytesLength) - 3(lengthField) - 1(firstByte)
                int selfDescDataLength = dataLength - d_schemaEncodedBytesLength -
                    ENCODED_BYTE_LENGTH_FIELD_LENGTH - 1;
                if (Logger.isLoggable(TraceLevel.Verbose))
                {
                    s_logger.verbose("setSchemaBasedTickStream: ");
                    s_logger.verbose("selfDescDataLength: " + selfDescDataLength);
                }
                // With dataLength 30 and 10 encoded bytes, selfDescDataLength is 30 - 10 - 3 - 1 =
                // 16. When the flag is clear, an iterator from an earlier tick is left in place,
                // so check hasSelfDescribingFields before using selfDescribingFieldsIterator.
                if (d_selfDescribingFieldsIterator == null)
                {
                    d_selfDescribingFieldsIterator = new 
                        SelfDescribingTickFieldIterator(
                                bbis, selfDescDataLength, endPosition);
                }
                else
                {
                    // reuse it
                    d_selfDescribingFieldsIterator.setStream(bbis,
                            selfDescDataLength, endPosition);
                }
            }
        }

        private static readonly Logger s_logger = 
            Logger.getLogger("bravelor.SchemaBasedTickParser");
    }
}
