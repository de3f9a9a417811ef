/*
 * Encodes individual attribute values of a constructed object into a shared output buffer, with
 * one visitAttribute overload per value type. Each overload passes the value to BerEncoderUtil_Imp
 * with the tag class fixed at construction and the attribute's id as tag number, plus its
 * formatting mode and, for integers, its signedness. Nullable value types, strings, sequences,
 * choices and Datetime go through encodeNullable. Plain values, byte arrays, lists and encodable
 * arrays go through encode. Unsigned 32-bit inputs are routed into the int overloads, and
 * IOExceptions are rethrown as SystemException with the original kept as the inner exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Holds only the buffer and the tag class. Each call appends to the buffer, so the order of
    /// visits is the order in which bytes are written.
    /// </summary>
    internal sealed class BerEncoderUtil_Visitor : AttributeVisitor
    {
        private ByteBufferOutputStream d_bbos;
        /// <summary>
        /// Tag class applied to every attribute this visitor writes; only the tag number varies per
        /// attribute, taken from ainfo.id().
        /// </summary>
        private int d_tagClass;

        public BerEncoderUtil_Visitor(ByteBufferOutputStream bbos, int tagClass)
        {
            d_bbos = bbos;
            d_tagClass = tagClass;
        }

        /// <summary>
        /// Nullable overloads hand the possibly-null value to encodeNullable, which decides what a
        /// missing value produces, and return its status unchanged.
        /// </summary>
        public int visitAttribute(bool? theBool, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos, theBool,
                                 d_tagClass, ainfo.id(), ainfo.formattingMode());
            }
            catch (System.IO.IOException e) {
                // Every overload uses the same wrapping: the checked IOException becomes a
                // SystemException that holds it as InnerException.
                throw new System.SystemException("IOException in encode", e);
            }
        }
        public int visitAttribute(byte? theByte, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos, theByte, d_tagClass,
                                 ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }
        public int visitAttribute(short? theShort, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos, theShort, d_tagClass,
                                ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }
        public int visitAttribute(int? theInt, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos, theInt, d_tagClass,
                                  ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }

        public int visitAttribute(uint? theUInt, AttributeInfo ainfo)
        {
            // Converts to int? and reuses the int? overload. In an unchecked context 3000000000
            // becomes -1294967296, and signedness is still taken from ainfo.isUnsigned().
            return visitAttribute(theUInt != null ? (int)theUInt : (int?)null, ainfo);
        }

        public int visitAttribute(long? theLong, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos, theLong, d_tagClass,
                                 ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }
        /// <summary>
        /// Unlike the non-nullable float and double overloads, the nullable float and double
        /// overloads also pass ainfo.isUnsigned() to the encoder.
        /// </summary>
        public int visitAttribute(float? theFloat, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos, theFloat, d_tagClass,
                                 ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }
        public int visitAttribute(double? theDouble, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos, theDouble, d_tagClass,
                                       ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }
        /// <summary>
        /// Non-nullable overloads call encode directly, since a value is always present.
        /// </summary>
        public int visitAttribute(bool theBool, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encode(d_bbos, theBool, d_tagClass,
                                  ainfo.id(), ainfo.formattingMode());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }

        public int visitAttribute(byte[] ba, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encode(d_bbos, ba, d_tagClass,
                                 ainfo.id(), ainfo.formattingMode());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }

        public int visitAttribute(byte b, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encode(d_bbos, b, d_tagClass,
                                 ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }

        public int visitAttribute(short s, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encode(d_bbos, s, d_tagClass,
                                 ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }
        public int visitAttribute(int i, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encode(d_bbos, i, d_tagClass, ainfo.id(), ainfo.formattingMode(),
                                  ainfo.isUnsigned());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }

        public int visitAttribute(uint i, AttributeInfo ainfo)
        {
            // Same reinterpretation as the uint? overload, delegating to the int overload; for
            // example, UInt32.MaxValue arrives there as -1.
            return visitAttribute((int)i, ainfo);
        }

        public int visitAttribute(long l, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encode(d_bbos, l, d_tagClass, ainfo.id(), ainfo.formattingMode(),
                                 ainfo.isUnsigned());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }
        public int visitAttribute(float f, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encode(d_bbos, f, d_tagClass,
                                  ainfo.id(), ainfo.formattingMode());
        	}
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }
        public int visitAttribute(double d, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encode(d_bbos, d, d_tagClass,
                                  ainfo.id(), ainfo.formattingMode());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }
        /// <summary>
        /// Strings are reference types and may be null, so they use encodeNullable like the
        /// nullable value types.
        /// </summary>
        public int visitAttribute(String str, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos, str, d_tagClass,
                                 ainfo.id(), ainfo.formattingMode());
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }

        /// <summary>
        /// Dispatches by interface in this order: sequence, then choice, then array. The status of
        /// the first match is returned.
        /// </summary>
        public int visitAttribute(IEncodable encodeable, AttributeInfo ainfo)
        {
            int status;
            // A null encodable writes nothing and reports 0; this check runs before the try block
            // and before any type test.
            if(encodeable == null)
                return 0;
            try {
                if(encodeable is IEncodableSequence)
                {
                    status = BerEncoderUtil_Imp.encodeNullable(d_bbos, (IEncodableSequence)encodeable,
                                            d_tagClass, ainfo.id(), ainfo.formattingMode());
                   return(status);
                }
                if (encodeable is IEncodableChoice) {
                    status = BerEncoderUtil_Imp.encodeNullable(d_bbos, (IEncodableChoice)encodeable,
                                            d_tagClass, ainfo.id(), ainfo.formattingMode());
                    return (status);
                }
                // Arrays use the encode overload that takes the whole AttributeInfo instead of
                // only its id and formatting mode.
                if (encodeable is IEncodableArray) {
                    IEncodableArray encodeableArray = (IEncodableArray)encodeable;
                    status = BerEncoderUtil_Imp.encode(d_bbos, encodeableArray,
                                                    d_tagClass, ainfo);
                    
                    return (status);
                }
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
            // An IEncodable that is none of the three handled kinds is rejected, and the attribute
            // name in the message identifies the field.
            throw new System.ArgumentException("Invalid object: " + ainfo.name());
        }

        /// <summary>
        /// Untyped and typed lists both go to encode with the full AttributeInfo, and the encoder
        /// decides there how the elements are written.
        /// </summary>
        public int visitAttribute(ArrayList arrayList, AttributeInfo ainfo)
        {
            try {
                return BerEncoderUtil_Imp.encode(d_bbos, arrayList, d_tagClass, ainfo);
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
        }

        /// <summary>
        /// Generic form; T is passed on explicitly so the encoder works with the same element type
        /// as the list.
        /// </summary>
        public int visitAttribute<T>(IList<T> arrayList, AttributeInfo ainfo)
		{
            try {
                return BerEncoderUtil_Imp.encode<T>(d_bbos, arrayList, d_tagClass, ainfo);
            }
            catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in encode", e);
            }
		}

        public int visitAttribute(Datetime dateTime, AttributeInfo ainfo)
        {
            try
            {
                // Besides the tag and formatting mode, a Datetime also passes the attribute's
                // dateTimeType to encodeNullable.
                return BerEncoderUtil_Imp.encodeNullable(d_bbos, dateTime,
                                 d_tagClass, ainfo.id(), ainfo.formattingMode(),
                                 ainfo.dateTimeType());
            }
            catch (System.IO.IOException e)
            {
                throw new System.SystemException("IOException in encode", e);
            }
        }
    }
}
