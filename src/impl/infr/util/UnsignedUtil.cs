/*
 * Converts unsigned 8-, 16-, 32- and 64-bit values between wider signed types and signed types of
 * the same width. The to-unsigned methods check the range and then cast, so high values wrap to
 * negative. The reverse methods mask the bits back to a non-negative value, and the check methods
 * only validate. Out-of-range input throws FormatException in the conversions and
 * ArgumentException in the checks.
 */
using System;
namespace Talrotrolp.Bravelor.impl.infr.util
{
  /// <summary>
  /// Marked obsolete as an error, so any use of this class fails to compile.
  /// </summary>
  [Obsolete("Use System.Convert class", true)]
  class UnsignedUtil
    {
        private static readonly decimal BIGINT_ZERO = new decimal(0);

        public static sbyte shortToUint8(short s)
        {
            if (s > (short)255 || s < 0)
            {
                throw new System.FormatException();
            }
            // The unchecked cast keeps the low 8 bits, so 200 becomes -56.
            return (sbyte)s;
        }

        public static short intToUint16(int i)
        {
            if (i > (int)(((uint)1 << 16) - 1) || i < 0)
            {
                throw new System.FormatException();
            }
            return (short)i;
        }

        public static int longToUint32(long l)
        {
            if (l > (long)(((ulong)1 << 32) - 1) || l < 0)
            {
                throw new System.FormatException();
            }
            return (int)l;
        }

        public static long bigIntToUint64(decimal bigInt)
        {
            if (bigInt.CompareTo(Limits.MAX_UNSIGNED_LONG) > 0 || 
                bigInt.CompareTo(BIGINT_ZERO) < 0)
            {
                throw new System.FormatException();
            }
            return decimal.ToInt64(bigInt);
        }

        public static short uint8ToShort(sbyte b)
        {
            // The sbyte and the uint both promote to long, so masking -56 gives 200, which undoes
            // shortToUint8.
            return (short)(b & 0xffu);
        }

        public static int uint16ToInt(short s)
        {
            return s & 0xffff;
        }

        public static long uint32ToLong(int i)
        {
            // The long mask keeps the 32 bits unsigned, so -1 becomes 4294967295.
            return i & 0xffffffffL;
        }

        /// <summary>
        /// Returns the input unchanged when it lies within 0..255.
        /// </summary>
        public static short checkUnsignedByte(short s)
        {
            if (s > 255 || s < 0)
            {
                throw new System.ArgumentException();
            }
            return s;
        }

        public static int checkUnsignedShort(int i)
        {
            if (i > (int)(((uint)1 << 16) - 1) || i < 0)
            {
                throw new System.ArgumentException();
            }
            return i;
        }

        public static long checkUnsignedInt(long l)
        {
            if (l > (long)(((ulong)1 << 32) - 1) || l < 0)
            {
                throw new System.ArgumentException();
            }
            return l;
        }
    }
}
