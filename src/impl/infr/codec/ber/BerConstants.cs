/*
 * Holds the shared constants of the BER codec: tag-class and constructed bits, display formats for
 * primitive elements, a mask for the element type and flag bits kept apart from it, a reference
 * DateTime, and minimum text lengths for date and time values.
 */
using System;

namespace Talrotrolp.Bravelor.impl.infr.codec.ber
{
    internal class BerConstants
    {
        // tag class definitions...
        public const int UNIVERSAL = 0;
        /// <summary>
        /// Tag classes occupy the top two bits of a BER identifier octet: 0x40, 0x80 and 0xC0.
        /// </summary>
        public const int APPLICATION = 64;
        public const int CONTEXT_SPECIFIC = 128;
        public const int PRIVATE = 192;

        // constructed vs primitive
        public const int PRIMITIVE = 0;
        /// <summary>
        /// Bit 0x20 of the identifier octet separates constructed encodings from primitive ones.
        /// </summary>
        public const int CONSTRUCTED = 32;

        // format of a primitive element found in the message
        public const int DEFAULT = 0;
        public const int DEC = 1;
        public const int HEX = 2;
        public const int BASE64 = 3;
        public const int TEXT = 4;
        public const int LIST = 5;

        // The type of the element (INT2, INT4, STRING, etc).  Bottom 3 bits.
        public const int TYPE_MASK = 0x00000007;

        // Flags...
        public const int IS_UNTAGGED = 0x00010000;
        /// <summary>
        /// Each flag is its own bit from 0x10000 upward, clear of the low three type bits.
        /// FLAGS_MASK is therefore 0x000F0000.
        /// </summary>
        public const int IS_ATTRIBUTE = 0x00020000;
        public const int IS_SIMPLE_CONTENT = 0x00040000;
        public const int IS_NILLABLE = 0x00080000;

        public const int FLAGS_MASK = (IS_UNTAGGED | IS_ATTRIBUTE | IS_SIMPLE_CONTENT | IS_NILLABLE);

        /**
        ** Some standard dates...
        **/
        public static DateTime BB_EPOCH = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    
        public const int DATE_MIN_TEXT_LENGTH = 6;
        public const int DATE_MIN_EXPLICIT_TZ_LENGTH = 4;
        public const int TIME_MIN_TEXT_LENGTH = 7;
        public const int TIME_MIN_EXPLICIT_TZ_LENGTH = 5;
        public const int DATETIME_MIN_TEXT_LENGTH = 10;
        public const int DATETIME_MIN_EXPLICIT_TZ_LENGTH = 7;
    }
}
