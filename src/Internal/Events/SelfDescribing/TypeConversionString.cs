/*
 * Renders each supported value as a string, using the invariant culture for every numeric type so
 * output does not vary with the thread culture; FromString exists so generic callers find a method
 * for every source type.
 */
using System.Globalization;

using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class TypeConversionString : TypeConversionUtils
    {
        public static string FromBool(bool boolean)
        {
            // bool.ToString yields "True" or "False" with capital first letters.
            return boolean.ToString();
        }

        public static string FromChar(sbyte int8)
        {
            // sbyte is rendered as a signed number, e.g. -5 gives "-5", not as a character.
            return int8.ToString(CultureInfo.InvariantCulture);
        }

        public static string FromUChar(byte uint8)
        {
            return uint8.ToString(CultureInfo.InvariantCulture);
        }

        public static string FromShort(short int16)
        {
            return int16.ToString(CultureInfo.InvariantCulture);
        }

        public static string FromUShort(ushort uint16)
        {
            return uint16.ToString(CultureInfo.InvariantCulture);
        }

        public static string FromInt32(int int32)
        {
            return int32.ToString(CultureInfo.InvariantCulture);
        }

        public static string FromUInt32(uint uint32)
        {
            return uint32.ToString(CultureInfo.InvariantCulture);
        }

        public static string FromInt64(long int64)
        {
            return int64.ToString(CultureInfo.InvariantCulture);
        }

        public static string FromUInt64(ulong uint64)
        {
            return uint64.ToString(CultureInfo.InvariantCulture);
        }

        public static string FromFloat32(float float32)
        {
            // Invariant formatting always uses '.', so 1.5f gives "1.5" where a culture such as
            // de-DE would give "1,5".
            return float32.ToString(CultureInfo.InvariantCulture);
        }

        public static string FromFloat64(double float64)
        {
            return float64.ToString(CultureInfo.InvariantCulture);
        }

        public static string FromDatetime(Datetime datetime)
        {
            // Null is rejected first; the text format is whatever Datetime.ToString produces.
            Precondition.ParameterNotNull(datetime, "datetime");

            return datetime.ToString();
        }

        /// <summary>
        /// The method is required for generic behavior but does nothing really - it just returns the argument.
        /// </summary>
        /// <param name="str">String to convert to string.</param>
        /// <returns>The "str" value.</returns>
        public static string FromString(string str)
        {
            // Null still fails here, unlike the value-type overloads that cannot receive null.
            Precondition.ParameterNotNull(str, "str");
            return str;
        }
    }
}
