/*
 * Converts each supported source type to long, widening all 32-bit and narrower values, including
 * uint, without checks and range-checking unsigned 64-bit and floating-point input before casting.
 */
using System.Globalization;

using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class TypeConversionInt64 : TypeConversionUtils
    {
        public static long FromChar(sbyte int8)
        {
            return int8;
        }

        public static long FromUChar(byte uint8)
        {
            return uint8;
        }

        public static long FromShort(short int16)
        {
            return int16;
        }

        public static long FromUShort(ushort uint16)
        {
            return uint16;
        }

        public static long FromInt32(int int32)
        {
            return int32;
        }

        public static long FromUInt32(uint uint32)
        {
            // Every uint fits in a long, so no check is needed.
            return uint32;
        }

        public static long FromInt64(long int64)
        {
            return int64;
        }

        public static long FromUInt64(ulong uint64)
        {
            // Only the top half of the ulong range fails: 9223372036854775808 throws,
            // 9223372036854775807 converts.
            if (uint64 > System.Int64.MaxValue)
            {
                ThrowOutOfRangeUInt64(Schema.Datatype.INT64, uint64);
            }
            return (long)uint64;
        }

        public static long FromFloat32(float float32)
        {
            if (float32 > long.MaxValue || float32 < long.MinValue)
            {
                ThrowOutOfRangeFloat32(Schema.Datatype.INT64, float32);
            }
            // Truncates toward zero, so -2.7f gives -2; float values this large are already whole
            // numbers.
            return (long)float32;
        }

        public static long FromFloat64(double float64)
        {
            if (float64 > long.MaxValue || float64 < long.MinValue)
            {
                // Infinities fail the range check and throw through the IeeeDouble wire type.
                ThrowOutOfRangeFloat64(Schema.Datatype.INT64, float64);
            }
            return (long)float64;
        }

        public static long FromString(string str)
        {
            Precondition.ParameterNotNull(str, "str");

            try
            {
                // Parsed with the invariant culture; non-numeric text and values outside the long
                // range both surface as InvalidConversionException naming INT64.
                return long.Parse(str, CultureInfo.InvariantCulture);
            }
            catch (System.FormatException e)
            {
                throw CreateInvalidConversionFromString(Schema.Datatype.INT64, str, e);
            }
            catch (System.OverflowException e)
            {
                throw CreateInvalidConversionFromString(Schema.Datatype.INT64, str, e);
            }
        }
    }
}
