/*
 * Widens each supported numeric source type to double and parses strings with the invariant
 * culture, wrapping format and overflow errors in InvalidConversionException.
 */
using System.Globalization;

using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class TypeConversionFloat64 : TypeConversionUtils
    {
        public static double FromChar(sbyte int8)
        {
            return int8;
        }

        public static double FromUChar(byte uint8)
        {
            return uint8;
        }

        public static double FromShort(short int16)
        {
            return int16;
        }

        public static double FromUShort(ushort uint16)
        {
            return uint16;
        }

        public static double FromInt32(int int32)
        {
            return int32;
        }

        public static double FromUInt32(uint uint32)
        {
            return uint32;
        }

        public static double FromInt64(long int64)
        {
            // Longs beyond 2^53 lose precision without error: 9007199254740993 becomes
            // 9007199254740992.
            return int64;
        }

        public static double FromUInt64(ulong uint64)
        {
            return uint64;
        }

        public static double FromFloat32(float float32)
        {
            // Exact widening, but it exposes the float's binary value: 0.1f becomes
            // 0.100000001490116...
            return float32;
        }

        public static double FromFloat64(double float64)
        {
            // Identity conversion, so every source type has a matching method.
            return float64;
        }

        /// <summary>
        /// Null is rejected by Precondition before parsing is attempted.
        /// </summary>
        public static double FromString(string str)
        {
            Precondition.ParameterNotNull(str, "str");

            try
            {
                return double.Parse(str, CultureInfo.InvariantCulture);
            }
            catch (System.FormatException e)
            {
                // The original exception stays attached as the cause; both handlers build the same
                // message.
                throw CreateInvalidConversionFromString(Schema.Datatype.FLOAT64, str, e);
            }
            catch (System.OverflowException e)
            {
                throw CreateInvalidConversionFromString(Schema.Datatype.FLOAT64, str, e);
            }
        }
    }
}
