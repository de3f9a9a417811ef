/*
 * Writes values into a ByteBufferOutputStream in BER by passing each value to the matching
 * BerEncoderUtil_Imp routine. BerEncoderUtil is the entry point. It wraps the root object in a
 * BerEncoderUtil_UniversalVisitor, which uses the universal tag class and asks
 * BerUniversalTagNumberSelector for a tag number based on the value's runtime type.
 * BerEncoderUtil_Visitor handles per-attribute callbacks instead: it uses the tag class given at
 * construction and takes the tag number from each AttributeInfo's id. Both visitors turn an
 * IOException into a SystemException that carries the original as its inner exception, so their
 * methods can return plain ints, and BerEncoderUtil.encode undoes that wrapping.
 */
namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    using System;
    using System.Collections;

    using System.Collections.Generic;

    using Talrotrolp.Bravelor.impl.infr.io;

    using Talrotrolp.Bravelor.impl.infr.codec.ber;

    /// <summary>
    /// Static helpers only. Callers either pass their own stream, so the encoding is written into
    /// it, or pass just the object and get fresh buffers back.
    /// </summary>
    internal sealed class BerEncoderUtil
    {
        /// <summary>
        /// Encodes one root object with universal tagging and returns the int that the universal
        /// visitor produces. That int is 0 when the object's runtime type matches none of the
        /// visitor's cases. A null object makes the visitor throw ArgumentException, which reaches
        /// the caller unchanged through the catch below.
        /// </summary>
        public static int encode(ByteBufferOutputStream bbos,
                                  Encodeable encodableObj)
        {
            // Default attribute info for the root. The universal visitor reads its formatting
            // mode, unsigned flag and date-time type once, so the root is encoded with whatever
            // settings these arguments yield, and the tag selector sees this same object.
            AttributeInfo ainfo = new AttributeInfo(0, 0, "", false,
                null, null, null);

            // The visitor is local to this call and holds the stream plus the settings it cached
            // from ainfo.
            BerEncoderUtil_UniversalVisitor BberEncoderUtil_Universaliterator =
                new BerEncoderUtil_UniversalVisitor(bbos, ainfo);

            try
            {
                // Only this call writes to bbos here. Its result is passed straight back, so 0
                // tells the caller that nothing matched.
                return BberEncoderUtil_Universaliterator.visit(encodableObj);
            }
            catch (SystemException e)
            {
                // Visitors report write failures as a SystemException with the IOException as its
                // inner exception. Example: a failed stream write inside BerEncoderUtil_Imp.encode
                // for an int throws IOException, visit wraps it, and this branch rethrows the
                // inner IOException so the caller gets the I/O exception itself.
                Exception ioe = e.InnerException;
                if (ioe is System.IO.IOException)
                {
                    throw (System.IO.IOException)ioe;
                }
                // Any other SystemException, including the ArgumentException for a null root,
                // propagates as it was caught.
                throw e;
            }
        }

        /// <summary>
        /// Convenience overload. It encodes into a new stream and returns that stream's buffers
        /// through reset(), ignoring the int result of the encode call. An IOException on the write
        /// path reaches the caller as in the overload above.
        /// </summary>
        public static ByteBuffer[] encode(Encodeable obj)
        {
            // The stream is local, so nothing else writes into the buffers that are returned.
            ByteBufferOutputStream o = new ByteBufferOutputStream();
            encode(o, obj);
            return o.reset();
        }
    }

    /// <summary>
    /// Attribute visitor for values nested inside an encodeable. Every overload writes to the same
    /// stream with the tag class fixed at construction and the tag number taken from ainfo.id(), so
    /// each attribute is tagged by the constructor's class and its own id.
    /// </summary>
    internal sealed class BerEncoderUtil_Visitor : AttributeVisitor  
    {
        /// <summary>
        /// Shared output stream. Every overload writes to it in call order, so the order in which
        /// the encodeable visits its attributes sets the order of the encoded values.
        /// </summary>
        private ByteBufferOutputStream d_bbos;
        /// <summary>
        /// Tag class applied to every attribute this visitor encodes. It is set only in the
        /// constructor.
        /// </summary>
        private int d_tagClass;

        public BerEncoderUtil_Visitor(ByteBufferOutputStream bbos,
                                       int tagClass)
        {
            d_bbos = bbos;
            d_tagClass = tagClass;
        }

        /// <summary>
        /// Nullable overloads call encodeNullable and pass the possibly null value itself; the
        /// visitor does not check for null. The bool overload passes no unsigned flag, while the
        /// integer, float and double nullable overloads pass ainfo.isUnsigned().
        /// </summary>
        public int visitAttribute(bool? theBool, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos,
                                                         theBool,
                                                         d_tagClass,
                                                         ainfo.id(),
                                                         ainfo.formattingMode());

            }
            catch (System.IO.IOException ioe)
            {
                // Wrapping keeps IOException out of the method's int-returning signature, and
                // BerEncoderUtil.encode unwraps it again. Every overload below repeats this
                // pattern.
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute(byte? theByte, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos,
                                                         theByte,
                                                         d_tagClass,
                                                         ainfo.id(),
                                                         ainfo.formattingMode(),
                                                         ainfo.isUnsigned());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute(Int16? theShort, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos,
                                                         theShort,
                                                         d_tagClass,
                                                         ainfo.id(),
                                                         ainfo.formattingMode(),
                                                         ainfo.isUnsigned());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute(int? theInt, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos,
                                                         theInt,
                                                         d_tagClass,
                                                         ainfo.id(),
                                                         ainfo.formattingMode(),
                                                         ainfo.isUnsigned());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }


        public int visitAttribute(Int64? theLong, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos,
                                                         theLong,
                                                         d_tagClass,
                                                         ainfo.id(),
                                                         ainfo.formattingMode(),
                                                         ainfo.isUnsigned());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute(float? theFloat, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos,
                                                         theFloat,
                                                         d_tagClass,
                                                         ainfo.id(),
                                                         ainfo.formattingMode(),
                                                         ainfo.isUnsigned());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute(double? theDouble, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos,
                                                         theDouble,
                                                         d_tagClass,
                                                         ainfo.id(),
                                                         ainfo.formattingMode(),
                                                         ainfo.isUnsigned());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        /// <summary>
        /// Non-nullable overloads call encode instead of encodeNullable. Among them, only the byte,
        /// short, int and long overloads pass the unsigned flag; float, double, bool and byte array
        /// do not.
        /// </summary>
        public int visitAttribute(bool theBool, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encode(d_bbos,
                                                theBool,
                                                d_tagClass,
                                                ainfo.id(),
                                                ainfo.formattingMode());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        /// <summary>
        /// A byte array goes to encode as a whole, under the attribute's own tag, rather than
        /// through the list overloads.
        /// </summary>
        public int visitAttribute(byte[] ba, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encode(d_bbos,
                                                 ba,
                                                 d_tagClass,
                                                 ainfo.id(),
                                                 ainfo.formattingMode());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute(byte b, AttributeInfo ainfo)
        {
            try
            {
                // The cast keeps the byte type and changes no value. This encode overload also
                // receives the unsigned flag.
                return BerEncoderUtil_Imp.encode(d_bbos,
                                                 (byte)b,
                                                 d_tagClass,
                                                 ainfo.id(),
                                                 ainfo.formattingMode(),
                                                 ainfo.isUnsigned());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute(Int16 s, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encode(d_bbos,
                                                 s,
                                                 d_tagClass,
                                                 ainfo.id(),
                                                 ainfo.formattingMode(),
                                                 ainfo.isUnsigned());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute(int i, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encode(d_bbos,
                                                 i,
                                                 d_tagClass,
                                                 ainfo.id(),
                                                 ainfo.formattingMode(),
                                                 ainfo.isUnsigned());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute(long l, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encode(d_bbos,
                                                 l,
                                                 d_tagClass,
                                                 ainfo.id(),
                                                 ainfo.formattingMode(),
                                                 ainfo.isUnsigned());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute(float f, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encode(d_bbos,
                                         f,
                                         d_tagClass,
                                         ainfo.id(),
                                         ainfo.formattingMode());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute(double d, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encode(d_bbos,
                                                 d,
                                                 d_tagClass,
                                                 ainfo.id(),
                                                 ainfo.formattingMode());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        /// <summary>
        /// A string goes to encodeNullable, so a null string is passed on to the encoder rather
        /// than rejected here.
        /// </summary>
        public int visitAttribute(string str, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos,
                                                         str,
                                                         d_tagClass,
                                                         ainfo.id(),
                                                         ainfo.formattingMode());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        /// <summary>
        /// Dispatches on the kind of encodeable. Sequences and choices go to encodeNullable with
        /// only the id and formatting mode, while arrays go to encode, which receives the whole
        /// AttributeInfo.
        /// </summary>
        public int visitAttribute(Encodeable encodeable, AttributeInfo ainfo)
        {
            // A null encodeable writes nothing and returns 0, before any type test.
            if (null == encodeable)
                return 0;

            try
            {
                // An object that is both a sequence and a choice is encoded as a sequence, because
                // this test comes first.
                if (encodeable is EncodeableSequence)
                {
                    return BerEncoderUtil_Imp.encodeNullable(
                        d_bbos,
                               (EncodeableSequence) encodeable,
                               d_tagClass,
                               ainfo.id(),
                               ainfo.formattingMode());
                }
                else if (encodeable is EncodeableChoice)
                {
                    return BerEncoderUtil_Imp.encodeNullable(
                        d_bbos,
                               (EncodeableChoice) encodeable,
                               d_tagClass,
                               ainfo.id(),
                               ainfo.formattingMode());
                }
                else if (encodeable is EncodeableArray)
                {
                    EncodeableArray array = (EncodeableArray)encodeable;
                    // Unlike the other branches, the array branch hands over ainfo itself rather
                    // than values read out of it.
                    return BerEncoderUtil_Imp.encode(d_bbos, array, d_tagClass, ainfo);
                }
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
            
            // Reached only for a non-null encodeable that is none of the three kinds; the message
            // names the attribute through ainfo.name(). It is thrown outside the try block, so it
            // is not wrapped in a SystemException.
            throw new System.ArgumentException("Invalid object: " +
                                               ainfo.name());
        }

        /// <summary>
        /// The untyped list overload and the generic list overload below both pass the full
        /// AttributeInfo to the encoder, together with the visitor's tag class.
        /// </summary>
        public int visitAttribute(ArrayList arrayList, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encode(d_bbos, arrayList,  d_tagClass, ainfo);
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        public int visitAttribute<T>(IList<T> arrayList, AttributeInfo ainfo)
        {
            try
            {
                return BerEncoderUtil_Imp.encode(d_bbos, arrayList, d_tagClass, ainfo);
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }

        /// <summary>
        /// The Datetime overload goes to encodeNullable and is the only overload in this visitor
        /// that forwards ainfo.dateTimeType().
        /// </summary>
        public int visitAttribute(Datetime dateTime, AttributeInfo ainfo)
        {

            try
            {
                return BerEncoderUtil_Imp.encodeNullable(d_bbos,
                                                         dateTime,
                                                         d_tagClass,
                                                         ainfo.id(),
                                                         ainfo.formattingMode(),
                                                         ainfo.dateTimeType());
            }
            catch (System.IO.IOException ioe)
            {
                throw new SystemException("IOException in encode", ioe);
            }
        }
    }

    /// <summary>
    /// Visitor for values tagged by their type alone. Every branch of visit uses the universal tag
    /// class and takes the tag number from BerUniversalTagNumberSelector, while the formatting
    /// mode, unsigned flag and date-time type come from the AttributeInfo given at construction.
    /// </summary>
    internal sealed class BerEncoderUtil_UniversalVisitor : ObjectAttributeVisitor 
    {
        private ByteBufferOutputStream d_bbos;
        /// <summary>
        /// The formatting mode and unsigned flag are copied out of ainfo once, in the constructor,
        /// and every value encoded by this visitor uses them.
        /// </summary>
        private int d_formattingMode;
        private bool d_isUnsigned;
        private DateTimeType d_dateTimeType;
        /// <summary>
        /// Kept whole so it can be passed to BerUniversalTagNumberSelector along with each value.
        /// </summary>
        private AttributeInfo d_ainfo;

        public BerEncoderUtil_UniversalVisitor(
            ByteBufferOutputStream bbos,
            AttributeInfo ainfo)
        {
            d_bbos = bbos;
            d_formattingMode = ainfo.formattingMode();
            d_isUnsigned = ainfo.isUnsigned();
            d_dateTimeType = ainfo.dateTimeType();
            d_ainfo = ainfo;
        }

        /// <summary>
        /// Encodes one boxed value by testing its runtime type in a fixed order and calling the
        /// matching encode overload. The tests match exact boxed types: a boxed short matches only
        /// the short case and never the int case. A value whose type is not listed, such as a char
        /// or a decimal, writes nothing and returns 0.
        /// </summary>
        public int visit(object t)
        {
            if (null == t)
            {
                // Null has no runtime type from which to choose a tag, so it is rejected before
                // any type test. BerEncoderUtil.encode lets this ArgumentException through
                // unchanged.
                throw new ArgumentException("Null universal element");
            }

            try
            {
                // The bool, byte array, float, double, string, sequence and choice cases pass no
                // unsigned flag, while the short, byte, int and long cases pass d_isUnsigned.
                if (t is bool)
                {
                    bool b = (bool)t;
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                                    b,
                                                    BerConstants.BER_UNIVERSAL_CLASS,
                                                    BerUniversalTagNumberSelector.select(b, d_ainfo),
                                                    d_formattingMode);
                }
                else if (t is short)
                {
                    short s = (short)t;
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                                    s,
                                                    BerConstants.BER_UNIVERSAL_CLASS,
                                                    BerUniversalTagNumberSelector.select(s, d_ainfo),
                                                    d_formattingMode,
                                                    d_isUnsigned);
                }
                else if (t is byte[])
                {
                    byte[] ba = (byte[])t;
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                                    ba,
                                                    BerConstants.BER_UNIVERSAL_CLASS,
                                                    BerUniversalTagNumberSelector.select(ba, d_ainfo),
                                                    d_formattingMode);
                }
                else if (t is byte)
                {
                    // The value is unboxed once and the same byte goes to both the selector and
                    // the encoder.
                    Byte b = (byte)t;
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                                    b,
                                                    BerConstants.BER_UNIVERSAL_CLASS,
                                                    BerUniversalTagNumberSelector.select(b, d_ainfo),
                                                    d_formattingMode,
                                                    d_isUnsigned);
                }
                else if (t is int)
                {
                    int i = (int)t;
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                                    i,
                                                    BerConstants.BER_UNIVERSAL_CLASS,
                                                    BerUniversalTagNumberSelector.select(i, d_ainfo),
                                                    d_formattingMode,
                                                    d_isUnsigned);
                }
                else if (t is long)
                {
                    long l = (long)t;
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                                    l,
                                                    BerConstants.BER_UNIVERSAL_CLASS,
                                                    BerUniversalTagNumberSelector.select(l, d_ainfo),
                                                    d_formattingMode,
                                                    d_isUnsigned);
                }
                else if (t is float)
                {
                    float f = (float)t;
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                                    f,
                                                    BerConstants.BER_UNIVERSAL_CLASS,
                                                    BerUniversalTagNumberSelector.select(f, d_ainfo),
                                                    d_formattingMode);
                }
                else if (t is double)
                {
                    double d = (double)t;
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                                    d,
                                                    BerConstants.BER_UNIVERSAL_CLASS,
                                                    BerUniversalTagNumberSelector.select(d, d_ainfo),
                                                    d_formattingMode);
                }
                else if (t is string)
                {
                    string s = (string)t;
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                          s,
                                          BerConstants.BER_UNIVERSAL_CLASS,
                                          BerUniversalTagNumberSelector.select(s, d_ainfo),
                                          d_formattingMode);
                }
                else if (t is EncodeableSequence)
                {
                    EncodeableSequence seq = (EncodeableSequence)t;
                    // Unlike the attribute visitor, this visitor sends sequences and choices to
                    // encode rather than encodeNullable. The cast to Encodeable makes the compiler
                    // pick the selector's Encodeable overload for both kinds.
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                                    seq,
                                                    BerConstants.BER_UNIVERSAL_CLASS,
                                                    BerUniversalTagNumberSelector.select((Encodeable)seq, d_ainfo),
                                                    d_formattingMode);
                }
                else if (t is EncodeableChoice)
                {
                    EncodeableChoice ch = (EncodeableChoice)t;
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                                    ch,
                                                    BerConstants.BER_UNIVERSAL_CLASS,
                                                    BerUniversalTagNumberSelector.select((Encodeable)ch, d_ainfo),
                                                    d_formattingMode);
                }
                else if (t is Datetime)
                {
                    Datetime dateTime = (Datetime)t;
                    // The selector's result is indexed here, and only its first entry is used as
                    // the tag number. The cached d_dateTimeType is passed on as well.
                    return BerEncoderUtil_Imp.encode(d_bbos,
                                                    dateTime,
                                                    BerConstants.BER_UNIVERSAL_CLASS,
                                                    BerUniversalTagNumberSelector.select(dateTime, d_ainfo)[0],
                                                    d_formattingMode,
                                                    d_dateTimeType);
                }
            }
            catch (System.IO.IOException ioe)
            {
                // Same wrapping as in BerEncoderUtil_Visitor; BerEncoderUtil.encode unwraps it.
                throw new SystemException("IOException in encode", ioe);
            }
            // Fall-through for types that match no case. Nothing is written and the caller
            // receives 0, the same result as a null encodeable in BerEncoderUtil_Visitor.
            return 0;
        }
    }
}
