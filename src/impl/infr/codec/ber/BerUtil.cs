/*
 * Decodes and encodes the pieces of BER data (identifier octets, length octets and primitive
 * contents) over the library's byte buffer streams. Readers take a BytesConsumedCounter and
 * advance it by the bytes they read, so a caller can match nested contents against an enclosing
 * length. Value readers expect the stream to sit at the length octet that follows the identifier.
 * Writers mirror them, and some report a bad argument by returning -1. Integer and floating-point
 * contents are handed to BerUtilImpl.
 */
using System;
using System.Text;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.util;
using System.IO;
using System.Diagnostics;

namespace Talrotrolp.Bravelor.impl.infr.codec.ber
{
    class BerUtil
    {
        /// <summary>
        /// Returns the class bits (mask 0xC0) of the next byte obtained through peekByte.
        /// </summary>
        public static int peekTagClass(ByteBufferInputStream bbis)
        {
            int iByte = bbis.peekByte();
            return (int)(iByte & BerUtil.TAG_CLASS_MASK);
        }

        /// <summary>
        /// Isolates bit 0x20, which BER sets for a constructed encoding and clears for a primitive
        /// one.
        /// </summary>
        public static int peekTagType(ByteBufferInputStream bbis)
        {
            int iByte = bbis.peekByte();
            return (int)(iByte & BerUtil.TAG_TYPE_MASK);
        }

        public static int peekTagNumber(ByteBufferInputStream bbis)
        {
            // mark and reset wrap a full decode so the stream is left at the identifier octet, and
            // the throwaway counter leaves the caller's byte count untouched.
            bbis.mark(bbis.available());
            int tagNumber = getIdentifierOctets(bbis, new
                    BerUtil.BytesConsumedCounter());
            bbis.reset();
            return tagNumber;
        }

        /// <summary>
        /// Running total of bytes read, passed by reference through nested reader calls.
        /// </summary>
        public class BytesConsumedCounter
        {
            public int d_bytesConsumed;
        }

        public static int getIdentifierOctets(ByteBufferInputStream bbis,
                BytesConsumedCounter counter)
        {
            int iByte = bbis.readByte();
            ++counter.d_bytesConsumed;
            // Five low bits below 31 hold the tag number directly; 31 means the number follows in
            // base-128 octets.
            if ((iByte & TAG_NUMBER_MASK) != MULTI_OCTET_TAG_NUMBER_LEADING_BITS)
            {
                return (int)(iByte & TAG_NUMBER_MASK);
            }

            int tagNumber = 0;
            // Each octet adds seven bits, most significant first, and a clear top bit ends the
            // number. For example 0x1F 0x81 0x05 gives (1 << 7) | 5 = 133 and adds 3 to the
            // counter. Needing more than MAX_TAG_NUMBER_OCTETS octets throws.
            for (int i = 0; i < MAX_TAG_NUMBER_OCTETS; ++i)
            {
                iByte = bbis.readByte();
                ++counter.d_bytesConsumed;
                tagNumber <<= NUM_VALUE_BITS_IN_TAG_OCTET;
                tagNumber |= iByte & SEVEN_BITS_MASK;
                if ((iByte & BYTE_MSB_MASK) == 0)
                {
                    return tagNumber;
                }
            }

            throw new IOException("Invalid tag id.");
        }

        public static long getLength(ByteBufferInputStream bbis,
                                             BytesConsumedCounter counter)
        {
            byte lengthOctet = bbis.readByte();
            ++counter.d_bytesConsumed;
            // A lone 0x80 marks the indefinite form: INDEFINITE_LENGTH (-1) is returned and the
            // content is closed by end-of-content octets, so callers must check for it before
            // using the value as a size.
            if (lengthOctet == INDEFINITE_LENGTH_OCTET)
            {
                return INDEFINITE_LENGTH;
            }

            int extractedByte = lengthOctet;
            long length = extractedByte;
            // Short form: with the top bit clear, the octet itself is the length, 0 to 127.
            if ((length & LONG_FORM_LENGTH_FLAG_MASK) == 0)
            {
                return length;
            }

            length = (int)(length & LONG_FORM_LENGTH_VALUE_MASK);
            // Long form: the low seven bits count the length bytes that follow. More than four is
            // rejected, so the result fits in 32 unsigned bits.
            if (length > 4)
            {
                throw new IOException("Bad length.");
            }

            long result = 0;
            // Big-endian accumulation: 0x82 0x01 0x2C gives 0x012C = 300, with 3 bytes consumed in
            // all.
            for (int i = 0; i < length; ++i)
            {
                extractedByte = bbis.readByte();
                result <<= Limits.BYTE_NUM_BITS;
                result |= (((uint)extractedByte) & 0xFF);
            }

            counter.d_bytesConsumed += (int)length;

            return result;
        }

        public static bool getEndOfContentOctets(ByteBufferInputStream bbis,
                BytesConsumedCounter counter)
        {
            // The counter is charged two bytes before reading. && skips the second read when the
            // first byte is nonzero, and a stream that runs out yields false instead of an
            // exception.
            counter.d_bytesConsumed += 2;
            try
            {
                return (bbis.readByte() == 0 && bbis.readByte() == 0);
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static bool getBooleanValue(ByteBufferInputStream bbis,
                BytesConsumedCounter counter)
        {

            // Expects a content length of exactly one; any nonzero content byte decodes as true,
            // matching the 1 or 0 written by putValue(bool).
            if ('\x1' != bbis.readByte())
            {
                throw new IOException("Bad length for boolean.");
            }
            counter.d_bytesConsumed += 2;
            return !(bbis.readByte() == 0);
        }

        public static byte getByteValue(ByteBufferInputStream bbis,
                                        BytesConsumedCounter counter,
                                        bool isUnsigned)
        {
            // The unsigned path allows up to two content bytes, as in 0x00 0xFF, and the decoded
            // value is then narrowed to byte.
            if (isUnsigned)
            {
                return (byte)getIntegralValueGivenLength(bbis,
                        2, counter);
            }

            if ('\x1' != bbis.readByte())
            {
                throw new IOException("Bad length for byte.");
            }
            counter.d_bytesConsumed += 2;
            return bbis.readByte();
        }

        public static short getShortValue(ByteBufferInputStream bbis,
                                         BytesConsumedCounter counter,
                                         bool isUnsigned)
        {

            // Here and in the integral readers below, unsigned reads accept a longer content
            // length than signed ones, and the cast keeps only the low bits of the decoded long.
            if (isUnsigned)
            {
                return (short)getIntegralValueGivenLength(bbis,
                        4, counter);
            }

            return (short)getIntegralValueGivenLength(bbis,
                    2, counter);
        }

        public static int getIntegerValue(ByteBufferInputStream bbis,
                                         BytesConsumedCounter counter,
                                         bool isUnsigned)
        {

            if (isUnsigned)
            {
                return (int)getIntegralValueGivenLength(bbis,
                        8, counter);
            }

            return (int)getIntegralValueGivenLength(bbis,
                    4, counter);
        }

        public static long getLongValue(ByteBufferInputStream bbis,
                BerUtil.BytesConsumedCounter counter, bool isUnsigned)
        {

            if (isUnsigned)
            {
                // Nine bytes cover a ulong above Int64.MaxValue, which putValue(ulong) writes as a
                // zero byte followed by eight value bytes.
                return getIntegralValueGivenLength(bbis,
                        9, counter);
            }

            return getIntegralValueGivenLength(bbis,
                    8, counter);
        }

        public static float getFloatValue(ByteBufferInputStream bbis,
                                         BytesConsumedCounter counter)
        {
            // Floats are read as doubles and narrowed here.
            return (float)(BerUtilImpl.getDoubleValue(bbis, counter));
        }

        public static double getDoubleValue(ByteBufferInputStream bbis,
                                         BytesConsumedCounter counter)
        {
            return BerUtilImpl.getDoubleValue(bbis, counter);
        }

        public static String getStringValue(ByteBufferInputStream bbis,
                                           BytesConsumedCounter counter)
        {

            long encodedLength = getLength(bbis, counter);
            // Rejects INDEFINITE_LENGTH (-1) and any length larger than the bytes left in the
            // stream, before allocating.
            if (encodedLength < 0 || encodedLength > bbis.available())
            {
                throw new IOException("Bad length for string.");
            }
            int length = (int)encodedLength;
            // A zero length returns an empty string; the counter then reflects only the length
            // octets.
            if (0 == length)
            {
                return new StringBuilder().ToString();
            }

            counter.d_bytesConsumed += length;
            byte[] dst = new byte[length];
            bbis.read(dst);

            return Encoding.UTF8.GetString(dst);
        }

        public static byte[] getOctetStringValue(ByteBufferInputStream bbis,
                                               BytesConsumedCounter counter)
        {

            long encodedLength = getLength(bbis, counter);
            if (encodedLength < 0 || encodedLength > bbis.available())
            {
                throw new IOException("Bad length for octet string.");
            }
            int length = (int)encodedLength;
            // Unlike getStringValue, there is no zero shortcut: a zero length yields an empty
            // array.
            byte[] retVal = new byte[length];
            bbis.read(retVal);
            counter.d_bytesConsumed += length;
            return retVal;
        }

        private static long getIntegralValueGivenLength(ByteBufferInputStream bbis,
                                    int typeLength, BytesConsumedCounter counter)
        {

            // The length octet must not exceed typeLength. The counter then gains that octet plus
            // the content bytes, which BerUtilImpl decodes.
            int length = bbis.readByte();
            if (length > typeLength)
            {
                throw new IOException("Bad length for integral type: " +
                        length + ".");
            }
            counter.d_bytesConsumed += length + 1;

            return BerUtilImpl.getIntegerGivenLength(bbis, length);
        }

        public static int putIdentifierOctets(ByteBufferOutputStream bbos,
                                   int tagClass, int tagType, int tagNumber)
        {
            // A negative tag number returns -1 and nothing is written; success returns 0.
            if (tagNumber < 0)
            {
                return -1;
            }

            // Tags 0 to 30 fit in the low five bits. Tags of 31 and above need the escape value
            // 31, followed by base-128 octets.
            if (tagNumber <= MAX_TAG_NUMBER_IN_ONE_OCTET)
            {
                byte identifierOctet = (byte)(tagClass | tagType | tagNumber);
                bbos.writeByte(identifierOctet);
                return 0;
            }

            byte leadIdentifierOctet = (byte)(tagClass | tagType |
                                               MULTI_OCTET_TAG_NUMBER_LEADING_BITS);

            bbos.writeByte(leadIdentifierOctet);
            int numOctetsToRepresentTagNumber = 0;
            int numBitsInTagNumber = 0;
            int first7BitsOfTagNumberMask = BerUtil.SEVEN_BITS_MASK;
            int iByte = 0;

            // Scans every seven-bit group of the int and records the highest nonzero one, which
            // gives the octet count. For tag 133 the groups are 5 and 1, so two octets are needed.
            while (Limits.INTEGER_NUM_BITS > numBitsInTagNumber)
            {
                if ((tagNumber & first7BitsOfTagNumberMask) != 0)
                {
                    numOctetsToRepresentTagNumber = (iByte + 1);
                }
                numBitsInTagNumber += BerUtil.NUM_VALUE_BITS_IN_TAG_OCTET;
			    first7BitsOfTagNumberMask <<= BerUtil.NUM_VALUE_BITS_IN_TAG_OCTET;
                ++iByte;
            }

            Trace.Assert(numOctetsToRepresentTagNumber <= MAX_TAG_NUMBER_OCTETS);
            int shiftNum = (numOctetsToRepresentTagNumber - 1) *
                            BerUtil.NUM_VALUE_BITS_IN_TAG_OCTET;

            first7BitsOfTagNumberMask = BerUtil.SEVEN_BITS_MASK << shiftNum;

            // Writes every group but the last, most significant first, with the top bit set as a
            // continuation flag. For 133 this writes 0x81, and then the final 0x05 below, which
            // getIdentifierOctets reads back as 133.
            for (int i = 0; i < (numOctetsToRepresentTagNumber - 1); ++i)
            {
                byte identifierOctet = (byte)((tagNumber &
				    first7BitsOfTagNumberMask) >> shiftNum | BYTE_MSB_MASK);

                bbos.writeByte(identifierOctet);
                shiftNum -= BerUtil.NUM_VALUE_BITS_IN_TAG_OCTET;
		        first7BitsOfTagNumberMask = BerUtil.SEVEN_BITS_MASK <<
                                            shiftNum;
            }

            tagNumber &= BerUtil.SEVEN_BITS_MASK;
            bbos.writeByte(tagNumber);
            return 0;
        }

        public static int putLength(ByteBufferOutputStream bbos, int length)
        {
            // A negative length returns -1 and nothing is written.
            if (length < 0)
            {
                return -1;
            }

            if (length <= SEVEN_BITS_MASK)
            {
                bbos.writeByte((byte)length);
                return 0;
            }

            // Counts significant bytes by dropping leading zero bytes from four; the loop ends
            // because a length above 127 has a nonzero byte. For 300 (0x012C) two bytes remain,
            // giving 0x82, then 0x01 0x2C.
            byte numBytesToEncodeLength = 4;
            for (uint mask = 0xFF000000; 0 == ((length & mask));
                    mask >>= Limits.BYTE_NUM_BITS)
            {
                --numBytesToEncodeLength;
            }

            byte lengthOctet = (byte)(numBytesToEncodeLength |
                    LONG_FORM_LENGTH_FLAG_MASK);

            bbos.writeByte(lengthOctet);
            BerUtilImpl.putIntegerGivenLength(bbos, length,
                    numBytesToEncodeLength);
            return 0;
        }

        public static void putIndefiniteLengthOctet(ByteBufferOutputStream bbos)
        {
            // Content started after this octet has to be closed with putEndOfContentOctets.
            bbos.writeByte(INDEFINITE_LENGTH_OCTET);
        }

        public static void putEndOfContentOctets(ByteBufferOutputStream bbos)
        {
            bbos.writeByte(0);
            bbos.writeByte(0);
        }

        public static void putValue(ByteBufferOutputStream bbos, bool b)
        {
            bbos.writeByte(1);
            bbos.writeByte(b ? (byte)1 : (byte)0);
        }

        public static void putValue(ByteBufferOutputStream bbos, byte b)
        {
            // Values up to 127 take a single content byte; larger ones go through the int encoder,
            // which getByteValue's unsigned path reads back.
            if (b <= SEVEN_BITS_MASK)
            {
                bbos.writeByte(1);
                bbos.writeByte(b);
                return;
            }
            BerUtilImpl.putIntegerValue(bbos, (int)b);
        }

        public static void putValue(ByteBufferOutputStream bbos, sbyte b)
        {
            // A signed byte always takes one content byte holding its two's-complement bit
            // pattern.
            bbos.writeByte(1);
            bbos.writeByte((byte)b);
        }

        public static void putValue(ByteBufferOutputStream bbos, short s)
        {
            BerUtilImpl.putIntegerValue(bbos, s);
        }

        public static void putValue(ByteBufferOutputStream bbos, ushort s)
        {
            BerUtilImpl.putIntegerValue(bbos, (int)s);
        }

        public static void putValue(ByteBufferOutputStream bbos, int i)
        {
            BerUtilImpl.putIntegerValue(bbos, i);
        }

        public static void putValue(ByteBufferOutputStream bbos, uint i)
        {
            BerUtilImpl.putIntegerValue(bbos, i);
        }

        public static void putValue(ByteBufferOutputStream bbos, long l)
        {
            BerUtilImpl.putIntegerValue(bbos, l);
        }

        public static void putValue(ByteBufferOutputStream bbos, ulong l)
        {
            // A ulong above Int64.MaxValue has its top bit set, so a zero byte goes ahead of its
            // eight bytes to keep the BER two's-complement value positive, and the length octet
            // becomes 9.
            if (l > Int64.MaxValue)
            { // uint64 and higher
                byte numLengthBytes = 9;
                bbos.writeByte(numLengthBytes);
                bbos.writeByte(0);
                BerUtilImpl.putIntegerGivenLength(bbos, (long)l,
                        (byte)8);
            }
            else
            {
                BerUtilImpl.putIntegerValue(bbos, (long)l);
            }
        }

        public static void putValue(ByteBufferOutputStream bbos, float f)
        {
            BerUtilImpl.putDoubleValue(bbos, f);
        }

        public static void putValue(ByteBufferOutputStream bbos, double d)
        {
            BerUtilImpl.putDoubleValue(bbos, d);
        }

        public static void putValue(ByteBufferOutputStream bbos, string str)
        {
            // Writes only the length and the UTF-8 bytes, with no identifier octet; a null string
            // makes Encoding.UTF8.GetBytes throw.
            byte[] bytes = Encoding.UTF8.GetBytes(str);

            int len = bytes.Length;
            putLength(bbos, len);
            bbos.writeBytes(bytes);
        }

        /// <summary>
        /// Returned by getLength for the indefinite form; being negative, it fails the string
        /// readers' range checks.
        /// </summary>
        public const int INDEFINITE_LENGTH = -1;
        private const int MAX_TAG_NUMBER_IN_ONE_OCTET = 30;
        private const int NUM_VALUE_BITS_IN_TAG_OCTET = 7;
        private const int MULTI_OCTET_TAG_NUMBER_LEADING_BITS = 31;
        private const int SEVEN_BITS_MASK = 127;
        private const int BYTE_MSB_MASK = 128;
        private const int MAX_INTEGER_NUM_BYTES = 9;
        private static readonly int MAX_TAG_NUMBER_OCTETS =
                Limits.INTEGER_NUM_BITS / NUM_VALUE_BITS_IN_TAG_OCTET + 1;
        private static byte LONG_FORM_LENGTH_FLAG_MASK = BYTE_MSB_MASK;
        private static byte INDEFINITE_LENGTH_OCTET = BYTE_MSB_MASK;
        private const byte LONG_FORM_LENGTH_VALUE_MASK = 127;
        /// <summary>
        /// Identifier octet layout: class in the top two bits, constructed flag at 0x20, and the
        /// tag number or the escape 31 in the low five bits.
        /// </summary>
        private const int TAG_CLASS_MASK = 192;
        private const int TAG_TYPE_MASK = 32;
        private const int TAG_NUMBER_MASK = 31;
    }
}
