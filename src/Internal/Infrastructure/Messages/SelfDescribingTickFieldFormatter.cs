/*
 * Serialises schema elements into a stream of self-describing tick fields, each made of a
 * SelfDescribingTickFieldHeader followed by its value bytes, all appended to one shared buffer.
 * AppendField maps the element's datatype, or the underlying datatype of an enumeration, to a wire
 * data type and value layout, then writes the header and the value. Null elements get a
 * header-only null field, and strings and byte arrays go through AppendPaddedData so their data is
 * padded. Callers must call Clear before building a new field list, because appends accumulate;
 * FieldSize and Data then expose the accumulated bytes to the event formatter.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using static Talrotrolp.Bravelor.Schema;
using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    ///  High-Performance Formatter to append self describing tick data fields
    ///  to a 'ByteBufferOutputStream'.
    /// </summary>
    /// <example>
    /// Example summary:
    /// <code>
    ///  SelfDescribingTickFieldFormatter.AppendField(element);
    /// </code>
    /// </example>
    internal class SelfDescribingTickFieldFormatter
    {
        /// <summary>
        /// Capacity hint handed to the buffer at construction; the buffer is reused across events,
        /// so it is allocated once per formatter.
        /// </summary>
        private const int TickBufferSize = 1024;
        /// <summary>
        /// Single buffer shared by every append; it holds every field added since the last Clear.
        /// </summary>
        private readonly ByteBufferOutputStream bbos;
        /// <summary>
        /// Reference point for AppendDateTime; the tick datetime is sent as milliseconds elapsed
        /// since this instant, split into seconds and milliseconds.
        /// </summary>
        private static readonly DateTime StartOfEpoch = new DateTime(1970, 1, 1);

        // Sizes of fixed with primitive data fields
        private const int SizeBool = sizeof(Int32);
        /// <summary>
        /// Char and bool are sent as a full 32-bit word even though only one byte carries the
        /// value, so their length is 4 and not 1.
        /// </summary>
        private const int SizeChar = sizeof(Int32);
        private const int SizeDate = sizeof(Int32);
        /// <summary>
        /// Datetime with timezone takes 8 bytes: a 4-byte seconds count, a 2-byte millisecond part
        /// and a 2-byte offset in minutes, written by AppendDateTime.
        /// </summary>
        private const int SizeDatetimeTz = sizeof(Int64);
        private const int SizeIeeeFloat = sizeof(Single);
        private const int SizeIeeeDouble = sizeof(Double);
        /// <summary>
        /// The wire type DT_LONG is 32 bits wide, so an INT32 element maps to it and INT64 maps to
        /// DT_LONG64.
        /// </summary>
        private const int SizeLong = sizeof(Int32);
        private const int SizeLong64 = sizeof(Int64);
        private const int SizeTime = sizeof(Int32);

        /// <summary>
        /// Shifts a single byte into the top 8 bits of a 32-bit word, so 'A' (0x41) is written as
        /// 0x41000000.
        /// </summary>
        private const int MostSignificantByteShift = 24;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfDescribingTickFieldFormatter"/> class.
        /// </summary>
        public SelfDescribingTickFieldFormatter()
        {
            bbos = new ByteBufferOutputStream(TickBufferSize);
        }

        /// <summary>
        /// It appends self describing tick data fields.
        /// </summary>
        /// <param name="element">The element containing tick data with self describing fields.</param>
        public void AppendField(ElementImpl element)
        {
            // Each fixed-width case builds a basic header: no padding and data length plus 4 stays
            // within 511, so an INT32 field takes 4 header bytes plus 4 value bytes, giving a
            // header length of 8.
            int appendDataLength;
            byte selfDescribingDataType;
            int fieldId = element.ID();
            bool isEnumeration = false;
            Datatype colType = element.Datatype;

            // An enumeration is encoded with the wire type of its underlying datatype, and
            // isEnumeration makes each case read the value through GetValueAsEnumeration instead
            // of the plain getter.
            if (colType == Datatype.ENUMERATION)
            {
                colType = element.definitionImpl().typeImpl().Enumeration.Datatype;
                isEnumeration = true;
            }


            // Then append, depending on, its type
            switch (colType)
            {
                // A null check comes before the enumeration check here, so a null enumeration of
                // bool is written as a null field and does not throw.
                case Datatype.BOOL:
                    {
                        selfDescribingDataType = SelfDescribingTickFieldHeader.DT_BOOLEAN;
                        if (element.IsNull)
                        {
                            AppendNullField(selfDescribingDataType, fieldId);
                        }
                        else
                        {
                            appendDataLength = SizeBool;
                            if (isEnumeration)
                            {
                                throw new InvalidConversionException("Cannot support an enumeration of " +
                                                                     string.Format("{0}", element.Datatype) + " type");
                            }
                            // True becomes 0x01000000, with the flag in the most significant byte
                            // like the char case, and false becomes 0.
                            int colValue = element.GetValueAsBool() ? (0x01 << 24) : 0x00;
                            (SelfDescribingTickFieldHeader.NewInstance(selfDescribingDataType, fieldId, appendDataLength)).streamOut(bbos);
                            bbos.WriteInt(colValue);
                        }
                    }
                    break;

                case Datatype.CHAR:
                    {
                        selfDescribingDataType = SelfDescribingTickFieldHeader.DT_CHAR;
                        if (element.IsNull)
                        {
                            AppendNullField(selfDescribingDataType, fieldId);
                        }
                        else
                        {
                            appendDataLength = SizeChar;
                            char colValue = isEnumeration ? element.GetValueAsEnumeration().GetValueAsChar() : element.GetValueAsChar();
                            (SelfDescribingTickFieldHeader.NewInstance(selfDescribingDataType, fieldId, appendDataLength)).streamOut(bbos);
                            // The cast to Byte keeps only the low 8 bits of the char before it is
                            // shifted into the top byte.
                            bbos.WriteInt(((Byte)colValue) << MostSignificantByteShift);
                        }

                    }
                    break;

                case Datatype.FLOAT32:
                    {
                        selfDescribingDataType = SelfDescribingTickFieldHeader.DT_IEEE_FLOAT;
                        if (element.IsNull)
                        {
                            AppendNullField(selfDescribingDataType, fieldId);
                        }
                        else
                        {
                            appendDataLength = SizeIeeeFloat;
                            float colValue = isEnumeration
                                ? element.GetValueAsEnumeration().GetValueAsFloat32()
                                : element.GetValueAsFloat32();
                            (SelfDescribingTickFieldHeader.NewInstance(selfDescribingDataType, fieldId, appendDataLength)).streamOut(bbos);
                            bbos.WriteFloat(colValue);
                        }
                    }
                    break;

                case Datatype.FLOAT64:
                    {
                        selfDescribingDataType = SelfDescribingTickFieldHeader.DT_IEEE_DOUBLE;
                        if (element.IsNull)
                        {
                            AppendNullField(selfDescribingDataType, fieldId);
                        }
                        else
                        {
                            appendDataLength = SizeIeeeDouble;
                            double colValue = isEnumeration
                                ? element.GetValueAsEnumeration().GetValueAsFloat64()
                                : element.GetValueAsFloat64();
                            (SelfDescribingTickFieldHeader.NewInstance(selfDescribingDataType, fieldId, appendDataLength)).streamOut(bbos);
                            bbos.WriteDouble(colValue);
                        }
                    }
                    break;

                case Datatype.INT32:
                    {
                        selfDescribingDataType = SelfDescribingTickFieldHeader.DT_LONG;
                        if (element.IsNull)
                        {
                            AppendNullField(selfDescribingDataType, fieldId);
                        }
                        else
                        {
                            appendDataLength = SizeLong;
                            Int32 colValue = isEnumeration
                                ? element.GetValueAsEnumeration().GetValueAsInt32()
                                : element.GetValueAsInt32();
                            (SelfDescribingTickFieldHeader.NewInstance(selfDescribingDataType, fieldId, appendDataLength)).streamOut(bbos);
                            bbos.WriteInt(colValue);
                        }
                    }
                    break;

                case Datatype.INT64:
                    {
                        selfDescribingDataType = SelfDescribingTickFieldHeader.DT_LONG64;
                        if (element.IsNull)
                        {
                            AppendNullField(selfDescribingDataType, fieldId);
                        }
                        else
                        {
                            appendDataLength = SizeLong64;
                            Int64 colValue = isEnumeration
                                ? element.GetValueAsEnumeration().GetValueAsInt64()
                                : element.GetValueAsInt64();
                            (SelfDescribingTickFieldHeader.NewInstance(selfDescribingDataType, fieldId, appendDataLength)).streamOut(bbos);
                            bbos.WriteLong(colValue);
                        }
                    }
                    break;

                // A string element that is an enumeration is not sent as text; it is sent as a
                // DT_LONG holding the constant's index in the type's enumerator list.
                case Datatype.STRING:
                    {
                        selfDescribingDataType = SelfDescribingTickFieldHeader.DT_STRING;
                        if (element.IsNull)
                        {
                            AppendNullField(selfDescribingDataType, fieldId);
                        }
                        else if (isEnumeration)
                        {
                            selfDescribingDataType = SelfDescribingTickFieldHeader.DT_LONG;
                            // The index comes from looking up the enumeration constant among the
                            // type's enumerators, so the receiver needs the same enumerator order
                            // to map it back.
                            var tailIndex = element.typeImpl().enumerators().findConstantIndex(
                                (ConstantImpl)element.GetValueAsEnumeration());
                            appendDataLength = SizeLong;
                            (SelfDescribingTickFieldHeader.NewInstance(selfDescribingDataType, fieldId, appendDataLength)).streamOut(bbos);
                            bbos.WriteInt(tailIndex);
                        }
                        else
                        {
                            string colValue = element.GetValueAsString();
                            // The string is converted to UTF-8 bytes and then padded, so the field
                            // length is the byte count and not the character count.
                            Byte[] encodedStrBuffer = System.Text.Encoding.UTF8.GetBytes(colValue);
                            AppendPaddedData(bbos, fieldId, encodedStrBuffer, selfDescribingDataType, false);
                        }
                    }
                    break;

                case Datatype.TIME:
                    {
                        selfDescribingDataType = SelfDescribingTickFieldHeader.DT_TIME;
                        if (element.IsNull)
                        {
                            AppendNullField(selfDescribingDataType, fieldId);
                        }
                        else
                        {
                            // Time of day is sent as seconds since midnight: 13:45:30 gives
                            // 13*3600 + 45*60 + 30 = 49530, and milliseconds are dropped.
                            appendDataLength = SizeTime;
                            Datetime dt = isEnumeration
                                ? element.GetValueAsEnumeration().GetValueAsDatetime()
                                : element.GetValueAsTime();
                            // calculate seconds elapsed for that day
                            Int32 colValue = (dt.Hour * 60 * 60) + (dt.Minute * 60) + dt.Second;
                            (SelfDescribingTickFieldHeader.NewInstance(selfDescribingDataType, fieldId, appendDataLength)).streamOut(bbos);
                            bbos.WriteInt(colValue);
                        }
                    }
                    break;

                case Datatype.DATE:
                    {
                        selfDescribingDataType = SelfDescribingTickFieldHeader.DT_DATE;
                        if (element.IsNull)
                        {
                            AppendNullField(selfDescribingDataType, fieldId);
                        }
                        else
                        {
                            appendDataLength = SizeDate;
                            Datetime dt = isEnumeration
                                ? element.GetValueAsEnumeration().GetValueAsDatetime()
                                : element.GetValueAsDate();
                            // Packs the date as a decimal number: the year fills the digits above
                            // the fourth, the month the next two and the day the last two.
                            Int32 colValue = (dt.Year * 10000) + (dt.Month * 100) + dt.DayOfMonth;
                            (SelfDescribingTickFieldHeader.NewInstance(selfDescribingDataType, fieldId, appendDataLength)).streamOut(bbos);
                            bbos.WriteInt(colValue);
                        }
                    }
                    break;

                case Datatype.DATETIME:
                    {
                        selfDescribingDataType = SelfDescribingTickFieldHeader.DT_DATETIME_TZ;
                        if (element.IsNull)
                        {
                            AppendNullField(selfDescribingDataType, fieldId);
                        }
                        else
                        {
                            appendDataLength = SizeDatetimeTz;
                            Datetime dt = isEnumeration
                                ? element.GetValueAsEnumeration().GetValueAsDatetime()
                                : element.GetValueAsDatetime();
                            (SelfDescribingTickFieldHeader.NewInstance(selfDescribingDataType, fieldId, appendDataLength)).streamOut(bbos);
                            // The header was written first with a length of 8, so AppendDateTime
                            // must write exactly 8 bytes.
                            AppendDateTime(dt);
                        }
                    }
                    break;

                // Unlike the other cases, the enumeration check runs before the null check, so an
                // enumeration of byte array throws even when the element is null.
                case Datatype.BYTEARRAY: //variable length fields
                    {
                        if (isEnumeration)
                        {
                            throw new InvalidConversionException(string.Format("Cannot support an enumeration of {0} type", element.Datatype));
                        }
                        selfDescribingDataType = SelfDescribingTickFieldHeader.DT_UNSIGNED_CHAR;
                        if (element.IsNull)
                        {
                            AppendNullField(selfDescribingDataType, fieldId);
                        }
                        else
                        {
                            Byte[] colValue = element.GetValueAsBytes();
                            // Byte arrays are flagged as arrays in the header, which lets the
                            // unsigned-char type carry any number of bytes.
                            AppendPaddedData(bbos, fieldId, colValue, selfDescribingDataType, true);
                        }
                    }
                    break;

                // Throw error
                default:
                    {
                        // Any datatype without a case, including an enumeration whose underlying
                        // type has no case, stops the append with an exception, and nothing is
                        // written for that field.
                        throw new InvalidConversionException(string.Format("Invalid type {0}", element.Datatype));
                    }
            }
        }

        /// <summary>
        /// Clear this buffer.
        /// </summary>
        public void Clear()
        {
            // Drops all appended fields; without it, a second event would carry the first event's
            // fields as well.
            bbos.Clear();
        }

        /// <summary>
        /// Get the current size of the formatted information.
        /// </summary>
        /// <returns>Returns the current size of the formatted information.</returns>
        public Int32 FieldSize()
        {
            // Byte count of all fields appended since the last Clear, headers and padding
            // included; the event formatter puts this in its event header as the tick data length.
            return bbos.Size;
        }

        /// <summary>
        /// Get formatted self describing tag fields.
        /// </summary>
        /// <returns>ByteBufferOutputStream, which contains self describing tag fields</returns>
        public ByteBufferOutputStream Data()
        {
            // Returns the live buffer, not a copy, so later appends or a Clear change what a
            // caller holding it sees.
            return bbos;
        }

        /// <summary>
        /// Appends data with padding.
        /// </summary>
        /// <param name="bbos">Byte buffer with which data appended will be wrote to a buffer.</param>
        /// <param name="fieldId">Id of a field for which data is appended.</param>
        /// <param name="data">Data that will be appended.</param>
        /// <param name="dataType">Data type for fieldId.</param>
        /// <param name="isArray">isArray true, if this is an array. false otherwise."</param>
        internal static void AppendPaddedData(ByteBufferOutputStream bbos, Int32 fieldId, Byte[] data, Byte dataType, Boolean isArray)
        {
            int length = data.Length;
            // Data plus padding is word aligned; any nonzero padding forces the 8-byte extended
            // header, whose length then equals 8 + data length + padding.
            int paddingLength = SystemUtilities.ComputeWordAlignedPaddingLength(length);
            (SelfDescribingTickFieldHeader.NewInstance(dataType, fieldId, length, paddingLength, isArray)).streamOut(bbos);
            bbos.WriteBytes(data);
            bbos.WritePadding(paddingLength);
        }

        /// <summary>
        /// Appends null data to a field.
        /// </summary>
        /// <param name="dataType">Data type for fieldId.</param>
        /// <param name="fieldId">Id of a field for which data is appended.</param>
        private void AppendNullField(byte dataType, int fieldId)
        {
            // A null field is a header only: its 8-byte extended form sets the null-data bit and
            // no value bytes follow.
            SelfDescribingTickFieldHeader.NewNullDataInstance(dataType, fieldId).streamOut(bbos);
        }

        private void AppendDateTime(Datetime src)
        {
            // Each part is taken from the source only when its HasParts flag is set (128 for year
            // down to 2 for milliseconds); an absent part is passed as 0.
            DateTime dt = new DateTime(
                src.HasParts(128) ? src.Year : 0,
                src.HasParts(64) ? src.Month : 0,
                src.HasParts(32) ? src.DayOfMonth : 0,
                src.HasParts(16) ? src.Hour : 0,
                src.HasParts(8) ? src.Minute : 0,
                src.HasParts(4) ? src.Second : 0,
                src.HasParts(2) ? src.MilliSecond : 0);

            int tzOffsetMinutes = 0;

            // Flag 1 marks a timezone offset; without it the value is treated as having offset 0.
            if (src.HasParts(1))
            {
                tzOffsetMinutes = src.TimezoneOffsetMinutes;
            }
            // Subtracting the offset turns the local wall time into time since the epoch: 10:00
            // with an offset of +60 minutes loses 3,600,000 ms and is sent as 09:00.
            Int64 unixtime = (Int64)((dt - StartOfEpoch).TotalMilliseconds) - (tzOffsetMinutes * 60 * 1000);

            // Splits the millisecond count, so 1,234,567 ms is sent as 1234 seconds and 567
            // milliseconds, followed by the original offset.
            bbos.WriteUnsignedInt((UInt32)(unixtime / 1000));             // Seconds
            bbos.WriteUnsignedShort((UInt16)(unixtime % 1000));           // Milliseconds
            bbos.WriteShort(tzOffsetMinutes);                             // Tz Timezone offset in minutes
        }
    }
}
