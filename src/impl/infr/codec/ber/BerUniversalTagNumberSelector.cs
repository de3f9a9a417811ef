/*
 * Picks the ASN.1 universal tag number that the BER codec uses for each kind of attribute value,
 * with one static select overload per value type. Most overloads ignore their arguments and return
 * a fixed tag. Byte arrays and strings choose their tag by the attribute's formatting mode, and
 * integers by whether the attribute is an enumeration. Datetimes get an array of two allowed tags
 * instead of a single one.
 */
using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.codec.ber {
    class BerUniversalTagNumberSelector {

        /// <summary>
        /// These values are the ASN.1 universal class tag numbers for the matching types.
        /// </summary>
        const int BOOL             = 1;
        const int INT              = 2;
        const int OCTET_STRING     = 4;
        const int REAL             = 9;
        const int ENUMERATION      = 10;
        const int UTF8_STRING      = 12;
        const int SEQUENCE         = 16;
        const int VISIBLE_STRING   = 26;

        // For datetime, we use tag VISIBLE_STRING for a string-formatted
        // datetime, and OCTET_STRING for a binary-formatted datetime.
        // The BerDecoderVisitor code depends on this!
        private static readonly int[] DATE_TIME_TAGS = new int[]{
            VISIBLE_STRING, OCTET_STRING };
    
        public static int select(bool b, AttributeInfo ainfo) {
            return BOOL;
        }

        public static int select(byte b, AttributeInfo ainfo) {
            return INT;
        }

        public static int select(byte[] ba, AttributeInfo ainfo) {
            // Only the FORMAT_MASK bits of the formatting mode count. The four listed formats all
            // give OCTET_STRING, and any other masked value falls through to UTF8_STRING.
            switch (ainfo.formattingMode() & SchemaElementDefinition.FORMAT_MASK) {
                case SchemaElementDefinition.FORMAT_GENERAL:
                    return OCTET_STRING;
                case SchemaElementDefinition.FORMAT_BASE64:
                    return OCTET_STRING;
                case SchemaElementDefinition.FORMAT_HEX:
                    return OCTET_STRING;
                case SchemaElementDefinition.FORMAT_TEXT:
                    return OCTET_STRING;
            }
            return UTF8_STRING;
        }

        public static int select(short s, AttributeInfo ainfo) {
            return INT;
        }

        public static int select(int i, AttributeInfo ainfo) {
            // For an enumeration attribute, INT is chosen only when its array datatype is INT32.
            // STRING or any other datatype gives ENUMERATION, and non-enumeration ints always get
            // INT.
            if (ainfo.isEnumerationType()) {
                if (ainfo.arrayDatatype() == Schema.Datatype.STRING
                    && ainfo.arrayDatatype() != null)
                {
                    return ENUMERATION;
                }
                if (ainfo.arrayDatatype() == Schema.Datatype.INT32
                    && ainfo.arrayDatatype() != null) 
                {
                    return INT;
                }
                return ENUMERATION;
            }
            return INT;
        }

        public static int select(long l, AttributeInfo ainfo) {
            return INT;
        }

        public static int select(float f, AttributeInfo ainfo) {
            return REAL;
        }

        public static int select(double d, AttributeInfo ainfo) {
            return REAL;
        }

        public static int select(string s, AttributeInfo ainfo) {
            int fmt = ainfo.formattingMode() &
                SchemaElementDefinition.FORMAT_MASK;
            // Base64 and hex strings are tagged OCTET_STRING. General and text are the only other
            // formats the assertion accepts, and those get UTF8_STRING.
            if (fmt == SchemaElementDefinition.FORMAT_BASE64
                || fmt == SchemaElementDefinition.FORMAT_HEX)
            {
                return OCTET_STRING;
            }

            System.Diagnostics.Trace.Assert(
                    fmt == SchemaElementDefinition.FORMAT_GENERAL
                    || fmt == SchemaElementDefinition.FORMAT_TEXT);

            return UTF8_STRING;
        }

        public static int select(Encodeable encodableObject,
            AttributeInfo ainfo)
        {
            return SEQUENCE;
        }

        public static int[] select(Datetime dateTime, AttributeInfo ainfo) {
            // The caller receives the shared static array itself, so writing into it changes the
            // result of every later call.
            return DATE_TIME_TAGS;
        }
    }
}
