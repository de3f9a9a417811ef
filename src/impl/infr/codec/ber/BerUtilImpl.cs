namespace Talrotrolp.Bravelor.impl.infr.codec.ber
{
    using System;
    using System.Diagnostics;
    using System.IO;
    
    using Talrotrolp.Bravelor.impl.infr.io;
    using Talrotrolp.Bravelor.impl.infr.util;

	/// <summary>Class to provide BER utilities</summary>
	class BerUtilImpl
	{
		// Real Double format: 1 Bit of Sign, 11 Bit of Exponent, 52 Bit of Mantissa.
		static readonly long DOUBLE_SIGN_MASK
                    = 1L << (Limits.LONG_NUM_BITS - 1);
		
		const Int64 DOUBLE_EXPONENT_MASK    = unchecked((Int64)0x7ff0000000000000L);
		const Int64 DOUBLE_MANTISSA_MASK    = unchecked((Int64)0x000fffffffffffffL);
		const Int64 DOUBLE_MANTISSA_IMPLICIT_ONE_MASK
                                            = unchecked((Int64)0x0010000000000000L);
		
		const int DOUBLE_EXPONENT_SHIFT     = 52;
		const int DOUBLE_NUM_EXPONENT_BITS  = 11;
		const int DOUBLE_NUM_MANTISSA_BITS  = 52;
		const int DOUBLE_BIAS               = 1023;
		const int DOUBLE_INFINITY_EXPONENT_ID = 0x7FF;
		
		const byte POSITIVE_INFINITY_ID     = 0x40;
		const byte NEGATIVE_INFINITY_ID     = 0x41;
		const byte NAN_ID                   = 0x42;
		const int INFINITY_MANTISSA_ID      = 0x00000000;
		
		// Real BER format
		// see X.690 standard for details.
		
		// binary encoding
		const byte REAL_SIGN_MASK           = 0x40;
		const byte REAL_BASE_MASK           = 0x30;
		const byte REAL_BASE_SHIFT          = 4;
		const byte BER_RESERVED_BASE        = 3;
		
		const byte REAL_SCALE_FACTOR_MASK   = 0x0C;
		const byte REAL_SCALE_FACTOR_SHIFT  = 2;
		
		const byte REAL_EXPONENT_LENGTH_MASK = 0x03;
		const byte REAL_MULTIPLE_EXPONENT_OCTETS = 0x04;

		const byte BINARY_POSITIVE_NUMBER_ID = 0x80;
		const byte BINARY_NEGATIVE_NUMBER_ID = 0xC0;
		
		// Encoding ids
		const byte REAL_BINARY_ENCODING     = 0x80;
		
		const int MAX_INTEGER_NUM_BYTES     = 0x9;
		
        // Methods
		public static long getIntegerGivenLength(
            ByteBufferInputStream bbis,
            int length)
		{
			byte SIGN_MASK = unchecked((byte)0x80);
			// Seeds the value with all ones when the first byte's top bit is set, so the shifts
			// below sign-extend two's-complement input; e.g. the single byte 0xFF gives -1. The
			// peek does not consume the byte the loop reads.
			long val = ((bbis.peekByte() & SIGN_MASK) != 0) ? -1 : 0;
			for (int i = 0; i < length; ++i) {
				short nextByte = bbis.readByte();
				val <<= 8;
				// readByte returns the byte as a non-negative short, so the OR adds only its low 8
				// bits.
				val |= (UInt16)nextByte;
			}
			
			return val;
		}
		
		public static long getIntegerFromByteArray(byte[] bytes, int from, int to)
		{
			Trace.Assert(from >= 0 && from <= to && to <= bytes.Length);
			// An empty range decodes to 0 and is never indexed.
			if (to - from == 0) {
                return 0;
            }	
			byte SIGN_MASK = unchecked((byte)0x80);
            Int64 val = ((bytes[from] & SIGN_MASK) != 0) ? -1 : 0;
			
			for (int i = from; i < to; ++i) {
				val <<= 8;
				// bytes[i] is an unsigned byte, so no sign bits leak into the OR; the sign comes
				// only from the seed above.
				val |= bytes[i];
			}
			
			return val;
		}
		
		public static double getDoubleValue(
            ByteBufferInputStream bbis,
            BerUtil.BytesConsumedCounter counter)
		{
			// get number of exponent and mantissa bytes
			int numExpMantBytes = bbis.readByte();
			++counter.d_bytesConsumed;
			
			// if 0 => value is 0
			if (numExpMantBytes == 0) {
				// A zero length octet means the value 0 follows with no further bytes, matching
				// what putDoubleValue writes for 0.
				return 0;
			}
			
			int realValue = bbis.readByte();
			++counter.d_bytesConsumed;
			
			// infinity
			if (realValue == POSITIVE_INFINITY_ID) {
				return Double.PositiveInfinity;
			}
			else if (realValue == NEGATIVE_INFINITY_ID) {
				return Double.NegativeInfinity;
			}
			else if (realValue == NAN_ID) {
				return Double.NaN;
			}
			
			// Otherwise give out an error that encoding is not supported
			if ((realValue & REAL_BINARY_ENCODING) == 0) {
				throw new IOException(
                    "Decimal encoding not supported for doubles.");
			}
			
			// 1 bit of sign
			int doubleValSign
                    = ((realValue & REAL_SIGN_MASK) == 0) ? 0 : 1;
			
			// get base
			int realBase = (realValue & REAL_BASE_MASK) >> REAL_BASE_SHIFT;
			if (BER_RESERVED_BASE == realBase) {
				throw new IOException("BER reserved base for real number.");
			}
			// Base bits 0, 1 and 2 become 0, 8 and 16, standing for bases 2, 8 and 16.
			realBase *= 8;
			
			// 2 bits scaling factor
			int scalingFactor = (realValue & REAL_SCALE_FACTOR_MASK) >>
                                                            REAL_SCALE_FACTOR_SHIFT;
			
			// 2 bits length of exponent
			int numExpBytes = (realValue & REAL_EXPONENT_LENGTH_MASK) + 1;
			if (numExpBytes == REAL_MULTIPLE_EXPONENT_OCTETS) {
				numExpBytes = bbis.readByte();
				++counter.d_bytesConsumed;
				--numExpMantBytes;
				if (numExpBytes > 8) {
					throw new IOException("Exponent too long.");
				}
			}
			
			// Exponent given base-2
			long exponent = getIntegerGivenLength(bbis, numExpBytes);
			counter.d_bytesConsumed += numExpBytes;
			
			if (realBase != 0) {
				// An exponent in base 8 or 16 becomes a base-2 exponent by multiplying by 3 or 4.
				exponent *= (realBase == 8) ? 3 : 4;
			}
			
			exponent += scalingFactor;
			
			// Mantissa is remaining octets, not necessarily normalized
			int numMantBytes = numExpMantBytes - numExpBytes - 1;
			long mantissa = getIntegerGivenLength(bbis, numMantBytes);
			counter.d_bytesConsumed += numMantBytes;
			
			// Find position of leading 1
			int msb = highestOneBit(mantissa);
			if (msb == -1) {
				throw new IOException("Bad mantissa.");
			}
			
			// Normalize exponent, mantissa. Mantissa will have 52 Bits 'NOT INCLUDING'
			// the first implicit 1.
			msb -= 12;
			exponent += DOUBLE_BIAS + DOUBLE_NUM_MANTISSA_BITS - msb - 1;
			
			// Normalize mantissa
			if (exponent > 0) {
				// Normal values shift the leading 1 into the implicit bit and then clear it,
				// because assembleDouble stores only the 52 stored mantissa bits.
				mantissa <<= msb + 1;
				mantissa &= ~DOUBLE_MANTISSA_IMPLICIT_ONE_MASK;
			}
			else {
				// A biased exponent of 0 or less gives a subnormal result: the mantissa is shifted
				// less and the exponent field is 0.
				mantissa <<= (int)(msb + exponent);
				exponent = 0;
			}
			
			double doubleVal = assembleDouble(exponent, mantissa, doubleValSign);
			return doubleVal;
		}
		
		public static void putIntegerValue(ByteBufferOutputStream bbos, long l)
		{
			byte numBytes = numBytesToStream(l);
			
			// numBytesToStream returns 1 through 8 for every long, so this holds for every input.
			Trace.Assert (numBytes > 0 && numBytes <= 8);
			
			bbos.writeByte(numBytes);
			putIntegerGivenLength(bbos, l, numBytes);
		}
		
		public static void putDoubleValue(ByteBufferOutputStream bbos, double doubleVal)
		{
			// If ZERO put num octets and return
			if (doubleVal == 0) {
				bbos.writeByte(0);
				return;
			}
			
			long doubleBits = BitConverter.DoubleToInt64Bits(doubleVal);
			
			// 1 bit of sign
			int doubleValSign = ((doubleBits & DOUBLE_SIGN_MASK) == 0) ? 0 : 1;
			
			// 11 bit exponent (excess 1023)
			int exponent = (int)((doubleBits & DOUBLE_EXPONENT_MASK) >> 52);
			
			// 52 bits Mantissa (resides in lower 52 bits of mantissa)
			long mantissa = doubleBits & DOUBLE_MANTISSA_MASK;
			
			// Test if infinity
			if (DOUBLE_INFINITY_EXPONENT_ID == exponent) {
				// Infinity or nan
				if (0 == mantissa) {
					// Infinity
					byte infinity = (doubleValSign == 1) ? NEGATIVE_INFINITY_ID : POSITIVE_INFINITY_ID;
					// Special values take two bytes: a length of 1, then the id for positive
					// infinity, negative infinity or NaN.
					bbos.writeByte(1);
					bbos.writeByte(infinity);
				}
				else {
					// nan
					byte nan = NAN_ID;
					bbos.writeByte(1);
					bbos.writeByte(nan);
				}
				return;
			}
			
			// Test if denormalized
			bool denormalized = (0 == exponent);
			
			// See if denormalized
			if (!denormalized) {
				// Normalized, OR in implicit 1 mantissa bit
				mantissa |= DOUBLE_MANTISSA_IMPLICIT_ONE_MASK;
			}

			// Remove the trailing zero bits of the mantissa and adjust the exponent
			// accordingly.
			int numZeros = 0;
			// Stripping trailing zeros makes the mantissa odd and as short as possible; e.g. 1.0
			// leaves mantissa 1 and 52 zeros, so the exponent becomes 1023-52+52-1023 = 0.
			while ((mantissa & 1) == 0) {
				mantissa >>= 1;
				++numZeros;
			}
			exponent -= DOUBLE_NUM_MANTISSA_BITS - numZeros;

			// Subnormals use an effective biased exponent of 1 and not 0, so 1 is added back.
			if (denormalized) {
				// Need to adjust exponent
				++exponent;
			}
			
			// Remove excess
			exponent -= DOUBLE_BIAS;
			
			// Mantissa: number of octets to stream.
			byte mantissaNumOctets = numBytesToStream(mantissa);
			
			// Exponent: number of octets to stream
			byte exponentNumOctets = numBytesToStream(exponent);

			// format byte will specify the length of remaining number of bytes.
			byte numberLengthToStream = (byte)(exponentNumOctets + mantissaNumOctets + 1);
			// The length counts the format octet plus the exponent and mantissa octets, which is
			// what getDoubleValue expects.
			bbos.writeByte(numberLengthToStream);

			// Get format identifier
			byte formatIdentifier = (doubleValSign == 1) ? BINARY_NEGATIVE_NUMBER_ID : BINARY_POSITIVE_NUMBER_ID;
		
			// The low two format bits hold exponent length minus one; 2 octets is set explicitly,
			// and 1 octet leaves them at 0.
			if (2 == exponentNumOctets) {
				// Exponent given with 2 octets. Spec states that when the exponent consists of 11 bits then we shall use two octets.
				formatIdentifier |= 0x01;
			}
			bbos.writeByte(formatIdentifier);
		
			// Write with fixed number of bytes.
			putIntegerGivenLength(bbos, exponent, exponentNumOctets);
			putIntegerGivenLength(bbos, mantissa, mantissaNumOctets);
		}
		
		public static void putIntegerGivenLength(
            ByteBufferOutputStream bbos,
            long l,
            int length)
		{
			for (int i = length - 1; i >= 0; --i) {
				// Writes the low length bytes big-endian; higher bytes are dropped, so length must
				// come from numBytesToStream for the value to round-trip.
				bbos.writeByte((byte)(l >> (i * 8)));
			}
		}

		public static byte numBytesToStream(long val) {
			byte numBytes = 8;
			// The top 9 bits: a byte can be dropped only while they are all zero (positive) or all
			// one (negative), which keeps the sign bit of the shortest form right; e.g. 127 takes
			// 1 byte, 128 takes 2 and -128 takes 1.
			long sextet = unchecked((Int64)0xff80000000000000L);

			if (0 == val) {
				numBytes = 1;
			}
			else if (val > 0) {
				long toggle = ~sextet;
				while ((val & toggle) == val) {
					val <<= 8;
					--numBytes;
				}
			}
			else { // val is negative
				while ((val | sextet) == val) {
					val <<= 8;
					--numBytes;
				}
			}
			
			return numBytes;
		}

		private static double assembleDouble(
            long exponent,
            long mantissa,
            int sign)
		{
			long doubleBits = 0;
			// Callers pass a biased exponent in 0 to 0x7FF; larger values would spill into the
			// sign bit.
			doubleBits = exponent << 52;
			
			// Always ensure that we mask the implicit 1 off so that we don't set the lowest bit
			// of the exponent.
			doubleBits |= mantissa & DOUBLE_MANTISSA_MASK;
		
			if (sign != 0) {
				doubleBits |= DOUBLE_SIGN_MASK;
			}	
			return BitConverter.Int64BitsToDouble(doubleBits);
		}
		
		private static int highestOneBit (long value)
		{
			int numBits = 0;
			unchecked {
                // The scan starts at the sign bit, so the result counts leading zeros from bit 63;
                // it is -1 only for 0.
                for (ulong mask = (ulong)DOUBLE_SIGN_MASK;
                     mask != 0;
                     mask >>= 1)
                {
                    if ((value & (long)mask) != 0) {
                        return numBits;
                    }
                    ++numBits;
                }
            }
			return -1;
		}
    
    }	// end class BerUtilImpl
}
