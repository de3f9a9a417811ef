/*
 * Base for every message option: a one-word header of a 16-bit type and a 16-bit length, written
 * in that order, followed by option data that subclasses stream after calling the base streamIn or
 * streamOut. The stored length counts four-byte words and includes the header word, while
 * setOptionDataNumWords and optionDataNumWords work in data words only. Setters pass values
 * through Convert.ToUInt16, which throws OverflowException below 0 or above 65535. Equality and
 * hashing look at the two header fields alone.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    /// <summary>
    /// Base class for options.
    /// <para>
    /// The current implementation does not check for protocol option type value containing
    /// reserved values.
    /// </para>
    /// </summary>
    internal abstract class MessageOption : ByteBufferStreamable
    {
        public const short PROTOCOL_OPTIONTYPE_START = 1;
        public const short PROTOCOL_OPTION_TIMEOUT = 2;
        public const short PROTOCOL_OPTION_SERVICE_KEY = 3;
        public const short PROTOCOL_ENCRYPTED_AUTH_INFO = 4;
        public const short PROTOCOL_OPTION_SRC_ADDR = 5;
        public const short PROTOCOL_OPTION_DEST_ADDR = 6;
        public const short PROTOCOL_OPTION_INSTANCE_HANDLE = 7;
        public const short PROTOCOL_OPTION_REQUESTINFO = 8;
        public const short PROTOCOL_OPTION_USERAGENTINFO = 9;
        public const short PROTOCOL_OPTION_SUPPORTED_ENCODINGS = 10;
        public const short PROTOCOL_OPTION_RETRY_INFO = 11;
        public const short PROTOCOL_OPTION_PROGRESS_INDICATOR = 12;
        public const short PROTOCOL_OPTION_AUTH_USER_INFO = 13;
        public const short PROTOCOL_OPTION_AUTH_EXTENDED_INFO = 4; /* duplicate value */
        public const short PROTOCOL_OPTION_ADD_TRACE = 14;
        public const short PROTOCOL_OPTION_TIMESTAMP = 22;
        public const short ProtocolOptionGuid = 26;
        public const short ProtocolOptionInfrastructureClaims = 31;
        public const short PROTOCOL_OPTION_SVC_IDENTIFICATION = 24;

        /* Protocol level options are in this range */
        public const short PROTOCOL_OPTIONTYPE_END = 1024;

        /* SDK request response level options are in this range */
        public const short TAIL_OPTIONTYPE_START = 1025;
        public const short TAIL_OPTION_API_IDENT = 1045;
        public const short TAIL_FEATURE_USAGE_INFO = 1047;
        public const short TAIL_OPTIONTYPE_END = 2048;

        /* V0 delivery header options are in this range */
        public const short APP_V0HDR_OPTIONTYPE_START = 2049;
        public const short APP_V0HDR_OPTIONTYPE_MISCVALUE = 2049;
        public const short APP_V0HDR_OPTIONTYPE_CPUSERID1 = 2050;
        public const short APP_V0HDR_MISCFLAGS = 2051;
        public const short APP_V0HDR_OPTIONTYPE_END = 3072;

        /* Application level options are in this range */
        public const short APP_OPTIONTYPE_START = 4097;
        public const short APP_OPTION_ERROR_INFO = 4108;
        public const short APP_OPTION_SERVICE_METADATA = 4110;

        /// <summary>
        /// The header itself takes one four-byte word, which is added to the data word count to
        /// form the stored length.
        /// </summary>
        private const short BASE_OPTION_NUM_WORDS = 1;

        private int d_type;
        /// <summary>
        /// Total option length in words including the header; for 3 data words it holds 4, so the
        /// option spans 16 bytes.
        /// </summary>
        private int d_length;

        // Setters

        public virtual int Type
        {
            // Convert.ToUInt16 rejects negatives and values over 65535 before anything is stored.
            set { d_type = Convert.ToUInt16(value); }
        }

        public virtual int OptionDataNumWords
        {
            set
            {
                // The converted result is discarded; the call only enforces the 0..65535 range by
                // throwing OverflowException.
                Convert.ToUInt16(value);
                d_length = value + BASE_OPTION_NUM_WORDS;
            }
        }

        public MessageOption()
        {
        }

        public MessageOption(int type, int optionDataNumWords)
        {
            d_type = Convert.ToUInt16(type);
            Convert.ToUInt16(optionDataNumWords);
            d_length = optionDataNumWords + BASE_OPTION_NUM_WORDS;
        }

        // Accessors

        public int type()
        {
            return d_type;
        }

        public int optionLengthNumWords()
        {
            return d_length;
        }

        /// <summary>
        /// Inverse of the setters: a stored length of 4 gives back 3 data words.
        /// </summary>
        public int optionDataNumWords()
        {
            return d_length - BASE_OPTION_NUM_WORDS;
        }

        // Modifiers

        public void setType(int type)
        {
            d_type = Convert.ToUInt16(type);
        }

        public void setOptionDataNumWords(int optionDataNumWords)
        {
            Convert.ToUInt16(optionDataNumWords);
            d_length = optionDataNumWords + BASE_OPTION_NUM_WORDS;
        }

        public virtual void streamIn(ByteBufferInputStream bbis)
        {
            // Read as unsigned, so both fields come back in 0..65535, and the length is kept as
            // sent without adding the header word again.
            d_type = bbis.ReadUnsignedShort();
            d_length = bbis.ReadUnsignedShort();
        }

        public virtual void streamOut(ByteBufferOutputStream bbos)
        {
            // The cast keeps the low 16 bits, so a type above 32767 is written with the same bits
            // as its unsigned value.
            bbos.WriteShort((short)d_type);
            bbos.WriteShort((short)d_length);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is MessageOption that))
                return false;

            // Payload is not compared: two options with the same type and length are equal even if
            // their data differ.
            return d_type == that.d_type && d_length == that.d_length;
        }

        public override int GetHashCode()
        {
            // Built from the same two fields as Equals, so equal options share a hash code.
            return d_type ^ d_length;
        }

        public static bool operator ==(MessageOption messageOptionA, MessageOption messageOptionB)
        {
            // Covers both operands being the same instance, or both null, before any member
            // access.
            if (ReferenceEquals(messageOptionA, messageOptionB))
            {
                return true;
            }

            // Exactly one operand is null here, so they cannot be equal, and Equals is never
            // called on null.
            if (ReferenceEquals(messageOptionA, null) || ReferenceEquals(messageOptionB, null))
            {
                return false;
            }

            return messageOptionA.Equals(messageOptionB);
        }

        public static bool operator !=(MessageOption messageOptionA, MessageOption messageOptionB)
        {
            return !(messageOptionA == messageOptionB);
        }
    }
}
