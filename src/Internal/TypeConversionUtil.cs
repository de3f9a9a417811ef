using System;
using System.Globalization;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal
{
    /** Provides a set of utility methods for converting between data
      * types supported by the SDK.
      */
    internal class TypeConversionUtil
    {
        #region ConvertToBool

        /** Convert the specified 'source' to a bool.
          */
        public static bool ConvertToBool(bool source)
        {
            return source;
        }

        /** Convert the specified 'source' to a bool.
          */
        public static bool ConvertToBool(char source)
        {
            // Only single-letter t/y/f/n forms are accepted, in either case; digits such as '1'
            // throw.
            switch (source)
            {
                case 't':
                case 'T':
                case 'y':
                case 'Y':
                    return true;
                case 'f':
                case 'F':
                case 'n':
                case 'N':
                    return false;
                default:
                    throw new InvalidConversionException("Could not convert " + source + " to Bool");
            }
        }

        /** Convert the specified 'source' to a bool.
          */
        public static bool ConvertToBool(string source)
        {
            // Matching ignores case and uses ordinal comparison; a null source matches nothing and
            // throws InvalidConversionException.
            if ("true".EqualsOrdinalIgnoreCase(source) ||
                "yes".EqualsOrdinalIgnoreCase(source) ||
                "y".EqualsOrdinalIgnoreCase(source))
            {
                return true;
            }
            else if ("false".EqualsOrdinalIgnoreCase(source) ||
                    "no".EqualsOrdinalIgnoreCase(source) ||
                     "n".EqualsOrdinalIgnoreCase(source))
            {
                return false;
            }
            else
            {
                throw new InvalidConversionException("Could not convert " + source + " to Bool");
            }
        }
        #endregion

        #region ConvertToChar

        /** Convert the specified 'source' to a char.
          */
        public static char ConvertToChar(char source)
        {
            return source;
        }

        /** Convert the specified 'source' to a char.
          */
        public static char ConvertToChar(string source)
        {
            // A null source throws NullReferenceException rather than InvalidConversionException.
            if (source.Length == 1)
            {
                return source[0];
            }
            throw new InvalidConversionException("Could not convert " + source + " to Char");
        }
        #endregion

        #region ConvertToInt32

        /** Convert the specified 'source' to an int.
          */
        public static int ConvertToInt32(char source)
        {
            // The UTF-16 code unit value is returned, not a parsed digit: '7' gives 55.
            return source;
        }

        /** Convert the specified 'source' to an int.
          */
        public static int ConvertToInt32(int source)
        {
            return source;
        }

        /** Convert the specified 'source' to an int.
          */
        public static int ConvertToInt32(string source)
        {

            int result;
            try
            {
                // An OverflowException, or an ArgumentNullException for null, passes through
                // unwrapped; only FormatException becomes InvalidConversionException.
                result = Int32.Parse(source, CultureInfo.InvariantCulture);

            }
            catch (FormatException e)
            {
                throw new InvalidConversionException(
                        "Could not convert " + source + " to Int32", e);
            }

            return result;
        }
        #endregion

        #region ConvertToFloat32

        /** Convert the specified 'source' to a float.
          */
        public static float ConvertToFloat32(char source)
        {
            return (float)source;
        }

        /** Convert the specified 'source' to a float.
          */
        public static float ConvertToFloat32(int source)
        {
            return (float)source;
        }

        /** Convert the specified 'source' to a float.
          */
        public static float ConvertToFloat32(float source)
        {
            return source;
        }

        /** Convert the specified 'source' to a float.
          */
        public static float ConvertToFloat32(string source)
        {
            float result;
            try
            {
                // The invariant culture makes '.' the decimal point whatever the machine locale,
                // so "1.5" parses the same everywhere.
                result = float.Parse(source, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new InvalidConversionException(
                        "Could not convert " + source + " to Float32", e);
            }
            return result;
        }
        #endregion

        #region ConvertToInt64

        /** Convert the specified 'source' to a long.
         */
        public static long ConvertToInt64(char source)
        {
            return source;
        }

        /** Convert the specified 'source' to a long.
         */
        public static long ConvertToInt64(int source)
        {
            return source;
        }

        /** Convert the specified 'source' to a long.
         */
        public static long ConvertToInt64(long source)
        {
            return source;
        }

        /** Convert the specified 'source' to a long.
         */
        public static long ConvertToInt64(string source)
        {
            long result;
            try
            {
                // Only FormatException is wrapped; values out of range still raise
                // OverflowException.
                result = Int64.Parse(source, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new InvalidConversionException(
                        "Could not convert " + source + " to Int64", e);
            }
            return result;
        }
        #endregion

        #region ConvertToFloat64

        /** Convert the specified 'source' to a double.
         */
        public static double ConvertToFloat64(char source)
        {
            return (double)source;
        }

        /** Convert the specified 'source' to a double.
         */
        public static double ConvertToFloat64(int source)
        {
            return (double)source;
        }

        /** Convert the specified 'source' to a double.
         */
        public static double ConvertToFloat64(float source)
        {
            return (double)source;
        }

        /** Convert the specified 'source' to a double.
         */
        public static double ConvertToFloat64(long source)
        {
            return (double)source;
        }

        /** Convert the specified 'source' to a double.
         */
        public static double ConvertToFloat64(double source)
        {
            return source;
        }

        /** Convert the specified 'source' to a double.
         */
        public static double ConvertToFloat64(string source)
        {
            double result;
            try
            {
                result = Double.Parse(source, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new InvalidConversionException(
                        "Could not convert " + source + " to Float64", e);
            }

            return result;
        }
        #endregion

        #region ConvertToDatetime

        /** Convert the specified 'source' to a datetime.
         */
        public static Datetime ConvertToDatetime(string source)
        {
            // The parser fills this instance in place and reports success with its return value.
            Datetime result = new Datetime();

            if (DatetimeIso8601Util.parseDatetimeTz(source, result))
            {
                return result;
            }
            else
            {
                throw new InvalidConversionException(
                    "Could not convert " + source + " to Datetime");
            }
        }

        /** Convert the specified 'source' to a datetime.
         */
        public static Datetime ConvertToDatetime(Datetime source)
        {
            return source;
        }
        #endregion

        #region ConvertToDate

        /** Convert the specified 'source' to a datetime.
         */
        public static Datetime ConvertToDate(string source)
        {
            Datetime result = new Datetime();

            if (DatetimeIso8601Util.parseDateTz(source, result))
            {
                return result;
            }
            else
            {
                throw new InvalidConversionException(
                        "Could not convert " + source + " to Date");
            }
        }

        /** Convert the specified 'source' to a datetime.
         */
        public static Datetime ConvertToDate(Datetime source)
        {
            return source;
        }
        #endregion

        #region ConvertToTime

        /** Convert the specified 'source' to a datetime.
         */
        public static Datetime ConvertToTime(string source)
        {
            Datetime result = new Datetime();

            if (DatetimeIso8601Util.parseTimeTz(source, result))
            {
                return result;
            }
            else
            {
                throw new InvalidConversionException(
                        "Could not convert " + source + " to Time");
            }
        }

        /** Convert the specified 'source' to a datetime.
         */
        public static Datetime ConvertToTime(Datetime source)
        {
            return source;
        }
        #endregion

        #region ConvertToString

        public static string ConvertToString(bool source)
        {
            return Convert.ToString(source, CultureInfo.InvariantCulture);
        }

        public static string ConvertToString(char source)
        {
            return source.ToString();
        }

        public static string ConvertToString(int source)
        {
            return source.ToString(CultureInfo.InvariantCulture);
        }

        public static string ConvertToString(float source)
        {
            return source.ToString(CultureInfo.InvariantCulture);
        }

        public static string ConvertToString(long source)
        {
            return source.ToString(CultureInfo.InvariantCulture);
        }

        public static string ConvertToString(double source)
        {
            return source.ToString(CultureInfo.InvariantCulture);
        }

        public static string ConvertToString(string source)
        {
            return source;
        }

        public static string ConvertToString(Datetime source)
        {
            return source.ToString();
        }
        #endregion

        #region ConvertToBytearray

        public static byte[] ConvertToBytearray(byte[] source)
        {
            return source;
        }

        /**
         * Convert hexadecimal value (as a string) to byte array
         */
        public static byte[] ConvertHexStringToBytearray(string hex)
        {
            // Two hex digits make one byte, so "0aFF" gives two bytes, {0x0A, 0xFF}.
            if (hex.Length % 2 != 0)
            {
                throw new ArgumentException("Value for byte array must contain valid hexadecimal, with an even number of characters");
            }
            try
            {
                byte[] raw = new byte[hex.Length / 2];
                for (int i = 0; i < hex.Length; i += 2)
                {
                    // Convert.ToByte with base 16 throws FormatException for characters that are
                    // not hex, and both failure kinds are mapped to the same message.
                    byte data = Convert.ToByte(hex.Substring(i, 2), 16);
                    raw[i / 2] = data;
                }
                return raw;
            }
            catch (ArgumentException)
            {
                throw new ArgumentException("Value for byte array must contain valid hexadecimal, without whitespace, or delimiters");
            }
            catch (FormatException)
            {
                throw new ArgumentException("Value for byte array must contain valid hexadecimal, without whitespace, or delimiters");
            }
        }
        #endregion
    }
}
