/*
 * Writes values into a ByteBufferOutputStream as BER-style identifier, length and content octets,
 * choosing a layout per call from bit flags in formattingMode. Scalars, strings, byte buffers and
 * datetimes become primitive elements. Sequences, choices and lists become constructed
 * indefinite-length elements: visitor objects write their children into the same stream, and
 * end-of-contents octets close them. The encodeNullable overloads wrap the scalar and object
 * encoders, and the list overloads send byte lists down a flat byte-string path. Nothing is stored
 * between calls; results are 0 on success and -1 when an array is null or a visitor reports
 * failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Holds only static methods and two flag constants, so callers use it without an instance and
    /// no state carries over from one encode to the next.
    /// </summary>
    sealed class BerEncoderUtil_Imp
    {
        /// <summary>
        /// Bit flag tested with a bitwise AND on formattingMode; when set, the scalar encoders put
        /// a constructed indefinite-length wrapper around the primitive element. Other bits do not
        /// affect the test, so 0x80003 selects this layout just as 0x80000 does.
        /// </summary>
        private const int ELEMENT_LEVEL_ENCODING = 0x80000;
        /// <summary>
        /// Bit flag read only by the choice encoder; when set, the inner context-specific wrapper
        /// around the selection is left out. It can be combined with the element-level flag, as in
        /// 0x90000, where both tests succeed.
        /// </summary>
        private const int UNTAGGED_CHOICE = 0x10000;

        /// <summary>
        /// Writes output only when the element-level flag is set: a constructed header with the
        /// given tag, an indefinite-length octet and at once the end-of-contents octets, giving an
        /// empty wrapper. In any other mode the stream is left untouched and 0 is still returned.
        /// </summary>
        public static int encodeNull(ByteBufferOutputStream bbos,
            int tagClass, int tagNumber, int formattingMode) 
        {
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
		    {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            return 0;
        }

        /// <summary>
        /// In element-level mode the outer wrapper is written even for a null value, so absence
        /// appears as an empty constructed element. Without the flag a null value writes nothing
        /// and returns 0. Every encodeNullable overload below follows this same pattern.
        /// </summary>
        public static int encodeNullable(ByteBufferOutputStream bbos,
            bool? theBool, int tagClass, int tagNumber, int formattingMode) 
        {
            int rc = 0;
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
		    {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);
			    
                if (theBool != null)
			    {
				    // Tag number 0 is passed because the outer header already carries the caller's
				    // tag. formattingMode goes through unchanged, so encode also sees the
				    // element-level flag and adds its own wrapper: for true with tag 5 the stream
				    // holds a constructed 5 header, a constructed 0 header, a primitive 0 element,
				    // then two end-of-contents markers.
				    rc = encode(bbos, (bool)theBool, tagClass, 0, formattingMode);
			    }
			    // Closes the outer wrapper after the inner encode has closed its own, keeping
			    // headers and terminators balanced.
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            else
            {
                if (theBool != null)
			    {
                    // Without the element-level flag the value goes straight under the caller's
                    // tag, with no wrapper at all.
                    rc = encode(bbos, (bool) theBool, tagClass,
						   tagNumber, formattingMode) ;
			    }
            }
            // rc stays 0 for a null value, since no encoder ran.
            return rc;
        }

        /// <summary>
        /// Same wrapping as the bool overload; isUnsigned is forwarded so the inner encode chooses
        /// between passing the value as byte or as sbyte.
        /// </summary>
        public static int encodeNullable(ByteBufferOutputStream bbos,
            byte? b, int tagClass, int tagNumber, 
            int formattingMode, bool isUnsigned)
        {
            int rc = 0;
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
		    {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                if (b != null)
			    {
				    rc = encode(bbos, (byte) b, tagClass, 
                        0, formattingMode, isUnsigned);
			    }
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            else
            {
                if (b != null)
			    {
				    rc = encode(bbos, (byte) b, tagClass,
						   tagNumber, formattingMode, isUnsigned);
                }
            }
            return rc;
        }

        /// <summary>
        /// Same wrapping pattern; isUnsigned decides inside encode whether the short is
        /// reinterpreted as ushort.
        /// </summary>
        public static int encodeNullable(ByteBufferOutputStream bbos,
            short? i, int tagClass, int tagNumber, 
            int formattingMode, bool isUnsigned) 
        {
            int rc = 0;
		    if ((formattingMode & (ELEMENT_LEVEL_ENCODING)) 
                != 0) 
            {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                if (i != null) 
			    {
				    rc = encode(bbos, (short) i, tagClass, 0,
						   formattingMode, isUnsigned);
			    }
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            else
            {
			    if (i != null) 
			    {
				    rc = encode(bbos, (short) i, tagClass, tagNumber,
						   formattingMode, isUnsigned);
			    }
            }
            return rc;
        }

        /// <summary>
        /// Same wrapping pattern for int; with isUnsigned the inner encode reinterprets the value
        /// as uint.
        /// </summary>
        public static int encodeNullable(ByteBufferOutputStream bbos, 
            int? i, int tagClass, int tagNumber, 
            int formattingMode, bool isUnsigned)
        {
            int rc = 0;
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
		    {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                if (i != null)
			    {
				    rc = encode(bbos, (int) i, tagClass,
						   0, formattingMode, isUnsigned);
			    }
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            else
            {
                if (i != null)
			    {
				    rc = encode(bbos, (int) i, tagClass, tagNumber,
						   formattingMode, isUnsigned);
			    }
            }
            return rc;
        }

        /// <summary>
        /// Same wrapping pattern for long; with isUnsigned the inner encode reinterprets the value
        /// as ulong.
        /// </summary>
        public static int encodeNullable(ByteBufferOutputStream bbos,
            long? l, int tagClass, int tagNumber, 
            int formattingMode, bool isUnsigned) 
        {
            int rc = 0;
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
		    {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                if (l != null)
			    {
				    rc = encode(bbos, (long) l, tagClass,
						   0, formattingMode, isUnsigned);
			    }
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            else
            {
                if (l != null) 
			    {
				    rc = encode(bbos, (long) l, tagClass, tagNumber,
						   formattingMode, isUnsigned);
			    }
            }
            return rc;
        }
                
        /// <summary>
        /// The float encoder takes no signedness argument, so isUnsigned does not reach it; only
        /// the null test and the element-level flag shape the output.
        /// </summary>
        public static int encodeNullable(ByteBufferOutputStream bbos,
            float? f, int tagClass, int tagNumber, 
            int formattingMode, bool isUnsigned) 
        {
            int rc = 0;
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
		    {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                if (f != null)
			    {
				    rc = encode(bbos, (float) f, tagClass, 0, formattingMode);
			    }
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            else
            {
                if (f != null) 
			    {
				    rc = encode(bbos, (float) f, tagClass,
						   tagNumber, formattingMode);
			    }
            }
            return rc;
        }

        /// <summary>
        /// Same as the float overload: isUnsigned is accepted for a uniform signature but does not
        /// affect the double encoding.
        /// </summary>
        public static int encodeNullable(ByteBufferOutputStream bbos,
            double? d, int tagClass, int tagNumber, 
            int formattingMode, bool isUnsigned) 
        {
            int rc = 0;
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
		    {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                if (d != null)
			    {
				    rc = encode(bbos, (double) d, tagClass, 0, formattingMode);
			    }
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            else
            {
                if (d != null) 
			    {
				    rc = encode(bbos, (double) d, tagClass,
						   tagNumber, formattingMode);
			    }
            }
            return rc;
        }

        /// <summary>
        /// The null test happens here. The direct string encoder below calls PutValue without
        /// checking for null.
        /// </summary>
        public static int encodeNullable(ByteBufferOutputStream bbos,
            string s, int tagClass, int tagNumber, int formattingMode) 
        {
            int rc = 0;
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
		    {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                if (s != null)
			    {
				    rc = encode(bbos, s, tagClass, 0, formattingMode);
			    }
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            else
            {
                if (s != null)
			    {
				    rc = encode(bbos, s, tagClass, tagNumber, formattingMode);
			    }
            }
            return rc;
        }

        /// <summary>
        /// In element-level mode the sequence encoder opens its own constructed element under tag 0
        /// inside this one. A -1 from it is passed back, but the outer end-of-contents octets are
        /// still written here after it.
        /// </summary>
        public static int encodeNullable(ByteBufferOutputStream bbos,
            IEncodableSequence seq, int tagClass, 
            int tagNumber, int formattingMode) 
        {
            int rc = 0;
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0) 
            {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                if (seq != null) 
			    {
				    rc = encode(bbos, seq, tagClass, 0, formattingMode);
			    }
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            else
            {
                if (seq != null) 
			    {
				    rc = encode(bbos, seq, tagClass, 
                        tagNumber, formattingMode);
			    }
            }
            return rc;
        }

        /// <summary>
        /// Same wrapping as the sequence overload. The inner choice encoder adds its own
        /// constructed tag 0 element, plus the context-specific wrapper unless UNTAGGED_CHOICE is
        /// set.
        /// </summary>
        public static int encodeNullable(ByteBufferOutputStream bbos,
            IEncodableChoice choice, int tagClass, 
            int tagNumber, int formattingMode) 
        {
            int rc = 0;
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING)) 
                != 0)
		    {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                if (choice != null) 
			    {
				    rc = encode(bbos, choice, tagClass, 0, formattingMode);
			    }
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            else
            {
                if (choice != null) 
			    {
				    rc = encode(bbos, choice, tagClass, 
                        tagNumber, formattingMode);
			    }
            }
            return rc;
        }
                
        /// <summary>
        /// Datetime is tested against null like the object overloads, and dateTimeType is forwarded
        /// to select which text form the inner encode produces.
        /// </summary>
        public static int encodeNullable(ByteBufferOutputStream bbos,
            Datetime dateTime, int tagClass, int tagNumber, int formattingMode,
            DateTimeType dateTimeType) 
        {
            int rc = 0;
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING)) 
                != 0)
		    {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                if (dateTime != null) 
			    {
				    rc = encode(bbos, dateTime, tagClass, 0, formattingMode,
						   dateTimeType);
			    }
			    BerUtil.PutEndOfContentOctets(bbos);   // EOS
		    }
            else
            {
                if (dateTime != null) 
			    {
				    rc = encode(bbos, dateTime, tagClass,
						   tagNumber, formattingMode,
						   dateTimeType);
			    }
            }
            return rc;
        }

        // For all the primitive types below the first step is to asceratin 
        // whether or not the particular element should be encoded in 
        // "Element-Level" encoding or standard simple BDE, in the former case 
        // every element is encoded as data that contains its own type and 
        // length information

        public static int encode(ByteBufferOutputStream bbos, bool b, 
            int tagClass, int tagNumber, int formattingMode)
        {
            // Element-level branch: the same tag number appears twice, once on the constructed
            // wrapper and once on the primitive element inside it, and a single end-of-contents
            // pair closes the wrapper.
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING)) 
                != 0) 
            {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                    tagNumber);
                BerUtil.PutValue(bbos, b);
                BerUtil.PutEndOfContentOctets(bbos);   // EOS
            }
            else
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                    tagNumber);
                BerUtil.PutValue(bbos, b);
            }
            return 0;
        }

        /// <summary>
        /// isUnsigned picks the PutValue overload. With it false the byte is reinterpreted as
        /// sbyte, so 200 is passed as -56 and 255 as -1. With it true the byte goes through as 0 to
        /// 255.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos, byte b, 
            int tagClass, int tagNumber, int formattingMode, 
            bool isUnsigned)
        {
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING)) 
                != 0) 
            {
                BerUtil.PutIdentifierOctets(
                    bbos, tagClass, BerConstants.CONSTRUCTED, tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                // The primitive element inside the wrapper reuses the caller's tag number rather
                // than 0.
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE,
                    tagNumber);
                if (isUnsigned == true) 
                {
                    BerUtil.PutValue(bbos, b);
                }
                else 
                {
                    BerUtil.PutValue(bbos, (sbyte) b);
                }
                BerUtil.PutEndOfContentOctets(bbos);   // EOS
            }
            else
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                    tagNumber);
                if (isUnsigned == true) 
                {
                    BerUtil.PutValue(bbos, b);
                }
                else 
                {
                    BerUtil.PutValue(bbos, (sbyte) b);
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes a primitive element whose definite length is the array length, followed by the
        /// raw bytes, in every formatting mode. The identifier octets go out before the null check,
        /// so for a null array they are already in the stream when the IOException is thrown.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos, byte[] byteArray, 
            int tagClass, int tagNumber, int formattingMode) 
        {
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                tagNumber);
            if (byteArray == null) 
            {
                throw new IOException("Error encoding: Null byte array");
            }
            BerUtil.PutLength(bbos, byteArray.Length);
            bbos.WriteBytes(byteArray);

            return 0;
        }

        /// <summary>
        /// With isUnsigned the value is reinterpreted as ushort, so -1 reaches PutValue as 65535
        /// and 32767 stays 32767; otherwise it is passed as a signed short.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos, short s, 
            int tagClass, int tagNumber, int formattingMode, bool isUnsigned)
        {
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING)) 
                != 0) 
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.CONSTRUCTED, 
                    tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                    tagNumber);
                if (isUnsigned == true) 
                {
                    BerUtil.PutValue(bbos, (ushort) s);
                }
                else 
                {
                    BerUtil.PutValue(bbos, (short) s);
                }
                BerUtil.PutEndOfContentOctets(bbos);   // EOS
            }
            else
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE,
                    tagNumber);
                if (isUnsigned == true) 
                {
                    BerUtil.PutValue(bbos, (ushort) s);
                }
                else 
                {
                    BerUtil.PutValue(bbos, (short) s);
                }
            }
            return 0;
        }

        /// <summary>
        /// The (uint) cast reinterprets the bits, so -1 becomes 4294967295 for the unsigned
        /// overload, while non-negative values are unchanged.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos, int i, 
            int tagClass, int tagNumber, int formattingMode, bool isUnsigned)
        {
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.CONSTRUCTED, 
                    tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                    tagNumber);
            
                if (isUnsigned == true) 
                {
                    BerUtil.PutValue(bbos, (uint) i);
                }
                else 
                {
                    BerUtil.PutValue(bbos, i);
                }
                BerUtil.PutEndOfContentOctets(bbos);   // EOS
            }
            else
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                    tagNumber);
            
                if (isUnsigned == true) 
                {
                    BerUtil.PutValue(bbos, (uint) i);
                }
                else 
                {
                    BerUtil.PutValue(bbos, i);
                }
            }
            return 0;
        }
                
        /// <summary>
        /// The (ulong) cast reinterprets the bits, so -1 becomes 18446744073709551615 for the
        /// unsigned overload.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos, long l, 
            int tagClass, int tagNumber, int formattingMode, bool isUnsigned)
        {
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.CONSTRUCTED, 
                    tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);

                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                    tagNumber);

                if (isUnsigned == true) 
                {
                    BerUtil.PutValue(bbos, (ulong) l);
                }
                else 
                {
                    BerUtil.PutValue(bbos, l);
                }
                BerUtil.PutEndOfContentOctets(bbos);   // EOS
            }
            else
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE,
                    tagNumber);

                if (isUnsigned == true) 
                {
                    BerUtil.PutValue(bbos, (ulong) l);
                }
                else 
                {
                    BerUtil.PutValue(bbos, l);
                }
            }
            return 0;
        }

        /// <summary>
        /// Same two layouts as the bool encoder. There is no signedness choice for floating point,
        /// and the value's octets come entirely from PutValue.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos, float f, 
            int tagClass, int tagNumber, int formattingMode)
        {
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.CONSTRUCTED, 
                    tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                    tagNumber);
                BerUtil.PutValue(bbos, f);
                BerUtil.PutEndOfContentOctets(bbos);   // EOS
            }
            else
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                    tagNumber);
                BerUtil.PutValue(bbos, f);
            }
            return 0;
        }

        /// <summary>
        /// Double counterpart of the float encoder, with the same wrapper rule driven by the
        /// element-level flag.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos, double d, 
            int tagClass, int tagNumber, int formattingMode)
        {
            if ((formattingMode & (ELEMENT_LEVEL_ENCODING))
                != 0)
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.CONSTRUCTED, 
                    tagNumber);
			    // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                    tagNumber);
                BerUtil.PutValue(bbos, d);
                BerUtil.PutEndOfContentOctets(bbos);   // EOS
            }
            else
            {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                    tagNumber);
                BerUtil.PutValue(bbos, d);
            }
            return 0;
        }

        /// <summary>
        /// Always a single primitive element under the caller's tag. formattingMode is not read, so
        /// strings never get the element-level wrapper, and the length and content octets are left
        /// to PutValue.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos, string s, 
            int tagClass, int tagNumber, int formattingMode) 
        {
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                tagNumber);
            BerUtil.PutValue(bbos, s);
            return 0;
        }

        /// <summary>
        /// Returns -1 before writing anything when the list is null. A list whose first element is
        /// a byte becomes one primitive byte string only when the mode equals 0, 2, 3 or 4 exactly.
        /// A mode with a flag bit set, such as 0x80000, misses the switch, so the list is written
        /// as a constructed element with one child per entry.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos, 
            ArrayList array, int tagClass, AttributeInfo ainfo) 
        {
            // The list's tag number comes from the attribute info, not from a parameter, and the
            // same ainfo also supplies the formatting mode used below.
            int tagNumber = ainfo.id();
            if (array == null) 
            {
                return -1;
            }

            // if Byte Array
            if (array.Count > 0 
                && array[0] is byte) 
            {
                switch (ainfo.formattingMode()) 
                {
                    case 0:
                    case 2:
                    case 3:
                    case 4:
                        // list of one-byte integers represents a byte array
                        return encodeByteArray(bbos, array, tagClass, tagNumber, 
                            ainfo.formattingMode());
                }
            }

            // Constructed indefinite-length container; the visitor writes every element into the
            // same stream between this header and the end-of-contents octets.
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.CONSTRUCTED, 
                tagNumber);
            // PutIndefiniteLengthOctet
            BerUtil.PutIndefiniteLengthOctet(bbos);

            // One visitor instance, built with the same stream and the attribute info, is reused
            // for every element.
            BerEncoderUtil_UniversalVisitor v
                = new BerEncoderUtil_UniversalVisitor(bbos, ainfo);
            int nElements = array.Count;
            for (int i = 0; i < nElements; ++i)
            {
                object element = array[i];
                // A null entry aborts with IOException after the header and any earlier elements
                // have been written, leaving the container without its end-of-contents octets.
                if (null == element) 
                {
                    throw new IOException("Null element in array");
                }

                v.visit(element);
            }

            BerUtil.PutEndOfContentOctets(bbos);   // EOS
            return 0;
        }

        /// <summary>
        /// Follows the same rules as the ArrayList overload. The byte test looks only at the first
        /// element, and the cast to IList&lt;byte&gt; succeeds only when the list object itself
        /// implements IList&lt;byte&gt;. A List&lt;object&gt; starting with a boxed byte passes the
        /// test, then throws InvalidCastException at the cast.
        /// </summary>
        public static int encode<T>(ByteBufferOutputStream bbos,
            IList<T> array, int tagClass, AttributeInfo ainfo) 
        {
            int tagNumber = ainfo.id();
            if (array == null) 
            {
                return -1;
            }

            // if Byte Array
            if (array.Count > 0 && array[0] is byte)
            {
                int fm = ainfo.formattingMode();
                switch (fm) 
                {
                    case 0:
                    case 2:
                    case 3:
                    case 4:
                        // list of one-byte integers represents a byte array
                        return encodeByteArray(bbos, (IList<byte>)(object)array, tagClass, tagNumber, 
                            ainfo.formattingMode());
                }
            }

            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.CONSTRUCTED, 
                tagNumber);
            // PutIndefiniteLengthOctet
            BerUtil.PutIndefiniteLengthOctet(bbos);

            BerEncoderUtil_UniversalVisitor v
                = new BerEncoderUtil_UniversalVisitor(bbos, ainfo);
            int nElements = array.Count;
            for (int i = 0; i < nElements; ++i)
            {
                // Elements are boxed to object for the visitor. The null check can only trip for
                // reference types or nullable T, since a boxed non-nullable value is never null.
                object element = array[i];
                if (null == element) 
                {
                    throw new IOException("Null element in array");
                }

                v.visit(element);
            }

            BerUtil.PutEndOfContentOctets(bbos);   // EOS
            return 0;
        }

        /// <summary>
        /// Unlike the list overloads, a first element of byte or sbyte sends the whole array down
        /// the byte-string path whatever the formatting mode. Otherwise the array drives the
        /// visitor itself through accessArrayElements, instead of being looped over here, so null
        /// handling is left to that method.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos,
            IEncodableArray array, int tagClass, AttributeInfo ainfo) 
        {
            int tagNumber = ainfo.id();
            if (array == null) 
            {
                return -1;
            }

            // The ArrayList is used only for the first-element test and the byte-string path.
            ArrayList objArray = array.getArrayList();

            // if Byte Array
            if ((objArray.Count > 0) && (objArray[0] is sbyte || objArray[0] is byte)) 
            {
                return encodeByteArray(bbos, objArray, tagClass, tagNumber, 
                    ainfo.formattingMode());
            }

            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.CONSTRUCTED, 
                tagNumber);
            // PutIndefiniteLengthOctet
            BerUtil.PutIndefiniteLengthOctet(bbos);

            BerEncoderUtil_UniversalVisitor v 
                = new BerEncoderUtil_UniversalVisitor(bbos, ainfo);
            array.accessArrayElements(v);

            BerUtil.PutEndOfContentOctets(bbos);   // EOS
            return 0;
        }

        /// <summary>
        /// Writes a constructed indefinite-length element, then has the sequence hand its
        /// attributes to a visitor built for context-specific class. formattingMode is not read. A
        /// nonzero result from AccessAttributes returns -1 before the end-of-contents octets, so
        /// the element stays open and the caller must treat the stream as incomplete.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos, 
            IEncodableSequence sequence, int tagClass, int tagNumber, 
            int formattingMode) 
        {
            BerEncoderUtil_Visitor v 
                = new BerEncoderUtil_Visitor(bbos, 
                    BerConstants.CONTEXT_SPECIFIC);
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.CONSTRUCTED, 
                tagNumber);
            // PutIndefiniteLengthOctet
            BerUtil.PutIndefiniteLengthOctet(bbos);

            if (0 != sequence.AccessAttributes(v)) 
            {
                return -1;
            }

            BerUtil.PutEndOfContentOctets(bbos);   // EOS
            return 0;
        }

        public static int encode(ByteBufferOutputStream bbos, 
            IEncodableChoice choice, int tagClass, int tagNumber, 
            int formattingMode) 
        {
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.CONSTRUCTED, 
                tagNumber);
            // PutIndefiniteLengthOctet
            BerUtil.PutIndefiniteLengthOctet(bbos);

            // Without UNTAGGED_CHOICE the selection sits inside an extra context-specific
            // constructed wrapper with tag 0, giving two open headers and two end-of-contents
            // pairs. With the flag there is one of each; for formattingMode 0x10000 only the
            // caller-tagged header is written.
            bool encodeUntagged 
                = (formattingMode & (UNTAGGED_CHOICE)) != 0;
            // header only added for a non-schema choice
            if (!encodeUntagged) 
            {
                BerUtil.PutIdentifierOctets(bbos, BerConstants.CONTEXT_SPECIFIC, 
                    BerConstants.CONSTRUCTED, 0);
                // PutIndefiniteLengthOctet
                BerUtil.PutIndefiniteLengthOctet(bbos);
            }
            // An invalid selection id writes no content, leaving an empty wrapper, or two nested
            // empty wrappers when the choice is tagged.
            if (choice.selectionId() 
                != EncodeableChoice_Fields.INVALID_SELECTIONID)
            {
                BerEncoderUtil_Visitor v 
                    = new BerEncoderUtil_Visitor(bbos, 
                        BerConstants.CONTEXT_SPECIFIC);
                // On failure -1 is returned before any end-of-contents octets, so both open
                // headers stay unterminated.
                if (0 != choice.accessSelection(v)) 
                {
                    return -1;
                }
            }
            // The inner wrapper is closed first, matching the reverse of the order in which the
            // headers were opened.
            if (!encodeUntagged) 
            {
                BerUtil.PutEndOfContentOctets(bbos);   // EOS
            }
            BerUtil.PutEndOfContentOctets(bbos);   // EOS
            return 0;
        }

        /// <summary>
        /// Always a primitive element. Its content is the text that the date-time helper chosen by
        /// dateTimeType produces, written through the same PutValue used for strings.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos, 
            Datetime datetime, int tagClass, int tagNumber, int formattingMode, 
            DateTimeType dateTimeType) 
        {            
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                tagNumber);
            string dateTime = null;
            if (dateTimeType == DateTimeType.DATE_TIME) 
            {
                dateTime = DatetimeIso8601Util.generateDatetimeTz(datetime);
            }
            else if (dateTimeType == DateTimeType.DATE) 
            {
                dateTime = DatetimeIso8601Util.generateDateTz(datetime);
            }
            else if (dateTimeType == DateTimeType.TIME) 
            {
                dateTime = DatetimeIso8601Util.generateTimeTz(datetime);
            }
            else 
            {
                // The identifier octets were written before this check, so an unsupported type
                // throws with them already in the stream.
                throw new IOException("Unsupported datetime type");
            }

            BerUtil.PutValue(bbos, dateTime);
            return 0;
        }

        /// <summary>
        /// Writes a primitive element whose definite length is the entry count, then one octet per
        /// entry. The caller has checked only the first element's type. A boxed sbyte of -1 comes
        /// out as 0xFF through the unchecked cast, and -128 as 0x80.
        /// </summary>
        private static int encodeByteArray(
            ByteBufferOutputStream bbos,
            ArrayList byteArray,
            int tagClass,
            int tagNumber,
            int formattingMode)
        {
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                tagNumber);
            BerUtil.PutLength(bbos, byteArray.Count);

            for (int i = 0; i < byteArray.Count; i++) 
            {
                // Unboxing cast, a boxed sbyte reinterpreted; an element of any other type throws
                // InvalidCastException here.
                bbos.WriteByte(byteArray[i] is sbyte ? unchecked((byte)(sbyte) byteArray[i]) : (byte) byteArray[i]);
            }
    
            return 0;
        }

        /// <summary>
        /// Typed counterpart used by the generic list overload: identifier, length equal to the
        /// count, then each byte unchanged. No per-element type test is needed because the list is
        /// already IList&lt;byte&gt;.
        /// </summary>
        private static int encodeByteArray(
            ByteBufferOutputStream bbos,
            IList<byte> byteArray,
            int tagClass,
            int tagNumber,
            int formattingMode)
        {
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.PRIMITIVE, 
                tagNumber);
            BerUtil.PutLength(bbos, byteArray.Count);

            for (int i = 0; i < byteArray.Count; i++) 
            {
                bbos.WriteByte((byte) byteArray[i]);
            }
    
            return 0;
        }
    };
}
