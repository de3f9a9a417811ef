/*
 * Carries one int timeout in a type 2 option of one data word, written after the base header. The
 * class adds no streamIn of its own.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    internal class MessageOptionTimeout : MessageOption
    {
        private int d_timeout;
        private const int NUM_WORDS = 1;

        public MessageOptionTimeout(int timeout)
            : base(2, NUM_WORDS)
        {
            d_timeout = timeout;
        }

        public virtual int timeout()
        {
            return d_timeout;
        }

        public virtual void setTimeout(int timeout)
        {
            d_timeout = timeout;
        }

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            bbos.WriteInt(d_timeout);
        }
    }
}
