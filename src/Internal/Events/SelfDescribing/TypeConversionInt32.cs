/*
 * Converts each supported source type to int, passing narrower integers through unchanged and
 * throwing InvalidConversionException through TypeConversionUtils when a wider or floating-point
 * value lies outside the int range.
 */
using System.Globalization;

using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class TypeConversionInt32 : TypeConversionUtils
    {
        public static int FromChar(sbyte int8)
        {
            return int8;
        }

        public static int FromUChar(byte uint8)
        {
            return uint8;
        }

        public static int FromShort(short int16)
        {
            return int16;
        }

        public static int FromUShort(ushort uint16)
        {
            return uint16;
        }

        public static int FromInt32(int int32)
        {
            return int32;
        }

        public static int FromUInt32(uint uint32)
        {
            // Only values above Int32.MaxValue can fail: 2147483648u throws, 2147483647u converts.
            if (uint32 > System.Int32.MaxValue)
            {
                ThrowOutOfRangeUInt32(Schema.Datatype.INT32, uint32);
            }
            return (int)uint32;
        }

        public static int FromInt64(long int64)
        {
            if (int64 > System.Int32.MaxValue
                    || int64 < System.Int32.MinValue)
            {
                // The throw helper returns void but always throws, so the return below is only
                // reached for in-range values.
                ThrowOutOfRangeInt64(Schema.Datatype.INT32, int64);
            }
            return (int)int64;
        }

        public static int FromUInt64(ulong uint64)
        {
            if (uint64 > System.Int32.MaxValue)
            {
                ThrowOutOfRangeUInt64(Schema.Datatype.INT32, uint64);
            }
            // Unsigned input cannot be negative, so only the upper bound is checked.
            return (int)uint64;
        }

        public static int FromFloat32(float float32)
        {
            if (float32 > int.MaxValue
                || float32 < int.MinValue)
            {
                ThrowOutOfRangeFloat32(Schema.Datatype.INT32, float32);
            }
            // The cast truncates toward zero: 3.9f gives 3 and -3.9f gives -3.
            return (int)float32;
        }

        public static int FromFloat64(double float64)
        {
            // The check is against exact bounds, so 2147483647.5 is rejected even though
            // truncation would fit it.
            if (float64 > int.MaxValue
                    || float64 < int.MinValue)
            {
                ThrowOutOfRangeFloat64(Schema.Datatype.INT32, float64);
            }
            return (int)float64;
        }

        public static int FromString(string str)
        {
            Precondition.ParameterNotNull(str, "str");

            try
            {
                // Accepts an optional sign and surrounding whitespace; "1.0" fails as a format
                // error and "2147483648" as overflow, and both are rethrown as conversion errors.
                return int.Parse(str, CultureInfo.InvariantCulture);
            }
            catch (System.FormatException e)
            {
                throw CreateInvalidConversionFromString(Schema.Datatype.INT32, str, e);
            }
            catch (System.OverflowException e)
            {
                throw CreateInvalidConversionFromString(Schema.Datatype.INT32, str, e);
            }
        }
    }
}
