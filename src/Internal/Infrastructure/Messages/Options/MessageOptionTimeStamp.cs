/*
 * Carries one long timestamp in two data words after the base header. It is built either from a
 * value, with type 22, or from a RawOption, whose type and word count it keeps.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    internal class MessageOptionTimeStamp : MessageOption
    {
        private long d_timeStamp;

        private const int NUM_WORDS = 2;

        public MessageOptionTimeStamp(long timeStamp)
            : base(22, NUM_WORDS)
        {
            d_timeStamp = timeStamp;
        }

        public virtual long timeStamp()
        {
            return d_timeStamp;
        }

        /// <summary>
        /// Takes an int, so values outside the int range can only be set through the constructor.
        /// </summary>
        public virtual void setTimeStamp(int timeStamp)
        {
            d_timeStamp = timeStamp;
        }

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            bbos.WriteLong(d_timeStamp);
        }

        /// <summary>
        /// Reads only the data long, not the header, as the RawOption constructor below requires
        /// for the raw data bytes.
        /// </summary>
        public override void streamIn(ByteBufferInputStream bbis)
        {
            d_timeStamp = bbis.ReadLong();
        }

        public MessageOptionTimeStamp(RawOption rawOption)
            : base(rawOption.type(), rawOption.optionDataNumWords())
        {
            var stream = new ByteBufferInputStream(ByteBuffer.Wrap(rawOption.data()));
            streamIn(stream);
        }
    }
}
