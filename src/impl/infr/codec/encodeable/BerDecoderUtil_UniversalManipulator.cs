/*
 * Decodes a single universal-class BER element into a value whose kind comes from a sample object.
 * manipulate checks the tag class, reads the identifier, and picks the expected tag number for the
 * sample's runtime type through BerUniversalTagNumberSelector. On a match it forwards to the
 * BerDecoderUtil_Imp overload for that type, using settings read from the AttributeInfo at
 * construction. Boxed primitives, byte arrays and strings return the decoded value. Datetime,
 * EncodeableSequence and EncodeableChoice pass either the sample or a copy made first to decode,
 * and return that same instance.
 */
namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable {
    using System;
    using System.IO;
    using System.Text;

    using Talrotrolp.Bravelor.impl.infr.io;
    using Talrotrolp.Bravelor.impl.infr.codec.ber;

    internal class BerDecoderUtil_UniversalManipulator :
        ObjectAttributeManipulator {

        /// <summary>
        /// Read in order; each manipulate call moves it forward past one element.
        /// </summary>
        private ByteBufferInputStream d_bbis;
        /// <summary>
        /// Formatting mode, unsigned flag and date-time type are read from the AttributeInfo once,
        /// in the constructor, and then reused for every manipulate call.
        /// </summary>
        private int                   d_formattingMode;
        private bool                  d_isUnsigned;
        /// <summary>
        /// When true, Datetime, sequence and choice samples are copied before decoding, and the
        /// copy is decoded and returned. When false, the sample object itself is passed to decode
        /// and returned to the caller.
        /// </summary>
        private bool                  d_isCreateNewEncodeable;
        private DateTimeType          d_datetimeType;
        /// <summary>
        /// Never reset in this class, so it keeps adding across every manipulate call on the
        /// instance.
        /// </summary>
        private BerUtil.BytesConsumedCounter d_counter;
        /// <summary>
        /// Kept so BerUniversalTagNumberSelector can choose expected tag numbers from the attribute
        /// description.
        /// </summary>
        private AttributeInfo         d_ainfo;

        public BerDecoderUtil_UniversalManipulator(
                            ByteBufferInputStream bbis,
                            bool isCloneEncodeables,
                            AttributeInfo ainfo) {

            d_bbis         = bbis;
            d_formattingMode = ainfo.formattingMode();
            d_isUnsigned   = ainfo.isUnsigned();
            d_isCreateNewEncodeable = isCloneEncodeables;
            d_datetimeType = ainfo.dateTimeType();
            d_counter      = new BerUtil.BytesConsumedCounter();
            d_ainfo        = ainfo;
        }

        /// <summary>
        /// A null sample is rejected before the stream is touched. This ArgumentException, like the
        /// unsupported-type one at the end, is not an IOException, so manipulate lets it through
        /// unwrapped.
        /// </summary>
        public virtual Object manipulate(Object obj) {
            if (obj == null) {
                throw new System.ArgumentException("Null universal element");
            }
            try {
                // Class and type are peeked before getIdentifierOctets reads the identifier and
                // adds its length to the counter. The type used for decoding therefore belongs to
                // the same element whose tag number is checked next.
                if (BerUtil.TAG_CLASS_UNIVERSAL !=
                            BerUtil.peekTagClass(d_bbis)) {
                    throw new System.IO.IOException(
                                    "Unexpected tagClass in stream");
                }
                int tagType = BerUtil.peekTagType(d_bbis);
                int tagNumber = BerUtil.getIdentifierOctets(d_bbis, d_counter);

                // The branch is chosen by the exact boxed runtime type: a boxed int 5 matches only
                // the int branch, never long, so its expected tag number comes from select(int,
                // ...). A mismatch raises IOException, which the catch below turns into
                // SystemException.
                if (obj is bool) {
                    bool tmpBool = (bool)obj;
                    if (BerUniversalTagNumberSelector.select(tmpBool, d_ainfo)
                                                          !=tagNumber) {
                        throw new System.IO.IOException(
                                        "Unexpected tagNumber in stream");
                    }
                    // The unboxed sample only picks the decode overload; the decoded value comes
                    // back boxed as the result.
                    return BerDecoderUtil_Imp.decode(d_bbis, tmpBool, tagType,
                        d_formattingMode, d_counter);
                } else if (obj is byte) {
                    byte tmpByte = (byte)obj;
                    if (BerUniversalTagNumberSelector.select(tmpByte, d_ainfo) !=
                                            tagNumber) {
                        throw new System.IO.IOException(
                            "Unexpected tagNumber in stream");
                    }
                    return BerDecoderUtil_Imp.decode(d_bbis,
                                                     tmpByte,
                                                     tagType,
                                                     d_formattingMode,
                                                     d_isUnsigned,
                                                     d_counter);
                } else if (obj is byte[]) {
                    // A byte[] sample goes through the same tag check and is decoded with the
                    // unsigned flag, like the integral kinds.
                    byte[] tmpBa = (byte[])obj;
                    if (BerUniversalTagNumberSelector.select(tmpBa, d_ainfo) !=
                            tagNumber) {
                        throw new System.IO.IOException(
                            "Unexpected tagNumber in stream");
                    }
                    return BerDecoderUtil_Imp.decode(d_bbis,
                                                     tmpBa,
                                                     tagType,
                                                     d_formattingMode,
                                                     d_isUnsigned,
                                                     d_counter);
                } else if (obj is short) {
                    short tmpS = (short)obj;
                    if (BerUniversalTagNumberSelector.select(tmpS, d_ainfo) !=
                           tagNumber) {
                        throw new System.IO.IOException(
                            "Unexpected tagNumber in stream");
                    }
                    return BerDecoderUtil_Imp.decode(d_bbis,
                                                     tmpS,
                                                     tagType,
                                                     d_formattingMode,
                                                     d_isUnsigned,
                                                     d_counter);
                } else if (obj is int) {
                    int tmpI = (int)obj;
                    if (BerUniversalTagNumberSelector.select(tmpI, d_ainfo) !=
                            tagNumber) {
                        throw new System.IO.IOException(
                            "Unexpected tagNumber in stream");
                    }
                    return BerDecoderUtil_Imp.decode(d_bbis,
                                                     tmpI,
                                                     tagType,
                                                     d_formattingMode,
                                                     d_isUnsigned,
                                                     d_counter);
                } else if (obj is long) {
                    long tmpL = (long)obj;
                    if (BerUniversalTagNumberSelector.select(tmpL, d_ainfo) !=
                          tagNumber) {
                        throw new System.IO.IOException(
                            "Unexpected tagNumber in stream");
                    }
                    return BerDecoderUtil_Imp.decode(d_bbis,
                                                     tmpL,
                                                     tagType,
                                                     d_formattingMode,
                                                     d_isUnsigned,
                                                     d_counter);
                } else if (obj is float) {
                    // The floating-point kinds pass no unsigned flag to decode.
                    float tmpF = (float)obj;
                    if (BerUniversalTagNumberSelector.select(tmpF, d_ainfo) !=
                                    tagNumber) {
                    throw new System.IO.IOException(
                            "Unexpected tagNumber in stream");
                    }
                    return BerDecoderUtil_Imp.decode(d_bbis,
                                                     tmpF,
                                                     tagType,
                                                     d_formattingMode,
                                                     d_counter);
                } else if (obj is double) {
                    double tmpD = (double)obj;
                    if (BerUniversalTagNumberSelector.select(tmpD, d_ainfo) !=
                                    tagNumber) {
                        throw new System.IO.IOException(
                                "Unexpected tagNumber in stream");
                    }
                    return BerDecoderUtil_Imp.decode(d_bbis,
                                                     tmpD,
                                                     tagType,
                                                     d_formattingMode,
                                                     d_counter);
                } else if (obj is System.String) {
                    String tmpStr = (String)obj;
                    if (BerUniversalTagNumberSelector.select(tmpStr, d_ainfo) !=
                                    tagNumber) {
                        throw new System.IO.IOException(
                                "Unexpected tagNumber in stream");
                    }
                    return BerDecoderUtil_Imp.decode(d_bbis,
                                                     tmpStr,
                                                     tagType,
                                                     d_formattingMode,
                                                     d_counter);
                } else if (obj is Datetime) {
                    Datetime tmpDatetime = (Datetime)obj;
                    // The copy is made before the tag check, so a mismatch still costs a Clone.
                    if (d_isCreateNewEncodeable) {
                        tmpDatetime = (Datetime)(tmpDatetime.Clone());
                    }
                    bool found = false;
                    // Unlike the other kinds, the selector here yields several acceptable tag
                    // numbers. The element is accepted if any one of them equals the tag read;
                    // with choices {a, b} and tag b, found becomes true.
                    foreach (int i in BerUniversalTagNumberSelector.select(tmpDatetime, d_ainfo)) {
                        if (i == tagNumber) {
                            found = true;
                        }
                    }
                    if (!found) {
                        throw new System.IO.IOException(
                                "Unexpected tagNumber in stream");
                    }
                    // The result of decode is ignored; the tmpDatetime given to it is what the
                    // caller receives.
                    BerDecoderUtil_Imp.decode(d_bbis,
                                                  tmpDatetime,
                                                  tagType,
                                                  d_formattingMode,
                                                  d_datetimeType,
                                                  d_counter);
                    return tmpDatetime;
                } else if (obj is EncodeableSequence) {
                    EncodeableSequence tmpSeq = (EncodeableSequence)obj;
                    // With copying on, createNewEncodeable supplies a Clone or a
                    // default-constructed instance of the same runtime type, and the tag check and
                    // decode act on that new object.
                    if (d_isCreateNewEncodeable) {
                        tmpSeq = (EncodeableSequence)
                                    createNewEncodeable(tmpSeq);
                    }
                    // The cast to Encodeable selects the selector overload for encodeables.
                    if (BerUniversalTagNumberSelector.select((Encodeable)tmpSeq, d_ainfo) !=
                                tagNumber) {
                        throw new System.IO.IOException(
                            "Unexpected tagNumber in stream");
                    }
                    BerDecoderUtil_Imp.decode(d_bbis,
                                              tmpSeq,
                                              tagType,
                                              d_formattingMode,
                                              d_counter);
                    return tmpSeq;
                } else if (obj is EncodeableChoice) {
                    EncodeableChoice tmpChoice = (EncodeableChoice)obj;
                    if (d_isCreateNewEncodeable) {
                        tmpChoice = (EncodeableChoice)
                                        createNewEncodeable(tmpChoice);
                    }
                    if (BerUniversalTagNumberSelector.select((Encodeable)tmpChoice,
                                d_ainfo) != tagNumber) {
                        throw new System.IO.IOException(
                            "Unexpected tagNumber in stream");
                    }
                    BerDecoderUtil_Imp.decode(d_bbis,
                                              tmpChoice,
                                              tagType,
                                              d_formattingMode,
                                              d_counter);
                    return tmpChoice;
                }
                // Reached for any runtime type not matched above; the message appends that type.
                throw new System.ArgumentException(
                        "Unsupported object type for manipulate" +
                        obj.GetType());
            }
            catch (System.IO.IOException e) {
                // Only IOException is wrapped, including the construction failures raised by
                // createNewEncodeable; the original stays as InnerException.
                throw new System.SystemException("IOException in decode", e);
            }
        }

        /// <summary>
        /// Total bytes across all manipulate calls on this instance, because d_counter is never
        /// reset here.
        /// </summary>
        public virtual int bytesConsumed() {
            return d_counter.d_bytesConsumed;
        }

        /// <summary>
        /// Tries Clone first. If Clone throws anything, it falls back to Activator.CreateInstance,
        /// which needs a parameterless constructor on obj's runtime type. The fallback instance
        /// does not copy obj's content.
        /// </summary>
        private static Object createNewEncodeable(Encodeable obj) {
            try {
                return obj.Clone();
            } catch (System.Exception) {
                try {
                    return System.Activator.CreateInstance(obj.GetType());
                }
                catch (System.UnauthorizedAccessException uae) {
                    StringBuilder sb =
                            new StringBuilder("Default construct failed for ");
                    sb.Append(obj.GetType().FullName);
                    sb.Append(" ");
                    sb.Append( uae.Message);
                    throw new System.IO.IOException(sb.ToString());
                }
                catch (System.Exception e) {
                    StringBuilder sb =
                            new StringBuilder("Default construct failed for ");
                    sb.Append(obj.GetType().FullName);
                    sb.Append(" ");
                    sb.Append( e.Message);
                    throw new System.IO.IOException(sb.ToString());
                }
            }
        }
    }
}
