/*
 * Builds the binary header of a subscription data event and writes it to a byte buffer stream. A
 * caller fills a SubscriptionDataEventHeader through initHeader, optionally passing a
 * SubscriptionDataEventHeaderExtended2, and then calls streamOut. The header works out the total
 * event length in 4-byte words and switches to an extended layout when the length or event id is
 * too wide. It then appends the optional second extension after its own fields. Lengths count the
 * basic 16-byte header, the data padded to a word boundary, and every extension word.
 */
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules",
        "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Reviewed.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules",
        "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed.")]
    [SuppressMessage("ReSharper", "ArrangeThisQualifier")]
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
    [SuppressMessage("ReSharper", "CompareOfUnsignedExpressionWithZero")]
    [SuppressMessage("ReSharper", "EnforceSubstitutionTypeParameterNaming")]
    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    [SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeEvident")]
    [SuppressMessage("ReSharper", "RedundantExplicitArrayCreation")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class SubscriptionDataEvent
    {
        /// <summary>
        /// Four 4-byte words: source id, stream id, event time, and the word that holds the format,
        /// length and event id.
        /// </summary>
        public const int BASIC_EVENT_SIZE = 4 * 4;

        /// <summary>
        /// Encoding format codes; initHeader places the chosen code in the high nibble of the
        /// format byte, so a code must fit in four bits.
        /// </summary>
        public sealed class Format
        {
            public const int SELF_DESCRIBING = 0;
            public const int CLASSIC = 1;
            public const int CLASSIC_HYBRID = 2;
            public const int SCHEMA_BASED = 3;
            public const int RAW = 4;
            /// <summary>
            /// Alias with the same code as SCHEMA_BASED.
            /// </summary>
            public const int DICTIONARY_BASED = SCHEMA_BASED;
        }

        /// <summary>
        /// Bits 4 to 7 of the second-extension flag; each set bit adds one word after the flags
        /// word, and streamOut writes those words in this order.
        /// </summary>
        public enum Extended2Fields
        {
            E2_FIELD_SEQNO = 16,
            E2_FIELD_PUBLISHER_ID = 32,
            E2_FIELD_DATA_SOURCE_ID = 64,
            E2_FIELD_GROUP_ID = 128
        }

        // class SubscriptionDataEventHeaderExtended2
        public class SubscriptionDataEventHeaderExtended2
        {
            private int d_flagsAndLength;
            private int d_seqNo;
            private int d_publisherId;
            private int d_dataSourceId;
            private int d_groupId;
            private byte d_eventSubType;
            /// <summary>
            /// Says which optional fields are present; the publisher, data source and group ids are
            /// only ever set to 0 in this class.
            /// </summary>
            private int d_extended2Flag;

            public SubscriptionDataEventHeaderExtended2(int extended2Flag)
            {
                d_extended2Flag = extended2Flag;
                d_publisherId = 0;
                d_dataSourceId = 0;
                d_groupId = 0;
                d_eventSubType = 0;
            }

            public void setSequenceNumber(int seqNo)
            {
                d_seqNo = seqNo;
            }

            public void setEventSubType(byte subType)
            {
                d_eventSubType = subType;
            }

            public int getSequenceNumber()
            {
                return d_seqNo;
            }

            /// <summary>
            /// Valid only when at least one field bit is set and no bit outside bits 4 to 7 is set;
            /// for example, 48 passes, while 0 and 17 fail.
            /// </summary>
            public bool isValid()
            {
                return (d_extended2Flag != 0 && ((d_extended2Flag & 0xFFFFFF0F) == 0));
            }

            /// <summary>
            /// Counts set bits by clearing the lowest one on each pass: 48 (110000) becomes 32,
            /// then 0, giving 2.
            /// </summary>
            static int bitcount(int n)
            {
                int count = 0;
                while (n != 0)
                {
                    count++;
                    n &= (n - 1);
                }
                return count;
            }

            /// <summary>
            /// One flags word plus one word per present field, so flag 48 gives 3.
            /// </summary>
            public int numWords()
            {
                return bitcount(d_extended2Flag) + 1;
            }

            public void streamOut(ByteBufferOutputStream bbos)
            {
                // Flags word layout: the word count goes in bits 0-3, the field bits in 4-7 and
                // the subtype in 8-15; flag 48 with subtype 1 gives 3 | 48 | 256 = 307.
                d_flagsAndLength = numWords() | d_extended2Flag;
                d_flagsAndLength |= (int)(d_eventSubType << 8);

                bbos.WriteInt(d_flagsAndLength);
                // BASIC_EVENT_SIZE is 16, which is the same bit as E2_FIELD_SEQNO.
                if ((d_extended2Flag & BASIC_EVENT_SIZE) != 0)
                {
                    bbos.WriteInt(d_seqNo);
                }
                if ((d_extended2Flag & (int)Extended2Fields.E2_FIELD_PUBLISHER_ID) != 0)
                {
                    bbos.WriteInt(d_publisherId);
                }
                if ((d_extended2Flag & (int)Extended2Fields.E2_FIELD_DATA_SOURCE_ID) != 0)
                {
                    bbos.WriteInt(d_dataSourceId);
                }
                if ((d_extended2Flag & (int)Extended2Fields.E2_FIELD_GROUP_ID) != 0)
                {
                    bbos.WriteInt(d_groupId);
                }
            }
        };

        // class SubscriptionDataEventHeader
        public sealed class SubscriptionDataEventHeader
        {
            /// <summary>
            /// Layout of the format byte: the format code sits in the high nibble, EXTENSION_BIT
            /// marks the extra length/id word, and EXTENSION2_BIT marks the second extension.
            /// </summary>
            public const int FORMAT_SHIFT = 4;
            public const int FORMAT_MASK = 0xF0;
            public const int EXTENSION_BIT = 0x01;
            public const int FLAGS_BIT = 0x02;
            public const int EVENTID_MASK = 0xFFFF;
            public const int LENGTH_MASK = 0xFF;
            public const int EXTENSION2_BIT = 0x04;
            public int d_sourceId;
            public int d_streamId;
            public int d_eventTime;
            public byte d_formatNextension;
            public byte d_lengthNumWords;
            public short d_eventId;
            public short d_exLengthNumWords; 
            public short d_exEventId;
            public bool d_isExtended;
            public SubscriptionDataEventHeaderExtended2 d_extended2;
            /// <summary>
            /// Int copies of the second-extension field bits.
            /// </summary>
            public const int SEQUENCE_NUMBER_BIT = ((int)Extended2Fields.E2_FIELD_SEQNO); // 16
            public const int PUBLISHER_ID_BIT = ((int)Extended2Fields.E2_FIELD_PUBLISHER_ID); // 32
            public const int DATA_SOURCE_ID_BIT = ((int)Extended2Fields.E2_FIELD_DATA_SOURCE_ID); // 64
            public const int GROUP_ID_BIT = ((int)Extended2Fields.E2_FIELD_GROUP_ID); // 128

            public SubscriptionDataEventHeader()
            {
            }

            public void initHeader(int sourceId, int streamId, int eventTime,
                                   int eventId, int dataLength,
                                   int encodingFormat)
            {
                initHeader(sourceId, streamId, eventTime, eventId, dataLength, encodingFormat, null);
            }

            public void initHeader(int sourceId, int streamId, int eventTime,
                                   int eventId, int dataLength,
                                   int encodingFormat, SubscriptionDataEventHeaderExtended2 extended2)
            {
                bool isExtended = false;
                // Rounds the data up to a whole word: 5 bytes gives 3 padding bytes, so with the
                // 16-byte header the total is (16 + 5 + 3) / 4 = 6 words.
                int paddingBytes = (4 - (dataLength & 0x03)) & 0x03;

                int totalLength = (BASIC_EVENT_SIZE +
                                   dataLength +
                                   paddingBytes) / 4;

                // Cleared first so a reused header does not keep an extension from an earlier
                // call; an invalid extension is ignored and adds no words.
                d_extended2 = null;
                if (null != extended2 && extended2.isValid())
                {
                    d_extended2 = extended2;
                    int extended2NumWords = extended2.numWords();
                    totalLength += extended2NumWords;
                }

                // The length must fit in a byte and the id in 16 bits; otherwise one more word
                // holds their high parts, and that word is counted in the length.
                if ((eventId & ~0xFFFF) > 0 || (totalLength & ~0xFF) > 0)
                {
                    isExtended = true;
                    totalLength += 1;
                }

                d_streamId = streamId;
                d_sourceId = sourceId;
                d_eventTime = eventTime;

                // Only the low parts are stored here; for example, 301 words stores 45 here and 1
                // in d_exLengthNumWords.
                d_lengthNumWords = (byte)(totalLength & 0xFF);
                d_eventId = (short)(eventId & 0xFFFF);
                d_formatNextension = (byte)(encodingFormat << 4 & 0xF0);
                d_isExtended = isExtended;

                if (isExtended)
                {
                    d_formatNextension |= 0x01;
                    d_exLengthNumWords = (short)(totalLength >> 8);
                    d_exEventId = (short)(eventId >> 16);
                }

                if (null != extended2 && extended2.isValid())
                {
                    d_formatNextension |= EXTENSION2_BIT;
                }
            }

            /// <summary>
            /// Writes the header words only, in the order initHeader sized them; the data bytes
            /// counted in the length are not written by this method.
            /// </summary>
            public void streamOut(ByteBufferOutputStream bbos)
            {
                bbos.WriteInt(d_sourceId);
                bbos.WriteInt(d_streamId);
                bbos.WriteInt(d_eventTime);
                bbos.WriteByte(d_formatNextension);
                bbos.WriteByte(d_lengthNumWords);
                bbos.WriteShort(d_eventId);

                if (d_isExtended)
                {
                    bbos.WriteShort(d_exLengthNumWords);
                    bbos.WriteShort(d_exEventId);
                }

                // d_extended2 is non-null only when it passed isValid in initHeader.
                if (null != d_extended2 && d_extended2.isValid())
                {
                    d_extended2.streamOut(bbos);
                }
            }
        };
    }
}
