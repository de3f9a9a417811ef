using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.nio.intf;

namespace Talrotrolp.Bravelor.impl.infr.nio
{
    /// <summary>
    /// A queued read: how many bytes it still waits for, and whether it was cancelled while its
    /// callback ran.
    /// </summary>
    internal sealed class ReadRequest
    {
        public int                          d_numNeeded;
        public bool                         d_isCancelled;

        public CbChannel.ReadCallback       d_readCb;
        public ByteBuffer                   d_buffer;

        public ReadRequest(
                int                        numBytes,
                CbChannel.ReadCallback     readCb)
        {
            d_numNeeded = numBytes;
            d_readCb = readCb;
            d_buffer = null;
        }
    }
}
