/*
 * Writes values into a ByteBufferOutputStream as BER elements. Each element is built from BerUtil
 * identifier octets followed by either a value, or an indefinite-length octet, nested elements and
 * an end-of-contents marker. The EncodeNullable overloads sit on top of the typed Encode
 * overloads: when bit 0x80000 of formattingMode is set they open a constructed wrapper under the
 * caller's tag and re-encode the value inside it with tag number 0; when the bit is clear a null
 * value writes nothing. The list, array, sequence and choice encoders open one constructed,
 * indefinite-length element and hand the members to a BerEncoderUtilUniversalVisitor or
 * BerEncoderUtilVisitor built on the same stream. The class keeps no fields, so the output order
 * is exactly the call order. A result of 0 means written, -1 comes from a null list or a failed
 * member visit, and other failures surface as exceptions.
 */
#pragma warning disable 1591

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{

    /// <summary>Ber Encoder Util class
    /// </summary>
    internal sealed class BerEncoderUtilImp
    {
        /// <summary>
        /// With bit 0x80000 of formattingMode set, this writes an empty constructed element under
        /// the given tag: identifier, indefinite-length octet, end-of-contents. With the bit clear
        /// it writes nothing. Both cases return 0, so the result does not show whether any bytes
        /// went out.
        /// </summary>
        public static int EncodeNull(ByteBufferOutputStream bbos, int tagClass, int tagNumber, int formattingMode)
        {
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                BerUtil.PutEndOfContentOctets(bbos);
            }
            return 0;
        }

        //Nullable Primitive Encoder
        public static int EncodeNullable(ByteBufferOutputStream bbos,
                                         bool? theBool,
                                         int tagClass,
                                         int tagNumber,
                                         int formattingMode)
        {
            // Every EncodeNullable overload uses one of two layouts, chosen by bit 0x80000 of
            // formattingMode. With the bit set, the caller's tag becomes a constructed,
            // indefinite-length wrapper and the value is encoded inside it with tag number 0, so a
            // null still leaves an empty wrapper. With the bit clear, the value is encoded
            // directly under the caller's tag and a null writes nothing.
            int encodingStatus = 0;
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos,tagClass,BerConstants.FORM_CONSTRUCTED,tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                if (theBool != null) {
                    // formattingMode is passed on unchanged, so the inner Encode sees the same bit
                    // and adds its own layer. For true under tag 5 the output is: constructed 5,
                    // indefinite, constructed 0, indefinite, primitive 0 with the value,
                    // end-of-contents, end-of-contents.
                    encodingStatus = Encode(bbos, (bool)theBool, tagClass, 0, formattingMode);
                }
                // The wrapper's end-of-contents is written whether or not a value was, which
                // closes the element opened two calls above.
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                // A null here leaves encodingStatus at 0, the same result as a successful write.
                if (theBool != null) {
                    encodingStatus = Encode(bbos, (bool)theBool, tagClass, tagNumber, formattingMode);
                }
            }
            return encodingStatus;
        }

        /// <summary>
        /// isUnsigned is forwarded so that the byte Encode can choose between its byte and sbyte
        /// value writers. The wrapping logic matches the bool overload.
        /// </summary>
        public static int EncodeNullable(ByteBufferOutputStream bbos,
                                         byte? b,
                                         int tagClass,
                                         int tagNumber,
                                         int formattingMode,
                                         bool isUnsigned)
        {
            int encodingStatus = 0;
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                if (b != null) {
                    // The cast back to byte comes after the null check, so it cannot fail here.
                    encodingStatus = Encode(bbos, (byte)b, tagClass, 0, formattingMode, isUnsigned);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                if (b != null) {
                    encodingStatus = Encode(bbos, (byte)b, tagClass, tagNumber, formattingMode, isUnsigned);
                }
            }
            return encodingStatus;
        }

        /// <summary>
        /// Nullable short follows the same two layouts. isUnsigned decides whether the short Encode
        /// writes the value as ushort or as short.
        /// </summary>
        public static int EncodeNullable(ByteBufferOutputStream bbos,
                                         short? i,
                                         int tagClass,
                                         int tagNumber,
                                         int formattingMode,
                                         bool isUnsigned)
        {
            int encodingStatus = 0;
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                if (i != null) {
                    encodingStatus = Encode(bbos, (short)i, tagClass, 0, formattingMode, isUnsigned);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                if (i != null) {
                    encodingStatus = Encode(bbos, (short)i, tagClass, tagNumber, formattingMode, isUnsigned);
                }
            }
            return encodingStatus;
        }

        /// <summary>
        /// Nullable int follows the same two layouts. isUnsigned decides whether the int Encode
        /// reinterprets the value as uint.
        /// </summary>
        public static int EncodeNullable(ByteBufferOutputStream bbos,
                                         int? i,
                                         int tagClass,
                                         int tagNumber,
                                         int formattingMode,
                                         bool isUnsigned)
        {
            int encodingStatus = 0;
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                if (i != null) {
                    encodingStatus = Encode(bbos, (int)i, tagClass, 0, formattingMode, isUnsigned);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                if (i != null) {
                    encodingStatus = Encode(bbos, (int)i, tagClass, tagNumber, formattingMode, isUnsigned);
                }
            }
            return encodingStatus;
        }

        /// <summary>
        /// Nullable long follows the same two layouts. isUnsigned decides whether the long Encode
        /// reinterprets the value as ulong.
        /// </summary>
        public static int EncodeNullable(ByteBufferOutputStream bbos,
                                         long? l,
                                         int tagClass,
                                         int tagNumber,
                                         int formattingMode,
                                         bool isUnsigned)
        {
            int encodingStatus = 0;
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                if (l != null) {
                    encodingStatus = Encode(bbos, (long)l, tagClass, 0, formattingMode, isUnsigned);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                if (l != null) {
                    encodingStatus = Encode(bbos, (long)l, tagClass, tagNumber, formattingMode, isUnsigned);
                }
            }
            return encodingStatus;
        }

        /// <summary>
        /// Nullable float: the value is unwrapped only after the null check and handed to the float
        /// Encode with tag number 0 inside the wrapper, or with the caller's tag without it.
        /// </summary>
        public static int EncodeNullable(ByteBufferOutputStream bbos,
                                         float? f,
                                         int tagClass,
                                         int tagNumber,
                                         int formattingMode,
                                         bool isUnsigned)
        {
            int encodingStatus = 0;
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                if (f != null) {
                    encodingStatus = Encode(bbos, (float)f, tagClass, 0, formattingMode);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                if (f != null) {
                    encodingStatus = Encode(bbos, (float)f, tagClass, tagNumber, formattingMode);
                }
            }
            return encodingStatus;
        }

        /// <summary>
        /// Nullable double mirrors the float overload, including the tag-0 inner element when the
        /// wrapper bit is set.
        /// </summary>
        public static int EncodeNullable(ByteBufferOutputStream bbos,
                                         double? d,
                                         int tagClass,
                                         int tagNumber,
                                         int formattingMode,
                                         bool isUnsigned)
        {
            int encodingStatus = 0;
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                if (d != null) {
                    encodingStatus = Encode(bbos, (double)d, tagClass, 0, formattingMode);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                if (d != null) {
                    encodingStatus = Encode(bbos, (double)d, tagClass, tagNumber, formattingMode);
                }
            }
            return encodingStatus;
        }

        /// <summary>
        /// Only a null reference counts as absent here; any non-null string, including an empty
        /// one, is passed to the string Encode.
        /// </summary>
        public static int EncodeNullable(ByteBufferOutputStream bbos,
                                         string s,
                                         int tagClass,
                                         int tagNumber,
                                         int formattingMode)
        {
            int encodingStatus = 0;
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                if (s != null) {
                    encodingStatus = Encode(bbos, s, tagClass, 0, formattingMode);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                if (s != null) {
                    encodingStatus = Encode(bbos, s, tagClass, tagNumber, formattingMode);
                }
            }
            return encodingStatus;
        }

        //Nullable Sequence Encoder
        public static int EncodeNullable(ByteBufferOutputStream bbos,
                                         IEncodableSequence seq,
                                         int tagClass,
                                         int tagNumber,
                                         int formattingMode)
        {
            // A status of -1 from the sequence Encode (failed attribute access) is passed straight
            // back. In the wrapped case, the wrapper's end-of-contents is still written after it.
            int encodingStatus = 0;

            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                if (seq != null) {
                    encodingStatus = Encode(bbos, seq, tagClass, 0, formattingMode);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                if (seq != null) {
                    encodingStatus = Encode(bbos, seq, tagClass, tagNumber, formattingMode);
                }
            }
            return encodingStatus;
        }

        public static int EncodeNullable(ByteBufferOutputStream bbos,
                                         IEncodableChoice choice,
                                         int tagClass,
                                         int tagNumber,
                                         int formattingMode)
        {
            // Same pattern for a choice. The inner choice Encode gets tag number 0 when wrapped,
            // and still adds its own constructed layers.
            int encodingStatus = 0;

            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                if (choice != null) {
                    encodingStatus = Encode(bbos, choice, tagClass, 0, formattingMode);
                }

                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                if (null != choice) {
                    encodingStatus = Encode(bbos, choice, tagClass, tagNumber, formattingMode);
                }
            }
            return encodingStatus;
        }

        public static int EncodeNullable(ByteBufferOutputStream bbos,
                                         Datetime dateTime,
                                         int tagClass,
                                         int tagNumber,
                                         int formattingMode,
                                         DateTimeType dateTimeType)
        {
            // dateTimeType is passed through unchanged so the inner Encode can pick a date, time
            // or date-time text form. A null dateTime is handled like any other absent value.
            int encodingStatus = 0;

            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                if (null != dateTime) {
                    encodingStatus = Encode(bbos, dateTime, tagClass, 0, formattingMode, dateTimeType);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                if (null != dateTime) {
                    encodingStatus = Encode(bbos, dateTime, tagClass, tagNumber, formattingMode, dateTimeType);
                }
            }
            return encodingStatus;
        }


        // Primitive Encoder
        public static int Encode(ByteBufferOutputStream bbos,
                                 bool b,
                                 int tagClass,
                                 int tagNumber,
                                 int formattingMode)
        {
            // Shared primitive layout: with bit 0x80000 set, the primitive is nested in a
            // constructed element with the same tag class and number, giving constructed
            // identifier, indefinite length, primitive identifier, value, end-of-contents. With
            // the bit clear, only the primitive identifier and the value are written.
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                BerUtil.PutValue(bbos, b);
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                BerUtil.PutValue(bbos, b);
            }
            return 0;
        }

        public static int Encode(ByteBufferOutputStream bbos,
                                 byte b,
                                 int tagClass,
                                 int tagNumber,
                                 int formattingMode,
                                 bool isUnsigned)
        {
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                // isUnsigned picks the PutValue overload. When false, the byte is reinterpreted as
                // sbyte, so 0xFF is written as -1 while 0x7F stays 127. When true, it is written
                // in the range 0 to 255.
                if (isUnsigned) {
                    BerUtil.PutValue(bbos, b);
                } else {
                    BerUtil.PutValue(bbos, (sbyte)b);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                if (isUnsigned) {
                    BerUtil.PutValue(bbos, b);
                } else {
                    BerUtil.PutValue(bbos, (sbyte)b);
                }
            }
            return 0;
        }


        /// <summary>
        /// A null array throws IOException before anything reaches the stream. Otherwise the length
        /// is written explicitly with PutLength and the bytes are copied verbatim: a 3-byte array
        /// gives identifier, length 3, then those 3 bytes.
        /// </summary>
        public static int Encode(ByteBufferOutputStream bbos,
                                 byte[] byteArray,
                                 int tagClass,
                                 int tagNumber,
                                 int formattingMode)
        {
            if (null == byteArray) {
                throw new IOException("Error encoding: Null byte array");
            }
            BerUtil.PutIdentifierOctets(bbos, tagClass, 0, tagNumber);
            BerUtil.PutLength(bbos, byteArray.Length);
            bbos.WriteBytes(byteArray);
            return 0;
        }

        public static int Encode(ByteBufferOutputStream bbos,
                                 short s,
                                 int tagClass,
                                 int tagNumber,
                                 int formattingMode,
                                 bool isUnsigned)
        {
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                // In unsigned mode the bits are reinterpreted through ushort, so -1 becomes 65535
                // and goes to the unsigned overload. Signed mode writes -1 as it is.
                if (isUnsigned) {
                    BerUtil.PutValue(bbos, (ushort)s);
                } else {
                    BerUtil.PutValue(bbos, s);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                if (isUnsigned) {
                    BerUtil.PutValue(bbos, (ushort)s);
                } else {
                    BerUtil.PutValue(bbos, s);
                }
            }
            return 0;
        }

        public static int Encode(ByteBufferOutputStream bbos,
                                 int i,
                                 int tagClass,
                                 int tagNumber,
                                 int formattingMode,
                                 bool isUnsigned)
        {
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                // The uint cast keeps the bit pattern: -1 becomes 4294967295, while a non-negative
                // value such as 300 is unchanged.
                if (isUnsigned) {
                    BerUtil.PutValue(bbos, (uint)i);
                } else {
                    BerUtil.PutValue(bbos, i);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                if (isUnsigned) {
                    BerUtil.PutValue(bbos, (uint)i);
                } else {
                    BerUtil.PutValue(bbos, i);
                }
            }
            return 0;
        }

        public static int Encode(ByteBufferOutputStream bbos,
                                 long l,
                                 int tagClass,
                                 int tagNumber,
                                 int formattingMode,
                                 bool isUnsigned)
        {
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                // The ulong cast keeps the bit pattern: -1 becomes 18446744073709551615, while a
                // non-negative value is unchanged.
                if (isUnsigned) {
                    BerUtil.PutValue(bbos, (ulong)l);
                } else {
                    BerUtil.PutValue(bbos, l);
                }
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                if (isUnsigned) {
                    BerUtil.PutValue(bbos, (ulong)l);
                } else {
                    BerUtil.PutValue(bbos, l);
                }
            }
            return 0;
        }

        public static int Encode(ByteBufferOutputStream bbos,
                                 float f,
                                 int tagClass,
                                 int tagNumber,
                                 int formattingMode)
        {
            // Float takes no signedness option, so the two branches differ only in the constructed
            // wrapper.
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                BerUtil.PutValue(bbos, f);
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                BerUtil.PutValue(bbos, f);
            }
            return 0;
        }

        public static int Encode(ByteBufferOutputStream bbos,
                                 double d,
                                 int tagClass,
                                 int tagNumber,
                                 int formattingMode)
        {
            // Double uses the same two branches as float, with the double PutValue overload.
            if ((formattingMode & 0x80000) != 0) {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
                BerUtil.PutIndefiniteLengthOctet(bbos);
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                BerUtil.PutValue(bbos, d);
                BerUtil.PutEndOfContentOctets(bbos);
            } else {
                BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
                BerUtil.PutValue(bbos, d);
            }
            return 0;
        }

        /// <summary>
        /// There is no branch here: the output is a single primitive identifier followed by
        /// PutValue of the string.
        /// </summary>
        public static int Encode(ByteBufferOutputStream bbos,
                                 string s,
                                 int tagClass,
                                 int tagNumber,
                                 int formattingMode)
        {
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
            BerUtil.PutValue(bbos, s);
            return 0;
        }

        // Common Encoder. There are 3 sub-versions

        static public int Encode(ByteBufferOutputStream bbos,
                                 ArrayList array,
                                 int tagClass,
                                 AttributeInfo ainfo)
        {
            // The tag number comes from the attribute info, not from a parameter. It is read
            // before the null check, so ainfo must be non-null even when array is null.
            int tagNumber = ainfo.id();

            // A null list writes nothing and returns -1. That is the only non-zero result of this
            // overload; other failures throw.
            if (array == null)
                return -1;
            // Only the first element's type is checked. With a boxed byte first and a
            // formattingMode of 0, 2, 3 or 4, the whole list becomes one primitive element of raw
            // octets. For any other mode, even a list of bytes takes the element-by-element path
            // below.
            if (array.Count > 0 && array[0] is byte) {
                switch (ainfo.formattingMode()) {
                case 0:
                    return EncodeByteArray(bbos, array, tagClass, tagNumber, ainfo.formattingMode());
                case 3:
                    return EncodeByteArray(bbos, array, tagClass, tagNumber, ainfo.formattingMode());
                case 2:
                    return EncodeByteArray(bbos, array, tagClass, tagNumber, ainfo.formattingMode());
                case 4:
                    return EncodeByteArray(bbos, array, tagClass, tagNumber, ainfo.formattingMode());
                }
            }
            // An empty list skips the shortcut and yields an empty constructed element:
            // identifier, indefinite-length octet, end-of-contents.
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
            BerUtil.PutIndefiniteLengthOctet(bbos);

            // One visitor, holding the same stream and attribute info, is reused for every
            // element, so the elements are encoded in list order between the opening octets and
            // the end-of-contents.
            BerEncoderUtilUniversalVisitor bvisitor = new BerEncoderUtilUniversalVisitor(bbos, ainfo);
            int arraySize = array.Count;
            for (int i = 0; i < arraySize; ++i) {
                Object obj = (Object)array[i];
                // A null element throws after the header and all earlier elements are already in
                // the stream.
                if (obj == null) {
                    throw new IOException("Null element in array");
                }
                bvisitor.visit(obj);
            }
            BerUtil.PutEndOfContentOctets(bbos);
            return 0;
        }

        static public int Encode<T>(ByteBufferOutputStream bbos,
                                    IList<T> array,
                                    int tagClass,
                                    AttributeInfo ainfo)
        {
            int tagNumber = ainfo.id();

            if (array == null)
                return -1;
            // T is unconstrained, so the element is boxed to test for byte. The cast through
            // object that follows works only when the list object itself implements IList<byte>,
            // as List<byte> and byte[] do; a List<object> holding bytes throws
            // InvalidCastException there.
            if (array.Count > 0 && (object)array[0] is byte) {
                switch (ainfo.formattingMode()) {
                case 0:
                case 3:
                case 2:
                case 4:
                    return EncodeByteArray(bbos, (IList<byte>)(object)array, tagClass, tagNumber, ainfo.formattingMode());
                }
            }
            
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
            BerUtil.PutIndefiniteLengthOctet(bbos);

            // This is the same element path as the ArrayList overload. Value-type elements are
            // boxed by the object cast, so the visitor always receives an object.
            BerEncoderUtilUniversalVisitor bvisitor = new BerEncoderUtilUniversalVisitor(bbos, ainfo);
            int arraySize = array.Count;
            for (int i = 0; i < arraySize; ++i) {
                Object obj = (Object)array[i];
                if (obj == null) {
                    throw new IOException("Null element in array");
                }
                bvisitor.visit(obj);
            }
            BerUtil.PutEndOfContentOctets(bbos);
            return 0;
        }

        static public int Encode(ByteBufferOutputStream bbos,
                                 IEncodableArray array,
                                 int tagClass,
                                 AttributeInfo ainfo)
        {
            int tagNumber = ainfo.id();

            // A null array returns -1 before getArrayList is called, so nothing is written.
            if (array == null)
                return -1;
            ArrayList ar = array.getArrayList();
            // Here the byte shortcut keys on the first element being sbyte or byte and ignores the
            // formatting mode. Every other element kind goes through the visitor inside one
            // constructed, indefinite-length element.
            if (ar.Count > 0 && (ar[0] is sbyte || ar[0] is byte)) {
                return EncodeByteArray(bbos, ar, tagClass, tagNumber, ainfo.formattingMode());
            }
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
            BerUtil.PutIndefiniteLengthOctet(bbos);
            // Element iteration is delegated to the array through accessArrayElements, and the
            // visitor created here does the writing into the open element.
            BerEncoderUtilUniversalVisitor bvisitor = new BerEncoderUtilUniversalVisitor(bbos, ainfo);
            array.accessArrayElements(bvisitor);
            BerUtil.PutEndOfContentOctets(bbos);
            return 0;
        }

        public static int Encode(ByteBufferOutputStream bbos,
                                 IEncodableSequence sequence,
                                 int tagClass,
                                 int tagNumber,
                                 int formattingMode)
        {
            // The sequence is given a BerEncoderUtilVisitor on the same stream, and the attributes
            // it writes land between the opening octets below and the closing end-of-contents.
            BerEncoderUtilVisitor bvisitor = new BerEncoderUtilVisitor(bbos, 128);
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
            BerUtil.PutIndefiniteLengthOctet(bbos);
            // A non-zero status from AccessAttributes returns -1 at once, without writing the
            // end-of-contents marker. The bytes already written stay in the stream.
            int accessStatus = sequence.AccessAttributes(bvisitor);
            if (accessStatus != 0)
                return -1;
            BerUtil.PutEndOfContentOctets(bbos);
            return 0;
        }

        public static int Encode(ByteBufferOutputStream bbos,
                                 IEncodableChoice choice,
                                 int tagClass,
                                 int tagNumber,
                                 int formattingMode)
        {
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_CONSTRUCTED, tagNumber);
            BerUtil.PutIndefiniteLengthOctet(bbos);

            // Bit 0x10000 of formattingMode decides whether an extra context-class constructed
            // layer with tag 0 wraps the selection. With the bit clear the output is: outer
            // identifier, indefinite, context tag 0 identifier, indefinite, selection,
            // end-of-contents, end-of-contents. With the bit set, the inner layer and its marker
            // are left out.
            bool memberStatus = ((formattingMode & 0x10000) != 0);
            if (!memberStatus) {
                BerUtil.PutIdentifierOctets(bbos,
                                          BerConstants.TAG_CONTEXT,
                                          BerConstants.FORM_CONSTRUCTED,
                                          0);
                BerUtil.PutIndefiniteLengthOctet(bbos);
            }

            // A selectionId of -1 marks a choice with nothing selected. Then only the opening and
            // closing octets are written, and 0 is returned.
            if (-1 != choice.selectionId()) {
                BerEncoderUtilVisitor bvisitor = new BerEncoderUtilVisitor(bbos, 128);

                // accessSelection is given the visitor to write the selection. A non-zero result
                // returns -1 before either end-of-contents marker is written.
                int accessStatus = choice.accessSelection(bvisitor);
                if (accessStatus != 0)
                    return -1;
            }
            // The inner context layer is closed before the outer element, matching the order in
            // which they were opened.
            if (!memberStatus) {
                BerUtil.PutEndOfContentOctets(bbos);
            }

            BerUtil.PutEndOfContentOctets(bbos);

            return 0;
        }

        public static int Encode(ByteBufferOutputStream bbos,
                                Datetime datetime,
                                int tagClass,
                                int tagNumber,
                                int formattingMode,
                                DateTimeType dateTimeType)
        {
            // The primitive identifier goes out first. dateTimeType then selects which
            // DatetimeIso8601Util generator turns the value into text, and that text is written
            // through the string PutValue.
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
            String datetimeIso8601String = null;
            if (dateTimeType == DateTimeType.DATE_TIME) {
                datetimeIso8601String = DatetimeIso8601Util.generateDatetimeTz(datetime);
            } else if (dateTimeType == DateTimeType.DATE) {
                datetimeIso8601String = DatetimeIso8601Util.generateDateTz(datetime);
            } else if (dateTimeType == DateTimeType.TIME) {
                datetimeIso8601String = DatetimeIso8601Util.generateTimeTz(datetime);
            } else {
                // Any other dateTimeType throws IOException after the identifier is already in the
                // stream, leaving a partial element behind.
                throw new IOException("Unsupported datetime type");
            }
            BerUtil.PutValue(bbos, datetimeIso8601String);
            return 0;
        }

        // private methods
        static private int EncodeByteArray(ByteBufferOutputStream bbos,
                                           ArrayList byteArray,
                                           int tagClass,
                                           int tagNumber,
                                           int formattingMode)
        {
            // Writes one primitive element whose length is the element count, then one octet per
            // element. A list holding 1, 2, 3 gives identifier, length 3, then 01 02 03.
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
            BerUtil.PutLength(bbos, byteArray.Count);
            for (int i = 0; i < byteArray.Count; ++i) {
                // Each element is unboxed as byte, or as sbyte and reinterpreted. An element of
                // any other boxed type throws InvalidCastException partway through, after the
                // header and length are written.
                bbos.WriteByte(byteArray[i] is sbyte ? unchecked((byte)(sbyte)byteArray[i]) : (byte)byteArray[i]);
            }
            return 0;
        }

        static private int EncodeByteArray(ByteBufferOutputStream bbos,
                                           IList<byte> byteArray,
                                           int tagClass,
                                           int tagNumber,
                                           int formattingMode)
        {
            // Same layout as the ArrayList version. The elements are already typed byte, so no
            // unboxing or sign reinterpretation is needed, and an empty list yields the identifier
            // plus a zero length.
            BerUtil.PutIdentifierOctets(bbos, tagClass, BerConstants.FORM_PRIMITIVE, tagNumber);
            BerUtil.PutLength(bbos, byteArray.Count);
            for (int i = 0; i < byteArray.Count; ++i) {
                bbos.WriteByte(byteArray[i]);
            }
            return 0;
        }
    }
}
