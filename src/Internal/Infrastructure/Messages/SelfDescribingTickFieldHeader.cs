using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System;
using System.IO;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Encapsulates the 4-byte self describing field and data-type information stored within the tick data.
    /// </summary>
    internal sealed class SelfDescribingTickFieldHeader
    {
        /// <summary>
        /// Five header bits hold the type, so values above 31 would spill into the array and
        /// extension bits.
        /// </summary>
        private Byte d_dataType;      //0-18
        /// <summary>
        /// Written as a 2-byte short, so only the low 16 bits of the id are kept.
        /// </summary>
        private Int32 d_fieldId;      //0-65535
        /// <summary>
        /// Total field size in bytes: header plus data plus padding.
        /// </summary>
        private Int32 d_length;
        private Int32 d_dataLength;
        private Int32 d_paddingLength;
        private bool d_isNullData;

        public const byte DT_CHAR = 0;
        public const byte DT_UNSIGNED_CHAR = 1;
        public const byte DT_SHORT = 2;
        public const byte DT_UNSIGNED_SHORT = 3;
        public const byte DT_LONG = 4;
        public const byte DT_ULONG = 5;
        public const byte DT_IEEE_FLOAT = 6;
        public const byte DT_IEEE_DOUBLE = 7;
        public const byte DT_DATE = 8;      // DateTz Type
        public const byte DT_TIME = 9;      // DateTz Type
        public const byte DT_DATE_OR_TIME = 10;     // DateTz Type
        public const byte DT_STRING = 11;
        public const byte DT_COMPLEX = 12;
        public const byte DT_BOOLEAN = 13;
        public const byte DT_LONG64 = 14;
        public const byte DT_ULONG64 = 15;
        public const byte DT_DATETIME_TZ = 16;          // DateTz Type
        public const byte DT_RAW = 17;
        public const byte DT_HP_TIME = 18;              // DateTz Type

        // The low order 9 bits of the header hold the field length and the
        // 5 high order bits hold the data type.
        private const Int32 LENGTH_MASK = 511;
        /// <summary>
        /// The type sits in bits 11 to 15 of the first short; e.g. DT_STRING (11) becomes 11
        /// &lt;&lt; 11 = 0x5800.
        /// </summary>
        private const Int32 DATATYPE_SHIFT = 11;
        private const Int32 DATATYPE_MASK = 31 << DATATYPE_SHIFT;

        //Padding bits 24,25
        private const int PADDING_SHIFT = 24;
        /// <summary>
        /// Two bits hold padding, so only padding of 0 to 3 bytes can be carried.
        /// </summary>
        private const Int32 PADDING_LENGTH_MASK = 3 << PADDING_SHIFT;

        // low order 11th bit
        private const Int32 ARRAY_BIT = 1 << 10;

        // low order 10th bit
        private const Int32 LENGTH_EXTENSION_BIT = 1 << 9;

        // low order 23 bits are length information
        private const Int32 EXTENDED_LENGTH_MASK = (1 << 23) - 1;

        // Header is 9 bits wider, when not extended header is 4 bytes,
        // when extended, header is 8 bytes
        private const Int32 EXTENDED_LENGTH_SHIFT = 9;

        // 32 bits have fixed length of 4 bytes
        private const Int32 BASIC_HEADER_LENGTH = 4;
        // a fixed 64 bits or 8 bytes are required when field is extended
        private const Int32 EXTENDED_HEADER_LENGTH = 8;

        // low order 24th bit, give an indication of nulldata
        private const Int32 NULLDATA_BIT = 1 << 23;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfDescribingTickFieldHeader"/> class.
        /// This constructor shall allow instantiation without specifying any variables.
        /// </summary>
        public SelfDescribingTickFieldHeader()
        {
            Reset();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="that">The original instance.</param>
        public SelfDescribingTickFieldHeader(SelfDescribingTickFieldHeader that)
        {
            Precondition.ParameterNotNull<SelfDescribingTickFieldHeader>(that, "that");

            d_dataType = that.d_dataType;
            d_fieldId = that.d_fieldId;
            d_length = that.d_length;
            d_dataLength = that.d_dataLength;
            d_paddingLength = that.d_paddingLength;
            d_isNullData = that.d_isNullData;
            IsArray = that.IsArray;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is array.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is array; otherwise, <c>false</c>.
        /// </value>
        public bool IsArray
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is byte array.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is byte array; otherwise, <c>false</c>.
        /// </value>
        public bool IsByteArray
        {
            get
            {
                return (d_dataType == DT_UNSIGNED_CHAR && IsArray);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is padded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is padded; otherwise, <c>false</c>.
        /// </value>
        public bool IsPadded
        {
            get
            {
                return (d_paddingLength != 0);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is an extended header.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is extended header; otherwise, <c>false</c>.
        /// </value>
        public bool IsExtended
        {
            get
            {
                // An extended header is needed when padding or the null flag must be carried, or
                // when the total length does not fit in 9 bits (above 511).
                return IsPadded || isNullData() || (d_length & ~LENGTH_MASK) > 0;
            }
        }

        /// <summary>
        /// News the instance.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="fieldId">The field id.</param>
        /// <param name="dataLength">Length of the data.</param>
        /// <param name="paddingLength">Length of the padding.</param>
        /// <param name="isArray">If true, this is an array.</param>
        /// <returns>An instance of the <see cref="SelfDescribingTickFieldHeader"/> class</returns>
        public static SelfDescribingTickFieldHeader NewInstance(Byte dataType, Int32 fieldId, Int32 dataLength, Int32 paddingLength = 0, Boolean isArray = false)
        {
            var header = new SelfDescribingTickFieldHeader();
            header.ConstructFieldHeader(dataType, fieldId, dataLength, paddingLength, isArray);
            return header;
        }

        /// <summary>
        /// News the null data instance.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="fieldId">The field id.</param>
        /// <returns>An instance of the <see cref="SelfDescribingTickFieldHeader"/> class</returns>
        public static SelfDescribingTickFieldHeader NewNullDataInstance(Byte dataType, Int32 fieldId)
        {
            var header = new SelfDescribingTickFieldHeader();
            header.ConstructNullFieldHeader(dataType, fieldId);
            return header;
        }

        /// <summary>
        /// Constructs the field header.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="fieldId">The field id.</param>
        /// <param name="dataLength">Length of the data.</param>
        /// <param name="paddingLength">Length of the padding.</param>
        /// <param name="isArray">If true, this is an array.</param>
        private void ConstructFieldHeader(byte dataType, int fieldId, int dataLength, int paddingLength = 0, bool isArray = false)
        {
            d_dataType = dataType;
            d_fieldId = fieldId;
            d_dataLength = dataLength;
            d_paddingLength = paddingLength;
            d_isNullData = false;

            IsArray = isArray;

            int headerLength;
            // The test uses data plus a 4-byte header: a basic header fits totals up to 511, so
            // data up to 507 bytes; e.g. 600 bytes of data need an 8-byte header, total 608.
            if ((d_paddingLength == 0) && (((d_dataLength + BASIC_HEADER_LENGTH) & ~LENGTH_MASK) == 0))
            {
                headerLength = BASIC_HEADER_LENGTH;
            }
            else
            {
                headerLength = EXTENDED_HEADER_LENGTH;
            }

            d_length = headerLength + d_dataLength + d_paddingLength;
        }

        /// <summary>
        /// Constructs the null field header.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="fieldId">The field id.</param>
        private void ConstructNullFieldHeader(byte dataType, int fieldId)
        {
            d_dataType = dataType;
            d_fieldId = fieldId;
            d_dataLength = 0;
            d_isNullData = true;
            // A null field is always an 8-byte extended header with no data, since the null flag
            // exists only in the extended word.
            d_length = EXTENDED_HEADER_LENGTH;
        }

        /// <summary>
        /// Resets instance to default values.
        /// </summary>
        public void Reset()
        {
            // 255 is outside the defined type codes, so a reset header matches no case in
            // HasEnoughData.
            d_dataType = 255;
            IsArray = false;
            d_length = 0;
            d_dataLength = 0;
            d_paddingLength = 0;
            d_isNullData = false;
        }

        /// <summary>
        /// Read a self describing header from the specified stream.
        /// </summary>
        /// <param name="bbis">The stream with which to read the header for self describing tags.</param>
        public void streamIn(ByteBufferInputStream bbis)
        {
            // fixed length of 2 bytes
            Int32 header = bbis.ReadUnsignedShort();

            // fixed length of 2 bytes
            d_fieldId = bbis.ReadUnsignedShort();

            d_dataType = (Byte)((header & DATATYPE_MASK) >> DATATYPE_SHIFT);

            IsArray = (0 != (header & ARRAY_BIT));
            if (0 != (header & LENGTH_EXTENSION_BIT))
            {
                Int32 hi = (header & LENGTH_MASK);
                Int32 lo1 = bbis.ReadInt();
                Int32 lo = lo1 & EXTENDED_LENGTH_MASK;
                // The low 9 bits of the total length come from the first short and the rest from
                // the extended word; e.g. 608 = 1 << 9 | 96.
                d_length = lo << EXTENDED_LENGTH_SHIFT | hi;
                d_paddingLength = (lo1 & PADDING_LENGTH_MASK) >> PADDING_SHIFT;
                // For extended headers the data length excludes the 8 header bytes and the
                // padding; a corrupt length can make it negative, which is rejected below.
                d_dataLength = d_length - d_paddingLength - EXTENDED_HEADER_LENGTH;
                d_isNullData = false;
                if (0 != (lo1 & NULLDATA_BIT))
                {
                    d_isNullData = true;
                }
            }
            else
            {
                d_length = (header & LENGTH_MASK);
                d_dataLength = d_length - BASIC_HEADER_LENGTH;
                d_paddingLength = 0;
                d_isNullData = false;
            }

            // This rejects lengths shorter than the header itself, e.g. a basic header declaring a
            // total below 4.
            if (d_dataLength < 0)
            {
                throw new IOException("Bad data length for smart field");
            }
        }

        /// <summary>
        /// Write a self describing header from the specified stream.
        /// </summary>
        /// <param name="bbos">The stream which stores self describing header.</param>
        public void streamOut(ByteBufferOutputStream bbos)
        {
            // Only the low 9 bits of the length fit in the first short; the rest is written in the
            // extended word when IsExtended is true.
            short header = (short)((d_length & LENGTH_MASK));
            header |= (short)(d_dataType << DATATYPE_SHIFT);
            if (IsArray)
            {
                // ARRAY_BIT is bit 10, so setting it cannot disturb the type bits starting at 11
                // or the length bits below 9.
                header |= ARRAY_BIT;
            }
            bool isExtended = this.IsExtended;
            if (isExtended)
            {
                header |= LENGTH_EXTENSION_BIT;
            }
            bbos.WriteShort(header);
            bbos.WriteShort(d_fieldId);
            if (isExtended)
            {
                // The length above the low 9 bits goes into the low 23 bits of the extended word,
                // so totals up to 2^32 can be carried.
                int lo1 = d_length >> EXTENDED_LENGTH_SHIFT;
                lo1 |= (d_isNullData) ? NULLDATA_BIT : 0;
                // Padding occupies bits 24 and 25; a value above 3 would run into the higher bits.
                lo1 |= d_paddingLength << PADDING_SHIFT;
                bbos.WriteInt(lo1);
            }
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <returns>returns <see cref="d_length"/> value.</returns>
        public Int32 length()
        {
            return d_length;
        }

        /// <summary>
        /// Gets the length of the data.
        /// </summary>
        /// <returns>retuns <see cref="d_dataLength"/> value.</returns>
        public Int32 dataLength()
        {
            return d_dataLength;
        }

        /// <summary>
        /// Gets the length of the padding.
        /// </summary>
        /// <returns>returns <see cref="d_paddingLength"/> value.</returns>
        public Int32 paddingLength()
        {
            return d_paddingLength;
        }

        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        /// <returns>returns <see cref="d_dataType"/> value.</returns>
        public Byte dataType()
        {
            return d_dataType;
        }

        /// <summary>
        /// Gets the field id.
        /// </summary>
        /// <returns>returns <see cref="d_fieldId"/> value.</returns>
        public Int32 fieldId()
        {
            return d_fieldId;
        }

        /// <summary>
        /// Gets the bit which gives an indication of null data
        /// </summary>
        /// <returns>Returns <see cref="d_isNullData"/>   value.</returns>
        public bool isNullData()
        {
            return d_isNullData;
        }

        /// <summary>
        /// Determines whether instance has enough data for data type.
        /// </summary>
        /// <returns><c>true</c> if instance has enough data; otherwise, <c>false</c>.</returns>
        public bool HasEnoughData()
        {
            switch (d_dataType)
            {
                case DT_CHAR:
                case DT_BOOLEAN:
                    // The null flag satisfies every fixed-size check because a null field carries
                    // no data to read.
                    return (isNullData() || !(d_dataLength < 1));

                case DT_UNSIGNED_CHAR:
                    return HasEnoughForUnsignedChar();

                case DT_SHORT:
                case DT_UNSIGNED_SHORT:
                    return (isNullData() || !(d_dataLength < 2));

                case DT_LONG:
                case DT_ULONG:
                case DT_IEEE_FLOAT:
                case DT_DATE:
                case DT_TIME:
                case DT_DATE_OR_TIME:
                    return (isNullData() || !(d_dataLength < 4));

                case DT_IEEE_DOUBLE:
                case DT_LONG64:
                case DT_ULONG64:
                case DT_DATETIME_TZ:
                    return (isNullData() || !(d_dataLength < 8));

                case DT_STRING:
                    // Strings may be empty, so any data length is accepted.
                    return true;

                case DT_HP_TIME:
                    return (isNullData() || !(d_dataLength < 4));

                default:
                    // Unknown codes, DT_COMPLEX, DT_RAW and the reset value 255 are all reported
                    // as lacking data.
                    return false;
            }
        }

        /// <summary>
        /// Determines whether instance has enough data for unsigned char.
        /// </summary>
        /// <returns><c>true</c> if instance has enough data; otherwise, <c>false</c>.</returns>
        private bool HasEnoughForUnsignedChar()
        {
            // Byte arrays may be empty, so the array flag alone is enough.
            return (isNullData() || IsArray || !(d_dataLength < 1));
        }
    }
}
