/*
 * Message option holding one integer: the RawOption constructor reads it from the start of the raw
 * data, and miscValue returns it.
 */
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg.options
{
    /// <summary>
    /// Message option that carries a miscellaneous option
    /// </summary>
    class MessageOptionMiscValue : MessageOption
    {
        /// <summary>
        /// Request timeout
        /// </summary>
        public const int ErrMSG_REQ_TIME_OUT = -2199;

        /// <summary>
        /// Failover routing change
        /// </summary>
        public const int MSG_ROUTE_CHANGE = -2189;

        /// <summary>
        /// Leaves the value at zero; both constructors pass the same 2049 and NUM_WORDS to the
        /// base.
        /// </summary>
        public MessageOptionMiscValue()
            : base(2049, NUM_WORDS)
        {
        }

        public MessageOptionMiscValue(RawOption rawOption)
            : base(2049, NUM_WORDS)
        {
            ByteBuffer byteBuffer = ByteBuffer.wrap(rawOption.data());
            ByteBufferInputStream bbis = new ByteBufferInputStream(byteBuffer);

            streamInData(bbis);
        }

        private void streamInData(ByteBufferInputStream bbis)
        {
            // Reads a single int, so any bytes after the first four are not read.
            d_miscValue = bbis.readInt();
        }

        public int miscValue()
        {
            return d_miscValue;
        }

        private const int NUM_WORDS = 1;
        private int d_miscValue;
    }
}
