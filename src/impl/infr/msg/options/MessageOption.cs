/*
 * Base for message options whose header is a 16-bit type followed by a 16-bit length counted in
 * words. The length covers one header word plus the option's data words. Type and data size come
 * from a constructor or a setter. Subclasses such as MessageOptionRequestInfo write their own data
 * after this header.
 */
using System;

using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg.options {
    internal abstract class MessageOption : ByteBufferStreamable
    {
        public const short PROTOCOL_OPTIONTYPE_START = 1; // Inclusive

        public const short PROTOCOL_OPTION_ADDR_PAIR = 1;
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
        public const short PROTOCOL_OPTION_AUTH_EXTENDED_INFO = 4;
        public const short PROTOCOL_OPTION_TIMESTAMP = 22;

        public const short PROTOCOL_OPTIONTYPE_END = 1024; // Exclusive

        public const short TAIL_OPTIONTYPE_START = 1025; // Inclusive
        public const short TAIL_OPTION_API_IDENT = 1045;
        public const short TAIL_FEATURE_USAGE_INFO = 1047;
        public const short TAIL_OPTIONTYPE_END = 2048; // Exclusive

        public const short APP_V0HDR_OPTIONTYPE_START = 2049; // Inclusive
        public const short APP_V0HDR_OPTIONTYPE_MISCVALUE = 2049;
        public const short APP_V0HDR_OPTIONTYPE_CPUSERID1 = 2050;
        public const short APP_V0HDR_MISCFLAGS = 2051;
        public const short APP_V0HDR_OPTIONTYPE_END = 3072; // Exclusive

        public const short APP_OPTIONTYPE_START = 4097; // Inclusive
        public const short APP_OPTIONTYPE_USER_OPTION = 4098;

        /// <summary>
        /// The single header word holding type and length; optionLengthNumWords is always one more
        /// than optionDataNumWords.
        /// </summary>
        private const short BASE_OPTION_NUM_WORDS = 1;

        private int d_type;
        private int d_length;
        public virtual int Type {
            set {
                // Convert.ToUInt16 throws OverflowException for values outside 0 to 65535, so the
                // type is range-checked before it is stored.
                d_type = Convert.ToUInt16(value);
            }
        }
        public virtual int OptionDataNumWords {
            set {
                // The result is discarded because the call only checks the range. A data size of 4
                // is stored as a length of 5.
                Convert.ToUInt16(value);
                d_length = value + BASE_OPTION_NUM_WORDS;
            }
        }

        /// <summary>
        /// Leaves type and length at 0, so optionDataNumWords returns -1 until a size is set.
        /// </summary>
        public MessageOption()
        {
        }

        public MessageOption(int type, int optionDataNumWords)
        {
            d_type = Convert.ToUInt16(type);
            Convert.ToUInt16(optionDataNumWords);
            d_length = optionDataNumWords + BASE_OPTION_NUM_WORDS;
        }
        public int type()
        {
            return d_type;
        }
        public int optionLengthNumWords()
        {
            return d_length;
        }
        public int optionDataNumWords()
        {
            return d_length - BASE_OPTION_NUM_WORDS;
        }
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
            // Values read from the stream are stored as they are, without the range checks the
            // setters apply.
            d_type = bbis.readUshort();
            d_length = bbis.readUshort();
        }
        public virtual void streamOut(ByteBufferOutputStream bbos)
        {
            // The casts keep the low 16 bits, so a type of 40000 is written with the same bits
            // that a ushort read turns back into 40000.
            bbos.writeShort((short)d_type);
            bbos.writeShort((short)d_length);
        }
        public override bool Equals(Object obj)
        {
            MessageOption option = obj as MessageOption;

            if (option == null) {
                return false;
            }

            // Compares only the header fields, so two options with the same type and length are
            // equal even when their subclass data differs.
            return (d_type == option.d_type && d_length == option.d_length);
        }
        public override int GetHashCode()
        {
            // Equal options have equal type and length, so their XOR hashes match, as Equals
            // requires.
            return (d_type ^ d_length);
        }
        public static bool operator ==(MessageOption a, MessageOption b)
        {
            if (ReferenceEquals(a, b))
                return true;
            // The casts to object make these null tests compare references instead of calling this
            // operator again.
            if (((object)a == null) || ((object)b == null))
                return false;

            return a.Equals(b);
        }
        public static bool operator !=(MessageOption a, MessageOption b)
        {
            return !(a == b);
        }
    }
}
