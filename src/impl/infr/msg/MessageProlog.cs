/*
 * Holds a message prolog: a header, a context id made of 4-byte words, and two option lists, one
 * of MessageOption objects and one of raw byte arrays. Each append or remove of an option also
 * moves the header's prolog word count and packet byte count by the option's size, so the header
 * keeps describing what streamOut will write. streamOut writes the header, the context id, the
 * MessageOption list and then the raw arrays. streamIn rebuilds the header, context id and
 * MessageOption list from a stream, using the header's word counts to know how many option bytes
 * follow. Equality and hashing cover the header, the context id and both option lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.compat.util;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg.options;

namespace Talrotrolp.Bravelor.impl.infr.msg {

    /// <summary>
    /// Encapsulates the construction and interrogation of the message's
    /// prolog.
    /// </summary>
    ///
    internal sealed class MessageProlog: ByteBufferStreamable {
        // CLASS CONSTANTS
        public const short MAJOR_VERSION = 1;
        public const short MINOR_VERSION = 5;
        /// <summary>
        /// Upper limit, 63, for a context id length in words; both context id setters that take a
        /// word count reject anything larger.
        /// </summary>
        private const byte MAX_6BIT_VALUE = 0x3f;

        // INSTANCE DATA
        MessageHeader d_header;
        byte[] d_contextId;
        List<MessageOption> d_options;
        /// <summary>
        /// Raw option arrays are kept apart from d_options and are always streamed after them;
        /// findOption and removeOption never look in this list.
        /// </summary>
        List<byte[]> d_hexBinOptions;

        /// <summary>Create an empty message prolog with default
        /// version, message type and service code.</summary>
        public MessageProlog()
            : this(0, 0) {}

        public MessageProlog(
            int messageType,
            long serviceCode)
            : this(
                MAJOR_VERSION,
                MINOR_VERSION,
                messageType,
                serviceCode) {}

        public MessageProlog(
            short major,
            short minor,
            int messageType,
            long serviceCode) {
            d_header = new MessageHeader(
                    major,
                    minor,
                    messageType,
                    serviceCode);
            // Every new prolog therefore starts with a one-word context id and a header context
            // word count of 1.
            setContextId(0);
            d_options = new List<MessageOption>();
            d_hexBinOptions = new List<byte[]>();
        }

        public short majorVersion() {
            return d_header.majorVersion();
        }

        public short minorVersion() {
            return d_header.minorVersion();
        }

        public int messageType() {
            return d_header.messageType();
        }

        public long serviceCode() {
            return d_header.serviceCode();
        }

        public long packetNumBytes() {
            return d_header.packetNumBytes();
        }

        public int prologNumWords() {
            return d_header.prologNumWords();
        }

        public short headerNumWords() {
            return d_header.headerNumWords();
        }

        public long payloadNumBytes() {
            return d_header.payloadNumBytes();
        }

        public int paddingNumBytes() {
            return d_header.paddingNumBytes();
        }

        public byte contextIdNumWords() {
            return d_header.contextIdNumWords();
        }

        public Encoding payloadEncoding() {
            return d_header.payloadEncoding();
        }

        public short protocolId() {
            return d_header.protocolId();
        }

        public short flags() {
            return d_header.flags();
        }

        public bool isPartialResponse() {
            return d_header.isPartialResponse();
        }

        public bool isAckRequested() {
            return d_header.isAckRequested();
        }

        public bool isCircuitSetupRequested() {
            return d_header.isCircuitSetupRequested();
        }

        public bool isSourceRouteEnabled() {
            return d_header.isSourceRouteEnabled();
        }

        public bool isBuildAddressStackEnabled() {
            return d_header.isBuildAddressStackEnabled();
        }

        public int numOptions() {
            return d_options.Count;
        }

        public byte[] contextId() {
            return d_contextId;
        }

        /// <summary>
        /// The first four context id bytes are read as a signed int and then widened to long.
        /// </summary>
        public long contextIdAsLong() {
            ByteBuffer bb = ByteBuffer.wrap(d_contextId);
            return bb.getInt();
        }

        public IEnumerator<MessageOption> optionsIterator() {
            return d_options.GetEnumerator();
        }

        /// <summary>
        /// Only RawOption entries are compared; other MessageOption types are skipped. The first
        /// match wins, and null is returned when nothing matches.
        /// </summary>
        public RawOption findOption(int optionId) {
            IEnumerator binaryOptions = optionsIterator();
            RawOption option = null;

            while (binaryOptions.MoveNext()) {
                if (binaryOptions.Current is RawOption) {
                    RawOption currentOption = (RawOption)binaryOptions.Current;
                    if (currentOption.type() == optionId) {
                        option = currentOption;
                        break;
                    }
                }
            }

            return option;
        }

        /// <summary>
        /// Undoes what appendOption(MessageOption) added, so a 3-word option taken from a prolog of
        /// 10 words and 100 packet bytes leaves 7 words and 88 bytes. Only the first matching
        /// RawOption is removed.
        /// </summary>
        public void removeOption(int optionId) {
            foreach(MessageOption msgOption in this.d_options) {
                RawOption option = msgOption as RawOption;
                if (option != null && option.type() == optionId) {
                    int optionNumWords = msgOption.optionLengthNumWords();
                    d_header.setPrologNumWords(
                            d_header.prologNumWords() - optionNumWords);
                    d_header.setPacketNumBytes(
                            d_header.packetNumBytes()
                                    - optionNumWords * 4);
                    d_options.Remove(msgOption);
                    // Leaving the foreach right after Remove is required: the next MoveNext on a
                    // modified List throws InvalidOperationException.
                    break;
                }
            }
        }

        /// <summary>
        /// This write order is the layout streamIn expects, header, then context id, then options,
        /// so the two must change together.
        /// </summary>
        public void streamOut(ByteBufferOutputStream bbos) {
            d_header.streamOut(bbos);
            bbos.writeBytes(d_contextId);
            foreach(MessageOption option in d_options) {
                option.streamOut(bbos);
            }
            foreach(byte[] option in d_hexBinOptions) {
                bbos.writeBytes(option);
            }
        }

        public void setMajorVersion(short major) {
            d_header.setMajorVersion(major);
        }

        public void setMinorVersion(short minor) {
            d_header.setMinorVersion(minor);
        }

        public void setMessageType(int messageType) {
            d_header.setMessageType(messageType);
        }

        public void setServiceCode(long serviceCode) {
            d_header.setServiceCode(serviceCode);
        }

        public void setPayloadNumBytes(long numBytes) {
            d_header.setPayloadNumBytes(numBytes);
        }

        public void setPacketNumBytes(long numBytes) {
            d_header.setPacketNumBytes(numBytes);
        }

        public void setPrologNumWords(int numWords) {
            d_header.setPrologNumWords(numWords);
        }

        public void setPayloadEncoding(Encoding encoding) {
            d_header.setPayloadEncoding(encoding);
        }

        public void setPayloadCompression(Compression compression) {
            d_header.setPayloadCompression(compression);
        }

        public void setProtocolId(short protocolId) {
            d_header.setProtocolId(protocolId);
        }

        public void setFlags(short flagsBitMask) {
            d_header.setFlags(flagsBitMask);
        }

        public void setPartialResponse(bool isPartialResponse) {
            d_header.setPartialResponseFlag(isPartialResponse);
        }

        public void setBuildAddressStackFlag(bool buildAddressStack) {
            d_header.setBuildAddressStackFlag(buildAddressStack);
        }

        public void setSourceRouteFlag(bool sourceRoute) {
            d_header.setSourceRouteFlag(sourceRoute);
        }

        public void appendOption(byte[] option) {
            // Sizes are counted in whole words by integer division; an 8-byte array adds 2 words
            // to the prolog and 8 bytes to the packet.
            int optionNumWords = option.Length / 4;
            d_header.setPrologNumWords(d_header.prologNumWords() +
                                       optionNumWords);
            d_header.setPacketNumBytes(d_header.packetNumBytes() +
                                       optionNumWords * 4);
            d_hexBinOptions.Add(option);
        }

        public void appendOption(MessageOption option) {
            int optionNumWords = option.optionLengthNumWords();
            d_header.setPrologNumWords(d_header.prologNumWords() +
                                       optionNumWords);
            d_header.setPacketNumBytes(d_header.packetNumBytes() +
                                       optionNumWords * 4);
            d_options.Add(option);
        }

        /// <summary>
        /// Copies only the first numWords*4 bytes of contextId; a shorter array makes Array.Copy
        /// throw. The header word count is set to match the new buffer.
        /// </summary>
        public void setContextId(byte[] contextId, byte numWords) {
            // PRE-CONDITIONS
            if (numWords < 0 || numWords > MAX_6BIT_VALUE) {
                throw new ArgumentException();
            }

            d_contextId = new byte[numWords * 4];
            Array.Copy(contextId, 0, d_contextId, 0, numWords*4);
            d_header.setContextIdNumWords(numWords);
        }

        public void setContextId(long lContextId) {
            // Convert.ToUInt32 throws OverflowException for negative values or values above
            // 0xFFFFFFFF. In the default unchecked context, the int cast then keeps the same 32
            // bits, so 0xFFFFFFFF is stored as -1.
            int contextId=(int)Convert.ToUInt32(lContextId);
            d_contextId = new byte[4];
            ByteBuffer bb = ByteBuffer.wrap(d_contextId);
            bb.putInt(contextId);
            d_header.setContextIdNumWords(1);
        }

        /// <summary>
        /// Only the header's count changes; d_contextId is not resized, so the caller keeps the two
        /// in step.
        /// </summary>
        public void setContextIdNumWords(byte numWords) {
            // PRE-CONDITIONS
            if (numWords < 0 || numWords > MAX_6BIT_VALUE) {
                throw new ArgumentException();
            }
            d_header.setContextIdNumWords(numWords);
        }

        public void streamIn(ByteBufferInputStream bbis) {
            // A fresh header replaces the old one, and the context id and option lengths below are
            // taken from it.
            d_header = new MessageHeader();
            d_header.streamIn(bbis);

            int contextIdLength = d_header.contextIdNumWords() * 4;
            d_contextId = new byte[contextIdLength];
            bbis.read(d_contextId);

            d_options = new List<MessageOption>();
            // Option bytes are whatever the prolog holds beyond the header and context id. For
            // example, a prolog of 8 words with a 5-word header and a 1-word context id leaves 8
            // option bytes.
            int optionsLength = (d_header.prologNumWords() -
                                 d_header.headerNumWords() -
                                 d_header.contextIdNumWords()) * 4;
            // Each option is read as a RawOption and its own word count decides how much is
            // consumed, so the loop stops once the counted bytes are used up.
            while (optionsLength > 0) {
                RawOption option = new RawOption();
                option.streamIn(bbis);
                d_options.Add(option);
                optionsLength -= option.optionLengthNumWords() * 4;
            }
        }

        public override bool Equals(object obj) {
            MessageProlog other = obj as MessageProlog;
            // The cast to object makes this a reference null check instead of calling the
            // overloaded operator ==, which itself calls Equals.
            if ((object)other == null) {
                return false;
            }
            return d_header == other.d_header &&
                   EnumerableUtil.Compare(d_contextId, other.d_contextId) &&
                   EnumerableUtil.Compare(d_options, other.d_options) &&
                   EnumerableUtil.Compare(d_hexBinOptions,
                                           other.d_hexBinOptions);
        }

        public override int GetHashCode() {
            // The four parts are folded in with a factor of 17, using the same fields that Equals
            // compares.
            int result = d_header.GetHashCode();
            result = result * 17 + EnumerableUtil.GetHashCode(d_contextId);
            result = result * 17 + EnumerableUtil.GetHashCode(d_options);
            result = result * 17 + EnumerableUtil.GetHashCode(d_hexBinOptions);
            return result;
        }

        public static bool operator == (MessageProlog a, MessageProlog b) {
            // ReferenceEquals covers both the same instance and two nulls; the object casts below
            // again avoid recursing into this operator.
            if (Object.ReferenceEquals(a, b)) {
                return true;
            }
            if ((object)a == null || (object)b == null) {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator != (MessageProlog a, MessageProlog b) {
            return !(a == b);
        }
    }
}
