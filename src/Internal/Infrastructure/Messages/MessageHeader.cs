/*
 * Models the fixed 20-byte message header: it parses one from a ByteBufferInputStream, checks it
 * with validate, and writes the same layout to a ByteBufferOutputStream. The header, prolog and
 * context id lengths are kept in 4-byte words, while the packet length is in bytes and covers
 * prolog, payload and padding. setPayloadNumBytes and setContextIdNumWords keep those totals
 * consistent, but setPrologNumWords and setPacketNumBytes overwrite their own field without
 * adjusting the others. Equality compares every field, and the == and != operators reach Equals
 * only after their null checks.
 */
using System;
using System.IO;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class MessageHeader
    {
        private short d_versionMajor;
        private short d_versionMinor;
	    private MessageType d_messageType;
	    /// <summary>
	    /// Total packet size in bytes: prolog words times 4, plus payload bytes, plus padding
	    /// bytes.
	    /// </summary>
	    private long d_packetLength;
	    /// <summary>
	    /// Prolog length in words; it starts equal to the header length and grows with the context
	    /// id words.
	    /// </summary>
	    private int d_prologLength;
	    /// <summary>
	    /// Padding byte count; on the wire it shares byte 10 with the context id length.
	    /// </summary>
	    private byte d_payloadPadding;
	    private byte d_contextIdLength;
	    private short d_headerLength;
	    private uint d_serviceCode;
	    private Encoding d_payloadEncoding;
	    private Compression d_payloadCompression;
	    private short d_protocolId;
	    private short d_flags;

        private static readonly Logger Logger = LoggerCreator.CreateUnscoped(
            "MessageHeader");

        // message header payload padding masks and shifts
        private const int PAYLOAD_PADDING_MASK = 0xE0;
        /// <summary>
        /// Byte 10 keeps the padding count in its top two bits (shifted left by 6) and the context
        /// id length in the low bits of CONTEXT_LENGTH_MASK; padding 2 with one context word packs
        /// to 0x81.
        /// </summary>
        private const int PAYLOAD_PADDING_SHIFT = 6;

        // message header context ID length mask and shifts
        private const int CONTEXT_LENGTH_MASK = 0x3F;
        /// <summary>
        /// validate rejects a header whose context id length is below this.
        /// </summary>
        private const int CONTEXT_MIN_WORDS = 1;

        // current major version. 
        private const int START_MAJOR_VERSION = 1;

        /// <summary>
        /// Byte 16 packs the encoding into the low nibble and the compression into the high nibble;
        /// encoding 1 with compression 2 gives 0x21.
        /// </summary>
        private const byte PAYLOAD_ENCODING_MASK = 0x0F;
        private const byte PAYLOAD_COMPRESSION_MASK = 0xF0;
        private const int PAYLOAD_COMPRESSION_SHIFT = 4;

        // message header flags
        public const short PARTIAL_RESPONSE_FLAG_MASK = 0x01;
        private const short ACK_REQUESTED_FLAG_MASK   = 0x02;
        private const short SETUP_CIRCUIT_FLAG_MASK   = 0x04;
        private const short SOURCE_ROUTE_FLAG_MASK    = 0x08;
        private const short BUILD_ADDRESS_STACK_FLAG_MASK = 0x10;

        /// <summary>
        /// Size in bytes of the fixed part that streamIn and streamOut handle: five 4-byte words.
        /// </summary>
        public const sbyte HEADER_LENGTH = 20;

        public MessageHeader()
	    {
        }

	    /// <summary>
	    /// Convert.ToByte throws OverflowException for versions outside 0 to 255. Header and prolog
	    /// start at five words, and setPayloadNumBytes(0) sizes the packet for an empty payload.
	    /// The context id length stays 0, which validate rejects, so setContextIdNumWords must be
	    /// called before the header validates.
	    /// </summary>
	    public MessageHeader(short major, short minor, MessageType messageType,
				        uint serviceCode)
	    {
            d_versionMajor = Convert.ToByte(major);
            d_versionMinor = Convert.ToByte(minor);
		    d_messageType = messageType;
		    d_serviceCode = serviceCode;
		    d_headerLength = 5;
		    d_prologLength = d_headerLength;
		    d_packetLength = d_prologLength * 4;
		    setPayloadNumBytes(0);
	    }

	    // set byte 0
	    public void setMajorVersion(short major)
	    {
            d_versionMajor = Convert.ToByte(major);
	    }

	    // set byte 1
	    public void setMinorVersion(short minor)
	    {
            d_versionMinor = Convert.ToByte(minor);
	    }

	    // set bytes 2-3
	    public void setMessageType(MessageType messageType)
	    {
		    d_messageType = messageType;
	    }

	    // set bytes 12-15
	    public void setServiceCode(uint serviceCode)
	    {
		    d_serviceCode = serviceCode;
	    }

        // Discards the existing padding and sets the payload length to the
	    // specified 'numBytes' in bytes, then calculates the amount of
	    // padding required to word-align 'numBytes' and sets length of
        // payload padding.
	    public void setPayloadNumBytes(long numBytes)
	    {
		    d_payloadPadding = (byte)SystemUtilities.ComputeWordAlignedPaddingLength(numBytes);
		    // Rebuilt from the current prolog words: with a 6-word prolog and a 10-byte payload
		    // this is 24 + 10 plus the computed padding, which payloadNumBytes later subtracts
		    // back out.
		    d_packetLength = (d_prologLength << 2) + numBytes + d_payloadPadding;
	    }

	    // set bytes 4-7
	    public void setPacketNumBytes(long numBytes)
	    {
		    // Overwrites the total without touching padding or prolog; Convert.ToUInt32 throws
		    // OverflowException for a negative value.
		    d_packetLength = Convert.ToUInt32(numBytes);
	    }

	    // set bytes 8-9
	    public void setPrologNumWords(int numWords)
	    {
		    // Convert.ToUInt16 throws OverflowException outside 0 to 65535.
		    d_prologLength = Convert.ToUInt16(numWords);
	    }

        // Discards the existing padding and replaces associated length fields w/ new length
        public void setContextIdNumWords(byte numWords)
        {
            // Adjusts by the difference from the old length, so repeated calls stay consistent.
            // From prolog 5 and packet 20 with no context, setting 1 word gives prolog 6 and
            // packet 24; then setting 2 gives prolog 7 and packet 28. The header length is
            // unchanged, so validate still needs the value below headerNumWords().
            byte oldNumWords = d_contextIdLength;

            d_contextIdLength = numWords;
            // replace old length bytes in all sums
            d_packetLength = d_packetLength - (oldNumWords << 2) + (numWords << 2);
            d_prologLength = d_prologLength - oldNumWords + numWords;
        }

        // set byte 16.bits 0-3
        public void setPayloadEncoding(Encoding encoding)
        {
            d_payloadEncoding = encoding;
        }

        // set byte 16.bits 4-7
        public void setPayloadCompression(Compression compression)
        {
            d_payloadCompression = compression;
        }

        // set byte 17
	    public void setProtocolId(short protocolId)
	    {
		    d_protocolId = protocolId;
	    }

        // set bytes 18-19
	    public void setFlags(short flags)
	    {
		    d_flags = flags;
	    }

	    public void setPartialResponseFlag(bool isPartialResponse)
	    {
		    // Setting ORs the mask in and clearing ANDs with its complement, so other flag bits
		    // are untouched; clearing this bit in flags 0x03 leaves 0x02.
		    if (isPartialResponse)
		    {
			    d_flags |= PARTIAL_RESPONSE_FLAG_MASK;
		    }
		    else
		    {
			    d_flags &= unchecked((short) ~PARTIAL_RESPONSE_FLAG_MASK);
		    }
	    }

        public void setAckRequestedFlag(bool isAckRequested)
        {
            if (isAckRequested)
            {
                d_flags |= ACK_REQUESTED_FLAG_MASK;
            }
            else
            {
                d_flags &= unchecked((short)~ACK_REQUESTED_FLAG_MASK);
            }
        }
	    
        public void setCircuitSetupRequestFlag(bool isCircuitRequested)
        {
            if (isCircuitRequested)
            {
                d_flags |= SETUP_CIRCUIT_FLAG_MASK;
            }
            else
            {
                d_flags &= unchecked((short)~SETUP_CIRCUIT_FLAG_MASK);
            }
        }

        public void setSourceRouteFlag(bool sourceRoute)
        {
            if (sourceRoute)
            {
                d_flags |= SOURCE_ROUTE_FLAG_MASK;
            }
            else
            {
                d_flags &= unchecked((short)~SOURCE_ROUTE_FLAG_MASK);
            }
        }

        public void setBuildAddressStackFlag(bool buildAddressStack)
        {
            if (buildAddressStack)
            {
                d_flags |= BUILD_ADDRESS_STACK_FLAG_MASK;
            }
            else
            {
                d_flags &= unchecked((short)~BUILD_ADDRESS_STACK_FLAG_MASK);
            }
        }

        /// <summary>
        /// Reads in wire order: bytes 0-1 versions, 2-3 message type, 4-7 packet length, 8-9 prolog
        /// words, 10 padding and context id, 11 header words, 12-15 service code, 16 encoding and
        /// compression, 17 protocol id, 18-19 flags. Fields are overwritten before validation, so
        /// after an IOException this object holds the rejected values.
        /// </summary>
        public void streamIn(ByteBufferInputStream bbis)
        {
            // stream in the required fields
            d_versionMajor = bbis.ReadByte();
            d_versionMinor = bbis.ReadByte();
            d_messageType = (MessageType) bbis.ReadUnsignedShort();
            d_packetLength = bbis.ReadInt();
            d_prologLength = bbis.ReadUnsignedShort();
            byte payloadPaddingByte = bbis.ReadByte();
            // Splits byte 10: a byte of 0x81 yields padding 2 and context id length 1.
            d_payloadPadding = (byte)((payloadPaddingByte & PAYLOAD_PADDING_MASK & 0xFF) >> PAYLOAD_PADDING_SHIFT);
            d_contextIdLength = (byte)(payloadPaddingByte & CONTEXT_LENGTH_MASK);
            d_headerLength = bbis.ReadByte();
            d_serviceCode = (uint) bbis.ReadInt();
            byte encodingByte = bbis.ReadByte();
            d_payloadEncoding = (Encoding)(encodingByte & PAYLOAD_ENCODING_MASK);
            d_payloadCompression = (Compression) ((encodingByte & PAYLOAD_COMPRESSION_MASK) >> PAYLOAD_COMPRESSION_SHIFT);
            d_protocolId = bbis.ReadByte();
            d_flags = bbis.ReadShort();

            // On failure, a hex dump of the whole buffer up to its limit is built only when
            // warning logging is enabled; IOException is thrown either way.
            if (0 != validate())
            {
                if (Logger.IsLoggable(System.Diagnostics.TraceLevel.Warning))
                {
                    StringBuilder hexDump = new StringBuilder();

                    hexDump.Append("\r\n");
                    PrintUtil.hexDump(hexDump, bbis.ByteBuffer.Array(), 0, bbis.ByteBuffer.Limit);

                    Logger.Warning("Bad packet received...{0}{1}", Environment.NewLine, hexDump, null);
                }

                throw new IOException("Header validation failed");
            }

            //if number of words is > 5
            //lets look ahead and stream in additional
            if ((headerNumWords() * 4) > 20)
            {
                // Header words beyond the fixed five are read and discarded: a 7-word header skips
                // 28 - 20 = 8 bytes. Validation runs first, so a header longer than the prolog
                // never reaches this skip.
                byte[] aheadBuf = new byte[headerNumWords() * 4 - 20];
                bbis.Read(aheadBuf);
            }
            
        }

        public short majorVersion()
        {
            return d_versionMajor;
        }

        public short minorVersion()
        {
            return d_versionMinor;
        }

        public MessageType messageType()
        {
            return d_messageType;
        }

        public uint serviceCode()
        {
            return d_serviceCode;
        }

        public long packetNumBytes()
        {
            return d_packetLength;
        }

        public int prologNumWords()
        {
            return d_prologLength;
        }

        public short headerNumWords()
        {
            return d_headerLength;
        }

        public long payloadNumBytes()
        {
            // Derived, not stored: packet 36 bytes, prolog 6 words and padding 2 give 36 - 24 - 2
            // = 10.
            return (d_packetLength - (d_prologLength << 2) - paddingNumBytes());
        }

        public int paddingNumBytes()
        {
            return d_payloadPadding;
        }

        public byte contextIdNumWords()
        {
            return d_contextIdLength;
        }

        public Encoding payloadEncoding()
        {
            return d_payloadEncoding;
        }

        // return payload's compression method
        public Compression payloadCompression()
        {
            return d_payloadCompression;
        }

        public short protocolId()
        {
            return d_protocolId;
        }

        public short flags()
        {
            return d_flags;
        }

        public bool isPartialResponse()
        {
            return (d_flags & PARTIAL_RESPONSE_FLAG_MASK) != 0;
        }

        public bool isAckRequested()
        {
            return (d_flags & ACK_REQUESTED_FLAG_MASK) != 0;
        }

        public bool isCircuitSetupRequested()
        {
            return (d_flags & SETUP_CIRCUIT_FLAG_MASK) != 0;
        }

        public bool isSourceRouteEnabled()
        {
            return (d_flags & SOURCE_ROUTE_FLAG_MASK) != 0;
        }

        // return boolean value indicating whether buildAddressStack flags is set
        public bool isBuildAddressStackEnabled()
        {
            return (d_flags & BUILD_ADDRESS_STACK_FLAG_MASK) != 0;
        }

        /// <summary>
        /// Writes the 20 fixed bytes in the order streamIn reads them.
        /// </summary>
        public void streamOut(ByteBufferOutputStream bbos)
        {
            // stream out the required fields
            bbos.WriteByte((byte) d_versionMajor);
            bbos.WriteByte((byte)d_versionMinor);
            bbos.WriteShort((short) (uint)d_messageType);
            bbos.WriteInt((int)d_packetLength);
            bbos.WriteShort((short)d_prologLength);
            
            // generate byte 10: (PayloadPaddingSize << 6) | ContextIDLength
            byte payloadPaddingByte = d_contextIdLength;
            // Padding goes into the top two bits, ORed over the context id length: padding 3 with
            // context 4 gives 0xC4.
            payloadPaddingByte |= unchecked ((byte) ((d_payloadPadding << PAYLOAD_PADDING_SHIFT)
                                    & PAYLOAD_PADDING_MASK));

            bbos.WriteByte(payloadPaddingByte);
            bbos.WriteByte((byte)d_headerLength);
            bbos.WriteInt((int)d_serviceCode);

            // Each value is masked to 4 bits before packing, so enum values above 15 lose their
            // high bits.
            byte encodingByte = (byte)((byte)d_payloadEncoding & PAYLOAD_ENCODING_MASK);
            encodingByte |= (byte)(((byte)d_payloadCompression << PAYLOAD_COMPRESSION_SHIFT) 
                                    & PAYLOAD_COMPRESSION_MASK);

            bbos.WriteByte(encodingByte);
            bbos.WriteByte((byte)d_protocolId);
            bbos.WriteShort(d_flags);
        
        }

        /// <summary>
        /// Returns 0 when consistent. It returns -1 for a negative version or fewer than five
        /// header words, -2 when the header exceeds the prolog or the prolog bytes exceed the
        /// packet, and -3 when the context id length is zero or not below the header words. Header
        /// 5, prolog 6, packet 24 and context 1 give 0; context 5 would give -3.
        /// </summary>
        public int validate()
        {
            if (0 > majorVersion() || 0 > minorVersion())
            {
                return -1;    // RETURN
            }

            if (headerNumWords() < 5)
            {
                return -1;   // RETURN
            }

            if (headerNumWords() > prologNumWords() ||
                prologNumWords() * 4 > packetNumBytes())
            {
                return -2;        // RETURN
            }

            if (contextIdNumWords() < CONTEXT_MIN_WORDS ||
                contextIdNumWords() >= headerNumWords())
            {
                return -3;        //RETURN
            }

            return 0;
        }

        public override bool Equals(object obj)
        {
            // The left == null test goes through the overloaded operator, whose reference checks
            // return before calling Equals, so there is no recursion.
            MessageHeader left = obj as MessageHeader;

            if (left == null)
            {
                return false;
            }

            return (d_versionMajor == left.d_versionMajor
                && d_versionMinor == left.d_versionMinor
                && d_messageType == left.d_messageType
                && d_serviceCode == left.d_serviceCode
                && d_headerLength == left.d_headerLength
                && d_prologLength == left.d_prologLength
                && d_contextIdLength == left.d_contextIdLength
                && d_packetLength == left.d_packetLength
                && d_protocolId == left.d_protocolId
                && d_flags == left.d_flags
                && d_payloadEncoding == left.d_payloadEncoding
                && d_payloadCompression == left.d_payloadCompression
                && d_payloadPadding == left.d_payloadPadding);
        }

        /// <summary>
        /// Hashes a subset of the fields Equals compares, so equal headers hash equally; + binds
        /// tighter than ^, so (major &lt;&lt; 16) + minor is combined first.
        /// </summary>
        public override int GetHashCode()
        {
            return (d_versionMajor << 16) + d_versionMinor             
                ^ (int)d_messageType 
                ^ d_serviceCode.GetHashCode()
                ^ d_packetLength.GetHashCode()
                ^ d_protocolId
                ^ d_flags;
        }

        public static bool operator ==(MessageHeader a, MessageHeader b)
        {
            // The reference check makes two nulls equal; exactly one null is unequal; otherwise
            // fields are compared through Equals.
            if (Object.ReferenceEquals(a, b)) 
            {
                return true;
            }

            if(Object.ReferenceEquals(a, null) 
                || Object.ReferenceEquals(b, null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(MessageHeader a, MessageHeader b)
        {
            return !(a == b);
        }
    }
}
