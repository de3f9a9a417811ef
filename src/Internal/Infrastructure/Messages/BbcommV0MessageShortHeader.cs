using System.Globalization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// Packet header
    ///
    /// This class represents a short header. All numeric values are
    /// coded as uint32. The mapping is pass through and checks are done
    /// only to make sure that users do not set incorrect values.

    internal class BbcommV0MessageShortHeader :
        ByteBufferStreamable
    {
        private const int SHORT_HEADER = 256;
        private const int HEADER_LEN = 24;

        /// <summary>
        /// Short header: six 4-byte fields, 6 * 4 = 24 bytes.
        /// </summary>
        private MessageType cPacketType = 0;
        private long cPacketLen = 0;
        private long cPacketId = 0;
        private long cPacketServiceFlags = 0;
        private long cPacketMisc = 0;
        private long cPacketServiceCode = 0;

        // Creates a short v0 header.
        public BbcommV0MessageShortHeader()
        {
            cPacketLen = HEADER_LEN;
            // New headers always carry the SHORT_HEADER flag so streamIn on the far side accepts
            // them.
            cPacketServiceFlags = SHORT_HEADER;
        }

        /// Gets type of message.
        public MessageType packetType()
        {
            return cPacketType;
        }

        /// Gets Total number of bytes in the packet inclusive of the
        /// header.
        public long packetLen()
        {
            return cPacketLen;
        }

        /// Gets Identification number of a packet.
        public long packetId()
        {
            return cPacketId;
        }

        /// Gets See BbcommV0MessageHeaderDefine for
        /// packet options. These options can be combined by
        /// using a bitwise OR.
        public long serviceFlags()
        {
            return cPacketServiceFlags;
        }

        /// Gets miscellaneous services that do not have a service code.
        public long misc()
        {
            return cPacketMisc;
        }

        /// Gets Service code which goes with the service flags.
        /// The specified service code must be registered otherwise
        /// the packet does not reach its intended recipient.
        /// @returns service code.
        public long serviceCode()
        {
            return cPacketServiceCode;
        }

        /// Sets type of message.
        public void setPacketType(MessageType packetType)
        {
            cPacketType = packetType;
        }

        /// Sets total number of bytes in the packet inclusive of the
        /// header.
        public void setPacketLen(long packetLen)
        {
            cPacketLen = System.Convert.ToUInt32(packetLen);
        }

        /// Sets identification number of a packet.
        public void setPacketId(long packetId)
        {
            cPacketId = System.Convert.ToUInt32(packetId);
        }

        /// Sets packet options. See BbcommV0MessageHeaderDefine
        /// for more details.
        /// @param serviceFlags unsigned integer
        public void setServiceFlags(long serviceFlags)
        {
            // The SHORT_HEADER bit is always ORed in, so callers cannot clear it.
            cPacketServiceFlags = System.Convert.ToUInt32(serviceFlags | SHORT_HEADER);
        }

        /// Sets miscellaneous services that do not have a service code.
        public void setMisc(long misc)
        {
            cPacketMisc = System.Convert.ToUInt32(misc);
        }

        /// Sets service code
        public void setServiceCode(long serviceCode)
        {
            cPacketServiceCode = System.Convert.ToUInt32(serviceCode);
        }

        /// Streams contents of this object in from the specified
        /// ByteBufferInputStream.
        public void streamIn(ByteBufferInputStream bbis)
        {
            cPacketType = (MessageType)(uint)bbis.ReadInt();
            // ReadInt returns a signed int, so a field above int.MaxValue is stored here as a
            // negative long; streamOut writes back the same bits.
            cPacketLen = bbis.ReadInt();
            cPacketId = bbis.ReadInt();
            cPacketServiceFlags = bbis.ReadInt();

            // A clear SHORT_HEADER bit means a long header, so reading stops before the misc and
            // service code fields.
            if ((cPacketServiceFlags & SHORT_HEADER) == 0)
            {
                throw new System.IO.IOException("Short Header expected");
            }

            cPacketMisc = bbis.ReadInt();
            cPacketServiceCode = bbis.ReadInt();
        }

        /// Streams contents of this object out to the specified
        /// ByteBufferOutputStream.
        public void streamOut(ByteBufferOutputStream bbos)
        {
            bbos.WriteInt((int)System.Convert.ToUInt32(cPacketType, CultureInfo.InvariantCulture));
            bbos.WriteInt(unchecked((int)cPacketLen));
            bbos.WriteInt(unchecked((int)cPacketId));
            bbos.WriteInt(unchecked((int)cPacketServiceFlags));
            bbos.WriteInt(unchecked((int)cPacketMisc));
            bbos.WriteInt(unchecked((int)cPacketServiceCode));
        }
    }
}
