/*
 * Holds a message option that carries one 64-bit timestamp. It is built either from a value, with
 * a fixed type and word size passed to the base, or from a RawOption whose data bytes are decoded.
 * streamOut writes the base option data and then the long, while streamIn reads only the long.
 */
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg.options
{
    internal class MessageOptionTimeStamp : MessageOption
    {
        private long d_timeStamp;
        private const int NUM_WORDS = 2;

        public MessageOptionTimeStamp(long timeStamp) : base (22, 2)
        {
            d_timeStamp = timeStamp;            
        }

        public virtual long timeStamp()
        {
            return d_timeStamp;
        }

        /// <summary>
        /// Takes an int, which is widened to the stored long.
        /// </summary>
        public virtual void setTimeStamp(int timeStamp)
        {
            d_timeStamp = timeStamp;
        }

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            bbos.writeLong(d_timeStamp);
        }

        /// <summary>
        /// Reads only the timestamp; the raw-option constructor gets the type and size from the
        /// RawOption itself.
        /// </summary>
        public override void streamIn(ByteBufferInputStream bbis)
        {
            d_timeStamp = bbis.readLong();
        }

        /// <summary>
        /// Type and word count come from the raw option instead of the fixed values used by the
        /// other constructor.
        /// </summary>
        public MessageOptionTimeStamp(RawOption rawOption) : base(rawOption.type(), rawOption.optionDataNumWords())
        {
            ByteBuffer byteBuffer = ByteBuffer.wrap(rawOption.data());
            ByteBufferInputStream bbis = new ByteBufferInputStream(byteBuffer);
            streamIn(bbis);
        }


    }
}
