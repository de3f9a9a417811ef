/*
 * Represents a type 2049 option carrying one int, read from the data bytes of a RawOption;
 * instances built with the parameterless constructor keep 0.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    // ReSharper disable InconsistentNaming

    internal class MessageOptionMiscValue : MessageOption
    {
        public const int ErrMSG_REQ_TIME_OUT = -2199;
        public const int MSG_ROUTE_CHANGE = -2189;

        private const int NUM_WORDS = 1;
        private int d_miscValue;

        public MessageOptionMiscValue()
            : base(2049, NUM_WORDS)
        {
        }

        /// <summary>
        /// The type and word count are fixed at 2049 and 1 whatever the raw option declares, and
        /// only the first int of its data is read.
        /// </summary>
        public MessageOptionMiscValue(RawOption rawOption)
            : base(2049, NUM_WORDS)
        {
            var buffer = new ByteBufferInputStream(ByteBuffer.Wrap(rawOption.data()));
            streamInData(buffer);
        }

        private void streamInData(ByteBufferInputStream bbis)
        {
            d_miscValue = bbis.ReadInt();
        }

        public int miscValue()
        {
            return d_miscValue;
        }
    }

    // ReSharper restore InconsistentNaming
}
