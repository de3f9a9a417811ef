/*
 * Reads attribute values from one shared byte-buffer input stream by handing each typed overload
 * to BerDecoderUtilImpl. Each call passes the current tag type, the attribute's formatting mode
 * and one shared byte counter, plus the unsigned flag for integer types, the date-time type for
 * Datetime, or the whole AttributeInfo for list types. ResetManipulator sets the tag type and
 * zeroes the counter, so a caller resets before decoding an attribute and reads NumBytesConsumed
 * afterwards. Scalar and string overloads return the decoded value. The Datetime, encodable and
 * list overloads return nothing, so anything they decode reaches the caller only through the
 * object passed in.
 */
using System.Collections;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    class BerDecoderUtilManipulator : AttributeManipulator
    {
        /// <summary>
        /// Stream every overload reads from, fixed at construction and shared with
        /// BerDecoderUtilImpl on each call.
        /// </summary>
        private readonly Talrotrolp.Bravelor.Internal.Infrastructure.Io.ByteBufferInputStream bbis = null;
        /// <summary>
        /// Single counter handed to every decode call, so it adds up bytes across calls until
        /// ResetManipulator zeroes it.
        /// </summary>
        private readonly Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BytesConsumedCounter counter = null;
        /// <summary>
        /// Tag type passed to every decode; it stays 0 until ResetManipulator supplies one.
        /// </summary>
        private int tagType = 0;

        /// <summary>
        /// The stream is stored as given, with no null check; a fresh counter starts at whatever
        /// BytesConsumedCounter initialises to.
        /// </summary>
        public BerDecoderUtilManipulator(Talrotrolp.Bravelor.Internal.Infrastructure.Io.ByteBufferInputStream bbis)
        {
            this.bbis = bbis;
            counter = new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BytesConsumedCounter();
        }

        /// <summary>
        /// bool, float, double and string overloads pass no unsigned flag; only the integer and
        /// byte-array overloads forward isUnsigned.
        /// </summary>
        public virtual bool? manipulateAttribute(bool? b,
                        AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.DecodeNullable(bbis, b,
                    tagType, ainfo.formattingMode(), counter);
        }

        public virtual byte? manipulateAttribute(byte? b,
                        AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.DecodeNullable(bbis, b, tagType,
                    ainfo.formattingMode(), ainfo.isUnsigned(), counter);
        }

        /// <summary>
        /// Unlike its neighbours this overload is not virtual, so a subclass cannot override it.
        /// </summary>
        public byte[] manipulateAttribute(byte[] ba, AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.Decode(bbis, ba, tagType,
                    ainfo.formattingMode(), ainfo.isUnsigned(), counter);
        }

        public virtual short? manipulateAttribute(short? s,
                        AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.DecodeNullable(bbis, s, tagType,
                    ainfo.formattingMode(), ainfo.isUnsigned(), counter);
        }

        public virtual int? manipulateAttribute(int? i,
                        AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.DecodeNullable(bbis, i, tagType,
                    ainfo.formattingMode(), ainfo.isUnsigned(), counter);
        }

        /// <summary>
        /// Routes through the int? overload, so the value is reinterpreted as a signed 32-bit
        /// integer; in an unchecked context 3000000000 is passed as -1294967296.
        /// </summary>
        public virtual uint? manipulateAttribute(uint? i, AttributeInfo ainfo)
        {
            int? dataNullable = manipulateAttribute((int?)i, ainfo);
            // A null decode result stays null; otherwise the int is reinterpreted back, so -1
            // comes out as 4294967295.
            return dataNullable == null ? (uint?)null : (uint?)dataNullable;
        }

        public virtual long? manipulateAttribute(long? l,
                        AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.DecodeNullable(bbis, l, tagType,
                    ainfo.formattingMode(), ainfo.isUnsigned(), counter);
        }

        public virtual float? manipulateAttribute(float? f,
                        AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.DecodeNullable(bbis, f, tagType,
                    ainfo.formattingMode(), counter);
        }

        public virtual double? manipulateAttribute(double? d, AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.DecodeNullable(bbis, d, tagType,
                    ainfo.formattingMode(), counter);
        }

        public virtual bool manipulateAttribute(bool boolRenamed, AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.Decode(bbis, boolRenamed, tagType,
                    ainfo.formattingMode(), counter);
        }

        public virtual byte manipulateAttribute(byte b, AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.Decode(bbis, b, tagType,
                    ainfo.formattingMode(), ainfo.isUnsigned(), counter);
        }

        public virtual short manipulateAttribute(short s, AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.Decode(bbis, s, tagType, ainfo.formattingMode(),
                    ainfo.isUnsigned(), counter);
        }

        public virtual int manipulateAttribute(int i, AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.Decode(bbis, i, tagType, ainfo.formattingMode(),
                    ainfo.isUnsigned(), counter);
        }

        /// <summary>
        /// Same signed round trip as the nullable uint overload: the value goes in as an int and
        /// the decoded int is cast back bit for bit.
        /// </summary>
        public virtual uint manipulateAttribute(uint i, AttributeInfo ainfo)
        {
            return (uint)this.manipulateAttribute((int)i, ainfo);
        }

        public virtual long manipulateAttribute(long l, AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.Decode(bbis, l, tagType, ainfo.formattingMode(),
                    ainfo.isUnsigned(), counter);
        }

        public virtual float manipulateAttribute(float f, AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.Decode(bbis, f, tagType,
                    ainfo.formattingMode(), counter);
        }

        public virtual double manipulateAttribute(double d, AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.Decode(bbis, d, tagType,
                    ainfo.formattingMode(), counter);
        }

        public virtual string manipulateAttribute(string str, AttributeInfo ainfo)
        {
            return BerDecoderUtilImpl.Decode(bbis, str, tagType,
                    ainfo.formattingMode(), counter);
        }

        /// <summary>
        /// Only the Datetime overload forwards the attribute's dateTimeType.
        /// </summary>
        public virtual void  manipulateAttribute(Datetime datetime,
                        AttributeInfo ainfo)
        {
            BerDecoderUtilImpl.Decode(bbis, datetime, tagType, ainfo.formattingMode(),
                    ainfo.dateTimeType(), counter);
        }

        /// <summary>
        /// Dispatches on the runtime interface, testing sequence first, so an object implementing
        /// both is decoded as a sequence; any other IEncodable matches neither branch and nothing
        /// is read or counted.
        /// </summary>
        public virtual void  manipulateAttribute(IEncodable encodable,
                        AttributeInfo ainfo)
        {
            if (encodable is IEncodableSequence)
            {
                IEncodableSequence seq = (IEncodableSequence)encodable;
                BerDecoderUtilImpl.DecodeNullable(bbis, seq, tagType,
                        ainfo.formattingMode(), counter);
            }
            else if (encodable is IEncodableChoice)
            {
                IEncodableChoice choice = (IEncodableChoice)encodable;
                BerDecoderUtilImpl.DecodeNullable(bbis, choice, tagType,
                        ainfo.formattingMode(), counter);
            }
        }

        /// <summary>
        /// The list overloads receive the whole AttributeInfo rather than the separate settings the
        /// scalar overloads pass.
        /// </summary>
        public virtual void  manipulateAttribute(ArrayList array,
                        AttributeInfo ainfo)
        {
            BerDecoderUtilImpl.Decode(bbis, array, tagType, ainfo, counter);
        }

        public virtual void  manipulateAttribute<T>(IList<T> array,
                        AttributeInfo ainfo)
        {
            BerDecoderUtilImpl.Decode<T>(bbis, array, tagType, ainfo, counter);
        }

        public virtual void  manipulateAttribute(IEncodableArray array,
                        AttributeInfo ainfo)
        {
            BerDecoderUtilImpl.Decode(bbis, array, tagType, ainfo, counter);
        }

        /// <summary>
        /// Bytes counted by all decode calls since the last ResetManipulator.
        /// </summary>
        public virtual int NumBytesConsumed()
        {
            return counter.BytesConsumed;
        }

        /// <summary>
        /// Call before each attribute: it zeroes the shared counter and sets the tag type used by
        /// every later overload until the next reset.
        /// </summary>
        public virtual void ResetManipulator(int tagType)
        {
            counter.BytesConsumed = 0;
            this.tagType = tagType;
        }
    }
}
