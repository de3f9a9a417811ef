/*
 * Low-level helpers for BER encoding of integers and of doubles as binary reals, used by BerUtil.
 * Integers are written big-endian in the fewest octets that keep the sign bit. Doubles are split
 * into sign, exponent and odd mantissa, and GetDoubleValue rebuilds IEEE 754 bits from that form.
 * Readers add the octets they take to a shared BytesConsumedCounter.
 */
using System;
using System.Diagnostics;
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber
{
    internal class BerUtilImpl
{
    // Double precision IEEE 754 constants.
    private const long DoubleExponentMask      = unchecked((long)0x7FF0000000000000L);     // 0111,1111,1111 exponent mask 11 bits
    private const long DoubleMantissaMask      = 0x000FFFFFFFFFFFFFL;     // 52 bits in mantissa
    /// <summary>
    /// The hidden leading one of a normal double, added back before encoding.
    /// </summary>
    private const long DoubleMantissaImplicitOneMask = 0x0010000000000000L;     // 1 also written as 2^52.
    private const int DoubleExponentShift = 52;
    private const int DoubleNumExponentBits = 11;
    private const int DoubleNumMantissaBits = 52;
    private const int DoubleBias = 1023; // 1023. In single precision, 127
    private const int DoubleInfinityExponentId = 2047;    // an exponent of 11 bits set to 1: 2^11 - 1

    // Double constants
    private const byte PositiveInfinityId = 0x40;   // double = 0100,0000
    /// <summary>
    /// Single-octet special real values: 0x40 plus-infinity, 0x41 minus-infinity, 0x42 NaN.
    /// </summary>
    private const byte NegativeInfinityId = 0x41;   // double = 0100,0001
    private const byte NanId = 0x42;   // double = 0100,0010
    private const int InfinityMantissaId = 0;

    // Encode constants.
    private const byte RealSignMask = 0x40;  // 0100,0000
    private const byte RealBaseMask = 0x30;  // 0011,0000
    private const byte RealBaseShift = 4;
    private const byte BerReservedBase = 0x03;
    private const byte RealScaleFactorMask = 0x0C; // 0000,1100
    private const byte RealScaleFactorShift = 2;
    private const byte RealExponentLengthMask = 0x03; // 0000,0011
    private const byte RealMultipleExponentOctets = 4;

    /// <summary>
    /// Info octet for a binary real: the top bit marks binary, the next bit the sign, then two bits
    /// base, two bits scale factor and two bits exponent length.
    /// </summary>
    private const byte BinaryPositiveNumberId = 0x80; // 1000,0000
    private const byte BinaryNegativeNumberId = 0xC0; // 1100,0000

    // All non-zero numbers will have first bit set
    private const byte RealBinaryEncoding = unchecked((byte) 0x80);

    private const long DoubleSignMask = unchecked((long)0x8000000000000000L);

    public static long GetIntegerGivenLength(ByteBufferInputStream bbis, int length)
    {
        // The first octet's top bit is sign-extended; for example FF 7F with length 2 starts at -1
        // and yields -129.
        long ret = ((bbis.PeekByte() & 0x80) != 0) ? -1 : 0;
        for (int i = 0; i < length; i++)
        {
            short tmp = bbis.ReadByte();
            ret <<= 8;
            ret |= (ushort) tmp;
        }
        return ret;
    }

    public static long GetIntegerFromByteArray(byte[] bytes, int from, int to)
    {
        Trace.Assert(from >= 0 && from <=to && to <= bytes.Length);
        // An empty range gives 0 here without looking at any byte.
        if (to - from == 0)
        {
            return 0;
        }

        long ret = (bytes[from] & 0x80) != 0 ? -1 : 0;
        for (int i = from; i < to; i++)
        {
            ret <<= 8;
            ret |= bytes[i];
        }
        return ret;
    }

    public static double GetDoubleValue(ByteBufferInputStream bbis, BytesConsumedCounter counter)
    {

        // ************************************************************
        // Double zero value
        // ************************************************************

        int length = bbis.ReadByte();
        counter.BytesConsumed += 1;

        // A length of 0 encodes zero.
        if (0 == length)
        {
            return 0.0;
        }

        short firstOctet = bbis.ReadByte();
        counter.BytesConsumed += 1;

        // ************************************************************
        // Infinite Value
        // ************************************************************
        if (PositiveInfinityId == firstOctet)
        {
            return Double.PositiveInfinity;
        }

        if (NegativeInfinityId == firstOctet)
        {
            return Double.NegativeInfinity;
        }

        if (NanId == firstOctet)
        {
            return Double.NaN;
        }

        // ************************************************************
        // We have a non-Infinity number
        // ************************************************************

        if ((firstOctet & BinaryPositiveNumberId) == 0)
        {
            throw new IOException("Decimal encoding not supported for doubles.");
        }

        var sign = (firstOctet & RealSignMask) != 0 ? 1 : 0;

        int specificBaseValue = (firstOctet & RealBaseMask) >> RealBaseShift;
        if (BerReservedBase == specificBaseValue)
        {
            throw new IOException("BER reserved base for real number.");
        }
        // Base codes 0, 1 and 2 become 0, 8 and 16.
        specificBaseValue *= 8;

        var scaleFactor = (firstOctet & RealScaleFactorMask) >> RealScaleFactorShift;

        //inclusive
        int exponentLength = (firstOctet & RealExponentLengthMask) + 1;
        // A code of 3 in the low bits means the next octet holds the exponent length, at most 8.
        if (RealMultipleExponentOctets == exponentLength)
        {
            exponentLength = bbis.ReadByte();
            ++counter.BytesConsumed; // For the extra octet

            if (exponentLength > 8)
            {
                throw new IOException("Exponent too long.");
            }
        }

        long bits = GetIntegerGivenLength(bbis, exponentLength);
        counter.BytesConsumed += exponentLength;

        if (0 != specificBaseValue)
        {
            // Exponents in base 8 or 16 are turned into base 2 by multiplying by 3 or 4, and the
            // scale factor is then added.
            bits *= 8 == specificBaseValue ? 3 : 4;
        }
        bits += scaleFactor;

        // The mantissa takes what is left of the content after the info octet, any exponent-length octet and the exponent.
        int mantissaLength = length - exponentLength - 1 - ((firstOctet & RealExponentLengthMask) == RealExponentLengthMask ? 1 : 0);
        long mantissa = GetIntegerGivenLength(bbis, mantissaLength);
        counter.BytesConsumed += mantissaLength;

        // HighestOneBit counts from the sign bit, so bit 0 of the value gives 63.
        int highestBit = HighestOneBit(mantissa);
        if (highestBit == -1) // 0 mantissa
        {
            throw new IOException("Bad mantissa.");
        }

        highestBit -= DoubleNumExponentBits + 1;
        // 1075 is the 1023 bias plus 52 mantissa bits; for 1.0, read as exponent 0 and mantissa 1,
        // highestBit becomes 51 and bits becomes 1023.
        bits += 1075 - highestBit - 1;
        if (bits > 0)
        {
            mantissa <<= highestBit + 1;
            // Shifting by highestBit+1 puts the leading one at bit 52, and this line then clears
            // it; in the 1.0 example the mantissa becomes 0.
            mantissa &= ~(1L << DoubleNumMantissaBits);
        }
        else
        {
            // A biased exponent of zero or less yields a subnormal, so the mantissa is shifted
            // less and the exponent field is 0.
            mantissa <<= (int) (bits + highestBit);
            bits = 0;
        }

        return AssembleDouble(bits, mantissa, sign);
    }

    public static void PutIntegerValue(ByteBufferOutputStream bbos, long l)
    {
        byte odLength = NumBytesToStream(l);
        // NumBytesToStream never returns less than 1, so zero is written as one 00 octet.
        Trace.Assert(odLength > 0 && odLength <= 8);

        bbos.WriteByte(odLength);
        PutIntegerGivenLength(bbos, l, odLength);
    }

    public static void PutDoubleValue(ByteBufferOutputStream bbos, double doubleVal)
    {
        // Negative zero compares equal to 0.0, so it is also written as a bare 00 and read back as
        // 0.0.
        if (doubleVal == 0.0)
        {
            bbos.WriteByte(0);
            return;
        }

        long val = BitConverter.DoubleToInt64Bits(doubleVal);
        var sign = (val & DoubleSignMask) != 0 ? 1 : 0;
        var exponent = (int)((val & DoubleExponentMask) >> DoubleExponentShift);
        var mantissa = val & DoubleMantissaMask;

        if (DoubleInfinityExponentId == exponent)
        {
            if (0 == mantissa)
            {
                var infid = sign == 1 ? NegativeInfinityId : PositiveInfinityId;

                bbos.WriteByte(1);
                bbos.WriteByte( (byte) infid);
                return;
            }

            // All exponent bits set with a non-zero mantissa is a NaN.

            bbos.WriteByte(1);
            bbos.WriteByte(NanId);
            return;
        }

        // Subnormals have no implicit one, and their exponent is taken as 1 rather than 0.
        bool isDenormal = (exponent == 0);
        if (!isDenormal)
        {
            mantissa |= DoubleMantissaImplicitOneMask;
        }

        int shifts = 0;
        // Trailing zero bits are shifted out so the mantissa is odd; because doubleVal is not
        // zero, the mantissa cannot be zero here.
        while ((mantissa & 0x1) == 0)
        {
            mantissa >>= 1;
            ++shifts;
        }

        // For 1.0 the mantissa is 2^52 and loses 52 zero bits, so it becomes 1 with exponent 0;
        // the result is 03 80 00 01.
        exponent -= DoubleNumMantissaBits - shifts;

        if (isDenormal)
        {
            ++exponent;
        }

        exponent -= DoubleBias;

        // Call these fields 1,2 and 3

        byte field1 = NumBytesToStream(exponent);
        byte field2 = NumBytesToStream(mantissa);

        byte infoOctetLength = (byte) (field1 + field2 + 1); // For the octet containing base, sign, exponent field lengths specifier
        bbos.WriteByte(infoOctetLength);

        byte sgn  = sign != 0 ? BinaryNegativeNumberId : BinaryPositiveNumberId;

        // A two-octet exponent sets the low bits to 01; one octet leaves them at 00.
        if (2 == field1)
        {
            sgn |= RealExponentLengthMask & 1; // Set the two bit after the nibbles
        }

        bbos.WriteByte(sgn);

         PutIntegerGivenLength(bbos, exponent, field1);
         PutIntegerGivenLength(bbos, mantissa, field2);
    }

    public static void PutIntegerGivenLength(ByteBufferOutputStream bbos, long l, int length)
    {
        for (int i = length - 1; i >= 0; i--)
        {
            // Writes the low length octets of l, most significant first.
            bbos.WriteByte((byte)(l >> (i * 8)));
        }
    }

    public static byte NumBytesToStream (long val)
    {
        byte retVal = 8;
        if (0 == val)
        {
            retVal = 1; // if just zero in the field still need to stream it
        }
        else
        {
            // Leading bytes that only repeat the sign bit are dropped.
            if (val > 0)
            {
                // Drops a leading octet while the top nine bits are all zero, so a sign bit is
                // still present; 127 takes 1 octet and 128 takes 2.
                while ((val & 0x007FFFFFFFFFFFFFL) == val) // top nine bits are all 0
                {
                    val <<= 8;
                    retVal--;
                }
            }
            else
            {
                while ((val | unchecked((long) 0xFF80000000000000)) == val) // top nine bits are all 1
                {
                    val <<= 8;
                    retVal--;
                }
            }
        }
        return retVal;

    }

    private static double AssembleDouble(long exponent, long mantissa, int sign) {
        long bits;
        // Both callers in this file pass an exponent of at least 0.
        bits  = exponent << DoubleExponentShift; // Exponent always >= 0, so doesn't make a difference.
        bits |= (mantissa & DoubleMantissaMask);
        if (sign != 0) {
            bits |= DoubleSignMask;
        }
        return BitConverter.Int64BitsToDouble(bits);
    }

    private static int HighestOneBit(long value) {
        int high = 0;
        for (long mask = DoubleSignMask;
             mask != 0; mask = (long) ((ulong) mask >> 1), high++) {
            if ((value & mask) != 0) {
                return high;
            }
        }
        return -1;
    }


}

}
