/*
 * Decodes BER-encoded content from a ByteBufferInputStream into booleans, integers, floating-point
 * values, strings, byte arrays, datetimes, sequences, choices and arrays. Every method adds the
 * bytes it reads to a BytesConsumedCounter supplied by the caller, which is how an enclosing
 * constructed element knows when its content ends. The identifier octets are read before these
 * methods are entered: GetNillableTagType, SkipUnknownField and the byte readers all begin by
 * reading a length. DecodeNullable wraps Decode when bit 524288 of formattingMode is set,
 * unwrapping a constructed nillable element first and reading its end-of-content octets
 * afterwards. Sequence and choice decoding walk context-specific fields through
 * ConstructedObjectIterator, hand known ids to manipulators and pass unknown ones to
 * SkipUnknownField.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Holds only static methods and no fields, so all decoding state lives in the stream and in
    /// the counters passed into each call.
    /// </summary>
    class BerDecoderUtilImpl
    {
        /// <summary>
        /// Returns null when the nillable wrapper is empty, and otherwise the decoded boolean; the
        /// overloads below follow the same pattern for their own types.
        /// </summary>
        public static bool? DecodeNullable(
            ByteBufferInputStream bbis,
            bool? b,
            int tagType,
            int formattingMode,
            BytesConsumedCounter bytesConsumed)
        {
            // Stays null unless a value is actually decoded, so an empty wrapper yields null and
            // not defaultV.
            bool? v = null;
            bool defaultV = false;
            // With this bit set, the value sits inside a constructed wrapper whose inner element
            // carries context-specific tag number 0. GetNillableTagType checks that wrapper and
            // consumes its length and the inner identifier.
            if ((formattingMode & 524288) == 524288)
            {
                // The result is the inner element's tag type, or -1 when the wrapper has no
                // content, in which case the value is left null.
                int constituentTagType =
                       GetNillableTagType(bbis, tagType, bytesConsumed);
                if (constituentTagType > 0)
                {
                    v = Decode(bbis,
                            defaultV,
                            constituentTagType,
                            formattingMode,
                            bytesConsumed);
                    // The wrapper's end-of-content octets follow the inner value, so they are read
                    // only after Decode has consumed that value.
                    BerUtil.GetEndOfContentOctets(
                            bbis,
                            bytesConsumed);
                }
            }
            else
            {
                // Without the nillable bit, the caller's tag type applies directly to the value,
                // and no wrapper or end-of-content octets are read.
                v = Decode(bbis,
                        defaultV,
                        tagType,
                        formattingMode,
                        bytesConsumed);
            }
            return v;
        }

        /// <summary>
        /// Same wrapper handling as the boolean overload; isUnsigned is passed to
        /// BerUtil.GetByteValue by the plain Decode overload.
        /// </summary>
        public static byte? DecodeNullable(
            ByteBufferInputStream bbis,
            byte? b,
            int tagType,
            int formattingMode,
            bool isUnsigned,
            BytesConsumedCounter bytesConsumed)
        {
            byte? v = null;
            byte defaultV = 0;
            if ((formattingMode & 524288) == 524288)
            {
                int constituentTagType =
                       GetNillableTagType(bbis, tagType, bytesConsumed);
                if (constituentTagType > 0)
                {
                    v = (byte)Decode(bbis,
                            defaultV,
                            constituentTagType,
                            formattingMode,
                            isUnsigned,
                            bytesConsumed);
                    BerUtil.GetEndOfContentOctets(
                            bbis,
                            bytesConsumed);
                }
            }
            else
            {
                v = (byte)Decode(bbis,
                        defaultV,
                        tagType,
                        formattingMode,
                        isUnsigned,
                        bytesConsumed);
            }
            return v;
        }

        /// <summary>
        /// Same wrapper handling as the boolean overload, producing a short through
        /// BerUtil.GetShortValue.
        /// </summary>
        public static short? DecodeNullable(
           ByteBufferInputStream bbis,
           short? s,
           int tagType,
           int formattingMode,
           bool isUnsigned,
           BytesConsumedCounter bytesConsumed)
        {
            short? v = null;
            short defaultV = 0;
            if ((formattingMode & 524288) == 524288)
            {
                int constituentTagType =
                       GetNillableTagType(bbis, tagType, bytesConsumed);
                if (constituentTagType > 0)
                {
                    v = Decode(bbis,
                            defaultV,
                            constituentTagType,
                            formattingMode,
                            isUnsigned,
                            bytesConsumed);
                    BerUtil.GetEndOfContentOctets(
                            bbis,
                            bytesConsumed);
                }
            }
            else
            {
                v = Decode(bbis,
                        defaultV,
                        tagType,
                        formattingMode,
                        isUnsigned,
                        bytesConsumed);
            }
            return v;
        }

        /// <summary>
        /// Same wrapper handling as the boolean overload, producing an int through
        /// BerUtil.GetIntegerValue.
        /// </summary>
        public static int? DecodeNullable(
           ByteBufferInputStream bbis,
           int? i,
           int tagType,
           int formattingMode,
           bool isUnsigned,
           BytesConsumedCounter bytesConsumed)
        {
             int? v = null;
            int defaultV = 0;
            if ((formattingMode & 524288) == 524288)
            {
                int constituentTagType =
                       GetNillableTagType(bbis, tagType, bytesConsumed);
                if (constituentTagType > 0)
                {
                    v =(int)Decode(bbis,
                            defaultV,
                            constituentTagType,
                            formattingMode,
                            isUnsigned,
                            bytesConsumed);
                    BerUtil.GetEndOfContentOctets(
                            bbis,
                            bytesConsumed);
                }
            }
            else
            {
                v = (int)Decode(bbis,
                        defaultV,
                        tagType,
                        formattingMode,
                        isUnsigned,
                        bytesConsumed);
            }
            return v;
        }

        /// <summary>
        /// Same wrapper handling as the boolean overload, producing a long through
        /// BerUtil.GetLongValue.
        /// </summary>
        public static long? DecodeNullable(
          ByteBufferInputStream bbis,
          long? l,
          int tagType,
          int formattingMode,
          bool isUnsigned,
          BytesConsumedCounter bytesConsumed)
        {
            long? v = null;
            long defaultV = 0;
            if ((formattingMode & 524288) == 524288)
            {
                int constituentTagType =
                       GetNillableTagType(bbis, tagType, bytesConsumed);
                if (constituentTagType > 0)
                {
                    v = (long)Decode(bbis,
                            defaultV,
                            constituentTagType,
                            formattingMode,
                            isUnsigned,
                            bytesConsumed);
                    BerUtil.GetEndOfContentOctets(
                            bbis,
                            bytesConsumed);
                }
            }
            else
            {
                v = (long)Decode(bbis,
                        defaultV,
                        tagType,
                        formattingMode,
                        isUnsigned,
                        bytesConsumed);
            }
            return v;
        }

        /// <summary>
        /// Same wrapper handling as the boolean overload, producing a float through
        /// BerUtil.GetFloatValue.
        /// </summary>
        public static float? DecodeNullable(
          ByteBufferInputStream bbis,
          float? f,
          int tagType,
          int formattingMode,
          BytesConsumedCounter bytesConsumed)
        {
            float? v = null;
            float defaultV = 0;
            if ((formattingMode & 524288) == 524288)
            {
                int constituentTagType =
                       GetNillableTagType(bbis, tagType, bytesConsumed);
                if (constituentTagType > 0)
                {
                    v = (float)Decode(bbis,
                            defaultV,
                            constituentTagType,
                            formattingMode,
                            bytesConsumed);
                    BerUtil.GetEndOfContentOctets(
                            bbis,
                            bytesConsumed);
                }
            }
            else
            {
                v = (float)Decode(bbis,
                        defaultV,
                        tagType,
                        formattingMode,
                        bytesConsumed);
            }
            return v;
        }

        /// <summary>
        /// Same wrapper handling as the boolean overload, producing a double through
        /// BerUtil.GetDoubleValue.
        /// </summary>
        public static double? DecodeNullable(
          ByteBufferInputStream bbis,
          double? d,
          int tagType,
          int formattingMode,
          BytesConsumedCounter bytesConsumed)
        {
            double? v = null;
            double defaultV = 0;
            if ((formattingMode & 524288) == 524288)
            {
                int constituentTagType =
                       GetNillableTagType(bbis, tagType, bytesConsumed);
                if (constituentTagType > 0)
                {
                    v = (double)Decode(bbis,
                            defaultV,
                            constituentTagType,
                            formattingMode,
                            bytesConsumed);
                    BerUtil.GetEndOfContentOctets(
                            bbis,
                            bytesConsumed);
                }
            }
            else
            {
                v = (double)Decode(bbis,
                        defaultV,
                        tagType,
                        formattingMode,
                        bytesConsumed);
            }
            return v;
        }

        /// <summary>
        /// A string is already nullable, so each branch returns directly instead of going through a
        /// local holder. An empty wrapper gives null.
        /// </summary>
        public static String DecodeNullable(
          ByteBufferInputStream bbis,
          String s,
          int tagType,
          int formattingMode,
          BytesConsumedCounter bytesConsumed)
        {
            if ((formattingMode & 524288) == 524288)
            {
                int constituentTagType =
                       GetNillableTagType(bbis, tagType, bytesConsumed);
                if (constituentTagType > 0)
                {
                    String v = Decode(bbis,
                            s,
                            constituentTagType,
                            formattingMode,
                            bytesConsumed);
                    BerUtil.GetEndOfContentOctets(
                            bbis,
                            bytesConsumed);
                    return v;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return Decode(bbis,
                        s,
                        tagType,
                        formattingMode,
                        bytesConsumed);
            }

        }

        /// <summary>
        /// The sequence is filled in place by the plain Decode overload. An empty nillable wrapper
        /// leaves seq exactly as the caller passed it.
        /// </summary>
        public static void DecodeNullable(
          ByteBufferInputStream bbis,
          IEncodableSequence seq,
          int tagType,
          int formattingMode,
          BytesConsumedCounter bytesConsumed)
        {
            if ((formattingMode & 524288) == 524288)
            {
                int constituentTagType =
                       GetNillableTagType(bbis, tagType, bytesConsumed);
                if (constituentTagType > 0)
                {
                    Decode(bbis,
                            seq,
                            constituentTagType,
                            formattingMode,
                            bytesConsumed);
                    BerUtil.GetEndOfContentOctets(
                            bbis,
                            bytesConsumed);
                }
            }
            else
            {
                Decode(bbis,
                        seq,
                        tagType,
                        formattingMode,
                        bytesConsumed);
            }
        }


        /// <summary>
        /// Fills choice in place. An empty nillable wrapper leaves it untouched, with no selection
        /// made here.
        /// </summary>
        public static void DecodeNullable(
          ByteBufferInputStream bbis,
          IEncodableChoice choice,
          int tagType,
          int formattingMode,
          BytesConsumedCounter bytesConsumed)
        {
            if ((formattingMode & 524288) == 524288)
            {
                int constituentTagType =
                       GetNillableTagType(bbis, tagType, bytesConsumed);
                if (constituentTagType > 0)
                {
                    Decode(bbis,
                            choice,
                            constituentTagType,
                            formattingMode,
                            bytesConsumed);
                    BerUtil.GetEndOfContentOctets(
                            bbis,
                            bytesConsumed);
                }
            }
            else
            {
                Decode(bbis,
                        choice,
                        tagType,
                        formattingMode,
                        bytesConsumed);
            }
        }

        


        /// <summary>
        /// Every primitive Decode overload rejects a non-primitive tag type before reading
        /// anything, so the stream does not move on that error.
        /// </summary>
        public static bool Decode(
            ByteBufferInputStream bbis,
            bool b,
            int tagType,
            int formattingMode,
            BytesConsumedCounter bytesConsumed)
        {

            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                        "Bad tagtype for primitive element");
            }
            else
            {
                return BerUtil.GetBooleanValue(
                        bbis,
                        bytesConsumed);
            }
        }

        /// <summary>
        /// Reads a primitive element's length and then exactly that many content bytes into a new
        /// array. For example, a length of 3 gives a three-byte array and adds 3 to the counter.
        /// </summary>
        public static byte[] Decode(
            ByteBufferInputStream bbis,
            byte[] emptyByteArr,
            int tagType,
            int formattingMode,
            bool isUnsigned,
            BytesConsumedCounter bytesConsumed)
        {
            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                    "Bad tagtype for primitive element");
            }

            // A negative length, including the -1 this file uses for indefinite length, or a
            // length too large for an int array is rejected before anything is allocated.
            long encodedLength = BerUtil.GetLength(bbis, bytesConsumed);
            if (encodedLength < 0 || encodedLength > int.MaxValue)
            {
                throw new IOException(
                    "Bad length for primitive element");
            }
            int length = (int)encodedLength;
            byte[] arrByte = new byte[length];
            bbis.Read(arrByte, 0, length);
            // GetLength is given the counter for the length octets, but Read is not, so the
            // content bytes are added here by hand.
            bytesConsumed.BytesConsumed += length;
            return arrByte;
        }

        /// <summary>
        /// Delegates to BerUtil.GetByteValue, which takes the counter and the isUnsigned flag.
        /// </summary>
        public static byte Decode(
           ByteBufferInputStream bbis,
           byte b,
           int tagType,
           int formattingMode,
           bool isUnsigned,
           BytesConsumedCounter bytesConsumed)
        {
            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                        "Bad tagtype for primitive element");
            }
            else
            {
                return BerUtil.GetByteValue(
                        bbis,
                        bytesConsumed,
                        isUnsigned);
            }
        }


        /// <summary>
        /// Delegates to BerUtil.GetShortValue once the tag type is confirmed primitive.
        /// </summary>
        public static short Decode(
           ByteBufferInputStream bbis,
           short s,
           int tagType,
           int formattingMode,
           bool isUnsigned,
           BytesConsumedCounter bytesConsumed)
        {
            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                        "Bad tagtype for primitive element");
            }
            else
            {
                return BerUtil.GetShortValue(
                        bbis,
                        bytesConsumed,
                        isUnsigned);
            }
        }


        /// <summary>
        /// Delegates to BerUtil.GetIntegerValue once the tag type is confirmed primitive.
        /// </summary>
        public static int Decode(
           ByteBufferInputStream bbis,
           int i,
           int tagType,
           int formattingMode,
           bool isUnsigned,
           BytesConsumedCounter bytesConsumed)
        {
            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                        "Bad tagtype for primitive element");
            }
            else
            {
                return BerUtil.GetIntegerValue(
                        bbis,
                        bytesConsumed,
                        isUnsigned);
            }
        }

        /// <summary>
        /// Delegates to BerUtil.GetLongValue once the tag type is confirmed primitive.
        /// </summary>
        public static long Decode(
            ByteBufferInputStream bbis,
            long l,
            int tagType,
            int formattingMode,
            bool isUnsigned,
            BytesConsumedCounter bytesConsumed)
        {
            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                        "Bad tagtype for primitive element");
            }
            else
            {
                return BerUtil.GetLongValue(
                        bbis,
                        bytesConsumed,
                        isUnsigned);
            }
        }


        /// <summary>
        /// Delegates to BerUtil.GetFloatValue once the tag type is confirmed primitive.
        /// </summary>
        public static float Decode(
          ByteBufferInputStream bbis,
          float f,
          int tagType,
          int formattingMode,
          BytesConsumedCounter bytesConsumed)
        {
            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                        "Bad tagtype for primitive element");
            }
            else
            {
                return BerUtil.GetFloatValue(
                        bbis,
                        bytesConsumed);
            }
        }


        /// <summary>
        /// Delegates to BerUtil.GetDoubleValue once the tag type is confirmed primitive.
        /// </summary>
        public static double Decode(
          ByteBufferInputStream bbis,
          double d,
          int tagType,
          int formattingMode,
          BytesConsumedCounter bytesConsumed)
        {
            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                        "Bad tagtype for primitive element");
            }
            else
            {
                return BerUtil.GetDoubleValue(
                        bbis,
                        bytesConsumed);
            }
        }


        /// <summary>
        /// Delegates to BerUtil.GetStringValue once the tag type is confirmed primitive.
        /// </summary>
        public static String Decode(
            ByteBufferInputStream bbis,
            String s,
            int tagType,
            int formattingMode,
            BytesConsumedCounter bytesConsumed)
        {
            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                        "Bad tagtype for primitive element");
            }
            else
            {
                return BerUtil.GetStringValue(
                        bbis,
                        bytesConsumed);
            }
        }

        /// <summary>
        /// Fills datetime in place and returns 0; every failure is thrown as an IOException. The
        /// octet count decides the form: longer contents are UTF-8 ISO 8601 text, and shorter ones
        /// are packed big-number fields counted from BerConstants.BbEpoch.
        /// </summary>
        public static int Decode(
          ByteBufferInputStream bbis,
          Datetime datetime,
          int tagType,
          int formattingMode,
          DateTimeType datetimeType,
          BytesConsumedCounter bytesConsumed)
        {
            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                        "Bad tagtype for primitive element");
            }
            // The whole octet string is read before the type checks, so the stream has already
            // advanced when an unsupported type throws.
            byte[] octets = BerUtil.GetOctetStringValue(
                    bbis,
                    bytesConsumed);

            if (datetimeType == null)
            {
                throw new IOException("Invalid datetime type");
            }
            else if (datetimeType == DateTimeType.DATE_TIME)
            {
                //check to see what the size of the byte array is.  if it is
                //at least 10 then it's must be an iso-8601 string.
                if (octets.Length >= 10)
                {
                    // The text is decoded as UTF-8 and parsed straight into datetime; a false
                    // result from the parser becomes an IOException.
                    if (!Utilities.DatetimeIso8601Util
                            .parseDatetimeTz(
                                    System.Text.Encoding.UTF8.GetString(octets),
                                    datetime))
                    {
                        throw new IOException(
                                "Failed to decode datetime");
                    }
                }
                else
                {
                    // Packed form: 7 to 9 octets carry a two-octet hour offset, then milliseconds.
                    // Fewer than 7 octets carry milliseconds only, with the offset left at 0.
                    int hourOffset = 0;
                    int secondOffset = 0;
                    //if the size is less than 10 then it is a packed binary string.
                    //first get the local offset
                    if (octets.Length >= 7)
                    {
                        // The first two octets hold the hour offset. secondOffset then moves the
                        // start of the millisecond field past them.
                        hourOffset = (int)BerUtilImpl
                                .GetIntegerFromByteArray(
                                        octets,
                                        0,
                                        2);
                        secondOffset = 2;
                    }
                    // Reads the octets from secondOffset to the end of the array. For example,
                    // with 8 octets, octets 0 and 1 hold the offset and octets 2 to 7 hold the
                    // milliseconds.
                    long datetimeMilliseconds = BerUtilImpl.
                            GetIntegerFromByteArray(
                                octets,
                                secondOffset,
                                octets.Length);
                    // The millisecond count is added to the epoch, and the resulting calendar
                    // fields are copied into datetime together with the separate hour offset.
                    System.DateTime date =
                            BerConstants.BbEpoch.AddMilliseconds(
                                    datetimeMilliseconds);
                    datetime.SetDatetimeTz(
                            date.Year,
                            date.Month,
                            date.Day,
                            date.Hour,
                            date.Minute,
                            date.Second,
                            date.Millisecond,
                            hourOffset);
                }
            }
            else if (datetimeType == DateTimeType.DATE)
            {
                // Six or more octets are parsed as ISO 8601 date text; shorter contents use the
                // packed day count.
                if (octets.Length >= 6)
                {
                    if (!Utilities.DatetimeIso8601Util
                            .parseDateTz(
                                    System.Text.Encoding.UTF8.GetString(octets),
                                    datetime))
                    {
                        throw new IOException(
                                "Failed to decode date");
                    }
                }
                else
                {
                    // Packed date: 4 or 5 octets carry a two-octet hour offset before the day
                    // count. Fewer than 4 octets carry the day count alone.
                    int secondOffset = 0;
                    int hourOffset = 0;
                    //get the offset
                    if (octets.Length >= 4)
                    {
                        hourOffset = (int)BerUtilImpl
                                .GetIntegerFromByteArray(
                                        octets,
                                        0,
                                        2);
                        secondOffset = 2;
                    }
                    // For example, with 5 octets, octets 0 and 1 give the offset and octets 2 to 4
                    // give the day count.
                    int daysFromEpoch = (int)BerUtilImpl
                            .GetIntegerFromByteArray(
                                octets,
                                secondOffset,
                                octets.Length);
                    //the day count is from epoch.
                    //this function adds the daycount (including -ve days) to get the date
                    System.DateTime date = BerConstants.BbEpoch.AddDays(
                            daysFromEpoch);
                    // Only year, month and day of the computed date are kept, along with the
                    // offset read above.
                    datetime.SetDateTz(
                            date.Year,
                            date.Month,
                            date.Day,
                            hourOffset);
                }
            }
            else if (datetimeType == DateTimeType.TIME)
            {
                // Seven or more octets are parsed as ISO 8601 time text; shorter contents use the
                // packed millisecond form.
                if (octets.Length >= 7)
                {
                    if (!Utilities.DatetimeIso8601Util
                            .parseTimeTz(System.Text.Encoding.UTF8.GetString(octets),
                                    datetime))
                    {
                        throw new IOException(
                                "Failed to decode time");
                    }
                }
                else
                {
                    // Packed time: 5 or 6 octets carry a two-octet hour offset, and fewer than 5
                    // carry only the milliseconds.
                    int hourOffset = 0;
                    int secondOffset = 0;
                    if (octets.Length >= 5)
                    {
                        hourOffset = (int)BerUtilImpl
                                .GetIntegerFromByteArray(
                                        octets,
                                        0,
                                        2);
                        secondOffset = 2;
                    }
                    // The value counts milliseconds since midnight and is split into fields below.
                    long time = BerUtilImpl
                            .GetIntegerFromByteArray(
                                octets,
                                secondOffset,
                                octets.Length);
                    // For example, time = 3,723,004 gives 3,723,004 / 3,600,000 = 1 hour,
                    // (3,723,004 / 60,000) % 60 = 2 minutes, (3,723,004 / 1,000) % 60 = 3 seconds
                    // and 3,723,004 % 1,000 = 4 milliseconds.
                    datetime.SetTimeTz(
                            (int)(time / (60 * 60 * 1000)),
                            (int)((time / (60 * 1000)) % 60),
                            (int)((time / 1000) % 60),
                            (int)(time % 1000),
                            hourOffset);
                }
            }
            else
            {
                throw new IOException("Unsupported datetime type");
            }
            return (0);
        }

        /// <summary>
        /// Decodes a sequence's context-specific fields into seq until the element's content is
        /// used up. It returns 0, or -1 at the first field that is not context-specific.
        /// </summary>
        public static int Decode(
            ByteBufferInputStream bbis,
            IEncodableSequence seq,
            int tagType,
            int formattingMode,
            BytesConsumedCounter parentBytesConsumed)
        {
            // The iterator is built with the parent's counter, while the loop counts into a fresh
            // one. ShouldContinue and End therefore see only this sequence's content bytes.
            ConstructedObjectIterator constructedObjIter =
                    new ConstructedObjectIterator(
                            bbis,
                            parentBytesConsumed);

            // Begin checks the tag type against what the iterator expects, and any nonzero status
            // is thrown as an IOException.
            if (constructedObjIter.Begin(tagType) != 0)
            {
                throw new IOException("Bad tagtype for sequence");
            }
            BytesConsumedCounter bytesConsumed =
                    new BytesConsumedCounter();

            // One manipulator serves every field of the sequence; it is reset for each field
            // before use.
            BerDecoderUtilManipulator manip =
                    new BerDecoderUtilManipulator(bbis);
            while (constructedObjIter.ShouldContinue(
                                        bytesConsumed.BytesConsumed))
            {
                if (BerUtil.PeekTagClass(bbis)
                        != BerConstants.ContextSpecific)
                {
                    // Leaves the loop without calling End. The offending tag was only peeked, so
                    // it is still in the stream.
                    return (-1);
                }
                // The tag type is peeked before GetIdentifierOctets consumes the identifier,
                // because it is needed later to reset the manipulator or to skip the field.
                int type = BerUtil.PeekTagType(bbis);
                int id = BerUtil.GetIdentifierOctets(
                                    bbis,
                                    bytesConsumed);
                // The identifier's tag number is the attribute id; a null result means seq defines
                // no attribute with that id.
                AttributeInfo ainfo = seq.LookupAttributeInfo (id);

                if (ainfo != null)
                {
                    // Resetting with this field's tag type prepares the manipulator for the
                    // attribute decode that ManipulateAttribute runs through it.
                    manip.ResetManipulator (type);
                    if (seq.ManipulateAttribute(manip, id) != 0)
                    {
                        throw new IOException(
                                "Error manipulating attribute: " +
                                ainfo.name());
                    }
                    // The manipulator's count covers the field's length and content, and is folded
                    // into the sequence's running total that ShouldContinue checks.
                    bytesConsumed.BytesConsumed += manip.NumBytesConsumed();
                }
                else
                {
                    // A field with an unknown id is passed over, and its bytes are still counted,
                    // so the loop stays in step with the sequence length.
                    SkipUnknownField (bbis, type, bytesConsumed);
                }
            }
            // Receives the content count so the iterator can close the sequence.
            constructedObjIter.End(bytesConsumed.BytesConsumed);
            return (0);
        }

        /// <summary>
        /// Decodes one choice alternative into choice. With bit 65536 of formattingMode set, the
        /// alternative's tag sits directly inside the outer element. Otherwise it is nested in a
        /// further context-specific [0] constructed element with its own length.
        /// </summary>
        public static void Decode(
          ByteBufferInputStream bbis,
          IEncodableChoice choice,
          int tagType,
          int formattingMode,
          BytesConsumedCounter parentBytesConsumed)
        {
            ConstructedObjectIterator constructedObjIter =
                    new ConstructedObjectIterator(
                            bbis,
                            parentBytesConsumed);

            if (constructedObjIter.Begin(tagType) != 0)
            {
                throw new IOException("Bad tagtype for choice");
            }
            // Counts only the bytes inside the outer element, including any [0] wrapper, for
            // ShouldContinue and End.
            BytesConsumedCounter bytesConsumed =
                    new BytesConsumedCounter();

            if ((formattingMode & 65536) == 65536)
            {

                // Empty content makes no selection and leaves choice unchanged.
                if (constructedObjIter.ShouldContinue(
                        bytesConsumed.BytesConsumed))
                {
                    DecodeChoiceImpl(bbis, choice, bytesConsumed);
                }
            }
            else
            {
                // The [0] wrapper's tag type is peeked before its identifier is consumed, because
                // Begin on the inner iterator needs it.
                int constituentType =
                        BerUtil.PeekTagType(bbis);
                if (BerUtil.PeekTagClass(bbis)
                        != BerConstants.ContextSpecific)
                {
                    throw new IOException("Bad tagclass for tagged choice");
                }
                // GetIdentifierOctets returns the tag number, and the wrapper must use number 0.
                if (BerUtil.GetIdentifierOctets(
                        bbis,
                        bytesConsumed) != 0)
                {
                    throw new IOException("Bad tagnumber for tagged choice");
                }

                // This inner iterator is built with the outer content counter, while the selection
                // itself is counted into taggedBytesConsumed.
                ConstructedObjectIterator constructedObjIterTagged =
                        new ConstructedObjectIterator(
                                bbis,
                                bytesConsumed);
                if (constructedObjIterTagged.Begin(constituentType) != 0)
                {
                    throw new IOException("Bad tagtype for tagged choice");
                }
                BytesConsumedCounter taggedBytesConsumed =
                        new BytesConsumedCounter();
                if (constructedObjIterTagged.ShouldContinue(
                                    taggedBytesConsumed.BytesConsumed))
                {
                    DecodeChoiceImpl(
                            bbis,
                            choice,
                            taggedBytesConsumed);
                }
                // The inner element is closed before the outer one, matching the order in which
                // their encodings end in the stream.
                constructedObjIterTagged.End(
                        taggedBytesConsumed.BytesConsumed);
            }


            constructedObjIter.End(bytesConsumed.BytesConsumed);
        }

        /// <summary>
        /// Appends decoded elements to array using ainfo's array constituent as the prototype. Byte
        /// constituents with formattingMode 0, 2, 3 or 4 are read as one primitive run of bytes.
        /// Every other case, including a byte constituent with another mode, is read as a
        /// constructed element holding one encoded element per item.
        /// </summary>
        public static void Decode(
           ByteBufferInputStream bbis,
           ArrayList array,
           int tagType,
           AttributeInfo ainfo,
           BytesConsumedCounter bytesConsumed)
        {
            object constituent = ainfo.arrayConstituent();
            // The checks run in this order: a null array fails before a null constituent, and both
            // throw ArgumentException rather than IOException.
            if (array == null)
            {
                throw new ArgumentException(
                        "Decoding null array");
            }
            if (constituent == null)
            {
                throw new ArgumentException(
                        "Null array constituent");
            }
            else if (constituent is byte)
            {
                // All four listed modes take the same byte-run path. Any other mode leaves the
                // switch and falls through to the constructed loop below.
                switch (ainfo.formattingMode())
                {
                    case 0:
                        DecodeByteArray(
                                bbis,
                                array,
                                tagType,
                                ainfo.formattingMode(),
                                ainfo.isUnsigned(),
                                bytesConsumed);
                        return;
                    case 3:
                        DecodeByteArray(
                                bbis,
                                array,
                                tagType,
                                ainfo.formattingMode(),
                                ainfo.isUnsigned(),
                                bytesConsumed);
                        return;

                    case 2:
                        DecodeByteArray(
                               bbis,
                               array,
                               tagType,
                               ainfo.formattingMode(),
                               ainfo.isUnsigned(),
                               bytesConsumed);
                        return;
                    case 4:
                        DecodeByteArray(
                                bbis,
                                array,
                                tagType,
                                ainfo.formattingMode(),
                                ainfo.isUnsigned(),
                                bytesConsumed);
                        return;


                }

            }

            ConstructedObjectIterator constructedObjIter =
                  new ConstructedObjectIterator(
                          bbis,
                          bytesConsumed);
            if (constructedObjIter.Begin(tagType) != 0)
            {
                throw new IOException("Bad tagtype for array");
            }

            // The manipulator keeps its own byte count, which drives both ShouldContinue and End
            // for the array's content.
            BerDecoderUtilUniversalManipulator manip =
                    new BerDecoderUtilUniversalManipulator(
                            bbis,
                            true,
                            ainfo);

            while (constructedObjIter.ShouldContinue(
                        manip.BytesConsumed()))
            {

                // Each manipulate call decodes one element shaped like the constituent, and the
                // returned object is appended.
                array.Add(manip.manipulate(constituent));
            }
            constructedObjIter.End(manip.BytesConsumed());

        }

        /// <summary>
        /// Generic form of the ArrayList overload. A byte constituent always takes the primitive
        /// byte-run path, whatever the formatting mode.
        /// </summary>
        public static void Decode<T>(
           ByteBufferInputStream bbis,
           IList<T> array,
           int tagType,
           AttributeInfo ainfo,
           BytesConsumedCounter bytesConsumed)
        {
            Object constituent = ainfo.arrayConstituent();
            if (array == null)
            {
                throw new ArgumentException(
                        "Decoding null array");
            }
            if (constituent == null)
            {
                throw new ArgumentException(
                        "Null array constituent");
            }
            else if (constituent is byte)
            {
                // The cast through object requires the runtime list to implement IList<byte>;
                // otherwise the language throws InvalidCastException.
                IList<Byte> tmpArrayB = (IList<byte>)(object)(array);
                DecodeByteArray(
                        bbis,
                        tmpArrayB,
                        tagType,
                        ainfo.formattingMode(),
                        ainfo.isUnsigned(),
                        bytesConsumed);
                return;
            }

            ConstructedObjectIterator constructedObjIter =
               new ConstructedObjectIterator(
                       bbis,
                       bytesConsumed);
            if (constructedObjIter.Begin(tagType) != 0)
            {
                throw new IOException("Bad tagtype for array");
            }

            BerDecoderUtilUniversalManipulator manip =
                    new BerDecoderUtilUniversalManipulator(
                            bbis,
                            true,
                            ainfo);

            while (constructedObjIter.ShouldContinue(manip.BytesConsumed()))
            {
                    // Each decoded object is cast to T, so the manipulator's result must match T
                    // exactly for value types, such as a boxed int for T = int.
                    array.Add((T)(manip.manipulate(constituent)));
            }
            constructedObjIter.End(manip.BytesConsumed());
        }


        /// <summary>
        /// The array decodes each element itself through appendArrayElement. Both sbyte and byte
        /// constituents are read as a primitive byte run into the array's backing ArrayList.
        /// </summary>
        public static void Decode(
          ByteBufferInputStream bbis,
          IEncodableArray array,
          int tagType,
          AttributeInfo ainfo,
          BytesConsumedCounter bytesConsumed)
        {
            Object constituent = ainfo.arrayConstituent();
            if (array == null)
            {
                throw new ArgumentException(
                        "Decoding null array");
            }
            // Unlike the other array overloads, there is no separate null-constituent check here;
            // a null constituent simply fails both type tests and goes to the constructed path.
            if (constituent is sbyte || constituent is byte)
            {
                DecodeByteArray(
                        bbis,
                        array.getArrayList(),
                        tagType,
                        ainfo.formattingMode(),
                        ainfo.isUnsigned(),
                        bytesConsumed);
                return;
            }

            ConstructedObjectIterator constructedObjIter =
                 new ConstructedObjectIterator(
                         bbis,
                         bytesConsumed);
            if (constructedObjIter.Begin(tagType) != 0)
            {
                throw new IOException("Bad tagtype for array");
            }
            BerDecoderUtilUniversalManipulator manip =
                    new BerDecoderUtilUniversalManipulator(
                            bbis,
                            true,
                            ainfo);

            while (constructedObjIter.ShouldContinue(manip.BytesConsumed()))
            {
                // A nonzero status from the array's own element decoding is thrown as an
                // IOException naming the attribute.
                if (array.appendArrayElement(manip) != 0)
                {
                    throw new IOException(
                            "Failed to decode array element: " +
                            ainfo.name());
                }
            }

            constructedObjIter.End(manip.BytesConsumed());
        }

        /// <summary>
        /// Unwraps a nillable element, which must be constructed. It returns the inner element's
        /// tag type with the stream positioned at that element's length, or -1 when the wrapper is
        /// empty. On a non-empty return, the wrapper's end-of-content octets are left for the
        /// caller to read after the value.
        /// </summary>
        public static int GetNillableTagType(
            ByteBufferInputStream bbis,
            int tagType,
            BytesConsumedCounter counter)
        {
            if (tagType != BerConstants.Constructed)
            {
                throw new IOException(
                        "Unexpected tagtype");
            }
            else
            {
                long length =
                        BerUtil.GetLength(bbis, counter);
                // Content is present when the definite length is positive, or when the length is
                // indefinite (-1) and the next byte is not 0, since a 0 byte there would start the
                // end-of-content octets.
                if (length > 0 || (length == -1 && bbis.PeekByte() != 0))
                {
                    if (BerUtil.PeekTagClass(bbis)
                            != BerConstants.ContextSpecific)
                    {
                        throw new IOException("Unexpectd tagclass");
                    }
                    int constituentType =
                            BerUtil.PeekTagType(bbis);
                    // The inner identifier must be context-specific with tag number 0; any other
                    // number is rejected.
                    if (BerUtil.GetIdentifierOctets(bbis, counter) != 0)
                    {
                        throw new IOException("Nonzero tag number"
                                + " for nillable");
                    }
                    return (constituentType);
                }
                else
                {
                    // An empty indefinite wrapper still has its end-of-content octets to consume.
                    // An empty definite wrapper of length 0 has nothing left to read.
                    if (length == -1)
                    {
                        BerUtil.GetEndOfContentOctets(bbis, counter);
                    }
                    return (-1);
                }
            }
        }

        /// <summary>
        /// Consumes one element whose identifier has already been read, counting every byte into
        /// counter. Definite lengths are skipped in one step. Indefinite lengths are walked element
        /// by element, recursing into nested elements, up to the terminating end-of-content octets.
        /// </summary>
        public static void SkipUnknownField(
            ByteBufferInputStream bbis,
            int tagType,
            BytesConsumedCounter counter)
        {
            int length;
            long encodedLength = BerUtil.GetLength(bbis, counter);
            // -1 is allowed through here, because it selects the indefinite-length walk below.
            if (encodedLength < -1 || encodedLength > int.MaxValue)
            {
                throw new IOException(
                        "Bad length for skip");
            }
            length = (int)encodedLength;
            if (length != -1)
            {
                // For example, a definite length of 5 skips 5 content bytes and adds 5 to the
                // counter.
                bbis.Skip(length);
                counter.BytesConsumed += length;
                return;
            }
            // Only a constructed element may use the indefinite form; a primitive one is rejected.
            if (tagType != BerConstants.Constructed)
            {
                throw new IOException(
                        "Bad tag type for skip");
            }
            // A 0 byte where a tag would start marks the end-of-content octets, and anything else
            // is another nested element to skip.
            while (bbis.PeekByte() != 0)
            {
                // The nested type is peeked before its identifier is consumed, so the recursive
                // call knows whether that element may itself be indefinite.
                int constituentType = BerUtil.PeekTagType(bbis);
                BerUtil.GetIdentifierOctets(bbis, counter);
                SkipUnknownField(bbis,
                        constituentType,
                        counter);
            }
            BerUtil.GetEndOfContentOctets(bbis, counter);
        }

        /// <summary>
        /// Appends one value per content byte, each read through BerUtil.GetByteValue with the
        /// counter and isUnsigned. For example, a length of 4 gives four appended values. A
        /// negative length makes the loop run zero times.
        /// </summary>
        private static void DecodeByteArray(
            ByteBufferInputStream bbis,
            ArrayList byteArray,
            int tagType,
            int formattingMode,
            bool isUnsigned,
            BytesConsumedCounter counter)
        {
            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                        "Bad tag for byte array");
            }
            else
            {
                // The length is read once, in the loop initializer, and i counts up to it.
                for (long length = BerUtil.GetLength(
                        bbis,
                        counter), i = 0; i < length; ++i)
                {
                    byteArray.Add(
                       BerUtil.GetByteValue(
                            bbis,
                            counter,
                            isUnsigned));
                }
            }
        }

        /// <summary>
        /// Same as the ArrayList version, but appends into a typed byte list.
        /// </summary>
        private static void DecodeByteArray(
            ByteBufferInputStream bbis,
            IList<byte> byteArray,
            int tagType,
            int formattingMode,
            bool isUnsigned,
            BytesConsumedCounter counter)
        {
            if (tagType != BerConstants.Primitive)
            {
                throw new IOException(
                        "Bad tag for byte array");
            }
            else
            {
                for (long length = BerUtil.GetLength(
                        bbis,
                        counter), i = 0; i < length; ++i)
                {
                    byteArray.Add(
                       BerUtil.GetByteValue(
                            bbis,
                            counter,
                            isUnsigned));
                }
            }
        }

        /// <summary>
        /// Reads one alternative of a choice. The identifier's tag number picks the selection; a
        /// known id is decoded into it, and an unknown id is skipped, leaving the choice as it was.
        /// </summary>
        private static void DecodeChoiceImpl(
                ByteBufferInputStream bbis,
                 IEncodableChoice choice,
                BytesConsumedCounter counter)
        {
            if (BerUtil.PeekTagClass(bbis)
                    != BerConstants.ContextSpecific)
            {
                throw new IOException("Bad tagclass for choice");
            }
            // The type is peeked before the identifier is consumed, because both the manipulator
            // reset and the skip path need it.
            int type = BerUtil.PeekTagType(bbis);
            int id = BerUtil.GetIdentifierOctets(
                    bbis,
                    counter);
            AttributeInfo selInfo = choice.lookupSelectionInfo(
                    id);

            if (selInfo != null)
            {
                BerDecoderUtilManipulator manip =
                        new BerDecoderUtilManipulator(bbis);
                manip.ResetManipulator(type);
                // makeSelection is called before manipulateSelection, and a nonzero status from
                // either is thrown as an IOException.
                if (choice.makeSelection(id) != 0)
                {
                    throw new IOException(
                            "Could not make selection for choice");
                }
                if (choice.manipulateSelection(manip) != 0)
                {
                    throw new IOException(
                            "Error manipulating choice");
                }
                // The manipulator's count covers the selected alternative's length and content,
                // and is added to the caller's counter here.
                counter.BytesConsumed += manip.NumBytesConsumed();
            }
            else
            {
                SkipUnknownField(bbis, type, counter);
            }
        }
    }
}
