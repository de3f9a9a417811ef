/*
 * Encodes the attributes of a sequence or choice into BER, one visitAttribute overload per
 * attribute type, each forwarding to BerEncoderUtilImp. Every element is written with the tag
 * class chosen by the caller at construction and with the attribute's own id from AttributeInfo as
 * tag number, together with its formatting mode and, for integer kinds, its signedness. Nullable
 * value types, strings, Datetime, sequences and choices go through EncodeNullable; plain value
 * types and byte arrays go through Encode. Arrays and lists receive the whole AttributeInfo
 * instead of id and mode, leaving element handling to the array encoder. Unsigned ints are
 * converted to int and routed through the int overloads.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
namespace Talrotrolp.Bravelor { namespace Internal { namespace Infrastructure { namespace Codec { namespace Encodable {
    using System;
    sealed class BerEncoderUtilVisitor : AttributeVisitor
	{
		readonly ByteBufferOutputStream bbos;
		/// <summary>
		/// The same class bits are used for every attribute this visitor writes, for example
		/// ContextSpecific (0x80) for members of a constructed value.
		/// </summary>
		readonly int                    tagClass;

		public BerEncoderUtilVisitor( ByteBufferOutputStream bbos, int tagClass)
		{
			this.bbos = bbos;
			this.tagClass = tagClass;
		}

        /// <summary>
        /// Nullable overloads hand the possibly empty value to EncodeNullable, which receives the
        /// null case instead of this visitor testing for it.
        /// </summary>
        public int visitAttribute(Nullable<bool> theBool, AttributeInfo ainfo)
        {
            return BerEncoderUtilImp.EncodeNullable(this.bbos, theBool, tagClass, ainfo.id(), ainfo.formattingMode());
        }

        public int visitAttribute(Nullable<byte> theByte, AttributeInfo ainfo)
        {
            return BerEncoderUtilImp.EncodeNullable(this.bbos, theByte, tagClass, ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
        }

        public int visitAttribute(Nullable<short> theShort, AttributeInfo ainfo)
        {
            return BerEncoderUtilImp.EncodeNullable(this.bbos, theShort, tagClass, ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
        }

        public int visitAttribute(Nullable<int> theInt, AttributeInfo ainfo)
        {
            return BerEncoderUtilImp.EncodeNullable(this.bbos, theInt, tagClass, ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
        }

        /// <summary>
        /// The explicit Nullable conversion keeps null as null and reinterprets a value's bits, so
        /// 4000000000 reaches the int overload as -294967296 together with ainfo.isUnsigned().
        /// </summary>
        public int visitAttribute(Nullable<uint> theUInt, AttributeInfo ainfo)
        {
            return visitAttribute((Nullable<int>)theUInt, ainfo);
        }

        public int visitAttribute(Nullable<long> theLong, AttributeInfo ainfo)
        {
            return BerEncoderUtilImp.EncodeNullable(this.bbos, theLong, tagClass, ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
        }

        public int visitAttribute(Nullable<float> theFloat, AttributeInfo ainfo)
        {
            return BerEncoderUtilImp.EncodeNullable(this.bbos, theFloat, tagClass, ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
        }


        public int visitAttribute(Nullable<double> theDouble, AttributeInfo ainfo)
        {
            return BerEncoderUtilImp.EncodeNullable(this.bbos, theDouble, tagClass, ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
        }

        /// <summary>
        /// Non-nullable overloads use Encode directly, since these values always exist.
        /// </summary>
        public int visitAttribute(bool theBool, AttributeInfo ainfo)
        {
            return BerEncoderUtilImp.Encode(bbos, theBool, tagClass, ainfo.id(), ainfo.formattingMode());
        }

		public int visitAttribute( byte[] ba, AttributeInfo ainfo)
		{
			return BerEncoderUtilImp.Encode( bbos, ba, tagClass, ainfo.id(), ainfo.formattingMode());
		}

		public int visitAttribute( byte b, AttributeInfo ainfo)
		{
			return BerEncoderUtilImp.Encode( bbos, b, tagClass, ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
		}

		public int visitAttribute( short s, AttributeInfo ainfo)
		{
			return BerEncoderUtilImp.Encode( bbos, s, tagClass, ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
		}

		public int visitAttribute( int i, AttributeInfo ainfo)
		{
			return BerEncoderUtilImp.Encode( bbos, i, tagClass, ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
        }

        /// <summary>
        /// The cast keeps the bit pattern, so 3000000000 is encoded as the int -1294967296 with the
        /// attribute's isUnsigned flag.
        /// </summary>
        public int visitAttribute(uint i, AttributeInfo ainfo)
        {
            return visitAttribute((int)i, ainfo);
        }

        public int visitAttribute(long l, AttributeInfo ainfo)
		{
			return BerEncoderUtilImp.Encode( bbos, l, tagClass, ainfo.id(), ainfo.formattingMode(), ainfo.isUnsigned());
		}

		public int visitAttribute( float f, AttributeInfo ainfo)
		{
			return BerEncoderUtilImp.Encode( bbos, f, tagClass, ainfo.id(), ainfo.formattingMode());
		}

		public int visitAttribute(System.Double d, AttributeInfo ainfo)
		{
			return BerEncoderUtilImp.Encode( bbos, d, tagClass, ainfo.id(), ainfo.formattingMode());
		}

		/// <summary>
		/// Strings are reference types and may be null, so they go through EncodeNullable like the
		/// Nullable overloads.
		/// </summary>
		public int visitAttribute( string str, AttributeInfo ainfo)
		{
			return BerEncoderUtilImp.EncodeNullable( bbos, str, tagClass, ainfo.id(), ainfo.formattingMode());
		}

		/// <summary>
		/// Dispatches on the runtime kind of the nested object, testing sequence, then choice, then
		/// array; an object implementing more than one of these takes the first matching branch.
		/// </summary>
		public int visitAttribute( IEncodable encodeable, AttributeInfo ainfo)
		{
			// A null nested object writes nothing and reports 0.
			if (encodeable == null)
			{
				return 0;
			}
			else if (encodeable is IEncodableSequence)
			{
				return BerEncoderUtilImp.EncodeNullable( bbos, (IEncodableSequence)encodeable, tagClass, ainfo.id(), ainfo.formattingMode());
			}
			else if (encodeable is IEncodableChoice)
			{
				return BerEncoderUtilImp.EncodeNullable( bbos, (IEncodableChoice)encodeable, tagClass, ainfo.id(), ainfo.formattingMode());
			}
			else if (encodeable is IEncodableArray)
			{
				IEncodableArray array = (IEncodableArray)encodeable;
				// Arrays get the whole AttributeInfo because element encoding needs more than the
				// id and formatting mode.
				return BerEncoderUtilImp.Encode( bbos, array, tagClass, ainfo);
			}
			// Any other IEncodable kind is rejected, and the message names the attribute to locate
			// the faulty member.
			throw new System.ArgumentException( "Invalid object: " + ainfo.name());
		}

		public int visitAttribute(System.Collections.ArrayList arrayList, AttributeInfo ainfo)
		{
			// Untyped and generic lists both pass the full AttributeInfo to the array encoder, as
			// nested IEncodableArray values do.
			return BerEncoderUtilImp.Encode( bbos, arrayList, tagClass, ainfo);
		}

		public int visitAttribute<T>(System.Collections.Generic.IList<T> arrayList, AttributeInfo ainfo)
		{
			return BerEncoderUtilImp.Encode<T>(bbos, arrayList, tagClass, ainfo);
		}

		public int visitAttribute( Datetime dateTime, AttributeInfo ainfo)
		{
			// The date-time kind from ainfo is passed so the encoder knows whether the attribute
			// holds a date, a time or both.
			return BerEncoderUtilImp.EncodeNullable( bbos, dateTime, tagClass, ainfo.id(), ainfo.formattingMode(), ainfo.dateTimeType());
		}
	}
}}}}}
