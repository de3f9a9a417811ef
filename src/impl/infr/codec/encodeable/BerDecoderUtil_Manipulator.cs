/*
 * Decodes attributes one at a time from a shared BER input stream. Each attribute uses the tag
 * type set by resetManipulator and adds the bytes it reads to a counter owned by this instance.
 * Callers reset before each attribute, call the overload that matches the attribute's type, then
 * read numBytesConsumed. Every overload forwards to BerDecoderUtil_Imp with the attribute's
 * formatting mode, and the integral and byte-array overloads also pass its unsigned flag. An
 * IOException from decoding is rethrown as SystemException, with the original kept as
 * InnerException.
 */
namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable {

    using System;
    using System.IO;

    using Talrotrolp.Bravelor.impl.infr.io;
    using Talrotrolp.Bravelor.impl.infr.codec.ber;

    internal class BerDecoderUtil_Manipulator : AttributeManipulator {

        /// <summary>
        /// Tag type of the element about to be decoded. It stays 0 until resetManipulator is first
        /// called, and each overload passes it to BerDecoderUtil_Imp unchanged.
        /// </summary>
        private int                          d_tagType;
        /// <summary>
        /// Stream shared with the caller; each overload reads from its current position, so calls
        /// must follow the order in which attributes appear in the encoding.
        /// </summary>
        private ByteBufferInputStream d_bbis;
        /// <summary>
        /// Created once and reused; BerDecoderUtil_Imp adds to it on every overload call until
        /// resetManipulator sets it back to zero.
        /// </summary>
        private BerUtil.BytesConsumedCounter d_counter;

        public BerDecoderUtil_Manipulator(ByteBufferInputStream bbis) {
            d_bbis = bbis;
            d_counter = new BerUtil.BytesConsumedCounter();
        }

        /// <summary>
        /// Nullable overloads go through decodeNullable, while the plain value overloads further
        /// down use decode. Like float and double, bool passes no unsigned flag.
        /// </summary>
        public virtual bool? manipulateAttribute(bool? b, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decodeNullable(d_bbis, b, d_tagType,
                        ainfo.formattingMode(), d_counter);
            } catch (System.IO.IOException e) {
                // The IOException is kept as InnerException, so a caller going through
                // AttributeManipulator can still reach the underlying stream failure.
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual byte? manipulateAttribute(byte? b, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decodeNullable(d_bbis, b, d_tagType,
                         ainfo.formattingMode(), ainfo.isUnsigned(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        /// <summary>
        /// The incoming array and the unsigned flag go to decode, and the decoded array is
        /// returned. Unlike the other value overloads, this one is not virtual.
        /// </summary>
        public byte[] manipulateAttribute(byte[] ba, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decode(d_bbis, ba, d_tagType,
                        ainfo.formattingMode(), ainfo.isUnsigned(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual short? manipulateAttribute(short? s, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decodeNullable(d_bbis, s, d_tagType,
                        ainfo.formattingMode(), ainfo.isUnsigned(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual int? manipulateAttribute(int? i, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decodeNullable(d_bbis, i, d_tagType,
                        ainfo.formattingMode(), ainfo.isUnsigned(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual long? manipulateAttribute(long? l, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decodeNullable(d_bbis, l, d_tagType,
                        ainfo.formattingMode(), ainfo.isUnsigned(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual float? manipulateAttribute(float? f, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decodeNullable(d_bbis, f, d_tagType,
                        ainfo.formattingMode(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual double? manipulateAttribute(double? d, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decodeNullable(d_bbis, d, d_tagType,
                        ainfo.formattingMode(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        /// <summary>
        /// The argument is a value type, so the call cannot change it; the caller has to store the
        /// returned value.
        /// </summary>
        public virtual bool manipulateAttribute(bool bool_Renamed, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decode(d_bbis, bool_Renamed, d_tagType,
                        ainfo.formattingMode(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual byte manipulateAttribute(byte b, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decode(d_bbis, b, d_tagType,
                        ainfo.formattingMode(), ainfo.isUnsigned(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual short manipulateAttribute(short s, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decode(d_bbis, s, d_tagType,
                        ainfo.formattingMode(), ainfo.isUnsigned(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual int manipulateAttribute(int i, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decode(d_bbis, i, d_tagType,
                        ainfo.formattingMode(), ainfo.isUnsigned(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual long manipulateAttribute(long l, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decode(d_bbis, l, d_tagType,
                        ainfo.formattingMode(), ainfo.isUnsigned(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual float manipulateAttribute(float f, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decode(d_bbis, f, d_tagType,
                        ainfo.formattingMode(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual double manipulateAttribute(double d, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decode(d_bbis, d, d_tagType,
                        ainfo.formattingMode(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        /// <summary>
        /// Strings pass no unsigned flag; the decoded string is returned for the caller to store.
        /// </summary>
        public virtual String manipulateAttribute(String str, AttributeInfo ainfo) {
            try {
                return BerDecoderUtil_Imp.decode(d_bbis, str, d_tagType,
                        ainfo.formattingMode(), d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        /// <summary>
        /// Nothing is returned and any result of decode is dropped, so the only output path is the
        /// datetime object passed in. The attribute's date-time type is sent along with the
        /// formatting mode.
        /// </summary>
        public virtual void manipulateAttribute(Datetime datetime, 
                                                AttributeInfo ainfo) {
            try {
                BerDecoderUtil_Imp.decode(d_bbis, datetime, d_tagType,
                        ainfo.formattingMode(), ainfo.dateTimeType(), 
                        d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        public virtual void manipulateAttribute(Encodeable encodable, 
                                                AttributeInfo ainfo) {
            try {
                // Only EncodeableSequence and EncodeableChoice are dispatched. The cast picks the
                // matching decodeNullable overload, and its return value is not kept.
                if (encodable is EncodeableSequence) {
                    EncodeableSequence es = (EncodeableSequence)encodable;
                    BerDecoderUtil_Imp.decodeNullable(d_bbis, es, d_tagType,
                            ainfo.formattingMode(), d_counter);
                } else if (encodable is EncodeableChoice) {
                    EncodeableChoice ec = (EncodeableChoice)encodable;
                    BerDecoderUtil_Imp.decodeNullable(d_bbis, ec, d_tagType,
                            ainfo.formattingMode(), d_counter);
                }
            } catch (System.IO.IOException e) {
                throw new System.SystemException("IOException in decode", e);
            }
        }

        /// <summary>
        /// The collection overloads pass the whole AttributeInfo rather than just its formatting
        /// mode. Their error message adds ainfo.name(), so a failure names the attribute.
        /// </summary>
        public virtual void manipulateAttribute(System.Collections.ArrayList array, AttributeInfo ainfo) {
            try {
                BerDecoderUtil_Imp.decode(d_bbis, array, d_tagType, ainfo, 
                                          d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException(
                        "IOException in decode for attribute: " + ainfo.name(),
                        e);
            }
        }
        /// <summary>
        /// Typed-list form; T is passed explicitly to the generic decode.
        /// </summary>
        public virtual void manipulateAttribute<T>(System.Collections.Generic.IList<T> array, AttributeInfo ainfo) {
            try {
                BerDecoderUtil_Imp.decode<T>(d_bbis, array, d_tagType, ainfo,
                                          d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException(
                        "IOException in decode for attribute: " + ainfo.name(),
                        e);
            }
        }

        public virtual void manipulateAttribute(EncodeableArray array, 
                                                AttributeInfo ainfo) {
            try {
                BerDecoderUtil_Imp.decode(d_bbis, array, d_tagType,
                                          ainfo, d_counter);
            } catch (System.IO.IOException e) {
                throw new System.SystemException(
                        "IOException in decode for attribute: " + ainfo.name(),
                        e);
            }
        }

        /// <summary>
        /// Returns the bytes added since the last resetManipulator, across every overload called in
        /// between. For example, if two decodes add 3 and then 5 without a reset, this returns 8.
        /// </summary>
        public virtual int numBytesConsumed() {
            return d_counter.d_bytesConsumed;
        }

        /// <summary>
        /// Must come before each attribute. It zeroes the count and sets the tag type the following
        /// overload calls will use; skipping it makes numBytesConsumed include earlier attributes
        /// and reuses a stale tag type.
        /// </summary>
        public virtual void resetManipulator(int tagType) {
            d_counter.d_bytesConsumed = 0;
            d_tagType = tagType;
        }
    }
}
