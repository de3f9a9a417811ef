/*
 * Encodes one universal-class value into a shared output buffer by testing its runtime type and
 * passing it to the matching BerEncoderUtil_Imp.encode overload with tag class 0. The tag number
 * for each value comes from BerUniversalTagNumberSelector.Select, which is given the value and the
 * attribute metadata. Formatting mode, signedness and date-time kind are read from that metadata
 * once, when the visitor is built. visit returns whatever status the encoder returns, rethrows I/O
 * failures as SystemException, and writes nothing and yields 0 for a value of any type it does not
 * handle.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;
using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    internal sealed class BerEncoderUtil_UniversalVisitor : ObjectAttributeVisitor
    {
        /// <summary>
        /// Destination stream supplied by the caller; each encode call in visit appends to it.
        /// </summary>
        private ByteBufferOutputStream d_bbos;
        /// <summary>
        /// These three settings are copied from the attribute metadata in the constructor, so visit
        /// uses the values as they were at that moment.
        /// </summary>
        private int d_formattingMode;
        private bool d_isUnsigned;
        private DateTimeType d_dateTimeType;
        /// <summary>
        /// Kept whole because the tag-number selector needs the full metadata, not only the cached
        /// settings.
        /// </summary>
        private AttributeInfo d_ainfo;

        public BerEncoderUtil_UniversalVisitor(ByteBufferOutputStream bbos, AttributeInfo ainfo)
        {
            d_bbos = bbos;            
            d_formattingMode = ainfo.formattingMode();
            d_isUnsigned = ainfo.isUnsigned();
            d_dateTimeType = ainfo.dateTimeType();
            d_ainfo = ainfo;
        }

        /// <summary>
        /// Accepts a boxed value. The type tests run in a fixed order, the first match wins, and
        /// that branch's encoder status is returned.
        /// </summary>
        public int visit(object t)    // type 'object' includes null
        {
            // A null has no runtime type from which to pick an encoding, so it is rejected before
            // any bytes are written.
            if (t == null) {
                throw new System.ArgumentException("Null universal element");
            }

            try {
                if (t is bool) {
                    bool obj = (bool)t;
                    return BerEncoderUtil_Imp.encode(d_bbos, obj, 0, BerUniversalTagNumberSelector.Select(obj, d_ainfo), d_formattingMode);
                }
                if (t is System.Int16) {
                    System.Int16 int16 = (System.Int16)t;
                    return BerEncoderUtil_Imp.encode(d_bbos, int16, 0, BerUniversalTagNumberSelector.Select(int16, d_ainfo),
                                     d_formattingMode, d_isUnsigned);
                }
                if (t is byte[]) {
                    byte[] obj = (byte[])t;
                    return BerEncoderUtil_Imp.encode(d_bbos, obj, 0, BerUniversalTagNumberSelector.Select(obj, d_ainfo), d_formattingMode);
                }
                if (t is System.Byte) {
                    System.Byte byte8 = (System.Byte)t;
                    return BerEncoderUtil_Imp.encode(d_bbos, byte8, 0, BerUniversalTagNumberSelector.Select(byte8, d_ainfo),
                                     d_formattingMode, d_isUnsigned);
                }
                // A char is encoded through the byte path. The explicit cast keeps only the low 8
                // bits, so 'A' (65) becomes 65, and a char of 0x0141 also becomes 0x41.
                if (t is System.Char) {
                    System.Byte byte8 = (System.Byte)(System.Char)t;
                    return BerEncoderUtil_Imp.encode(d_bbos, byte8,
                                     0, BerUniversalTagNumberSelector.Select(byte8, d_ainfo),
                                     d_formattingMode, d_isUnsigned);
                }
                if (t is System.Int32) {
                    System.Int32 int32 = (System.Int32)t;
                    return BerEncoderUtil_Imp.encode(d_bbos, int32, 0, BerUniversalTagNumberSelector.Select(int32, d_ainfo),
                                     d_formattingMode, d_isUnsigned);
                }
                // UInt32 is reinterpreted as Int32. In an unchecked context 4294967295 becomes -1,
                // and d_isUnsigned is passed along to the int encoder.
                if (t is System.UInt32) {
                    System.Int32 int32 = (System.Int32)(System.UInt32)t;
                    return BerEncoderUtil_Imp.encode(d_bbos, int32, 0, BerUniversalTagNumberSelector.Select(int32, d_ainfo),
                                     d_formattingMode, d_isUnsigned);
                }
                if (t is System.Int64) {
                    System.Int64 int64 = (System.Int64)t;
                    return BerEncoderUtil_Imp.encode(d_bbos, int64, 0, BerUniversalTagNumberSelector.Select(int64, d_ainfo),
                                     d_formattingMode, d_isUnsigned);
                }
                if (t is System.Single) {
                    System.Single single = (System.Single)t;
                    return BerEncoderUtil_Imp.encode(d_bbos, single, 0, BerUniversalTagNumberSelector.Select(single, d_ainfo),
                                     d_formattingMode);
                }
                if (t is System.Double) {
                    System.Double dbl = (System.Double)t;
                    return BerEncoderUtil_Imp.encode(d_bbos, dbl, 0, BerUniversalTagNumberSelector.Select(dbl, d_ainfo),
                                     d_formattingMode);
                }
                if (t is System.String) {
                    System.String str = (System.String)t;
                    return BerEncoderUtil_Imp.encode(d_bbos, str, 0, BerUniversalTagNumberSelector.Select(str, d_ainfo),
                                     d_formattingMode);
                }
                // Sequence is tested before choice, so an object that implements both interfaces
                // is encoded as a sequence.
                if (t is IEncodableSequence) {
                    IEncodableSequence obj = (IEncodableSequence)t;
                    // The cast makes overload resolution choose the Select overload that accepts
                    // IEncodable.
                    return BerEncoderUtil_Imp.encode(d_bbos, obj, 0, BerUniversalTagNumberSelector.Select(
                                             (IEncodable) obj, d_ainfo), d_formattingMode);
                }
                if (t is IEncodableChoice) {
                    IEncodableChoice obj = (IEncodableChoice)t;
                    return BerEncoderUtil_Imp.encode(d_bbos, obj, 0, BerUniversalTagNumberSelector.Select(
                                             (IEncodable)obj, d_ainfo), d_formattingMode);
                }
                if (t is Datetime)
                {
                    Datetime obj = (Datetime)t;
                    // For Datetime, Select returns an indexable result and only its first element
                    // is used as the tag number.
                    return BerEncoderUtil_Imp.encode(d_bbos, obj,
                                             0, BerUniversalTagNumberSelector.Select(obj, d_ainfo)[0],
                                             d_formattingMode, d_dateTimeType);
                }
                
            }
            catch (System.IO.IOException e) {
                // The checked I/O failure is wrapped so that callers of visit handle a single
                // SystemException type, with the original kept as InnerException.
                throw new System.SystemException("IOException in encode", e);
            }

            // Reached only when no type test matched; 0 is returned and the buffer is left
            // unchanged.
            return 0;
        }
    }
}
