using System.Diagnostics;
using Talrotrolp.Bravelor.impl.infr.io;
namespace Talrotrolp.Bravelor.impl.infr.msg {
    /// <summary>
    /// Parses the per-tick header from a stream. Fields not present in a given tick keep their
    /// values from earlier parses, because reset does not clear them.
    /// </summary>
    internal sealed class SubscriptionDataTickHeader {
        // The header is encoded in a sequence of one or more 32-bit words.  Unless otherwise
        // specified, bits that are not explicitly allocated are reserved and should always be
        // zero and never used in any other way.  Ticks are always aligned on a 32-bit word
        // boundary.  Unassigned bits cannot be interpreted.
        //
        //     0     1     2     3     4     5     6     7  
        //  ---+-----⊦-----+-----+------------+--⊦-----+-----+-----+
        //   0 |     stream      sequence number              \
        //  ---+--                                             \
        //   8 |--    stream      sequence number               \ 
        //  ---+  ------+-----------------+--⊦--+-----------+  \
        //  16 |  event time       | fmt |ext| tick length    |   \
        //  ---+-------------------+--+-----⊦--+--------------+    \
        //  20+|  tick id          | 0|subtyp| message full   |    /
        //  ---+--+--------+-------+--+-----⊦--+--------------+   /<------< condtionally present
        //  24 |R |recaplvl| 0          |event subtype        |  /
        //  ---+--+--------+--+-⊦--------+-+-------------+-⊥--+ /
        //  28 |     sequence number in stream             |//
        //  ---+--⊦--------+--⊦--+----+----∨----+-----+----⊦---+   
        //  32 |      publisher ID                         |
        //  ---+--⊦--------+--⊦--+----+----∨----+-----+----⊦---+   
        //  36 |      data source ID                       |
        //  ---+--⊦--------+--⊦--+----+----∨----+-----+----⊦---+   
        //  40 |      group ID                             |
        //  ---+-----------+-----+----+---------+-----+-⊥---+
        //  44

        // "stream" is the unique id for the stream. In version 10 and higher, it is 8 bytes.
        // In versions 8 and 9, it is 7 bytes with the least significant byte ignored.

        // "sequence number" 4 bytes in version 9 or higher; 3 bytes in version 8; ignored
        // in older versions.

        // "event time" is the system time when this message was sent from the server
        // (exchange in the case of event forwarders, the publisher for publishers,
        // the replay agent for history sources).  It is specified in milliseconds since
        // midnight UTC.  In version 7 or lower, this was implicit from received time.

        // "tick format" indicating the format of the data in the tick.
        public const byte SELF_DESCRIBING = 0;
        public const byte CLASSIC = 1;
        public const byte CLASSIC_HYBRID = 2;
        public const byte SCHEMA_BASED = 3;
        public const byte RAW = 4;

        // "tick length" is the total length of the message in 4-byte words, including the
        // header.

        // "tick id" is the incrementing id for this message.  This is implicit in version 7
        // or lower.

        // "Event Subtype" is the event subtype: applies to event publisher and event
        // forwarder messages only.

        // "Recap Level" see below

        public const byte RECAP_FRAGMENT_NONE = 0;
        public const byte RECAP_START = 1;
        public const byte RECAP_INTERMEDIATE = 2;
        public const byte RECAP_END = 3;

        // "Sequence Number Sequence" is an incrementing number for each message delivered on
        // a subscription.  (Recaps in the case of last-value-caching are assumed to have the
        // same number as the "real messages").

        // "Publisher ID" and Data "Source ID" can be used by the API to identify the different
        // Publishers and Application IDs that send to builder. 
        // The Publisher is the unique ID of the sender, and the source ID is the unique ID of
        // the publisher of the original data.  For legacy (classic) market data these indicate
        // that the data was sent by the Exchange.

        // "Group ID" is a reserved field used by exchanges in classic market data.

        private const byte FORMAT_SHIFT = 4;
        /// <summary>
        /// The format code sits in the upper four bits of the flags byte, giving values 0 to 15.
        /// </summary>
        private const byte FORMAT_MASK = (byte)(15 << FORMAT_SHIFT);
        private const byte EXTENSION_BIT = 1;
        private const int EXTENSION2_BIT = 4;
        public const int SEQUENCE_NUMBER_BIT = 16;
        public const int PUBLISHER_ID_BIT = 32;
        public const int DATA_SOURCE_ID_BIT = 64;
        public const int GROUP_ID_BIT = 128;
        public const byte EVENT_SUBTYPE_SHIFT = 8;
        /// <summary>
        /// Two bits at positions 8 and 9, so the event subtype ranges from 0 to 3.
        /// </summary>
        public const int EVENT_SUBTYPE_MASK = (3 << EVENT_SUBTYPE_SHIFT);
        
        // Header length in bytes
        private const int BASIC_HEADER_LENGTH = 16;
        private const int EXTENDED_HEADER_LENGTH = 20;

        // Size of a header word in bytes
        private const int WORD_SIZE = 4;

        public SubscriptionDataTickHeader() {
            reset();
        }

        /// <summary>
        /// Leaves the sequence, publisher, source, group, header length and data length fields
        /// untouched.
        /// </summary>
        public void reset() {
            d_streamId = 0;   
            d_eventTime = 0;
            d_formatCode = 0;
            d_isExtended = false;
            d_lengthNumWords = 0;     
            d_tickId = 0;
            d_eventSubType = 0;
        }

        public long streamId() {
            return d_streamId;
        }

        public int eventTime() {
            return d_eventTime;
        }

        public byte formatCode() {
            return d_formatCode;
        }

        /// <summary>
        /// Reports only 16 or 20 and ignores optional words from extension 2; d_headerLength
        /// carries the full size.
        /// </summary>
        public int headerLength() {
            return d_isExtended ? EXTENDED_HEADER_LENGTH : BASIC_HEADER_LENGTH;
        }

        public int length() {
            return d_lengthNumWords * WORD_SIZE;
        }

        public int dataLength() {
            return d_dataLength;
        }

        public int tickId() {
            return d_tickId;
        }

        public int sequenceNumber() {
            return d_sequenceNumber;
        }

        public int publisherId() {
            return d_publisherId;
        }

        public int dataSourceId() {
            return d_dataSourceId;
        }

        public int groupId() {
            return d_groupId;
        }

        public int eventSubType() {
            return d_eventSubType;
        }

        public void streamIn(ByteBufferInputStream bbis) {
            d_streamId = bbis.readLong();
            d_eventTime = bbis.readInt();
            byte uByte = bbis.readByte();

            d_formatCode = (byte)((uByte & FORMAT_MASK) >> FORMAT_SHIFT);
                    
            // The extended form uses a 24-bit word count and a 32-bit tick id split across several
            // reads, so the read order must stay as it is.
            if ((EXTENSION_BIT & uByte) != 0) {
                d_isExtended = true;

                // Read these as signed because we need to retain the
                // low order bits in the same sequence for use as an
                // unsigned int later.

                byte msB   = bbis.readByte();
                short segN   = bbis.readShort();
                short msW    = bbis.readShort();
                short lsW    = bbis.readShort();

                // Combines the read bytes into the word count: msW 0x0001 with msB 0x02 gives
                // 0x0102, which is 258 words.
                d_lengthNumWords = (msW << 8) | (ushort)msB;
                // The ushort cast strips sign extension, so segN -1 contributes 0xFFFF to the low
                // half.
                d_tickId = lsW << 16 | (ushort)segN;

                d_headerLength = EXTENDED_HEADER_LENGTH;
            } else {
                d_isExtended = false;
                // The basic form uses a one-byte word count and a 16-bit tick id.
                d_lengthNumWords = bbis.readByte();
                d_tickId = bbis.readUshort();
                d_headerLength = BASIC_HEADER_LENGTH;
            }

            // Each optional field adds one 4-byte word, read in a fixed flag order: sequence,
            // publisher, source, group.
            if (0 != (uByte & EXTENSION2_BIT)) {
                d_headerLength += WORD_SIZE;
                d_extension2Header = bbis.readInt();
                d_eventSubType = (byte)((d_extension2Header & EVENT_SUBTYPE_MASK) >> EVENT_SUBTYPE_SHIFT);

                if (0 != (d_extension2Header & SEQUENCE_NUMBER_BIT)) {
                    d_headerLength += WORD_SIZE;
                    d_sequenceNumber = bbis.readInt();
                }

                if (0 != (d_extension2Header & PUBLISHER_ID_BIT)) {
                    d_headerLength += WORD_SIZE;
                    d_publisherId = bbis.readInt();
                }

                if (0 != (d_extension2Header & DATA_SOURCE_ID_BIT)) {
                    d_headerLength += WORD_SIZE;
                    d_dataSourceId = bbis.readInt();
                }

                if (0 != (d_extension2Header & GROUP_ID_BIT)) {
                    d_headerLength += WORD_SIZE;
                    d_groupId = bbis.readInt();
                }
            }

            // Example: 10 words minus a 20-byte header gives 20 data bytes.
            d_dataLength = d_lengthNumWords * WORD_SIZE - d_headerLength;
            // A length smaller than the header triggers the assert; parsing still returns with a
            // negative data length.
            Trace.Assert(d_dataLength >= 0);
        }

        

        private long   d_streamId;        
        private int    d_eventTime;


        private byte   d_formatCode;

        private bool   d_isExtended;
        private int    d_lengthNumWords;
        private int    d_tickId;

        private int    d_extension2Header;

        private int    d_sequenceNumber;
        private int    d_publisherId;
        private int    d_dataSourceId;
        private int    d_groupId;
        private int    d_headerLength;
        private int    d_dataLength;
        private byte   d_eventSubType;
    };
}
