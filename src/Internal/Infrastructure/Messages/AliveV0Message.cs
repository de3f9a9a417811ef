/*
 * A keep-alive message made only of a short v0 header, preset to type ALIVE and service code
 * STATUS. Streaming out writes just that header, and streaming in accepts only an ALIVE packet.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class AliveV0Message : ByteBufferStreamable
    {
        public AliveV0Message()
        {
            d_header = new BbcommV0MessageShortHeader();
            d_header.setPacketType(MessageType.ALIVE);
            d_header.setServiceCode(BbcommServiceCode.STATUS);
        }

        public void streamIn(ByteBufferInputStream bbis)
        {
            d_header.streamIn(bbis);

            // The whole header is read before this check, so a wrong type throws after its bytes
            // are consumed. The service code read in is not checked.
            if (d_header.packetType() != MessageType.ALIVE)
            {
                throw new System.IO.IOException("Received invalid packettype: "
                        + d_header.packetType());
            }
        }

        public void streamOut(ByteBufferOutputStream bbos)
        {
            d_header.streamOut(bbos);
        }

        private BbcommV0MessageShortHeader d_header;
    }
}
