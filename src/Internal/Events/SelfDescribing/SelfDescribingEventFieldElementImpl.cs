/*
 * Exposes one field of a self-describing tick as a read-only scalar element that reads its value
 * from the shared payload on demand. The constructor works out where the data starts after the
 * field header and keeps a header object built from the one passed in. Each GetValueAs…Impl and
 * raw…Value method switches on the header's wire data type and reads the bytes at
 * fieldDataStartPosition with the matching ReadWire… helper. It then hands the value to the
 * TypeConversion class for the requested target type. The index argument is not used, nothing is
 * cached, and unsupported combinations raise an InvalidConversionException that is also logged as
 * a warning.
 */
using System;
using System.Globalization;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class SelfDescribingEventFieldElementImpl : ElementImpl
    {
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(SelfDescribingEventFieldElementImpl));
        /// <summary>
        /// Shared with the sibling fields; it is only read at absolute offsets here.
        /// </summary>
        private readonly ReadOnlyBuffer payload;
        /// <summary>
        /// Absolute offset of this field's first data byte within payload.
        /// </summary>
        private readonly int fieldDataStartPosition;
        /// <summary>
        /// A separate header object built from the one passed in; it supplies the type, length and
        /// null checks on every later read.
        /// </summary>
        private readonly SelfDescribingTickFieldHeader header;

        public SelfDescribingEventFieldElementImpl(SchemaElementDefinitionImpl def, ReadOnlyBuffer payload, SelfDescribingTickFieldHeader header, int fieldStartPosition)
            : base(true, def)
        {
            Precondition.ParameterNotNull(payload, nameof(payload));
            Precondition.ParameterNotNull(header, nameof(header));

            this.payload = payload;
            var skipBytes = header.length() - header.dataLength() - header.paddingLength(); // header can be longer than just field header fixed portion (needs to be padded to 4 bytes)
            // Example: header length 12, data length 4 and padding 0 give skipBytes 8, so the data
            // starts 8 bytes after fieldStartPosition.
            fieldDataStartPosition = fieldStartPosition + skipBytes;
            this.header = new SelfDescribingTickFieldHeader(header);
        }

        public int FieldId => header.fieldId();

        public byte DataType => header.dataType();

        /// <summary>
        /// A field counts as null when the header flags null data or when the payload lacks the
        /// bytes the header announces; printProxy then prints nothing after "=".
        /// </summary>
        public override bool IsNull => header.isNullData() || !header.HasEnoughData();

        public override void SetNull()
        {
            throw new NotSupportedException("Attempt to modify a read only element");
        }

        public override bool IsEqualTo(Constant constant, int index)
        {
            return false; //composite or generic read only
        }

        public override Constant FindConstant(ConstantsList constantsList, int index)
        {
            throw new NotFoundException();
        }

        public override object Clone()
        {
            return this; //read only
        }

        public override bool Equals(object element)
        {
            return ReferenceEquals(this, element);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override void Reset()
        {
            throw new NotSupportedException("Attempt to reset a read only element");
        }

        /// <summary>
        /// Bool accepts only the bool, char, unsigned char and string wire types. An unsigned char
        /// array is refused before any read.
        /// </summary>
        public override bool GetValueAsBoolImpl(int index)
        {
            switch (header.dataType())
            {
                case (int)WireDataType.Bool:
                    return TypeConversionBool.FromBool(ReadWireBool());
                case (int)WireDataType.Char:
                    return TypeConversionBool.FromChar(ReadWireChar());
                case (int)WireDataType.UnsignedChar:
                    if (header.IsArray)
                    {
                        throw CreateConversionException(Schema.Datatype.BOOL);
                    }

                    return TypeConversionBool.FromUChar(ReadWireUChar());
                case (int)WireDataType.String:
                    return TypeConversionBool.FromString(ReadWireString());
            }

            throw CreateConversionException(Schema.Datatype.BOOL);
        }

        /// <summary>
        /// Char accepts only the char, string and bool wire types; unlike the numeric getters, it
        /// has no unsigned char case.
        /// </summary>
        public override char GetValueAsCharImpl(int index)
        {
            switch (header.dataType())
            {
                case (int)WireDataType.Char:
                    return TypeConversionChar.FromChar(ReadWireChar());
                case (int)WireDataType.String:
                    return TypeConversionChar.FromString(ReadWireString());
                case (int)WireDataType.Bool:
                    return TypeConversionChar.FromBool(ReadWireBool());
                default:
                    throw CreateConversionException(Schema.Datatype.CHAR);
            }       
        }

        /// <summary>
        /// Each wire value is read at its own width, and TypeConversionInt32 handles range and
        /// rounding for 64-bit, unsigned and floating inputs. Int32 wire values are read with
        /// ReadWireLong, which returns a 32-bit int. The "when !header.IsArray" guard sends
        /// unsigned char arrays to the default branch.
        /// </summary>
        public override int GetValueAsInt32Impl(int index)
        {
            switch (header.dataType())
            {
                case (int)WireDataType.Char:
                    return TypeConversionInt32.FromChar(ReadWireChar());
                case (int)WireDataType.UnsignedChar when !header.IsArray:
                    return TypeConversionInt32.FromUChar(ReadWireUChar());
                case (int)WireDataType.Short:
                    return TypeConversionInt32.FromShort(ReadWireShort());
                case (int)WireDataType.UnsignedShort:
                    return TypeConversionInt32.FromUShort(ReadWireUShort());
                case (int)WireDataType.Int32:
                    return TypeConversionInt32.FromInt32(ReadWireLong());
                case (int)WireDataType.UnsignedInt32:
                    return TypeConversionInt32.FromUInt32(ReadWireULong());
                case (int)WireDataType.Int64:
                    return TypeConversionInt32.FromInt64(ReadWireLong64());
                case (int)WireDataType.UnsignedInt64:
                    return TypeConversionInt32.FromUInt64(ReadWireULong64());
                case (int)WireDataType.Float32:
                    return TypeConversionInt32.FromFloat32(ReadWireFloat32());
                case (int)WireDataType.Float64:
                    return TypeConversionInt32.FromFloat64(ReadWireFloat64());
                case (int)WireDataType.String:
                    return TypeConversionInt32.FromString(ReadWireString());
                default:
                    throw CreateConversionException(Schema.Datatype.INT32);
            }
        }

        /// <summary>
        /// Same dispatch as GetValueAsInt32Impl, with TypeConversionInt64 doing the conversion.
        /// </summary>
        public override long GetValueAsInt64Impl(int index)
        {
            switch (header.dataType())
            {
                case (int)WireDataType.Char:
                    return TypeConversionInt64.FromChar(ReadWireChar());
                case (int)WireDataType.UnsignedChar when !header.IsArray:
                    return TypeConversionInt64.FromUChar(ReadWireUChar());
                case (int)WireDataType.Short:
                    return TypeConversionInt64.FromShort(ReadWireShort());
                case (int)WireDataType.UnsignedShort:
                    return TypeConversionInt64.FromUShort(ReadWireUShort());
                case (int)WireDataType.Int32:
                    return TypeConversionInt64.FromInt32(ReadWireLong());
                case (int)WireDataType.UnsignedInt32:
                    return TypeConversionInt64.FromUInt32(ReadWireULong());
                case (int)WireDataType.Int64:
                    return TypeConversionInt64.FromInt64(ReadWireLong64());
                case (int)WireDataType.UnsignedInt64:
                    return TypeConversionInt64.FromUInt64(ReadWireULong64());
                case (int)WireDataType.Float32:
                    return TypeConversionInt64.FromFloat32(ReadWireFloat32());
                case (int)WireDataType.Float64:
                    return TypeConversionInt64.FromFloat64(ReadWireFloat64());
                case (int)WireDataType.String:
                    return TypeConversionInt64.FromString(ReadWireString());
                default:
                    throw CreateConversionException(Schema.Datatype.INT64);
            }
        }

        /// <summary>
        /// Same dispatch as GetValueAsInt32Impl, with TypeConversionFloat32 doing the conversion.
        /// </summary>
        public override float GetValueAsFloat32Impl(int index)
        {
            switch (header.dataType())
            {
                case (int)WireDataType.Char:
                    return TypeConversionFloat32.FromChar(ReadWireChar());
                case (int)WireDataType.UnsignedChar when !header.IsArray:
                    return TypeConversionFloat32.FromUChar(ReadWireUChar());
                case (int)WireDataType.Short:
                    return TypeConversionFloat32.FromShort(ReadWireShort());
                case (int)WireDataType.UnsignedShort:
                    return TypeConversionFloat32.FromUShort(ReadWireUShort());
                case (int)WireDataType.Int32:
                    return TypeConversionFloat32.FromInt32(ReadWireLong());
                case (int)WireDataType.UnsignedInt32:
                    return TypeConversionFloat32.FromUInt32(ReadWireULong());
                case (int)WireDataType.Int64:
                    return TypeConversionFloat32.FromInt64(ReadWireLong64());
                case (int)WireDataType.UnsignedInt64:
                    return TypeConversionFloat32.FromUInt64(ReadWireULong64());
                case (int)WireDataType.Float32:
                    return TypeConversionFloat32.FromFloat32(ReadWireFloat32());
                case (int)WireDataType.Float64:
                    return TypeConversionFloat32.FromFloat64(ReadWireFloat64());
                case (int)WireDataType.String:
                    return TypeConversionFloat32.FromString(ReadWireString());
                default:
                    throw CreateConversionException(Schema.Datatype.FLOAT32);
            }
        }

        /// <summary>
        /// Same dispatch as GetValueAsInt32Impl, with TypeConversionFloat64 doing the conversion.
        /// </summary>
        public override double GetValueAsFloat64Impl(int index)
        {
            switch (header.dataType())
            {
                case (int)WireDataType.Char:
                    return TypeConversionFloat64.FromChar(ReadWireChar());
                case (int)WireDataType.UnsignedChar when !header.IsArray:
                    return TypeConversionFloat64.FromUChar(ReadWireUChar());
                case (int)WireDataType.Short:
                    return TypeConversionFloat64.FromShort(ReadWireShort());
                case (int)WireDataType.UnsignedShort:
                    return TypeConversionFloat64.FromUShort(ReadWireUShort());
                case (int)WireDataType.Int32:
                    return TypeConversionFloat64.FromInt32(ReadWireLong());
                case (int)WireDataType.UnsignedInt32:
                    return TypeConversionFloat64.FromUInt32(ReadWireULong());
                case (int)WireDataType.Int64:
                    return TypeConversionFloat64.FromInt64(ReadWireLong64());
                case (int)WireDataType.UnsignedInt64:
                    return TypeConversionFloat64.FromUInt64(ReadWireULong64());
                case (int)WireDataType.Float32:
                    return TypeConversionFloat64.FromFloat32(ReadWireFloat32());
                case (int)WireDataType.Float64:
                    return TypeConversionFloat64.FromFloat64(ReadWireFloat64());
                case (int)WireDataType.String:
                    return TypeConversionFloat64.FromString(ReadWireString());
                default:
                    throw CreateConversionException(Schema.Datatype.FLOAT64);
            }
        }

        /// <summary>
        /// String is the widest target: it accepts every scalar wire type, the five date/time forms
        /// and string itself, but not unsigned char arrays.
        /// </summary>
        public override string GetValueAsStringImpl(int index)
        {
            switch (header.dataType())
            {
                case (int)WireDataType.Bool:
                    return TypeConversionString.FromBool(ReadWireBool());
                case (int)WireDataType.Char:
                    return TypeConversionString.FromChar(ReadWireChar());
                case (int)WireDataType.UnsignedChar when !header.IsArray:
                    return TypeConversionString.FromUChar(ReadWireUChar());
                case (int)WireDataType.Short:
                    return TypeConversionString.FromShort(ReadWireShort());
                case (int)WireDataType.UnsignedShort:
                    return TypeConversionString.FromUShort(ReadWireUShort());
                case (int)WireDataType.Int32:
                    // If the schema field is a string enumeration, the integer is a position in
                    // the definition's enumerators and that enumerator's text is returned; a
                    // position past the list throws with the raw value in the message. Example:
                    // value 2 with enumerators [A, B, C] returns C's string. Otherwise the number
                    // is formatted as is.
                    var enumerationValue = ReadWireLong();
                    if (IsStringTypeEnumeration)
                    {
                        if (TryGetStringEnumerator(enumerationValue, out var enumerator))
                        {
                            return enumerator.GetValueAsString();
                        }
                        throw CreateConversionException(Schema.Datatype.STRING, enumerationValue.ToString(CultureInfo.InvariantCulture));
                    }
                    return TypeConversionString.FromInt32(enumerationValue);
                case (int)WireDataType.UnsignedInt32:
                    return TypeConversionString.FromUInt32(ReadWireULong());
                case (int)WireDataType.Int64:
                    return TypeConversionString.FromInt64(ReadWireLong64());
                case (int)WireDataType.UnsignedInt64:
                    return TypeConversionString.FromUInt64(ReadWireULong64());
                case (int) WireDataType.Float32:
                    return TypeConversionString.FromFloat32(ReadWireFloat32());
                case (int) WireDataType.Float64:
                    return TypeConversionString.FromFloat64(ReadWireFloat64());
                case (int)WireDataType.Date:
                    return TypeConversionString.FromDatetime(ReadWireDate());
                case (int)WireDataType.Time:
                    return TypeConversionString.FromDatetime(ReadWireTime());
                case (int)WireDataType.DateOrTime:
                    return TypeConversionString.FromDatetime(ReadWireDateOrTime());
                case (int)WireDataType.DateTimeTz:
                    return TypeConversionString.FromDatetime(ReadWireDateTimeTz());
                case (int)WireDataType.HpTime:
                    return TypeConversionString.FromDatetime(ReadWireHpTime());
                case (int)WireDataType.String:
                    return TypeConversionString.FromString(ReadWireString());
                default:
                    throw CreateConversionException(Schema.Datatype.STRING);
            }
        }

        /// <summary>
        /// Only fields whose header marks them as byte arrays yield raw bytes; any other wire type
        /// throws.
        /// </summary>
        protected internal override byte[] rawBytesValue(int index)
        {
            if (header.IsByteArray)
            {
                return ReadWireBytes();
            }

            throw CreateConversionException(Schema.Datatype.BYTEARRAY);
        }

        /// <summary>
        /// Datetime takes the five date/time wire forms unchanged and parses strings.
        /// </summary>
        protected internal override Datetime rawDatetimeValue(int index)
        {
            switch (header.dataType())
            {
                case (int)WireDataType.Date:
                    return TypeConversionDatetime.FromDatetime(ReadWireDate());
                case (int)WireDataType.Time:
                    return TypeConversionDatetime.FromDatetime(ReadWireTime());
                case (int)WireDataType.DateOrTime:
                    return TypeConversionDatetime.FromDatetime(ReadWireDateOrTime());
                case (int)WireDataType.DateTimeTz:
                    return TypeConversionDatetime.FromDatetime(ReadWireDateTimeTz());
                case (int)WireDataType.HpTime:
                    return TypeConversionDatetime.FromDatetime(ReadWireHpTime());
                case (int)WireDataType.String:
                    return TypeConversionDatetime.FromString(ReadWireString());
                default:
                    throw CreateConversionException(Schema.Datatype.DATETIME);
            }
        }

        /// <summary>
        /// Date has no cases for the Time and HpTime wire types; the wire type is passed along so a
        /// failed conversion can name it.
        /// </summary>
        protected internal override Datetime rawDateValue(int index)
        {
            switch (header.dataType())
            {
                case (int)WireDataType.Date:
                    return TypeConversionDate.FromDatetime(ReadWireDate(), WireDataType.Date);
                case (int)WireDataType.DateOrTime:
                    return TypeConversionDate.FromDatetime(ReadWireDateOrTime(), WireDataType.DateOrTime);
                case (int)WireDataType.DateTimeTz:
                    return TypeConversionDate.FromDatetime(ReadWireDateTimeTz(), WireDataType.DateTimeTz);
                case (int)WireDataType.String:
                    return TypeConversionDate.FromString(ReadWireString());
            }

            throw CreateConversionException(Schema.Datatype.DATE);
        }

        /// <summary>
        /// Time has no case for the Date wire type; DateOrTime and DateTimeTz also go through
        /// TypeConversionTime together with their wire type.
        /// </summary>
        protected internal override Datetime rawTimeValue(int index)
        {
            switch (header.dataType())
            {
                case (int)WireDataType.Time:
                    return TypeConversionTime.FromDatetime(ReadWireTime(), WireDataType.Time);
                case (int)WireDataType.DateOrTime:
                    return TypeConversionTime.FromDatetime(ReadWireDateOrTime(), WireDataType.DateOrTime);
                case (int)WireDataType.DateTimeTz:
                    return TypeConversionTime.FromDatetime(ReadWireDateTimeTz(), WireDataType.DateTimeTz);
                case (int)WireDataType.HpTime:
                    return TypeConversionTime.FromDatetime(ReadWireHpTime(), WireDataType.HpTime);
                case (int)WireDataType.String:
                    return TypeConversionTime.FromString(ReadWireString());
            }

            throw CreateConversionException(Schema.Datatype.TIME);
        }

        /// <summary>
        /// There are two paths. For a string enumeration, only an Int32 wire value is accepted, and
        /// it is used as a position in the enumerators. Otherwise the value is read as a boxed
        /// primitive of its wire type and looked up by value among the definition's enumerators.
        /// </summary>
        protected internal override ConstantImpl rawEnumerationValue(int index)
        {
            object readValue;
            if (IsStringTypeEnumeration)
            {
                if (header.dataType() == (int) WireDataType.Int32)
                {
                    var value = ReadWireLong();
                    if (TryGetStringEnumerator(value, out var enumerator))
                    {
                        return enumerator;
                    }
                }
                throw CreateConversionException(Schema.Datatype.ENUMERATION);
            }

            switch (header.dataType())
            {
                case (int)WireDataType.Char:
                    // Char goes through TypeConversionChar, so negative bytes are rejected and the
                    // lookup key is a char rather than an sbyte.
                    readValue = TypeConversionChar.FromChar(ReadWireChar());
                    break;
                case (int)WireDataType.Int32:
                    readValue = ReadWireLong();
                    break;
                case (int)WireDataType.Int64:
                    readValue = ReadWireLong64();
                    break;
                case (int)WireDataType.Float32:
                    readValue = ReadWireFloat32();
                    break;
                case (int)WireDataType.Float64:
                    readValue = ReadWireFloat64();
                    break;
                default:
                    throw CreateConversionException(Schema.Datatype.ENUMERATION);
            }

            return definitionImpl().enumerators().findConstantByPrimitiveValue(readValue);
        }

        /// <summary>
        /// Dispatch is on the schema Datatype, not the wire type. It goes through the public
        /// GetValueAs… getters, so their conversions shape the boxed result.
        /// </summary>
        protected internal override Object rawObjectValue(int index)
        {
            switch (Datatype)
            {
                case Schema.Datatype.BOOL: return GetValueAsBool();
                case Schema.Datatype.BYTEARRAY: return GetValueAsBytes();
                case Schema.Datatype.CHAR: return GetValueAsChar();
                case Schema.Datatype.DATE: return GetValueAsDate();
                case Schema.Datatype.DATETIME: return GetValueAsDatetime();
                case Schema.Datatype.ENUMERATION: return GetValueAsEnumeration();
                case Schema.Datatype.FLOAT32: return GetValueAsFloat32();
                case Schema.Datatype.FLOAT64: return GetValueAsFloat64();
                case Schema.Datatype.INT32: return GetValueAsInt32();
                case Schema.Datatype.INT64: return GetValueAsInt64();
                case Schema.Datatype.STRING: return GetValueAsString();
                case Schema.Datatype.TIME: return GetValueAsTime();
                default:
                    throw new InvalidConversionException(string.Format("Cannot convert {0} to Object.", Datatype));
            }
        }

        /// <summary>
        /// Prints "Name =" and, for a non-null field, a space and the value: byte arrays as a
        /// single-line hex dump, everything else as a string. Any exception is written inline as
        /// "[ERROR: message]", so one bad field does not stop the print of the whole element.
        /// </summary>
        protected internal override void printProxy(ProxyWriter writer)
        {
            Precondition.ParameterNotNull(writer, nameof(writer));

            writer.indent();
            writer.TextWriter.Write(Name.ToString());
            writer.TextWriter.Write(" =");
            if (!IsNull)
            {
                writer.TextWriter.Write(' ');
                try
                {
                    if (header.IsByteArray)
                    {
                        writer.TextWriter.Write(PrintUtil.HexDumpSingleLine(GetValueAsBytes()));
                    }
                    else
                    {
                        writer.TextWriter.Write(GetValueAsString());
                    }
                }
                catch (Exception e)
                {
                    writer.TextWriter.Write("[ERROR: " + e.Message + "]");
                }
            }
            writer.newLine();
        }

        /// <summary>
        /// Any non-zero byte counts as true.
        /// </summary>
        private bool ReadWireBool()
        {
            return payload.GetByte(fieldDataStartPosition) != 0;
        }

        /// <summary>
        /// The signed read lets TypeConversionChar.FromChar reject values below zero.
        /// </summary>
        private sbyte ReadWireChar()
        {
            return payload.GetSByte(fieldDataStartPosition);
        }

        private byte ReadWireUChar()
        {
            return payload.GetByte(fieldDataStartPosition);
        }

        private short ReadWireShort()
        {
            return payload.GetShort(fieldDataStartPosition);
        }

        private ushort ReadWireUShort()
        {
            return payload.GetUShort(fieldDataStartPosition);
        }

        private int ReadWireLong()
        {
            return payload.GetInt(fieldDataStartPosition);
        }

        private uint ReadWireULong()
        {
            return payload.GetUInt(fieldDataStartPosition);
        }

        private long ReadWireLong64()
        {
            return payload.GetLong(fieldDataStartPosition);
        }
        private ulong ReadWireULong64()
        {
            return payload.GetULong(fieldDataStartPosition);
        }

        private float ReadWireFloat32()
        {
            return payload.GetFloat(fieldDataStartPosition);
        }

        private double ReadWireFloat64()
        {
            return payload.GetDouble(fieldDataStartPosition);
        }

        /// <summary>
        /// Returns exactly dataLength bytes; padding after them is left out.
        /// </summary>
        private byte[] ReadWireBytes()
        {
            return payload.GetBytes(fieldDataStartPosition, header.dataLength());
        }

        /// <summary>
        /// ConvertToString stops at the first zero byte, so trailing zero padding inside the data
        /// length is dropped.
        /// </summary>
        private string ReadWireString()
        {
            return SelfDescribingUtils.ConvertToString(ReadWireBytes());
        }

        private Datetime ReadWireDate()
        {
            var packedDate = payload.GetInt(fieldDataStartPosition);
            return SelfDescribingUtils.ConvertToDate(packedDate);
        }

        private Datetime ReadWireTime()
        {
            // The wire value is seconds of the day; example: 3725 becomes 1:02:05 in
            // ConvertToTime.
            var packedTime = payload.GetInt(fieldDataStartPosition);
            return SelfDescribingUtils.ConvertToTime(packedTime);
        }

        private Datetime ReadWireDateOrTime()
        {
            var packedDateTime = payload.GetInt(fieldDataStartPosition);
            // Values below 86400 are read as seconds of the day, and anything larger as a packed
            // date.
            return SelfDescribingUtils.DateOrTimeToDatetime(packedDateTime);
        }

        private Datetime ReadWireDateTimeTz()
        {
            // The fields are read in this order: 4-byte unsigned seconds, 2-byte milliseconds,
            // then a 2-byte signed offset in minutes, 8 bytes in all; index advances by each size.
            var index = fieldDataStartPosition;
            var seconds = payload.GetUInt(index);
            index += sizeof(uint);

            var millis = payload.GetUShort(index);
            index += sizeof(ushort);

            var offset = payload.GetShort(index);

            return SelfDescribingUtils.DatetimeTzToDatetime(seconds, millis, offset);
        }

        private Datetime ReadWireHpTime()
        {
            long picos;
            if (header.dataLength()>=8) // full size (long: seconds + nanos)
            {
                picos = payload.GetLong(fieldDataStartPosition);
            }
            else // truncated - only seconds, nanos are set to 0 (because of the 4 byte alignment after the last 1 byte array)
            {
                // Seconds are scaled by 10^12 to picoseconds. Example: 5 becomes 5,000,000,000,000.
                picos = payload.GetUInt(fieldDataStartPosition) * 1000000000000L;
            }
            return SelfDescribingUtils.HpTimeToDatetime(picos);
        }

        /// <summary>
        /// Looks up an enumerator by position, not by value, and returns false when the position
        /// reaches past the list.
        /// </summary>
        private bool TryGetStringEnumerator(int index, out ConstantImpl enumerator)
        {
            var enumerators = definitionImpl().enumerators();
            if (index >= enumerators.Count)
            {
                enumerator = null;
                return false;
            }

            enumerator = (ConstantImpl) enumerators[index];
            return true;
        }

        /// <summary>
        /// The message names the field, the wire type (with " array" appended for arrays) and the
        /// target type. Each failure is logged as a warning before being returned for the caller to
        /// throw.
        /// </summary>
        private InvalidConversionException CreateConversionException(Schema.Datatype targetType, string value = "")
        {
            var dataTypeString = ((WireDataType)header.dataType()).GetName() +
                                 (header.IsArray ? " array" : string.Empty);
            var valueString = string.IsNullOrEmpty(value) ? string.Empty : " (value=$" + value + ")";
            var exception = new InvalidConversionException(
                $"Failed to convert field {Name} from wire data type {dataTypeString}{valueString} to {targetType}");
            Logger.Warning("Invalid conversion", exception);
            return exception;
        }
    }
}
