using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Message prolog.
    /// </summary>
    internal sealed class MessageProlog : ByteBufferStreamable
    {
        /// <summary>
        /// The current major version.
        /// </summary>
        public const short CurrentMajorVersion = 1;

        /// <summary>
        /// The current minor version.
        /// </summary>
        public const short CurrentMinorVersion = 5;

        /// <summary>
        /// Context id length is stored in six bits of the header, so 63 words (252 bytes) is the
        /// largest context id that can be declared.
        /// </summary>
        private const byte Max6BitValue = 63;

        /// <summary>
        /// Options appended as pre-encoded byte arrays; they are written after the typed options
        /// and are not seen by the find or remove methods.
        /// </summary>
        private readonly List<byte[]> hexBinOptions;
        private MessageHeader header;
        private List<MessageOption> options;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageProlog"/> class.
        /// </summary>
        public MessageProlog()
            : this(MessageType.Undefined, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageProlog"/> class.
        /// </summary>
        /// <param name="messageType">Message type.</param>
        /// <param name="serviceCode">Service code.</param>
        public MessageProlog(MessageType messageType,
            uint serviceCode) 
            : this(CurrentMajorVersion,
                CurrentMinorVersion,
                messageType,
                serviceCode)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageProlog"/> class.
        /// </summary>
        /// <param name="major">Major version.</param>
        /// <param name="minor">Minor version.</param>
        /// <param name="messageType">Message type.</param>
        /// <param name="serviceCode">Service code.</param>
        public MessageProlog(
            short major,
            short minor,
            MessageType messageType,
            uint serviceCode)
        {
            // The header comes first because SetContextId below writes the context id word count
            // into it.
            header = new MessageHeader(
                major,
                minor,
                messageType,
                serviceCode);
            // Every prolog starts with a one-word context id of zero, so ContextId is never null
            // after construction.
            SetContextId(0);
            options = new List<MessageOption>();
            hexBinOptions = new List<byte[]>();
        }

        /// <summary>
        /// Gets the context id.
        /// </summary>
        /// <value>
        /// The context id.
        /// </value>
        public byte[] ContextId
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the major version.
        /// </summary>
        /// <value>
        /// The MAJOR version.
        /// </value>
        public short MajorVersion
        {
            get { return header.majorVersion(); }
            set { header.setMajorVersion(value); }
        }

        /// <summary>
        /// Gets or sets the minor version.
        /// </summary>
        /// <value>
        /// The minor version.
        /// </value>
        public short MinorVersion
        {
            get { return header.minorVersion(); }
            set { header.setMinorVersion(value); }
        }

        /// <summary>
        /// Gets or sets the type of the message.
        /// </summary>
        /// <value>
        /// The type of the message.
        /// </value>
        public MessageType MessageType
        {
            get { return header.messageType(); }
            set { header.setMessageType(value); }
        }

        /// <summary>
        /// Gets or sets the service code.
        /// </summary>
        /// <value>
        /// The service code.
        /// </value>
        public UInt32 ServiceCode
        {
            get { return header.serviceCode(); }
            set { header.setServiceCode(value); }
        }

        /// <summary>
        /// Gets or sets the length of the packet in bytes.
        /// </summary>
        /// <value>
        /// The length of the packet in bytes.
        /// </value>
        public Int64 PacketNumBytes
        {
            get { return header.packetNumBytes(); }
            set { header.setPacketNumBytes(value); }
        }

        /// <summary>
        /// Gets or sets the number of words in prolog (header + context Id + options).
        /// </summary>
        /// <value>
        /// The number of words in prolog (header + context id + options).
        /// </value>
        public int PrologNumWords
        {
            get { return header.prologNumWords(); }
            set { header.setPrologNumWords(value); }
        }

        /// <summary>
        /// Gets the length of the header in words.
        /// </summary>
        /// <value>
        /// The length of the header in words.
        /// </value>
        public Int16 HeaderNumWords
        {
            get { return header.headerNumWords(); }
        }

        /// <summary>
        /// Gets or sets the length of the message payload in bytes.
        /// </summary>
        /// <value>
        /// The length of the message payload in bytes.
        /// </value>
        public Int64 PayloadNumBytes
        {
            get { return header.payloadNumBytes(); }
            set { header.setPayloadNumBytes(value); }
        }

        /// <summary>
        /// Gets the number of padding bytes in message.
        /// </summary>
        /// <value>
        /// The number of padding bytes in message.
        /// </value>
        public int PaddingNumBytes
        {
            get { return header.paddingNumBytes(); }
        }

        /// <summary>
        /// Gets the length of the context identifier in words.
        /// </summary>
        /// <value>
        /// The length of the context identifier in words.
        /// </value>
        public Byte ContextIdNumWords
        {
            get { return header.contextIdNumWords(); }
        }

        /// <summary>
        /// Gets or sets the payload encoding.
        /// </summary>
        /// <value>
        /// The payload encoding.
        /// </value>
        public Encoding PayloadEncoding
        {
            get { return header.payloadEncoding(); }
            set { header.setPayloadEncoding(value); }
        }

        /// <summary>
        /// Gets or sets the protocol Id.
        /// </summary>
        /// <value>
        /// The protocol id.
        /// </value>
        public Int16 ProtocolId
        {
            get { return header.protocolId(); }
            set { header.setProtocolId(value); }
        }

        /// <summary>
        /// Gets or sets the flags.
        /// </summary>
        /// <value>
        /// The flags.
        /// </value>
        public Int16 Flags
        {
            get { return header.flags(); }
            set { header.setFlags(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether
        /// the message is a partial response to a request and additional 
        /// messages will follow.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is partial response; otherwise, <c>false</c>.
        /// </value>
        public bool IsPartialResponse
        {
            get { return header.isPartialResponse(); }
            set { header.setPartialResponseFlag(value); }
        }

        /// <summary>
        /// Gets a value indicating whether acknowledgment is requested.
        /// </summary>
        /// <value>
        ///   <c>true</c> if acknowledgment is requested; otherwise, <c>false</c>.
        /// </value>
        public bool IsAckRequested
        {
            get { return header.isAckRequested(); }
        }

        /// <summary>
        /// Gets a value indicating whether circuit setup is requested.
        /// </summary>
        /// <value>
        ///   <c>true</c> if circuit setup is requested; otherwise, <c>false</c>.
        /// </value>
        public bool IsCircuitSetupRequested
        {
            get { return header.isCircuitSetupRequested(); }
        }

        /// <summary>
        /// Gets a value indicating whether source route is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if source route is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsSourceRouteEnabled
        {
            get { return header.isSourceRouteEnabled(); }
        }

        /// <summary>
        /// Gets a value indicating whether [build address stack enabled].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [build address stack enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsBuildAddressStackEnabled
        {
            get { return header.isBuildAddressStackEnabled(); }
        }

        /// <summary>
        /// Gets the number of options.
        /// </summary>
        /// <value>
        /// The number of options.
        /// </value>
        public int NumberOfOptions
        {
            get { return options.Count; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [build address stack flag].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [build address stack flag]; otherwise, <c>false</c>.
        /// </value>
        public bool BuildAddressStackFlag
        {
            get { return header.isBuildAddressStackEnabled(); }
            set { header.setBuildAddressStackFlag(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [source route flag].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [source route flag]; otherwise, <c>false</c>.
        /// </value>
        public bool SourceRouteFlag
        {
            get { return header.isSourceRouteEnabled(); }
            set { header.setSourceRouteFlag(value); }
        }

        /// <summary>
        /// Determines whether the specified objects are equal
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// 	<c>true</c> if [is equal to] [the specified b]; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator ==(MessageProlog a, MessageProlog b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }

            return a.Equals(b);
        }

        /// <summary>
        /// Determines whether the specified objects are not equal.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// 	<c>true</c> if [is not equal to] [the specified b]; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(MessageProlog a, MessageProlog b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Returns the context id as a long.
        /// </summary>
        /// <returns>
        /// The context id as a long.
        /// </returns>
        public long ContextIdAsLong()
        {
            // Masks the signed 32-bit read to its unsigned value, e.g. bytes FF FF FF FF give
            // 4294967295 rather than -1. Only the first four bytes are read, so longer context ids
            // are truncated here.
            return ByteBuffer.Wrap(ContextId).GetInt() & unchecked((uint)(-1));
        }

        /// <summary>
        /// Returns enumerator that represents the options.
        /// </summary>
        /// <returns>An enumerator that represents the options.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Used for iterating over options.")]
        public IEnumerator<MessageOption> OptionsIterator()
        {
            return options.GetEnumerator();
        }

        /// <summary>
        /// Finds the time out.
        /// </summary>
        /// <returns>The timeout or null.</returns>
        public int? FindTimeout()
        {
            // Option type 2 is the one read as the timeout.
            MessageOption option = FindAnyOption(2);
            if (option == null)
            {
                return default(int?);
            }

            RawOption rawOption = option as RawOption;
            if (rawOption != null)
            {
                // The raw data holds the timeout as a big-endian 32-bit value in its first four
                // bytes.
                return ByteBuffer.Wrap(rawOption.data()).GetInt();
            }

            var toption = option as MessageOptionTimeout;
            if (toption != null)
            {
                return toption.timeout();
            }
            
            // An option of type 2 that is neither raw nor a timeout option is treated as having no
            // timeout.
            return default(int?);
        }

        /// <summary>
        /// Finds any option with the specified id.
        /// </summary>
        /// <param name="optionId">The option id.</param>
        /// <returns>The option or null.</returns>
        public MessageOption FindAnyOption(int optionId)
        {
            // Returns the first match only when several options share an id.
            foreach (MessageOption option in options)
            {
                if (option.type() == optionId)
                {
                    return option;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds options of type raw with the specified option id.
        /// </summary>
        /// <param name="optionId">The option id.</param>
        /// <returns>The option or null.</returns>
        public RawOption FindRawOption(int optionId)
        {
            foreach (MessageOption option in options)
            {
                // Skips a non-raw option with a matching id and keeps looking, so a later raw
                // option with the same id can still be found.
                if (option.type() == optionId)
                {
                    var raw = option as RawOption;
                    if (raw != null)
                    {
                        return raw;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the option with the specified option id.
        /// </summary>
        /// <param name="optionId">The option id.</param>
        public void RemoveOption(int optionId)
        {
            // Removes only the first matching option. Returning right after Remove keeps the
            // enumerator from being used on a changed list, which would throw.
            foreach (MessageOption option in options)
            {
                if (option.type() == optionId)
                {
                    // Removing an option shrinks both the prolog word count and the packet byte
                    // length, keeping them consistent with what streamOut writes.
                    int length = option.optionLengthNumWords();
                    header.setPrologNumWords(header.prologNumWords() - length);
                    header.setPacketNumBytes(header.packetNumBytes() - (length * 4));
                    options.Remove(option);
                    return;
                }
            }
        }

        /// <summary>
        /// Serializes this instance to the specified <see cref="ByteBufferOutputStream"/>.
        /// </summary>
        /// <param name="bbos">The ByteBufferOutputStream.</param>
        public void streamOut(ByteBufferOutputStream bbos)
        {
            // Write order is header, context id, typed options, then byte-array options; the
            // declared prolog word count must match this total.
            header.streamOut(bbos);
            bbos.WriteBytes(ContextId);
            foreach (MessageOption option in options)
            {
                option.streamOut(bbos);
            }
            foreach (byte[] hexBin in hexBinOptions)
            {
                bbos.WriteBytes(hexBin);
            }
        }

        /// <summary>
        /// Appends the option.
        /// </summary>
        /// <param name="option">The option.</param>
        public void AppendOption(byte[] option) {
            // Integer division drops a trailing partial word, so an array whose length is not a
            // multiple of 4 is still written in full but counted short; e.g. 10 bytes count as 2
            // words, or 8 bytes.
            int optionLengthNumWords = option.Length / 4;
            header.setPrologNumWords(
                header.prologNumWords() + optionLengthNumWords);
            header.setPacketNumBytes(
                header.packetNumBytes() + (optionLengthNumWords * 4));
            hexBinOptions.Add(option);
        }

        /// <summary>
        /// Appends the option.
        /// </summary>
        /// <param name="option">The option.</param>
        public void AppendOption(MessageOption option)
        {
            // Appending keeps the prolog word count and packet length in step with the options;
            // e.g. a 3-word option adds 3 words and 12 bytes.
            int optionLengthNumWords = option.optionLengthNumWords();
            header.setPrologNumWords(
                header.prologNumWords() + optionLengthNumWords);
            header.setPacketNumBytes(
                header.packetNumBytes() + (optionLengthNumWords * 4));
            options.Add(option);
        }

        /// <summary>
        /// Sets the context id.
        /// </summary>
        /// <param name="contextId">The context id.</param>
        /// <param name="numWords">The expected length of the context id.</param>
        public void SetContextId(byte[] contextId, byte numWords)
        {
            // Throws before anything is changed, so an oversized count leaves the current context
            // id in place.
            if (numWords > Max6BitValue)
            {
                throw new ArgumentException(string.Format(
                    "Invalid number of words : {0}.", numWords));
            }

            // Copies exactly numWords*4 bytes; Array.Copy throws if contextId is shorter than
            // that. Zero words gives an empty context id.
            ContextId = new byte[numWords * 4];
            Array.Copy(contextId, 0, ContextId, 0, numWords * 4);
            header.setContextIdNumWords(numWords);
        }

        /// <summary>
        /// Sets the context id.
        /// </summary>
        /// <param name="lContextId">The l context id.</param>
        public void SetContextId(long lContextId)
        {
            // Convert.ToUInt32 throws OverflowException for values below zero or above 4294967295.
            // The cast to int then keeps the same bit pattern for the big-endian write.
            var contextId = (int)Convert.ToUInt32(lContextId);
            ContextId = new byte[4];
            ByteBuffer.Wrap(ContextId).PutInt(contextId);
            header.setContextIdNumWords(1);
        }

        /// <summary>
        /// Sets the number of words in the context id.
        /// </summary>
        /// <param name="numWords">The number of words.</param>
        public void SetContextIdNumWords(byte numWords)
        {
            // Changes only the count in the header, not the ContextId bytes, so the two can
            // disagree until SetContextId is called.
            if (numWords > Max6BitValue)
            {
                throw new ArgumentException(string.Format(
                    "Invalid number of words {0}.", numWords));
            }

            header.setContextIdNumWords(numWords);
        }

        /// <summary>
        /// Deserializes this instance from the specified <see cref="ByteBufferInputStream"/>.
        /// </summary>
        /// <param name="bbis">The ByteBufferInputStream.</param>
        public void streamIn(ByteBufferInputStream bbis)
        {
            // A fresh header and option list replace any earlier state, so the instance can be
            // reused for another read.
            header = new MessageHeader();
            header.streamIn(bbis);
            int length = header.contextIdNumWords() * 4;
            ContextId = new byte[length];
            bbis.Read(ContextId);
            options = new List<MessageOption>();
            // Option bytes are whatever the prolog holds beyond the header and the context id,
            // e.g. prolog 8, header 5, context id 1 gives 2 words, or 8 bytes.
            int optionLengthInBytes = (header.prologNumWords() - header.headerNumWords() - header.contextIdNumWords()) * 4;
            while (optionLengthInBytes > 0)
            {
                // All options are read back as RawOption, whatever their type, so typed lookups
                // see only raw options after a read.
                var option = new RawOption();
                option.streamIn(bbis);
                int optionNumWords = option.optionLengthNumWords();
                // A zero or negative length would never reduce the remaining count, so the loop
                // would never end; this is rejected as corrupt input.
                if (optionNumWords <= 0)
                {
                    throw new IOException(string.Format(
                        CultureInfo.InvariantCulture,
                        "Invalid option length in words: {0}.",
                        optionNumWords));
                }

                options.Add(option);
                // If the last option runs past the declared space, the count goes negative and the
                // loop stops without an error.
                optionLengthInBytes -= optionNumWords * 4;
            }
        }

        /// <summary>
        /// Gets the request unique identifier from the options, if present.
        /// </summary>
        /// <returns>The request unique identifier or null.</returns>
        public RequestGuid GetRequestGuid()
        {
            // Option type 26 carries the request GUID.
            RawOption option = FindRawOption(26);
            if (option == null)
            {
                return null;
            }

            return new RequestGuid(option.data());
        }

        /// <summary>
        /// Sets the request unique identifier and add it to the options.
        /// </summary>
        /// <param name="requestGuid">The request unique identifier.</param>
        public void SetRequestGuid([NotNull] RequestGuid requestGuid)
        {
            Precondition.ParameterNotNull(requestGuid, "requestGuid");
            byte[] rawBytes = requestGuid.ToBytes();
            // The option length is in whole words, so the GUID bytes are expected to be a multiple
            // of 4 long.
            int optionWordsLength = rawBytes.Length / 4;
            AppendOption(new RawOption(
                26, rawBytes, optionWordsLength));
        }

        /// <summary>
        /// Gets the request unique identifier, or create + add it to the options if it doesn't exist.
        /// </summary>
        /// <returns>The request unique identifier.</returns>
        public RequestGuid EnsureRequestGuid()
        {
            RequestGuid guid = GetRequestGuid();
            if (guid != null)
            {
                return guid;
            }

            // Only added when no GUID option exists yet, so calling this again returns the same
            // GUID.
            RequestGuid newGuid = RequestGuid.NewRequestGuid();
            SetRequestGuid(newGuid);
            return newGuid;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var that = obj as MessageProlog;
            if (that == null)
            {
                return false;
            }

            // Compares the header, context id and both option lists in order, so the same options
            // appended in a different order are not equal.
            return header == that.header &&
                Compatibility.Utilities.EnumerableUtil.Compare(
                    ContextId, that.ContextId) &&
                Compatibility.Utilities.EnumerableUtil.Compare(
                    (IEnumerable)options, (IEnumerable)that.options) &&
                Compatibility.Utilities.EnumerableUtil.Compare(
                    (IEnumerable)hexBinOptions, (IEnumerable)that.hexBinOptions);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        public override int GetHashCode()
        {
            // Combines the same four parts that Equals compares, so equal prologs get equal hash
            // codes.
            int result = header.GetHashCode();
            result = 17 * result +
                Compatibility.Utilities.EnumerableUtil.GetHashCode(
                    ContextId);
            result = 17 * result +
                Compatibility.Utilities.EnumerableUtil.GetHashCode(
                    options);
            result = 17 * result +
                Compatibility.Utilities.EnumerableUtil.GetHashCode(
                    hexBinOptions);
            return result;
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var stream = new ByteBufferOutputStream();
            try
            {
                // If the prolog cannot be written, the whole description is replaced by an empty
                // string.
                streamOut(stream);
            }
            catch (IOException)
            {
                return string.Empty;
            }

            ByteBuffer[] bytes = stream.Reset();
            var strBuilder = new StringBuilder();

            foreach (ByteBuffer byteBuffer in bytes)
            {
                strBuilder.Append("\r\n");
                PrintUtil.hexDump(strBuilder, byteBuffer.Array(), byteBuffer.Position, byteBuffer.Limit);
            }

            return "MsgType:" + MessageType + "(" + MessageType + ") SVC: " + ServiceCode + 
                " ContextId: " + ContextIdAsLong() + 
                " RequestId: " + GetRequestGuid() + 
                " LEN: " + PacketNumBytes + 
                " PrologNumWords: " + PrologNumWords + 
                " PayloadNumBytes: " + PayloadNumBytes +
                " HeaderNumWords: " + HeaderNumWords +  
                " Prolog:" + strBuilder;
        }
    }
}
