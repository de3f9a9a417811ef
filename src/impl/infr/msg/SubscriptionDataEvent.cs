/*
 * Defines the binary header of a subscription data event and its optional extended2 block.
 * initHeader computes the event's total length in 32-bit words from the 16-byte basic header, the
 * data length, its padding and the words of a valid extended2 block. It turns on the extension
 * words when the event id outgrows 16 bits or the word count outgrows 8 bits. streamOut then
 * writes, in fixed order, the basic header, the two extension shorts if needed and finally the
 * extended2 block. Format lists the encoding codes that go in the upper nibble of the format byte.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg
{

using System;

using Exception = System.Exception;

using ByteBufferOutputStream =
    Talrotrolp.Bravelor.impl.infr.io.ByteBufferOutputStream;

internal class SubscriptionDataEvent // class is not thread safe
{

    // CONSTANTS
    public const int BASIC_EVENT_SIZE = 16;

    public sealed class Format
    {
        public const int SELF_DESCRIBING = 0;
        public const int CLASSIC = 1;
        public const int CLASSIC_HYBRID = 2;
        public const int SCHEMA_BASED = 3;
        public const int RAW = 4;

        //obsolete
        public const int DICTIONARY_BASED = SCHEMA_BASED;
    }

    /// <summary>
    /// A flag word whose bits from Extended2Fields select which extra ints follow it.
    /// </summary>
    public class SubscriptionDataEventHeaderExtended2
    {
        private int d_flagsAndLength;
        private int d_seqNo;
        private int d_publisherId;
        private int d_dataSourceId;
        private int d_groupId;
        private byte d_eventSubType;
        private int d_extended2Flag;

        public SubscriptionDataEventHeaderExtended2(
            int extended2Flag)
        {
            this.d_extended2Flag = extended2Flag;
            this.d_publisherId = 0;
            this.d_dataSourceId = 0;
            this.d_groupId = 0;
            this.d_eventSubType = 0;
            return;
        }

        public void setSequenceNumber(
            int seqNo)
        {
            this.d_seqNo = seqNo;
        }

        public void setEventSubType(
            byte subType)
        {
            this.d_eventSubType = subType;
        }

        public int getSequenceNumber()
        {
            return this.d_seqNo;
        }

        public bool isValid()
        {
            // Valid only when at least one flag is set and no bit lies outside the four known
            // fields: 0x30 is valid, while 0 and 0x01 are not.
            return 0 != this.d_extended2Flag &&
                0 == (this.d_extended2Flag & ~(((int)Extended2Fields.E2_FIELD_SEQNO)|
                                               ((int)Extended2Fields.E2_FIELD_PUBLISHER_ID)|
                                               ((int)Extended2Fields.E2_FIELD_DATA_SOURCE_ID)|
                                               ((int)Extended2Fields.E2_FIELD_GROUP_ID)));
        }

        /// <summary>
        /// Each n &amp;= n-1 clears the lowest set bit, so the loop runs once per set bit: 0x30
        /// becomes 0x20, then 0, giving 2.
        /// </summary>
        private static int bitcount(
            int n)
        {
            int count = 0;
            while (0 != n) {
                ++count;
                n &= (n-1);
            }
            return count;
        }

        public int numWords()
        {
            // One word for the flag word itself plus one per included field, so flags 0x30 give 3.
            return bitcount(this.d_extended2Flag) + 1;
        }

        public void streamOut(
            ByteBufferOutputStream bbos)
        {
            // set length in note of extended2
            this.d_flagsAndLength = numWords() | this.d_extended2Flag;

            // Put event subtype in there
            this.d_flagsAndLength |= (d_eventSubType << 8);
            // The flag word packs the word count in the low bits (at most 5, below the first flag
            // bit 0x10), the field flags in 0x10 to 0x80 and the subtype in bits 8 to 15: flags
            // 0x10 with subtype 2 give 2 | 0x10 | 0x200 = 0x212.
            bbos.writeInt(this.d_flagsAndLength);
            // Fields are written in the same fixed order as the flag bits, so the reader can find
            // each one from the flag word alone.
            if (0 != (this.d_extended2Flag &
                      ((int)Extended2Fields.E2_FIELD_SEQNO))) {
                bbos.writeInt(this.d_seqNo);
            }
            if (0 != (this.d_extended2Flag &
                      ((int)Extended2Fields.E2_FIELD_PUBLISHER_ID))) {
                bbos.writeInt(this.d_publisherId);
            }
            if (0 != (this.d_extended2Flag &
                      ((int)Extended2Fields.E2_FIELD_DATA_SOURCE_ID))) {
                bbos.writeInt(this.d_dataSourceId);
            }
            if (0 != (this.d_extended2Flag &
                      ((int)Extended2Fields.E2_FIELD_GROUP_ID))) {
                bbos.writeInt(this.d_groupId);
            }
        }
    }

    public sealed class SubscriptionDataEventHeader
    {
        /// <summary>
        /// The encoding format goes in the top nibble of the format byte, and the low bits hold
        /// EXTENSION_BIT (1) and EXTENSION2_BIT (4).
        /// </summary>
        public const int FORMAT_SHIFT = 4;
        public const int FORMAT_MASK = 0xF0;
        public const int EXTENSION_BIT = 1;
        public const int FLAGS_BIT = 2;
        public const int EVENTID_MASK = 0xFFFF;
        public const int LENGTH_MASK = 0xFF;

        // extended2fields
        // event subtype
        public const int EXTENSION2_BIT = 4;

        // our own limitation
        public const int SEQUENCE_NUMBER_BIT = 0x10; // 4bits
        public const int PUBLISHER_ID_BIT = 0x20; // 5bits
        public const int DATA_SOURCE_ID_BIT = 0x40; // 6bits
        public const int GROUP_ID_BIT = 0x80; // 7bits

        // PUBLIC DATA
        public int d_sourceId; // Who send the event
        public int d_streamId; // Associated subscription
        public int d_eventTime; // Time when event generated
        public byte d_formatNextension;
        public byte d_lengthNumWords; // Length in NumWords (32b)
        public short d_eventId; // Maximum 16-bit eventId
        /// <summary>
        /// Holds the bits of the word count above the 8 bits kept in d_lengthNumWords.
        /// </summary>
        public short d_exLengthNumWords; // 256x larger than length
        public short d_exEventId; // MS 16-bits of eventId (32-bit total)
        public bool d_isExtended;
        public SubscriptionDataEventHeaderExtended2 d_extended2;

        public SubscriptionDataEventHeader()
        {
            return;
        }

        public void initHeader(
            int sourceId,
            int streamId,
            int eventTime,
            int eventId,
            int dataLength,
            int encodingFormat)
        {
            // Builds a header without an extended2 block.
            initHeader(sourceId, streamId, eventTime, eventId,
                       dataLength, encodingFormat, null);
        }

        public void initHeader(
            int sourceId,
            int streamId,
            int eventTime,
            int eventId,
            int dataLength,
            int encodingFormat,
            SubscriptionDataEventHeaderExtended2 extended2)
        {
            bool isExtended = false;
            // Determine length and if we need extended words
            int padding = (4 - (dataLength & 0x3)) & 0x3;
            int length = BASIC_EVENT_SIZE + dataLength + padding;
            int numWords = length / 4;

            // Cleared first so a reused header never streams a block left over from an earlier
            // event; an invalid block is ignored.
            this.d_extended2 = null;
            if (null != extended2 && extended2.isValid()) {
                this.d_extended2 = extended2;
                int extNumWord = extended2.numWords();
                numWords += extNumWord;
            }

            // A word count over 255 or an event id over 16 bits adds one word for the two
            // extension shorts: 300 words become 301, stored as low byte 45 and d_exLengthNumWords
            // 1.
            if ((eventId & ~EVENTID_MASK) > 0 ||
                (numWords & ~LENGTH_MASK) > 0) {
                isExtended = true;
                ++numWords;
            }
            this.d_isExtended = isExtended;
            // Fill out header
            this.d_streamId = streamId;
            this.d_sourceId = sourceId;
            this.d_eventTime = eventTime;
            this.d_lengthNumWords = (byte)(numWords & (LENGTH_MASK));
            this.d_eventId = (short)(eventId & (EVENTID_MASK));
            // The format is shifted into the top nibble, so format 3 becomes 0x30.
            this.d_formatNextension = (byte)(encodingFormat << FORMAT_SHIFT & FORMAT_MASK);

            if (isExtended) {
                this.d_formatNextension |= EXTENSION_BIT;
                this.d_exLengthNumWords = (short)(numWords >> 8);
                this.d_exEventId = (short)(eventId >> 16);
            }

            // Sets the bit only when d_extended2 was accepted above, so the flag and the streamed
            // block stay in agreement.
            if (null != extended2 && extended2.isValid()) {
                this.d_formatNextension |= EXTENSION2_BIT;
            }
        }

        public void streamOut(
            ByteBufferOutputStream bbos)
        {
            // These *must always* stream out this way, for endian agnosticity
            bbos.writeInt(this.d_sourceId);
            bbos.writeInt(this.d_streamId);
            bbos.writeInt(this.d_eventTime);
            bbos.writeByte(this.d_formatNextension);
            bbos.writeByte(this.d_lengthNumWords);
            bbos.writeShort(this.d_eventId);
            // The extension shorts are written only when initHeader set d_isExtended, keeping the
            // stream in line with the EXTENSION_BIT flag.
            if (this.d_isExtended) {
                bbos.writeShort(this.d_exLengthNumWords);
                bbos.writeShort(this.d_exEventId);
            }
            // The extended2 block always comes last, after any extension shorts.
            if (null != this.d_extended2 && this.d_extended2.isValid()) {
                this.d_extended2.streamOut(bbos);
            }
        }
    }

    /// <summary>
    /// These bits use the same values as the header's *_BIT constants and are tested against the
    /// extended2 flag word.
    /// </summary>
    public enum Extended2Fields
    {
        E2_FIELD_SEQNO = 0x10, // Sequence number included
        E2_FIELD_PUBLISHER_ID = 0x20, // publisher-id included
        E2_FIELD_DATA_SOURCE_ID = 0x40, // data source ID included
        E2_FIELD_GROUP_ID = 0x80 // Group ID included
    }
}
}
