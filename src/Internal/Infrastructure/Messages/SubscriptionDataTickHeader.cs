/*
 * Parses the fixed header at the front of a subscription data tick from a byte stream and serves
 * its fields through accessor methods. streamIn reads the stream id and event time, then one flag
 * byte: its upper nibble is the format code, bit 0 picks the 16- or 20-byte basic layout, and bit
 * 2 adds an extended header. From these it derives the header and payload byte lengths. It returns
 * false when the declared total length is shorter than the header, and it throws when the extended
 * header holds an undefined enum value.
 */
using System;
using System.Linq;

using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal sealed class SubscriptionDataTickHeader
    {
        /// <summary>
        /// Format codes taken from the upper four bits of the flag byte; only SELF_DESCRIBING is
        /// tested in this class.
        /// </summary>
        public const byte SELF_DESCRIBING = 0;
        public const byte CLASSIC = 1;
        public const byte CLASSIC_HYBRID = 2;
        public const byte SCHEMA_BASED = 3;
        public const byte RAW = 4;

        /// <summary>
        /// Byte size of the basic layout: 8-byte stream id, 4-byte event time, flag byte, 1-byte
        /// length and 2-byte tick id.
        /// </summary>
        public const int BASIC_HEADER_LENGTH = 16;

        // Private data members
        private long d_streamId;
        private int d_eventTime;
        private byte d_formatCode;
        private bool d_isExtended2;
        private int d_lengthNumWords; // (header+data length)/4
        private int d_tickId;

        private int d_sequenceNumber;
        private int d_publisherId;
        private int d_dataSourceId;
        private int d_groupId;
        /// <summary>
        /// Whole header size in bytes, 16 or 20 plus any extended header; set only by streamIn.
        /// </summary>
        private int d_headerLength;
        private int d_dataLength;

        public SubscriptionDataTickHeader()
        {
            Reset();
        }

        public bool IsSelfDescribing
        {
            get
            {
                return d_formatCode == SELF_DESCRIBING;
            }
        }

        public RecapSubType RecapSubType
        {
            get;
            private set;
        }

        public InitPaintType InitPaintType
        {
            get;
            private set;
        }

        public void Reset()
        {
            d_streamId = 0;
            d_eventTime = 0;
            d_formatCode = 0;
            d_isExtended2 = false;
            d_lengthNumWords = 0;
            d_tickId = 0;
            RecapSubType = RecapSubType.RecapTypeNotSet;
            InitPaintType = InitPaintType.NotInitPaint;
        }

        public long streamId()
        {
            return d_streamId;
        }

        public int eventTime()
        {
            return d_eventTime;
        }

        public byte formatCode()
        {
            return d_formatCode;
        }

        public int headerLength()
        {
            return d_headerLength;
        }

        /// <summary>
        /// The wire stores the total size in 4-byte words, so 10 words gives 40 bytes.
        /// </summary>
        public int length()
        {
            return d_lengthNumWords * 4;
        }

        public int dataLength()
        {
            return d_dataLength;
        }

        public int tickId()
        {
            return d_tickId;
        }

        public int sequenceNumber()
        {
            return d_sequenceNumber;
        }

        public int publisherId()
        {
            return d_publisherId;
        }

        public int dataSourceId()
        {
            return d_dataSourceId;
        }

        public int groupId()
        {
            return d_groupId;
        }

        /// <summary>
        /// InitPaintType changes only in the extended-header branch of streamIn, so this can become
        /// true only there.
        /// </summary>
        public bool isInitPaint()
        {
            return InitPaintType != InitPaintType.NotInitPaint;
        }

        public bool isExtended2()
        {
            return d_isExtended2;
        }

        public Boolean streamIn(ByteBufferInputStream bbis)
        {
            d_streamId = bbis.ReadLong();
            d_eventTime = bbis.ReadInt();
            // Bit 0 selects the 20-byte layout and bit 2 flags an extended header after the basic
            // one.
            byte b = bbis.ReadByte();
            d_formatCode = (byte)((b & 0xF0) >> 4);
            if ((b & 0x01) != 0)
            {
                // In the 20-byte layout the length is 24 bits, le high and b1 low, and the tick id
                // is 32 bits, ti2 high and ti1 low. Example: le 0x0001 and b1 0x10 give 0x110,
                // which is 272 words or 1088 bytes.
                byte b1 = bbis.ReadByte();
                UInt16 ti1 = bbis.ReadUnsignedShort();
                UInt16 le = bbis.ReadUnsignedShort();
                UInt16 ti2 = bbis.ReadUnsignedShort();
                d_lengthNumWords = (le << 8) | b1;
                d_tickId = (ti2 << 16) | ti1;
                d_headerLength = 20;
            }
            else
            {
                d_lengthNumWords = bbis.ReadByte();
                d_tickId = bbis.ReadUnsignedShort();
                d_headerLength = 16;
            }
            if ((b & 0x4) != 0)
            {
                d_isExtended2 = true;
                // Skip is given this start position and the declared length, not the number of
                // optional ints the flags below caused to be read.
                int startOfHeader = bbis.Position;

                int extHdrHeader = bbis.ReadInt();
                // The low nibble counts 4-byte words, so 2 adds 8 bytes to the header length.
                int extHdrLength = extHdrHeader & 0x0F;
                extHdrLength *= 4; // in byte units

                d_headerLength += extHdrLength;

                // Bits 8-9 give the recap subtype and bits 10-11 the init-paint type. A value the
                // enum does not define makes the converter throw InvalidOperationException, so
                // streamIn ends with an exception rather than false.
                byte eventSubType = (byte)((extHdrHeader & 0x300) >> 8);
                RecapSubType = ToRecapType(eventSubType);

                byte initPaint = (byte)((extHdrHeader & 0xC00) >> 10);
                InitPaintType = ToInitPaintType(initPaint);

                // Bits 4-7 each flag one optional 4-byte field, read in this fixed order: sequence
                // number, publisher id, data source id, group id.
                if ((extHdrHeader & 0x10) != 0)
                {
                    d_sequenceNumber = bbis.ReadInt();
                }

                if ((extHdrHeader & 0x20) != 0)
                {
                    d_publisherId = bbis.ReadInt();
                }

                if ((extHdrHeader & 0x40) != 0)
                {
                    d_dataSourceId = bbis.ReadInt();
                }

                if ((extHdrHeader & 0x80) != 0)
                {
                    d_groupId = bbis.ReadInt();
                }

                bbis.Skip(startOfHeader, extHdrLength);
            }
            else
            {
                d_isExtended2 = false;
            }
            // Example: 5 words is 20 bytes, and with the 16-byte basic header that leaves 4 data
            // bytes. Adding an 8-byte extended header gives -4, and the tick is rejected.
            d_dataLength = d_lengthNumWords * 4 - d_headerLength;
            if (d_dataLength < 0)
            {
                return false;
            }
            return true;
        }

        private static RecapSubType ToRecapType(byte value)
        {
            if (!Enum.IsDefined(typeof(RecapSubType), (int)value))
            {
                string message = String.Format(
                        "{0} is not defined in {1}.",
                        value,
                        nameof(RecapSubType));
                throw new InvalidOperationException(message);
            }
            return (RecapSubType)value;
        }

        private static InitPaintType ToInitPaintType(byte value)
        {
            if (!Enum.IsDefined(typeof(InitPaintType), (int)value))
            {
                string message = String.Format(
                        "{0} is not defined in {1}.",
                        value,
                        nameof(InitPaintType));

                throw new InvalidOperationException(message);
            }

            return (InitPaintType)value;
        }

        /// <summary>
        /// These match the literal masks for bits 8-11 and the 20-byte layout size used in
        /// streamIn.
        /// </summary>
        public const int EVENT_SUBTYPE_MASK = 0x300;
        public const int INIT_PAINT_MASK = 0xC00;
        private const int EXTENDED_HEADER_LENGTH = 20;
        private const int EXTENDED2_HEADER_LENGTH_MASK = 0x0F;
    }
}
