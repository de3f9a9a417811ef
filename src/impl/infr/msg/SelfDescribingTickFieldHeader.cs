/*
 * Encodes and decodes the header that precedes each field in a self-describing tick message. The
 * first 16-bit word holds the data type, a length-extension flag and the low 9 bits of the total
 * field length, and a 16-bit field id follows. When the length needs more than 9 bits, a 32-bit
 * word follows that carries the higher length bits and, when read, a null-data flag.
 * appendSelfDescribingTickFieldHeader sets the state and calls streamOut to write it, while
 * streamIn fills the same state from a buffer for the accessors to report.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg {
using System.IO;

using Talrotrolp.Bravelor.impl.infr.io;

internal sealed class SelfDescribingTickFieldHeader
{
    /// <summary>
    /// Type codes occupy the top five bits of the first header word, so values up to 31 fit; these
    /// run from 0 to 16.
    /// </summary>
    public const byte DT_CHAR              = 0;
    public const byte DT_UNSIGNED_CHAR     = 1;
    public const byte DT_SHORT             = 2;
    public const byte DT_UNSIGNED_SHORT    = 3;
    public const byte DT_LONG              = 4;
    public const byte DT_ULONG             = 5;
    public const byte DT_IEEE_FLOAT        = 6;
    public const byte DT_IEEE_DOUBLE       = 7;
    public const byte DT_DATE              = 8;
    public const byte DT_TIME              = 9;
    public const byte DT_DATE_OR_TIME      = 10;
    public const byte DT_STRING            = 11;
    public const byte DT_COMPLEX           = 12;
    public const byte DT_BOOLEAN           = 13;
    public const byte DT_LONG64            = 14;
    public const byte DT_ULONG64           = 15;
    public const byte DT_DATETIME_TZ       = 16;

    /// <summary>
    /// In the first word, bits 0-8 hold the low length bits, bit 9 is the extension flag and bits
    /// 11-15 hold the data type. In the extension word, bits 0-22 hold the length bits above the
    /// ninth and bit 23 is the null-data flag.
    /// </summary>
    private const int LENGTH_MASK          = 0x01FF;
    private const int DATATYPE_MASK        = 0xF800;
    private const int DATATYPE_SHIFT       =      11;
    private const int LENGTH_EXTENSION_BIT = 0x0200;
    private const int EXTENDED_LENGTH_MASK = 0x7FFFFF;
    private const int EXTENDED_LENGTH_SHIFT =  9;
    private const int BASIC_HEADER_LENGTH  = 4;
    private const int EXTENDED_HEADER_LENGTH = 8;

    private const int NULLDATA_BIT = 0x800000;

    private byte d_dataType;
    private int d_fieldId;

    // uncompressed length
    private int d_length;

    /// <summary>
    /// d_length covers header plus data, and d_dataLength is d_length minus d_headerLength, which
    /// is 4 or 8.
    /// </summary>
    private int d_headerLength;
    private int d_dataLength;

    private bool d_isNullData;

    public SelfDescribingTickFieldHeader()
    {
        reset();
    }

    public void appendSelfDescribingTickFieldHeader(ByteBufferOutputStream bbos, 
                                                    byte dataType,
                                                    int fieldId,
                                                    int dataLength)
    {
        d_dataType = dataType;
        d_fieldId = fieldId;
        d_dataLength = dataLength;
        d_isNullData = false;

        // Tests the total length with a basic header against 511, so a data length of 508 to 511
        // takes the extended header, matching the extension word that streamOut writes.
        if (((d_dataLength + BASIC_HEADER_LENGTH) & ~LENGTH_MASK) == 0)
        {
            // we can encode the length in short field
            d_headerLength = BASIC_HEADER_LENGTH;
        }
        else
        {
            // we need to encode the length in length extension field
            d_headerLength = EXTENDED_HEADER_LENGTH;
        }

        // Example: a data length of 100 gives 104, which fits in 9 bits, so the header is 4 bytes;
        // a data length of 1000 gives 1008 with an 8-byte header.
        d_length = d_headerLength + d_dataLength;

        streamOut(bbos);
    }

    public void reset()
    {
        // 0xFF matches none of the DT_ codes and marks the type as unset. The field id and header
        // length keep their old values.
        d_dataType = (byte) 0xFF;
        d_length = 0;
        d_dataLength = 0;
        d_isNullData = false;
    }

    public void streamIn(ByteBufferInputStream bbis)//throws IOException
    {
        // read first 2-byte
        int first = bbis.readUshort();

        // read next 2-byte
        d_fieldId = bbis.readUshort();

        // get field type form first byte
        d_dataType = (byte)((first & DATATYPE_MASK) >> DATATYPE_SHIFT);

        // chheck length extension
        bool lengthExtensionBit = ((first & LENGTH_EXTENSION_BIT) != 0);
        if (lengthExtensionBit)
        {
            // Example: with the extension bit set, low bits 496 and an extension word of 1, the
            // total is 496 | (1 << 9) = 1008, leaving 1000 data bytes.
            int tempLen = first & LENGTH_MASK;

            // then read next 4-byte
            int second = bbis.readInt();

            // extract 23 bits of length extension field
            int tempWord = second & EXTENDED_LENGTH_MASK;

            // shift the extension word by 9 bits
            int lengthExtension = tempWord << EXTENDED_LENGTH_SHIFT;
            d_length = lengthExtension | tempLen;
            d_dataLength = d_length - EXTENDED_HEADER_LENGTH;

            d_headerLength = EXTENDED_HEADER_LENGTH;

            if ((second & NULLDATA_BIT) != 0)
            {
                d_isNullData = true;
            }
        }
        else
        {
            // A basic header can describe a total of at most 511, so at most 507 data bytes. A
            // stored length below 4 makes d_dataLength negative, which is rejected below.
            d_length = first & LENGTH_MASK;
            d_dataLength = d_length - BASIC_HEADER_LENGTH;

            d_headerLength = BASIC_HEADER_LENGTH;
        }

        // Rejects a header whose stated total is smaller than its own header size.
        if (d_dataLength < 0)
        {
            throw new IOException("Bad data length for smart field");
        }
    }

    public void streamOut(ByteBufferOutputStream bbos)
    {
        // Example: d_length 1008 with DT_STRING gives low bits 1008 & 0x1FF = 0x1F0, the flag
        // 0x200 and type 11 << 11 = 0x5800, so first = 0x5BF0, followed by an extension word of
        // 1008 >> 9 = 1.
        short first = (short) (d_length & LENGTH_MASK);
        bool lengthExtensionBit =
            ((d_length & ~LENGTH_MASK) == 0) ? false : true;

        if (lengthExtensionBit)
        {
            first |= LENGTH_EXTENSION_BIT;
        }

        first |= (short) (d_dataType << DATATYPE_SHIFT);

        bbos.writeShort(first);
        bbos.writeShort(d_fieldId);

        if (lengthExtensionBit) {
            // The low 9 bits are already in the first word, so the extension word carries only the
            // length shifted right by 9.
            int second = d_length >> EXTENDED_LENGTH_SHIFT;

            bbos.writeInt(second);
        }
    }

    public int length()
    {
        return d_length;
    }

    public int headerLength()
    {
        return d_headerLength;
    }

    public int dataLength()
    {
        return d_dataLength;
    }

    public byte dataType()
    {
        return d_dataType;
    }

    public int fieldId()
    {
        return d_fieldId;
    }
    
    /// <summary>
    /// True only after streamIn has read an extended header with bit 23 set. Basic headers and
    /// headers built by appendSelfDescribingTickFieldHeader report false.
    /// </summary>
    public bool isNullData()
    {
        return d_isNullData;
    }
}}
