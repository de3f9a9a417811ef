using System.Diagnostics;
using System.IO;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber
{
/// <summary>
/// Utilities for serializing or de-serializing data in ASN.1 Basic Encoding Rules (BER) format.
/// </summary>
/// <remarks>see Recommendation X.690 (2002) (http://www.itu.int/ITU-T/asn1/X690_1297.PDF)</remarks>
internal class BerUtil
{
    /// <summary>
    /// Returned by GetLength when the length octet is 0x80, so callers must check for it before
    /// treating the result as an octet count.
    /// </summary>
    public const int IndefiniteLength = -1;

    private const int MaxTagNumberInOneOctet = 30;
    private const int NumValueBitsInTagOctet = 7;

    /// <summary>
    /// Low five bits all set in the first identifier octet mean the tag number follows in one or
    /// more octets.
    /// </summary>
    private const int MultiOctetTagNumberLeadingBits = 31;

    private const int SevenBitsMask = 127;
    private const int ByteMsbMask = 128;

    private const byte LongFormLengthFlagMask = 128;
    private const byte LongFormLengthValueMask = 127;

    private const byte IndefiniteLengthOctet = 128;

    private const int TagClassMask = 192;   // 11000000
    private const int TagTypeMask = 32;     // 00100000
    private const int TagNumberMask = 31;   // 00011111

    /// <summary>
    /// One extra octet beyond a long lets an unsigned value above long.MaxValue carry a leading
    /// zero octet so it still reads as positive.
    /// </summary>
    private const int MaxIntegerNumBytes = 9;
    /// <summary>
    /// Five octets of seven bits cover 35 bits, enough for any non-negative int tag number.
    /// </summary>
    private const int MaxTagNumberOctets = 5;

    public BerUtil()
    {
    }

    /**
     * Peek at the tag class of the next <code>TLV</code> data
     * objects, but do not actually consume any data from the stream.
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @return class of next tlv
     * @throws <code>IOException</code> Indicates an error in encoding.
     */
    public static  int PeekTagClass(ByteBufferInputStream bbis)
    {
        // Only the first octet is peeked, so the class bits are read correctly even when the tag
        // number spans several octets.
        return bbis.PeekByte() & TagClassMask;
    }

    /**
     * Peek at the tag type of the next <code>TLV</code> data objects,
     * but do not actually consume any data from the stream.
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @return type of next tlv
     * @throws <code>IOException</code> Indicates an error in encoding.
     */
    public static int PeekTagType(ByteBufferInputStream bbis)
    {
        return bbis.PeekByte() & TagTypeMask;
    }

    /**
     * Peek at the tag number of the next <code>TLV</code> data
     * objects, but do not actually consume any data from the stream.
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @return tag number of next tlv
     * @throws <code>IOException</code> Indicates an error in encoding.
     */
    public static  int PeekTagNumber(ByteBufferInputStream bbis)
    {
        // The mark lets the stream be reset after a full identifier is parsed, so a multi-octet
        // tag number can be peeked without consuming it. The counter is a throwaway because
        // nothing is consumed in the end.
        bbis.Mark(bbis.Available());
        int tagNumber = GetIdentifierOctets(bbis, new BytesConsumedCounter());
        bbis.Reset();

        return tagNumber;
    }

    /**
     * Consume and return the next id octet(s) from the input stream,
     * The number of octets consumed will be added to the
     * <code>counter.</code> Returned value is the tag number.
     * Does not consume and decode any length octet(s).
     *
     * @param  bbis    Insteam containing octet(s).
     * @param  counter counting the number of octets consumed.
     * @return the tag number based on id octet(s).
     * @throws <code>IOException</code> Indicates an error in encoding.
     */
    public static int GetIdentifierOctets(ByteBufferInputStream bbis, BytesConsumedCounter counter)
    {
        int tag = bbis.ReadByte();
        counter.BytesConsumed = counter.BytesConsumed + 1;

        // A tag number of 30 or less fits in the first octet; only the value 31 switches to the
        // long form.
        if ((tag & TagNumberMask) != TagNumberMask)
        {            
            return tag & TagNumberMask;        
        }

        int tagNumber = 0;

        for (int i = 0; i < MaxTagNumberOctets; i++)
        {
            tag = bbis.ReadByte();
            counter.BytesConsumed = counter.BytesConsumed + 1;

            // Each following octet adds seven bits, most significant first. Octets 0x81 0x00 give
            // (1 << 7) | 0 = 128.
            tagNumber <<= NumValueBitsInTagOctet;
            tagNumber |= (tag & SevenBitsMask);

            // A clear high bit marks the last tag number octet.
            if ((tag & ByteMsbMask) == 0)
            {
                return tagNumber;
            }
        }
        // Reached when all five long-form octets had their high bit set, which would need more
        // bits than an int holds.
        throw new IOException("Invalid tag id.");
    }

    /**
    * Consume and return the next <code>length</code> octet(s) from the input
    * stream. The number of octets consumed will be added to the
    * <code>counter</code>. If the length is indefinite, the value
    * <code>BerUtil.IndefiniteLength</code> is returned.
    *
    * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
    * @param counter counting the number of octets consumed.
    * @return number of octets in the value, or -1 in case of indefinite length.
    * @throws <code>IOException</code> Indicates an error in encoding.
    */
    public static long GetLength(ByteBufferInputStream bbis, BytesConsumedCounter counter)
    {
        byte firstOctet = bbis.ReadByte();
        counter.BytesConsumed = counter.BytesConsumed + 1;

        // 0x80 on its own is the indefinite form, checked before the long-form test because it
        // also has the high bit set.
        if (firstOctet == IndefiniteLengthOctet)
        {
            return BerUtil.IndefiniteLength;
        }

        int tmp = firstOctet;
        long lenValue = tmp;

        // Short form: values 0 to 127 are the length itself.
        if ((lenValue & LongFormLengthFlagMask) == 0)
        {
            return lenValue;
        }

        lenValue &= LongFormLengthValueMask;
        // More than four length octets would not fit an int length, so they are rejected. 0x82
        // 0x01 0x00 gives 256.
        if (lenValue > 4)
        {
            throw new IOException("Bad length.");
        }

        long retValue = 0;
        for (int i = 0; i < lenValue; i++)
        {
            tmp = bbis.ReadByte();
            retValue <<= 8; // This plus the next is essentially retValue *= 256.
            unchecked { retValue += (uint) tmp; }
        }

        // Count the long-form length octets
        counter.BytesConsumed = (int)(counter.BytesConsumed + lenValue);

        return retValue;
    }

    /**
     * Consume and return the next EOContents from the input stream. The
     * number of octets consumed will be added to the optional
     * <code>counter</code>.
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @param counter counting the number of octets consumed.
     * @throws IOException Indicates an error in encoding.
     */
    public static bool GetEndOfContentOctets(ByteBufferInputStream bbis, BytesConsumedCounter counter)
    {
        // Account for the fact that the next 2 octets are to be assumed as
        // read.
        counter.BytesConsumed += 2;
        try
        {
            return bbis.ReadByte() == 0 && bbis.ReadByte() == 0;
        }
        catch (IOException)
        {
            return false;
        }
    }

    /**
     * Consume and return the next boolean value from the input
     * stream. The number of octets consumed will be added to the
     * optional <code>counter</code>.
     * <p>
     * <b>Note:</b> This method does not consume and decode any
     * length octet(s).
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @param counter counting the number of octets consumed.
     * @return the boolean value.
     * @throws IOException Indicates an error in encoding.
     */
    public static bool GetBooleanValue(ByteBufferInputStream bbis, BytesConsumedCounter counter)
    {
        // The length octet must be exactly 1 for a boolean, and any non-zero content octet decodes
        // as true.
        if (bbis.ReadByte() != 1)
        {
            throw new IOException("Bad length for boolean.");
        }
        // Account for the fact that the next 2 octets are to be assumed as
        // read.
        counter.BytesConsumed += 2;

        return bbis.ReadByte() != 0;
    }

   /**
    * Consume and return the next byte value from the input
    * stream. The number of octets consumed will be added to the
    * optional <code>counter</code>.
    * <p>
    * <b>Note:</b> This method does not consume and decode any
    * length octet(s).
    * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
    * @param counter counting the number of octets consumed.
    * @return the byte value.
    * @throws IOException Indicates an error in encoding.
    */
    public static byte GetByteValue(ByteBufferInputStream bbis, BytesConsumedCounter counter, bool isUnsigned)
    {
        if (isUnsigned)
        {
            // An unsigned byte of 128 or more is written with a leading zero octet, so up to two
            // content octets are allowed.
            return (byte) GetIntegralValueGivenLength(bbis, 2, counter); // 2 because of the sign bit
        }

        if (bbis.ReadByte() != 1)
        {
            throw new IOException("Bad length for byte.");
        }
        // Account for the fact that the next 2 octets are to be assumed as
        // read.
        counter.BytesConsumed += 2;

        return bbis.ReadByte();
    }

    /**
     * Consume and return the next short value from the input stream.
     * The number of octets consumed will be added to the optional
     * <code>counter</code>.
     * <p>
     * <b>Note:</b> This method does not consume and decode any
     * length octet(s).
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @param counter counting the number of octets consumed.
     * @return the short value.
     * @throws IOException Indicates an error in encoding.
     */
    public static short GetShortValue(ByteBufferInputStream bbis, BytesConsumedCounter counter, bool isUnsigned)
    {
        if (isUnsigned)
        {
            // Unsigned widths get double the octet budget so a value with its top bit set can
            // still carry the leading zero sign octet.
            return (short) GetIntegralValueGivenLength(bbis, 4, counter); // 4 (instead of 2) because of the sign bit
        }

        return (short) GetIntegralValueGivenLength(bbis, 2, counter);
    }

    /**
     * Consume and return the next int value from the input stream.
     * The number of octets consumed will be added to the optional
     * <code>counter</code>.
     * <p>
     * <b>Note:</b> This method does not consume and decode any
     * length octet(s).
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @param counter counting the number of octets consumed.
     * @return the int value.
     */
    public static int GetIntegerValue(ByteBufferInputStream bbis, BytesConsumedCounter counter, bool isUnsigned)
    {
        if (isUnsigned)
        {
            return (int) GetIntegralValueGivenLength(bbis, 8, counter); // 8 (instead of 4) because of the sign bit
        }

        return (int) GetIntegralValueGivenLength(bbis, 4, counter);
    }

    /**
     * Consume and return the next long value from the input stream.
     * The number of octets consumed will be added to the optional
     * <code>counter</code>.
     * <p>
     * <b>Note:</b> This method does not consume and decode any
     * length octet(s).
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @param counter counting the number of octets consumed.
     * @return the long value.
     */
    public static long GetLongValue(ByteBufferInputStream bbis, BytesConsumedCounter counter, bool isUnsigned)
    {
        if (isUnsigned)
        {
            // Nine octets allow a ulong above long.MaxValue, written as a zero octet plus eight
            // value octets; the cast back to long keeps the bit pattern.
            return GetIntegralValueGivenLength(bbis, MaxIntegerNumBytes, counter);
        }

        return GetIntegralValueGivenLength(bbis, 8, counter);
    }

    /**
     * Consume and return the next float value from the input stream.
     * The number of octets consumed will be added to the optional
     * <code>counter</code>.
     * <p>
     * <b>Note:</b> This method does not consume and decode any
     * length octet(s).
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @param counter counting the number of octets consumed.
     * @return the float value.
     */
    public static float GetFloatValue(ByteBufferInputStream bbis, BytesConsumedCounter counter)
    {
        return (float) BerUtilImpl.GetDoubleValue(bbis, counter);
    }

    /**
     * Consume and return the next double value from the input stream.
     * The number of octets consumed will be added to the optional
     * <code>counter</code>.
     * <p>
     * <b>Note:</b> This method does not consume and decode any
     * length octet(s).
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @param counter counting the number of octets consumed.
     * @return the double value.
     */
    public static double GetDoubleValue(ByteBufferInputStream bbis, BytesConsumedCounter counter)
    {
        return BerUtilImpl.GetDoubleValue(bbis, counter);
    }

    /**
     * Consume and return the next String value from the input stream.
     * The number of octets consumed will be added to the optional
     * <code>counter</code>.
     * <p>
     * <b>Note:</b> This method does not consume and decode any
     * length octet(s).
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @param counter counting the number of octets consumed.
     * @return the decoded String value.
     * @throws IOException Indicates an error in encoding.
     */
    public static string GetStringValue(ByteBufferInputStream bbis, BytesConsumedCounter counter)
    {
        // GetBoundedLength reads the length octets itself, so strings do consume their length
        // prefix.
        int length = GetBoundedLength(bbis, counter);
        // An empty value reads nothing and leaves the counter with only the length octets.
        if (length == 0)
        {
            return new StringBuilder().ToString();
        }
        counter.BytesConsumed += length;
        byte[] str = new byte[length];
        bbis.Read(str);
		return Encoding.UTF8.GetString(str);
    }

    /**
     * Consume and return the next raw array of bytes from the input stream.
     * The number of octets consumed will be added to the optional
     * <code>counter</code>.
     * <p>
     * <b>Note:</b> This method does not consume and decode any
     * length octet(s).
     * @param bbis <code>ByteBufferInputStream</code> containing the octet(s).
     * @param counter counting the number of octets consumed.
     * @return the raw byte array.
     * @throws IOException Indicates an error in encoding.
     */
    public static byte[] GetOctetStringValue(ByteBufferInputStream bbis, BytesConsumedCounter counter)
    {
        int length = GetBoundedLength(bbis, counter);
        byte[] bytes = new byte[length];
        bbis.Read(bytes);

        counter.BytesConsumed += length;
        return bytes;
    }

    /// <summary>
    /// Rejects indefinite lengths and any length longer than the bytes left in the stream, before a
    /// buffer of that size is allocated.
    /// </summary>
    private static int GetBoundedLength(ByteBufferInputStream bbis, BytesConsumedCounter counter)
    {
        long length = GetLength(bbis, counter);
        if (length < 0 || length > bbis.Available())
        {
            throw new IOException("Bad length.");
        }
        return (int) length;
    }

    /// <summary>
    /// Reads a one-octet length and rejects anything longer than the type allows; the counter
    /// covers the length octet plus the content.
    /// </summary>
    private static long GetIntegralValueGivenLength(ByteBufferInputStream bbis, int typeLength, BytesConsumedCounter counter)
    {
        int length = bbis.ReadByte();

        if (length > typeLength)
        {
            throw new IOException("Bad length for integral type: " + length + ".");
        }

        counter.BytesConsumed += length + 1;   // to include the 1 length octet.

        return BerUtilImpl.GetIntegerGivenLength(bbis, length);
    }

    /* ******************************************************
     * Put methods                                          *
     * ******************************************************/

    /**
     * Append/Put a tag with the tag octets into the current <code>position</code>
     * in an output stream.
     * @param bbos     <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param tagClass the class of the TLV object.
     * @param tagType  the type of the TLV object.
     * @param tagNumber the number of the TLV object.
     * @return integer code value [-1 if negative tag number].
     * @throws IOException Indicates an error in encoding.
     */
    static public int PutIdentifierOctets(ByteBufferOutputStream bbos, int tagClass, int tagType, int tagNumber)
    {
        // A negative tag number writes nothing and returns -1 rather than throwing.
        if (tagNumber < 0)
        {
            // Indicates an error in encoding.
            return -1;
        }

        if (tagNumber <= MaxTagNumberInOneOctet)
        {
            // Class and type must already be positioned in their high bits (0xC0 and 0x20 masks),
            // or they will overlap the tag number.
            byte tag = (byte) (tagClass | tagType | tagNumber);

            bbos.WriteByte(tag);
            return 0;
        }

        byte tagMask = (byte) (tagClass | tagType | MultiOctetTagNumberLeadingBits);
        bbos.WriteByte(tagMask);

        // The maximum is 5 octets that can represent a tag number.
        int tagBytes = 0; // Number of bytes for encoding the tag number.

        // Scans seven-bit groups across 32 bits to find the highest non-zero group. For 200 the
        // groups are 1 and 72, so two octets are used.
        for (int j = 0, mask = SevenBitsMask, k = 0;
            j < TagTypeMask;
            j += NumValueBitsInTagOctet, mask <<= NumValueBitsInTagOctet, k++)
        {
            if ((tagNumber & mask) != 0)
            {
                tagBytes = k + 1;
            }
        }

        Debug.Assert(tagBytes <= MaxTagNumberOctets);

        int shiftBits = (tagBytes - 1) * NumValueBitsInTagOctet;
        int mask1 = SevenBitsMask << shiftBits;

        // Every octet but the last has the high bit set to show more follow. 200 becomes 0x81
        // 0x48.
        for (int i = 0; i < tagBytes - 1; i++)
        {
            byte tag = (byte) (((tagNumber & mask1) >> shiftBits) | ByteMsbMask);
            bbos.WriteByte(tag);
            shiftBits -= NumValueBitsInTagOctet;
            mask1 = SevenBitsMask << shiftBits;
        }

        // The least significant byte.
        tagNumber &= SevenBitsMask;
        bbos.WriteByte(tagNumber);

        return 0;
    }

    /**
     * Append/Put the length octets to the current <code>position</code> in an output stream.
     * @param bbos   <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param length the length of the value field.
     * @return integer code value [-1 if negative length].
     * @throws IOException Indicates an error in encoding.
     */
    public static  int PutLength(ByteBufferOutputStream bbos, int length)
    {
        // A negative length writes nothing and returns -1.
        if (length < 0)
        {
            return -1;
        }

        // Up to 127 fits the short form as a single octet.
        if (length <= SevenBitsMask)
        {
            byte lengthOctet = (byte) length;
            bbos.WriteByte(lengthOctet);

            return 0;
        }

        byte difOctetSize = 4;

        // Counts significant octets from the top; length 300 stops at 0x0000FF00, giving two
        // octets and output 0x82 0x01 0x2C.
        for (uint difMask = 0xff000000; (length & difMask) == 0; difMask >>= 8)
        {
            difOctetSize--;
        }

        byte lengthOctet1 = (byte) (difOctetSize | ByteMsbMask);
        bbos.WriteByte(lengthOctet1);

        BerUtilImpl.PutIntegerGivenLength(bbos, length, difOctetSize); // put rest of the bytes

        return 0;
    }

    /* Append/Put the indefinite length identifier (128) to the current <code>position</code> in the output stream.
     * @param bbos   <code>ByteBufferOutputStream</code> containing the octet(s).
     * @throws IOException Indicates an error in encoding.
     */
    public static void PutIndefiniteLengthOctet(ByteBufferOutputStream bbos)
    {
        bbos.WriteByte(0x80);
    }

    /**
     * Append/Put the end of content identifier (2 bytes with value of 0) to the current <code>position</code> in the output stream.
     * @param bbos   <code>ByteBufferOutputStream</code> containing the octet(s).
     * @throws IOException Indicates an error in encoding.
     */
    public static void PutEndOfContentOctets(ByteBufferOutputStream bbos)
    {
        bbos.WriteByte(0);
        bbos.WriteByte(0);
    }

    /**
     * Append/Put a boolean value to the current <code>position</code> in an output stream.
     * <p>
     * <b>Note: </b> This method does not append/put the <code>length</code> for boolean type.
     * <ul>
     * <li> if (b == true)
     *      encode a u001
     * <li> else
     *      encode a \000
    </ul>
     * @param bbos   <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param b the boolean value.
     */
    public static void PutValue(ByteBufferOutputStream bbos, bool b)
    {
        // Writes its own length octet of 1, unlike what the summary says, so callers must not
        // write one too.
        bbos.WriteByte(1);
        bbos.WriteByte(b ? 1 : 0);
    }

    /**
     * Append/Put a byte value to the current <code>position</code> in an output stream.
     * <p>
     * <b>Note: </b> This method does not append/put the <code>length</code> for byte type.
    *
    * @param bbos   <code>ByteBufferOutputStream</code> containing the octet(s).
    * @param b the byte value.
     */
    public static void PutValue(ByteBufferOutputStream bbos, byte b)
    {
        // A byte of 128 or more would read back as negative in one octet, so it takes the integer
        // path which adds a leading zero octet.
        if (b > SevenBitsMask) // 7F is max value since we want to make sure there is no sign bit.
        {
            BerUtilImpl.PutIntegerValue(bbos, b);
            return;
        }
        bbos.WriteByte(1);
        bbos.WriteByte(b);
    }

    /**
     * Append/Put a byte value to the current <code>position</code> in an
     * output stream.
     * <p>
     * <b>Note: </b> This method does not append/put the <code>length</code>
     * for byte type.
     *
     * @param bbos
     *            <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param b
     *            the byte value
     */
    public static void PutValue(ByteBufferOutputStream bbos, sbyte b)
    {
        // The sign is kept in the bit pattern; -1 is written as 0xFF.
        bbos.WriteByte(1);
        bbos.WriteByte((byte)b);
    }

    /**
     * Append/Put a short value to the current <code>position</code> in an output stream.
     * <p>
     * <b>Note:</b> This method does not append/put the <code>length</code> for short type.
     * @param bbos <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param s the short value.
     */
    public static void PutValue(ByteBufferOutputStream bbos, short s)
    {
        BerUtilImpl.PutIntegerValue(bbos, s);
    }

    /* Append/Put a short value to the current <code>position</code> in an unsigned output stream.
    * <p>
    * <b>Note:</b> This method does not append/put the <code>length</code> for unsigned short type.
    * @param bbos <code>ByteBufferOutputStream</code> containing the octet(s).
    * @param s the unsigned short value.
    */
    public static void PutValue(ByteBufferOutputStream bbos, ushort s)
    {
        // Widened to long before encoding, so a value of 32768 or more gets a leading zero octet
        // and stays positive.
        BerUtilImpl.PutIntegerValue(bbos, s);
    }

    /**
     * Append/Put an integer value to the current <code>position</code> in an output stream.
     * <p>
     * <b>Note:</b> This method does not append/put the <code>length</code> for integer type.
     * @param bbos <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param i the integer value.
     */
    public static void PutValue(ByteBufferOutputStream bbos, int i)
    {
        BerUtilImpl.PutIntegerValue(bbos, i);
    }

    /* Append/Put an unsigned integer value to the current <code>position</code>
     * in an output stream.
     * <p>
     * <b>Note:</b> This method does not append/put the <code>length</code> for
     * unsigned integer type.
     * @param bbos  <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param i the unsigned integer value.
     */
    public static void PutValue(ByteBufferOutputStream bbos, uint i)
    {
        BerUtilImpl.PutIntegerValue(bbos, i);
    }

    /**
     * Append/Put a long integer value to the current <code>position</code> in an output stream.
     * <p>
     * <b>Note:</b> This method does not append/put the <code>length</code> for long type.
     * @param bbos <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param l the long integer value.
     */
    public static void PutValue(ByteBufferOutputStream bbos, long l)
    {
        BerUtilImpl.PutIntegerValue(bbos, l);
    }

    /* Append/Put a long integer value to the current <code>position</code> in an unsigned output stream.
     * <p>
     * <b>Note:</b> This method does not append/put the <code>length</code> for unsigned long type.
     * @param bbos   <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param l the unsigned long integer value.
     */
    public static void PutValue(ByteBufferOutputStream bbos, ulong l)
    {
        // Values above long.MaxValue would go negative as a long, so they are written as length 9,
        // a zero octet, then the eight raw octets.
        if (l > long.MaxValue)
        {
            // This is a really large number, specifically more than the signed long max.
            // We will encode it in a special format.

            byte lenOctets = BerUtil.MaxIntegerNumBytes; // For encoding length.

            bbos.WriteByte(lenOctets);
            bbos.WriteByte(0);  // First byte of all zeroes to be treated as positive.

            // The cast keeps the bit pattern; only the eight low octets are written after the zero
            // octet.
            BerUtilImpl.PutIntegerGivenLength(bbos, (long) l, 8);

            return;
        }

        BerUtilImpl.PutIntegerValue(bbos, (long) l);
    }

    /**
     * Append/Put a float value to the current <code>position</code> in an output stream.
     * <p>
     * <b>Note:</b> This method does not append/put the <code>length</code> for float type.
     * @param bbos <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param f the float value
     */
    public static void PutValue(ByteBufferOutputStream bbos, float f)
    {
        BerUtilImpl.PutDoubleValue(bbos, f);
    }

    /**
     * Append/Put a double value to the current <code>position</code> in an output stream.
     * <p>
     * <b>Note:</b> This method does not append/put the <code>length</code> for double type.
     * @param bbos <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param d the double value.
     */
    public static void PutValue(ByteBufferOutputStream bbos, double d)
    {
        BerUtilImpl.PutDoubleValue(bbos, d);
    }

    /**
     * Append/Put a String value to the current <code>position</code> in an output stream.
     * <p>
     * <b>Note:</b> This method does not append/put the <code>length</code> for string type.
     * @param bbos <code>ByteBufferOutputStream</code> containing the octet(s).
     * @param str the String value.
     */
    public static void PutValue(ByteBufferOutputStream bbos, string str)
    {
        // No null byte, for BRAVELOR use our own class to parse and read the data.
        byte[] utf8Chars = Encoding.UTF8.GetBytes(str);
        // The octet count of the UTF-8 bytes is the length, not the character count. A length
        // octet is written here, unlike the numeric overloads.
        int size = utf8Chars.Length;
        BerUtil.PutLength(bbos, size);
        bbos.WriteBytes(utf8Chars);
    }
}
}
