/*
 * Tracks one queued write: the buffers to send, the callback to notify and the index of the buffer
 * being sent. currentBuffer returns that buffer, or null once the index passes the end. next
 * advances the index and reports whether a buffer remains, which endWriteCallback uses to decide
 * when the request is finished.
 */
using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.nio.intf;

namespace Talrotrolp.Bravelor.impl.infr.nio
{
    internal sealed class WriteRequest
    {
        public ByteBuffer []                     d_writeBufferArray;
        public CbChannel.WriteCallback           d_writeCb;
        public int                               d_currentBuffer;

        public WriteRequest(
                ByteBuffer [] writeBufferArray,
                CbChannel.WriteCallback writeCb)
        {
            d_writeBufferArray = writeBufferArray;
            d_writeCb = writeCb;
            d_currentBuffer = 0;
        }

        public ByteBuffer currentBuffer()
        {
            if (d_writeBufferArray.Length > d_currentBuffer) {
                return d_writeBufferArray[d_currentBuffer];
            }
            return null;
        }

        public bool next()
        {
            ++d_currentBuffer;
            return (d_writeBufferArray.Length > d_currentBuffer);
        }
    }
}
