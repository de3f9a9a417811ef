/*
 * Serializes Element values into one growing buffer as self-describing tick fields. Each
 * appendField call writes a header carrying the type code, field id and value size, then the value
 * in a fixed size or, for strings, padded to 4 bytes. Fields accumulate in d_bbos until clear is
 * called, and fieldSize and data expose the bytes written so far. An enumeration element is
 * encoded using its constant's datatype, except that a string enumeration is written as the
 * constant's index, and a bool enumeration is rejected.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg
{
using System;

using ByteBufferOutputStream =
    Talrotrolp.Bravelor.impl.infr.io.ByteBufferOutputStream;

internal class SelfDescribingTickFieldFormatter
{
    private const int TICK_BUFFER_SIZE = 1024;

    // primitive type(non-array) sizes
    private const int SIZE_BOOL = 4;
    private const int SIZE_CHAR = 4;
    private const int SIZE_DATE = 4; // #define ELEMENT_DATE_SIZE
    private const int SIZE_DATETIME_TZ = 8;
    private const int SIZE_IEEE_FLOAT = 4;
    private const int SIZE_IEEE_DOUBLE = 8;
    private const int SIZE_LONG = 4;
    private const int SIZE_LONG64 = 8;
    private const int SIZE_TIME = 4; // #define ELEMENT_TIME_SIZE
    /// <summary>
    /// The Unix epoch, used by appendDateTime to count milliseconds.
    /// </summary>
    private readonly static DateTime StartOfEpoch = new DateTime(1970, 1, 1);

    // DATA
    private SelfDescribingTickFieldHeader d_tickFieldHeader;
    private ByteBufferOutputStream d_bbos;

    public SelfDescribingTickFieldFormatter()
    {
        this.d_bbos = new ByteBufferOutputStream(TICK_BUFFER_SIZE);
        this.d_tickFieldHeader = new SelfDescribingTickFieldHeader();
    }

    public void appendField(Element element)
    {
        int size = 0;
        byte fieldType = 0;
        // The element must be an ElementImpl, or the cast throws InvalidCastException before
        // anything is written.
        int fieldId = ((ElementImpl) element).ID();
        bool isConstant = false;
        Schema.Datatype type = element.Datatype;

        // For an enumeration the switch runs on the constant's datatype, and isConstant makes each
        // case read its value from the constant instead of from the element.
        if (type == Schema.Datatype.ENUMERATION) {
            type = element.GetValueAsEnumeration().Datatype;
            isConstant = true;
        }

        switch (type) {
            case Schema.Datatype.BYTEARRAY:
            case Schema.Datatype.SEQUENCE:
            case Schema.Datatype.CHOICE: {
                // Byte arrays, sequences and choices have no tick field form and are rejected
                // before anything is written.
                throw new System.SystemException("IOException in encode");
            }

            case Schema.Datatype.BOOL: {
                fieldType = (byte) SelfDescribingTickFieldType.FID_BOOLEAN;
                size = SIZE_BOOL;

                // The header is appended only after this check, so a rejected bool enumeration
                // leaves the buffer unchanged.
                if (isConstant) {
                    throw new InvalidConversionException(
                        "Cannot support an enumeration of " + element.Datatype.ToString() + " type");
                }
                // True is placed in the most significant byte of the 4-byte value, so it is
                // written as 0x01000000.
                int value = element.GetValueAsBool() ? 0x01000000 : 0;

                this.d_tickFieldHeader.appendSelfDescribingTickFieldHeader(
                    this.d_bbos, fieldType, fieldId, size);
                this.d_bbos.writeInt(value);
            }
            break;
            case Schema.Datatype.CHAR: {
                fieldType = (byte) SelfDescribingTickFieldType.FID_CHAR;
                size = SIZE_CHAR;

                char value = (isConstant)
                                 ? element.GetValueAsEnumeration().GetValueAsChar()
                                 : element.GetValueAsChar();

                this.d_tickFieldHeader.appendSelfDescribingTickFieldHeader(
                    this.d_bbos, fieldType, fieldId, size);

                // Only the low 8 bits of the char are kept and moved to the top byte, so 'A'
                // (0x41) is written as 0x41000000.
                this.d_bbos.writeInt((byte) value << 24);
            }
            break;
            case Schema.Datatype.DATE: {
                fieldType = (byte) SelfDescribingTickFieldType.FID_DATE;
                size = SIZE_DATE;

                Datetime dateTime =
                    (isConstant)
                        ? element.GetValueAsEnumeration().GetValueAsDatetime()
                        : element.GetValueAsDate();

                // Packs the date as decimal YYYYMMDD digits in one int, with year times 10000 plus
                // month times 100 plus day.
                int date = dateTime.Year*10000 + dateTime.Month*100 + dateTime.DayOfMonth;

                this.d_tickFieldHeader.appendSelfDescribingTickFieldHeader(
                    this.d_bbos, fieldType, fieldId, size);

                this.d_bbos.writeInt(date);
            }
            break;
            case Schema.Datatype.DATETIME: {
                fieldType = (byte) SelfDescribingTickFieldType.FID_DATETIME;
                size = SIZE_DATETIME_TZ;

                Datetime dateTime =
                    (isConstant)
                        ? element.GetValueAsEnumeration().GetValueAsDatetime()
                        : element.GetValueAsDatetime();

                this.d_tickFieldHeader.appendSelfDescribingTickFieldHeader(
                    this.d_bbos, fieldType, fieldId, size);

                // Writes 8 bytes, matching SIZE_DATETIME_TZ in the header.
                appendDateTime(dateTime);
            }
            break;
            case Schema.Datatype.ENUMERATION: {
                // An enumeration whose constant is itself of enumeration type ends up here and is
                // rejected.
                throw new System.SystemException("IOException in encode");
            }

            case Schema.Datatype.FLOAT32: {
                fieldType = (byte) SelfDescribingTickFieldType.FID_FLOAT;
                size = SIZE_IEEE_FLOAT;

                float value =
                    (isConstant)
                        ? element.GetValueAsEnumeration().GetValueAsFloat32()
                        : element.GetValueAsFloat32();

                this.d_tickFieldHeader.appendSelfDescribingTickFieldHeader(
                    this.d_bbos, fieldType, fieldId, size);
                this.d_bbos.writeFloat(value);
            }
            break;
            case Schema.Datatype.FLOAT64: {
                fieldType = (byte) SelfDescribingTickFieldType.FID_DOUBLE;
                size = SIZE_IEEE_DOUBLE;

                double value =
                    (isConstant)
                        ? element.GetValueAsEnumeration().GetValueAsFloat64()
                        : element.GetValueAsFloat64();

                this.d_tickFieldHeader.appendSelfDescribingTickFieldHeader(
                    this.d_bbos, fieldType, fieldId, size);
                this.d_bbos.writeDouble(value);
            }
            break;
            case Schema.Datatype.INT32: {
                fieldType = (byte) SelfDescribingTickFieldType.FID_INT;
                size = SIZE_LONG;

                int value =
                    (isConstant)
                        ? element.GetValueAsEnumeration().GetValueAsInt32()
                        : element.GetValueAsInt32();

                this.d_tickFieldHeader.appendSelfDescribingTickFieldHeader(
                    this.d_bbos, fieldType, fieldId, size);
                this.d_bbos.writeInt(value);
            }
            break;
            case Schema.Datatype.INT64: {
                fieldType = (byte) SelfDescribingTickFieldType.FID_LONG;
                size = SIZE_LONG64;

                long value =
                    (isConstant)
                        ? element.GetValueAsEnumeration().GetValueAsInt64()
                        : element.GetValueAsInt64();

                this.d_tickFieldHeader.appendSelfDescribingTickFieldHeader(
                    this.d_bbos, fieldType, fieldId, size);
                this.d_bbos.writeLong(value);
            }
            break;
            case Schema.Datatype.STRING: {
                if (isConstant) {
                    fieldType = (byte) SelfDescribingTickFieldType.FID_INT;
                    // A string enumeration is sent as FID_INT holding the position of the constant
                    // among the type's enumerators, not as text.
                    int value = ((ElementImpl) element).
                                    typeImpl().
                                    enumerators().
                                    findConstantIndex((ConstantImpl) element.GetValueAsEnumeration());
                    size = SIZE_LONG;

                    this.d_tickFieldHeader.appendSelfDescribingTickFieldHeader(
                        this.d_bbos, fieldType, fieldId, size);

                    this.d_bbos.writeInt(value);
                }
                else {
                    fieldType = (byte) SelfDescribingTickFieldType.FID_STRING;
                    string value = element.GetValueAsString();

                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
                    // The NUL terminator is counted, then size is rounded up to a multiple of 4:
                    // "abc" needs 4 bytes and gets size 4, "abcd" needs 5 and gets 8, and an empty
                    // string needs 1 and gets 4.
                    int reqLength = bytes.Length
                                    + 1 /*null character*/;
                    // max alignment is 4 bytes that
                    // needs to be loaded to olc
                    // for unpacking
                    size = (reqLength + 3) & ~(int) 3;

                    this.d_tickFieldHeader.appendSelfDescribingTickFieldHeader(
                        this.d_bbos, fieldType, fieldId, size);

                    this.d_bbos.writeBytes(bytes);

                    // pad out the string to size with null characters

                    for (int i = 0; i < size - bytes.Length; ++i) {
                        // Writes size minus the byte count zeros, which is always at least one, so
                        // the terminator and padding come from this one loop.
                        this.d_bbos.writeByte((byte) 0);
                    }
                }
            }
            break;
            case Schema.Datatype.TIME: {
                fieldType = (byte) SelfDescribingTickFieldType.FID_TIME;
                size = SIZE_TIME;

                Datetime dateTime =
                    (isConstant)
                        ? element.GetValueAsEnumeration().GetValueAsDatetime()
                        : element.GetValueAsTime();

                // Seconds since midnight with milliseconds dropped, so 01:02:03 is written as
                // 3723.
                int time = dateTime.Hour*3600
                           + dateTime.Minute*60
                           + dateTime.Second;

                this.d_tickFieldHeader.appendSelfDescribingTickFieldHeader(
                    this.d_bbos, fieldType, fieldId, size);

                this.d_bbos.writeInt(time);
            }
            break;
            default: {
                // Any datatype not handled above raises InvalidConversionException, naming the
                // element's declared datatype.
                throw new InvalidConversionException("Invalid type " + element.Datatype.ToString());
            }
        }
    }

    /// <summary>
    /// Writes the value as seconds since the epoch in UTC (int), the millisecond remainder (short)
    /// and the timezone offset in minutes (short). With an offset of 60 and a local time of
    /// 01:00:00.000 on the epoch day, the span is 3600000 ms and subtracting 60*60*1000 gives 0, so
    /// 0, 0 and 60 are written.
    /// </summary>
    private void appendDateTime(Datetime src)
    {
        DateTime dt = new DateTime(src.Year, src.Month, src.DayOfMonth,
                                   src.Hour, src.Minute, src.Second,
                                   src.MilliSecond);
        int timezoneOffsetMinutes = 0;
        // Only when src.HasParts(1) is true is the offset taken; otherwise 0 is used and the value
        // is treated as UTC.
        if (src.HasParts(1)) {
            timezoneOffsetMinutes = src.TimezoneOffsetMinutes;
        }
        // The local time minus the offset gives UTC, and the cast to long drops any fraction of a
        // millisecond.
        long millisUTCSinceEpoch = ((long) (dt - StartOfEpoch).TotalMilliseconds) - (timezoneOffsetMinutes*60*1000);
        this.d_bbos.writeInt((int) (millisUTCSinceEpoch/1000));
        this.d_bbos.writeShort((int) (millisUTCSinceEpoch%1000)); // milliseconds
        this.d_bbos.writeShort(timezoneOffsetMinutes);
    }

    public void clear()
    {
        // Drops every appended field so the same formatter can build the next set.
        this.d_bbos.clear();
    }

    public int fieldSize()
    {
        return this.d_bbos.size();
    }

    public ByteBufferOutputStream data()
    {
        // Returns the internal buffer itself, so later appends or a clear change what the caller
        // holds.
        return this.d_bbos;
    }
}
}
