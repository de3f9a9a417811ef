/*
 * Holds the fixed 20-byte header of an SMP packet and converts it to and from a byte stream. The
 * constructor and setters keep three lengths in step: the header and prolog lengths counted in
 * 4-byte words, and the packet length in bytes. The packet length covers the prolog, the payload
 * and 0–3 padding bytes that round the payload up to a word boundary. streamIn reads the fields in
 * wire order, runs validate and throws if it fails, then skips any header words beyond the 20
 * bytes this class knows; streamOut writes the same fields in the same order. A header fails
 * validate while its context id length is below one word, and both constructors leave it at zero.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.io;
using System.Text;

namespace Talrotrolp.Bravelor.impl.infr.msg
{

/// <summary>
/// This class provides the header of a StandardMessagingProtocol (SMP) message. 
/// 
/// SMP is a message format used to wrap sequences of variable length application
/// specific messages in a simple standardized protocol.  It allows for adding 
/// extra headers and trailers, to support a variety of features, including 
/// security information or caching for future replay of data.
/// </summary>
    class MessageHeader
    {
        /// MessageHeader packet field masks

        private const int PAYLOAD_PADDING_MASK = 0xE0;
        /// <summary>
        /// Padding shares one byte with the context id length. On output it is shifted left by this
        /// amount and masked with PAYLOAD_PADDING_MASK; on input it is masked and shifted right.
        /// The low six bits (CONTEXT_LENGTH_MASK) hold the context id word count.
        /// </summary>
        private const int PAYLOAD_PADDING_SHIFT = 6;
        private const int CONTEXT_LENGTH_MASK = 0x3F;
        /// <summary>
        /// validate rejects a context id shorter than this many words.
        /// </summary>
        private const int CONTEXT_MIN_WORDS = 1;
        private const int START_MAJOR_VERSION = 1;
        /// <summary>
        /// Encoding goes in the low four bits and compression in the high four bits of one byte;
        /// for example encoding 2 with compression 1 is written as 0x12.
        /// </summary>
        private const byte PAYLOAD_ENCODING_MASK = 0x0F;
        private const byte PAYLOAD_COMPRESSION_MASK = 0xF0;
        private const int PAYLOAD_COMPRESSION_SHIFT = 4;
        /// <summary>
        /// Bytes per word. Header, prolog and context id lengths are counted in words and
        /// multiplied by this, or shifted left by 2, to get bytes.
        /// </summary>
        private const int WORD_SIZE = 4;

        /// Flag masks
        public const short  PARTIAL_RESPONSE_FLAG_MASK = 0x0001;
        /// <summary>
        /// Each flag mask is one bit of d_flags. The set...Flag methods set or clear only that bit,
        /// and the is... accessors test it, leaving the other bits unchanged.
        /// </summary>
        private const short ACK_REQUESTED_FLAG_MASK    = 0x0002;
        private const short SETUP_CIRCUIT_FLAG_MASK    = 0x0004;
        private const short SOURCE_ROUTE_FLAG_MASK     = 0x0008;
        private const short BUILD_ADDRESS_STACK_FLAG_MASK = 0x0010;

        ///MessageHeader fields
        private short    d_versionMajor;
        private short    d_versionMinor;
        private int      d_messageType;
        /// <summary>
        /// Total packet size in bytes: prolog words times four, plus payload bytes, plus payload
        /// padding.
        /// </summary>
        private long     d_packetLength;
        /// <summary>
        /// Prolog size in words, made of the fixed header words plus the context id words;
        /// setContextIdNumWords shifts it by the change in context words.
        /// </summary>
        private int      d_prologLength;
        /// <summary>
        /// Bytes (0–3) that follow the payload so that it ends on a multiple of four.
        /// </summary>
        private byte     d_payloadPadding;
        private byte     d_contextIdLength;
        /// <summary>
        /// Header size in words as sent on the wire; streamIn skips any words beyond HEADER_LENGTH
        /// / WORD_SIZE.
        /// </summary>
        private short    d_headerLength;
        private long     d_serviceCode;
        private Encoding d_payloadEncoding;
        private Compression d_payloadCompression;
        private short    d_protocolId;
        private short    d_flags;

        /// <summary>
        /// Byte size of the fields that streamIn reads and streamOut writes: 1+1+2+4+2+1+1+4+1+1+2
        /// = 20, i.e. 5 words.
        /// </summary>
        public static readonly SByte HEADER_LENGTH = 20;
        private static readonly Logger s_logger =
            Logger.getLogger("bravelor.infr.MessageHeader");



        ///CTORs
        public MessageHeader()
        {
        }

        public MessageHeader(
               short major,
               short minor,
               int   messageType,
               long  serviceCode)
        {
            // Convert.ToByte, ToUInt16 and ToUInt32 throw OverflowException when a value is
            // negative or too large for its wire field, e.g. a major version of 300 or a message
            // type of 70000.
            d_versionMajor      = System.Convert.ToByte(major);
            d_versionMinor      = System.Convert.ToByte(minor);
            d_messageType       = System.Convert.ToUInt16(messageType);
            d_serviceCode       = System.Convert.ToUInt32(serviceCode);
            // With HEADER_LENGTH 20, the header and prolog both start at 5 words, and the packet
            // starts at 20 bytes with no payload and no padding.
            d_headerLength      = (short)(HEADER_LENGTH / WORD_SIZE);

            ///Set prolog length to this header length, by default (padded to 4 byte boundary).
            d_prologLength      = d_headerLength;
            ///Set packet length to default prolog length, by default, added to the default payload length of zero.
            d_packetLength      = d_prologLength * WORD_SIZE;
            ///Update the default packet length to be based on the default payload length, by default zero.
            setPayloadNumBytes(0);
        }



        /// Set-ers
        public void setMajorVersion(short major)
        {System.Diagnostics.Trace.Assert(major >= 1);
            // The Trace.Assert above rejects versions below 1, and Convert.ToByte still throws for
            // values over 255.
            d_versionMajor = System.Convert.ToByte(major); }

        public void setMinorVersion(short minor)
        { d_versionMinor = System.Convert.ToByte(minor); }

        public void setMessageType(int messageType)
        { d_messageType = System.Convert.ToUInt16(messageType); }

        public void setServiceCode(long serviceCode)
        { d_serviceCode = System.Convert.ToUInt32(serviceCode); }

        /// Update packet length in prolog header to set this number of payload bytes.
        public void setPayloadNumBytes(long numBytes)
        {
            // Padding is the distance to the next multiple of four: 13 bytes gives 13 & 3 = 1, so
            // 3 padding bytes, while 12 gives 0.
            d_payloadPadding = (byte)((numBytes & 0x3) != 0 ? 4 - (numBytes & 0x3) : 0);
            // Rebuilt from the current prolog length: with a 6-word prolog and 13 payload bytes it
            // becomes 24 + 13 + 3 = 40. A later setPrologNumWords leaves this value unchanged.
            d_packetLength   = (d_prologLength << 2) + numBytes + d_payloadPadding;
        }

        /// Set the total packet length to these number of bytes, allowing for end of packet padding to be added
        public void setPacketNumBytes(long numBytes)
        { d_packetLength = System.Convert.ToUInt32(numBytes); }

        /// Set length of prolog header to these number of words (packet length unaffected) (including context Id size).
        public void setPrologNumWords(int numWords)
        { d_prologLength = System.Convert.ToUInt16(numWords); }

        /// Set the length of the context Id portion of the header to these number of words, adjusting packet and prolog lengths.
        public void setContextIdNumWords(byte numWords)
        {
            // Only the difference between the old and new context sizes is applied, so the payload
            // part of the packet length is kept. Going from 0 to 2 words on a new header moves the
            // prolog from 5 to 7 words and the packet from 20 to 28 bytes.
            byte lastContextSize = d_contextIdLength;
            d_contextIdLength    = numWords;
            d_packetLength       = d_packetLength - (lastContextSize << 2) + (numWords << 2);
            d_prologLength       = d_prologLength - lastContextSize + numWords;
        }

        public void setPayloadEncoding(Encoding encoding)
        { d_payloadEncoding = encoding; }

        public void setPayloadCompression(Compression compression)
        { d_payloadCompression = compression; }

        public void setProtocolId(short protocolId)
        { d_protocolId = protocolId; }

        public void setFlags(short flags)
        { d_flags = flags;}

        public void setPartialResponseFlag(bool isPartialResponse)
        {
            if (isPartialResponse)
                d_flags |=  PARTIAL_RESPONSE_FLAG_MASK;
            else
                d_flags &= ~PARTIAL_RESPONSE_FLAG_MASK;
        }

        public void setAckRequestedFlag(bool isAckRequested)
        {
            if (isAckRequested)
                d_flags |=  ACK_REQUESTED_FLAG_MASK;
            else
                d_flags &= ~ACK_REQUESTED_FLAG_MASK;
        }

        public void setCircuitSetupRequestFlag(bool isCircuitRequested)
        {
            if (isCircuitRequested)
                d_flags |=  SETUP_CIRCUIT_FLAG_MASK;
            else
                d_flags &= ~SETUP_CIRCUIT_FLAG_MASK;
        }

        public void setSourceRouteFlag(bool sourceRoute)
        {
            if (sourceRoute)
                d_flags |=  SOURCE_ROUTE_FLAG_MASK;
            else
                d_flags &= ~SOURCE_ROUTE_FLAG_MASK;
        }

        public void setBuildAddressStackFlag(bool buildAddressStack)
        {
            if (buildAddressStack)
                d_flags |=  BUILD_ADDRESS_STACK_FLAG_MASK;
            else
                d_flags &= ~BUILD_ADDRESS_STACK_FLAG_MASK;
        }

        ///Stream IO
        public void streamIn(ByteBufferInputStream bbis)
        {
            // Each read advances the stream, so this order must match streamOut field for field.
            d_versionMajor       = bbis.readByte();
            d_versionMinor       = bbis.readByte();
            d_messageType        = bbis.readUshort();
            d_packetLength       = bbis.readInt();
            d_prologLength       = bbis.readUshort();
            byte ctxpadding      = bbis.readByte();

            d_payloadPadding     = (byte)((ctxpadding & PAYLOAD_PADDING_MASK & 0xFF) >> PAYLOAD_PADDING_SHIFT);
            d_contextIdLength    = (byte)(ctxpadding & CONTEXT_LENGTH_MASK);

            d_headerLength       = bbis.readByte();
            // The 32-bit service code is masked with 0xFFFFFFFF so that a value with its top bit
            // set stays positive in the long field.
            d_serviceCode        = bbis.readInt() & 0xFFFFFFFFL;
            byte compenc         = bbis.readByte();

            d_payloadEncoding    = (Encoding)(compenc & PAYLOAD_ENCODING_MASK);
            d_payloadCompression = (Compression)((compenc & PAYLOAD_COMPRESSION_MASK) >> PAYLOAD_COMPRESSION_SHIFT);
            d_protocolId         = bbis.readByte();

            d_flags              = bbis.readShort();

            // On failure the whole buffer, from offset 0 to its limit, is hex-dumped into the log
            // before IOException is thrown. The fields already read remain set on this object.
            if (0 != validate())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\r\n");
                PrintUtil.hexDump(sb,bbis.byteBuffer().array(), 0, bbis.byteBuffer().Limit);
                s_logger.warning("Bad packet received...");
                s_logger.warning(sb.ToString());

                throw new System.IO.IOException("Header validation failed");
            }

            /// For future protocol versions, if header length is longer than this implementation,
            /// read that many bytes from the input stream and discard them. 
            if (headerNumWords() * WORD_SIZE > HEADER_LENGTH)
            {
                // Example: a 7-word header is 28 bytes, so the 8 bytes after the known 20 are read
                // into a scratch array and dropped.
                int extraHeaderLength = headerNumWords() * WORD_SIZE - HEADER_LENGTH;
                byte[] paddingBytes = new byte[extraHeaderLength];
                bbis.read(paddingBytes); 
            }
        }



        /// Accessors
        public short majorVersion()
        { return d_versionMajor; }

        public short minorVersion()
        { return d_versionMinor; }

        public int messageType()
        { return d_messageType; }

        public long serviceCode()
        { return d_serviceCode; }

        public long packetNumBytes()
        { return d_packetLength; }

        public int prologNumWords()
        { return d_prologLength; }

        public short headerNumWords()
        { return d_headerLength; }

        /// <summary>
        /// Reverses setPayloadNumBytes by taking packet bytes minus prolog bytes minus padding,
        /// e.g. 40 - 24 - 3 = 13.
        /// </summary>
        public long payloadNumBytes()
        { return d_packetLength - (d_prologLength << 2) - (paddingNumBytes()); }

        public int paddingNumBytes()
        { return d_payloadPadding; }

        public byte contextIdNumWords()
        { return d_contextIdLength; }

        public Encoding payloadEncoding()
        { return d_payloadEncoding; }

        public Compression payloadCompression()
        { return d_payloadCompression; }

        public short protocolId()
        { return d_protocolId; }

        public short flags()
        { return d_flags; }

        public bool isPartialResponse()
        { return (d_flags & PARTIAL_RESPONSE_FLAG_MASK)  != 0; }

        public bool isAckRequested()
        { return (d_flags & ACK_REQUESTED_FLAG_MASK)     != 0; }

        public bool isCircuitSetupRequested()
        { return (d_flags & SETUP_CIRCUIT_FLAG_MASK)     != 0; }

        public bool isSourceRouteEnabled()
        { return (d_flags & SOURCE_ROUTE_FLAG_MASK)      != 0; }

        public bool isBuildAddressStackEnabled()
        { return (d_flags & BUILD_ADDRESS_STACK_FLAG_MASK) != 0; }



        /// Output stream IO
        public void streamOut(ByteBufferOutputStream bbos)
        {
            bbos.writeByte((byte)d_versionMajor);
            bbos.writeByte((byte)d_versionMinor);
            bbos.writeShort((short)d_messageType);
            bbos.writeInt((int)d_packetLength);
            bbos.writeShort((short)d_prologLength);

            // Context id length goes in the low six bits and the padding is shifted into the upper
            // bits, the inverse of the split done in streamIn.
            byte ctxpadding = d_contextIdLength;
            ctxpadding |= (byte)(d_payloadPadding << PAYLOAD_PADDING_SHIFT & PAYLOAD_PADDING_MASK);;
            bbos.writeByte(ctxpadding);

            bbos.writeByte((byte)d_headerLength);
            bbos.writeInt((int)d_serviceCode);

            byte compenc = (byte)((byte)d_payloadEncoding & PAYLOAD_ENCODING_MASK);
            compenc |= (byte)((byte)d_payloadCompression << PAYLOAD_COMPRESSION_SHIFT & PAYLOAD_COMPRESSION_MASK);;
            bbos.writeByte(compenc);

            bbos.writeByte((byte)d_protocolId);

            bbos.writeShort(d_flags);
        }

        /// General
        public int validate()
        {
            // Returns -1 for a negative version or a header shorter than 5 words. Returns -2 when
            // the header is longer than the prolog or the prolog is longer than the packet, and -3
            // when the context id is under one word or not smaller than the header. Returns 0
            // otherwise; the checks run in that order, so only the first failure is reported.
            if (majorVersion() < 0 || minorVersion() < 0)
            { return -1; }
            if (headerNumWords() < HEADER_LENGTH / WORD_SIZE)
            { return -1; }
            if (headerNumWords() > prologNumWords() || prologNumWords()*WORD_SIZE > packetNumBytes())
            { return -2; }
            if (contextIdNumWords() < CONTEXT_MIN_WORDS || contextIdNumWords() >= headerNumWords())
            { return -3; }

            return 0;
        }

        /// <summary>
        /// Compares all thirteen fields, padding and encoding included, and returns false for null
        /// or for any object that is not a MessageHeader.
        /// </summary>
        public override bool Equals(object obj)
        {
            MessageHeader other = obj as MessageHeader;
            if(other == null)
            {
                return false;
            }

            bool b =
                  (d_versionMajor         == other.d_versionMajor)       &&
                  (d_versionMinor         == other.d_versionMinor)       &&
                  (d_messageType          == other.d_messageType)        &&
                  (d_serviceCode          == other.d_serviceCode)        &&
                  (d_headerLength         == other.d_headerLength)       &&
                  (d_prologLength         == other.d_prologLength)       &&
                  (d_contextIdLength      == other.d_contextIdLength)    &&
                  (d_packetLength         == other.d_packetLength)       &&
                  (d_protocolId           == other.d_protocolId)         &&
                  (d_flags                == other.d_flags)              &&
                  (d_payloadEncoding      == other.d_payloadEncoding)    &&
                  (d_payloadCompression   == other.d_payloadCompression) &&
                  (d_payloadPadding       == other.d_payloadPadding);
            return b;
        }

        /// <summary>
        /// Mixes only a subset of the fields that Equals compares, so equal headers always hash
        /// alike, while headers that differ only in the other fields collide.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = d_versionMajor << 16;
            hash += d_versionMinor;
            hash ^= d_messageType;
            hash ^= d_serviceCode.GetHashCode();
            hash ^= d_packetLength.GetHashCode();
            hash ^= d_protocolId;
            hash ^= d_flags;
            return hash;
        }

        public static bool operator == (MessageHeader a, MessageHeader b)
        {
            // The same reference, including both null, counts as equal. Casting to object for the
            // null test keeps this operator from calling itself.
            if (Object.ReferenceEquals(a, b)) { return true; }
            if (((object)a == null) || ((object)b == null)) { return false; }
            return a.Equals(b);
        }

        public static bool operator != (MessageHeader a, MessageHeader b)
        {
            return !(a == b);
        }
    }
}
