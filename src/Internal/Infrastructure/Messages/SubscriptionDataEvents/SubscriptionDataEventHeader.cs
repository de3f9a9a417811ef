/*
 * Builds and writes the binary header of a subscription data event. InitHeader computes the total
 * event length in 4-byte words and packs the format and extension flags into one byte. It also
 * decides whether an extended length/event-ID word and an optional extended2 block are needed.
 * StreamOut then writes the stored values in wire order, so InitHeader must run before it.
 * SubscriptionDataEventHeaderExtended2 carries optional sequence-number and host-ID ints chosen by
 * flag bits within 0xF0, and reports its own word count, which InitHeader adds to the length.
 */
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionDataEvents
{
    internal sealed class SubscriptionDataEventHeader
    {
        /// <summary>
        /// Sixteen bytes: three ints (sourceId, streamId, eventTime), the format byte, the length
        /// byte and a 16-bit event ID, matching the first six writes in StreamOut.
        /// </summary>
        public const int BasicEventSize  = 16;
			
        public const int FormatShift = 4;
        /// <summary>
        /// The format occupies bits 4 to 7 of formatNextension, leaving the low nibble for
        /// ExtensionBit and Extension2Bit. For example, format 3 becomes 0x30, or 0x31 when
        /// extended.
        /// </summary>
        public const int FormatMask = 0xF << FormatShift;

        public const int ExtensionBit  = 0x01;
        public const int FlagsBit  = 0x02;

        public const int EventidMask   = 0xFFFF;
        public const int LengthMask   = 0xFF;

        public const int Extension2Bit = 0x04;
            
        /// <summary>
        /// These bits select which optional ints Extended2 writes and in what order: 0x10 is
        /// written first and 0x80 last.
        /// </summary>
        public const int SequenceNumberBit = 0x10;
        public const int PublisherIdBit    = 0x20;
        public const int DataSourceIdBit   = 0x40;
        public const int GroupIdBit        = 0x80;            
            
        public const int EventSubtypeShift = 8;
        public const int InitPaintShift = 10;

        public SubscriptionDataEventHeader() { }
        
        int sourceId;
        int streamId;
        int eventTime;

        byte formatNextension;

        byte lengthNumWords;
        short eventId;

        short exLengthNumWords;
        short exEventId;

        bool isExtended = false;

        /// <summary>
        /// Passes a null extended2, so the header carries no extended2 block and no 0x04 bit.
        /// </summary>
        public void InitHeader(
            int sourceId,
            int streamId,
            int eventTime,
            int eventId,
            int dataLength,
            int encodingFormat)
        {

            InitHeader(sourceId, streamId, eventTime, eventId, dataLength,
                       encodingFormat, (SubscriptionDataEventHeaderExtended2) null /*no extension*/);
        }
        
        SubscriptionDataEventHeaderExtended2 extended2;
        
        public void InitHeader(
            int sourceId,
            int streamId,
            int eventTime,
            int eventId,
            int dataLength,
            int encodingFormat,
            SubscriptionDataEventHeaderExtended2 extended2)
        {
            bool isExtended = false;
            int padding = SystemUtilities.ComputeWordAlignedPaddingLength(dataLength);

            // The count covers the basic header, the data and the padding. For example, a 16-byte
            // header plus 40 data bytes with no padding gives 14 words. Integer division truncates
            // any remainder.
            int lengthNumWords = (BasicEventSize + dataLength + padding) / 4;
                
            // A block is kept only if IsValid holds, otherwise it is dropped. Its words are added
            // before the overflow test, so they count toward the 255-word limit of the length
            // byte.
            this.extended2 = null;
            if (extended2 != null && extended2.IsValid())
            {
                this.extended2 = extended2;
                int extended2NumWords = extended2.NumWords();
                lengthNumWords += extended2NumWords;
            }
                
            // Extends when eventId needs more than 16 bits or the word count more than 8 bits, and
            // adds one word for the two extra shorts. For example, 300 words becomes 301, stored
            // as low byte 45 plus high part 1 (1*256+45). A negative eventId masks to a negative
            // value, so it does not trigger this branch.
            if (0 < (eventId & ~0xFFFF) || 0 < (lengthNumWords & ~0xFF))
            {
                isExtended = true;
                lengthNumWords += 1;
            }

            this.streamId = streamId;
            this.sourceId = sourceId;
            this.eventTime = eventTime;

            this.lengthNumWords = (byte)(lengthNumWords & LengthMask);
            // Only the low 16 bits are kept here. The high bits survive only in exEventId when the
            // header is extended.
            this.eventId = (short)(eventId & EventidMask);

            formatNextension = (byte)((encodingFormat << FormatShift) & FormatMask);
            this.isExtended = isExtended;

            if (isExtended)
            {
                formatNextension |= ExtensionBit;
                exLengthNumWords = (short)(lengthNumWords >> 8);
                // For eventId 0x12345, eventId stores 0x2345 and exEventId stores 1.
                exEventId = (short)(eventId >> 16);
            }

            if (extended2 != null && extended2.IsValid())
            {
                formatNextension |= Extension2Bit;
            }
        }

        /// <summary>
        /// Writes the 16 basic bytes, then 4 extension bytes if extended, then the extended2 block
        /// if it is valid, which matches the word count computed in InitHeader.
        /// </summary>
        public void StreamOut(ByteBufferOutputStream bbos)
        {
            bbos.WriteInt(sourceId);
            bbos.WriteInt(streamId);
            bbos.WriteInt(eventTime);
            bbos.WriteByte(formatNextension);
            bbos.WriteByte(lengthNumWords);
            bbos.WriteShort(eventId);

            if (isExtended)
            {
                bbos.WriteShort(exLengthNumWords);
                bbos.WriteShort(exEventId);
            }

            //extended2 -- if present
            if (extended2 != null && extended2.IsValid())
            {
                extended2.StreamOut(bbos);
            }
        }
    }
    
    class SubscriptionDataEventHeaderExtended2
    {
        int flagsAndLength;                       // length in words, number of extensions and flags
        int seqNo;                                // local transport sequence number
        int publisherId;                          // publisher host id
        int dataSourceId;                         // data source hostid, publisherid for published page data
        int groupId;                              // group host id

        /// <summary>
        /// Sets all four optional bits, so NumWords is 5 and all four ints are written.
        /// </summary>
        public const int DefaultExtended2Flag = 0xf0;
        private int extended2Flag;            
        
        public SubscriptionDataEventHeaderExtended2()
            : this (DefaultExtended2Flag)
        {}

        public SubscriptionDataEventHeaderExtended2(int extended2Flag)
        {
            this.extended2Flag = extended2Flag;
            this.publisherId = 0;
            this.dataSourceId = 0;
            this.groupId = 0;
        }

        public RecapSubType RecapSubType { get; set; }
        public InitPaintType InitPaintType {get; set;}

        public void SetSequenceNumber(int seqNo)
        {
            this.seqNo = seqNo;
        }
        
        public void SetDataSourceId(int dataSourceId)
        {
            this.dataSourceId = dataSourceId;
        }
        public int GetSequenceNumber()
        {
            return seqNo;
        }

        public void SetGroupId(int groupId)
        {
            this.groupId = groupId;
        }

        public void SetPublisherId(int publisherId)
        {
            this.publisherId = publisherId;
        }
            

        /// <summary>
        /// Valid only if at least one bit is set and none falls outside 0xF0. For example, 0x30 is
        /// valid, while 0 and 0x01 are not.
        /// </summary>
        public bool IsValid()
        {
           return  extended2Flag != 0 && (extended2Flag & ~0xf0) == 0; 
        }

        /// <summary>
        /// One word for flagsAndLength plus one per set flag bit, so 0x30 gives 3.
        /// </summary>
        public int NumWords()
        {
            return Bitcount(extended2Flag) + 1;
        }

        public void StreamOut(ByteBufferOutputStream bbos)
        {
            // NumWords is at most 5, so it fits below bit 4 and does not collide with the flag
            // bits. With 0xF0, and if neither ToExtended2Flag call adds bits, the value is 0xF5.
            flagsAndLength = NumWords() | extended2Flag;

            flagsAndLength |= RecapSubType.ToExtended2Flag();
            flagsAndLength |= InitPaintType.ToExtended2Flag();

            bbos.WriteInt(flagsAndLength);

            if ((extended2Flag & SubscriptionDataEventHeader.SequenceNumberBit) != 0)
            {
                bbos.WriteInt(seqNo);
            }
            if ((extended2Flag & SubscriptionDataEventHeader.PublisherIdBit) != 0)
            {
                bbos.WriteInt(publisherId);
            }
            if ((extended2Flag & SubscriptionDataEventHeader.DataSourceIdBit) != 0)
            {
                bbos.WriteInt(dataSourceId);
            }
            if ((extended2Flag & SubscriptionDataEventHeader.GroupIdBit) != 0)
            {
                bbos.WriteInt(groupId);
            }
        }
            
        /// <summary>
        /// Each n &amp;= n - 1 clears the lowest set bit, so the loop runs once per set bit. For
        /// example, 0xF0 becomes 0xE0, then 0xC0, then 0x80, then 0, for a count of 4.
        /// </summary>
        static int Bitcount(int n)
        {
            int count = 0;
            while (n != 0)
            {
                count++;
                n &= (n - 1);
            }
            return count;
        }
    }
}
