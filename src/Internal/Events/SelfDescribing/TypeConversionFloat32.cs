/*
 * Converts each supported source type to a float for self-describing event fields, rejecting
 * doubles outside the float range and wrapping parse failures in InvalidConversionException.
 */
using System.Globalization;

using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class TypeConversionFloat32 : TypeConversionUtils
    {
        public static float FromChar(sbyte int8)
        {
            return int8;
        }

        public static float FromUChar(byte uint8)
        {
            return uint8;
        }

        public static float FromShort(short int16)
        {
            return int16;
        }

        public static float FromUShort(ushort uint16)
        {
            return uint16;
        }

        public static float FromInt32(int int32)
        {
            return int32;
        }

        public static float FromUInt32(uint uint32)
        {
            return uint32;
        }

        /// <summary>
        /// Integers of more than 24 significant bits are rounded, not rejected: 16777217 becomes
        /// 16777216f.
        /// </summary>
        public static float FromInt64(long int64)
        {
            return int64;
        }

        public static float FromUInt64(ulong uint64)
        {
            return uint64;
        }

        public static float FromFloat32(float float32)
        {
            return float32;
        }

        public static float FromFloat64(double float64)
        {
            // Infinities fail this check and throw; NaN compares false both ways and passes
            // through as float NaN.
            if (float64 > float.MaxValue
                    || float64 < float.MinValue)
            {
                ThrowOutOfRangeFloat64(Schema.Datatype.FLOAT32, float64);
            }
            // In-range values are rounded to the nearest float, and magnitudes too small for a
            // float become zero without an error.
            return (float)float64;
        }

        public static float FromString(string str)
        {
            Precondition.ParameterNotNull(str, "str");

            try
            {
                // The invariant culture fixes '.' as the decimal separator, so "1.5" parses the
                // same under any thread culture.
                return float.Parse(str, CultureInfo.InvariantCulture);
            }
            catch (System.FormatException e)
            {
                throw CreateInvalidConversionFromString(Schema.Datatype.FLOAT32, str, e);
            }
            catch (System.OverflowException e)
            {
                throw CreateInvalidConversionFromString(Schema.Datatype.FLOAT32, str, e);
            }
        }
    }
}
