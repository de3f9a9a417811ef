/*
 * Holds a from/to address pair with ports as a message option, and serializes it after the base
 * option header.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg.options {
    using Talrotrolp.Bravelor.impl.infr.io;
    internal class MessageOptionAddressPair : MessageOption {
        private const int NUM_WORDS = 4;
        private byte[] d_fromAddr;
        private byte[] d_toAddr;
        private int    d_fromPort;
        private int    d_toPort;
        /// <summary>
        /// Stores the address arrays by reference, so later changes to the caller's arrays show up
        /// in what streamOut writes.
        /// </summary>
        public MessageOptionAddressPair(byte[] fromAddr, byte[] toAddr, int fromPort, int toPort) : base(1, NUM_WORDS) {
            d_fromAddr = fromAddr;
            d_fromPort = fromPort;
            d_toAddr = toAddr;
            d_toPort = toPort;
        }
        public virtual byte[] fromAddr() {
            return d_fromAddr;
        }
        public virtual byte[] toAddr() {
            return d_toAddr;
        }
        public virtual int fromPort() {
            return d_fromPort;
        }
        public virtual int toPort() {
            return d_toPort;
        }
        public override void streamOut(ByteBufferOutputStream bbos) {
            // The base header is written first; then only the first NUM_WORDS (4) bytes of each
            // address, followed by fromPort and toPort as ints, in that order.
            base.streamOut(bbos);
            bbos.writeBytes(d_fromAddr, 0, MessageOptionAddressPair.NUM_WORDS);
            bbos.writeBytes(d_toAddr,   0, MessageOptionAddressPair.NUM_WORDS);
            bbos.writeInt(d_fromPort);
            bbos.writeInt(d_toPort);
        }
    }
}
