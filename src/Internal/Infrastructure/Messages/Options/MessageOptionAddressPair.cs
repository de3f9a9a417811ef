/*
 * Describes an option that carries a source and destination address and port, and serializes them
 * after the header written by the base option. The constructor stores the two address arrays by
 * reference, so later changes to the caller's arrays show up in the next streamOut. The getters
 * return those same arrays rather than copies.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Utils;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    internal class MessageOptionAddressPair : MessageOption
    {

        public MessageOptionAddressPair(byte[] fromAddr,
                                byte[] toAddr,
                                int fromPort,
                                int toPort)
            : base(1, NUM_WORDS)
        {
            d_fromAddr = fromAddr;
            d_fromPort = fromPort;
            d_toAddr = toAddr;
            d_toPort = toPort;
        }

        public virtual byte[] fromAddr()
        {
            return d_fromAddr;
        }

        public virtual byte[] toAddr()
        {
            return d_toAddr;
        }

        public virtual int fromPort()
        {
            return d_fromPort;
        }

        public virtual int toPort()
        {
            return d_toPort;
        }

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            // Only the first NumIPv4Bytes bytes of each address array are written. The order is
            // from-address, to-address, from-port, to-port, and any reader must consume the fields
            // in that same order.
            bbos.WriteBytes(d_fromAddr, 0, IPAddressUtility.NumIPv4Bytes);
            bbos.WriteBytes(d_toAddr, 0, IPAddressUtility.NumIPv4Bytes);
            bbos.WriteInt(d_fromPort);
            bbos.WriteInt(d_toPort);

        }

        // DATA
        private const int NUM_WORDS = 4;
        private byte[] d_fromAddr;
        private byte[] d_toAddr;
        private int d_fromPort;
        private int d_toPort;
    }

}
