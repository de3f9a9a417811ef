/*
 * Builds a request-only option of type 14 whose data is one word holding four boolean flags, all
 * false, each written as one byte after the base header. Reading it back is refused: streamIn
 * throws InvalidOperationException.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    // ReSharper disable InconsistentNaming

    internal class MessageOptionAddTraceParameters : MessageOption
    {
        /// <summary>
        /// One word is four bytes, which matches the four flag bytes streamOut writes, so changing
        /// the flag count means changing this size.
        /// </summary>
        private const int DataSizeInWords = 1;
        private const bool Log = false;
        private const bool NotifyProgress = false;
        private const bool Verbose = false;
        private const bool UnusedPad2 = false;

        public MessageOptionAddTraceParameters()
            : base(14, DataSizeInWords)
        {
        }

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            StreamOutBoolean(bbos, Log);
            StreamOutBoolean(bbos, NotifyProgress);
            StreamOutBoolean(bbos, Verbose);
            StreamOutBoolean(bbos, UnusedPad2);
        }

        public override void streamIn(ByteBufferInputStream bbis)
        {
            // Meant to be used in requests only; should not be streamed in
            // at any time.
            throw new System.InvalidOperationException();
        }

        private static void StreamOutBoolean(ByteBufferOutputStream bbos, bool b)
        {
            bbos.WriteByte(b ? 1 : 0);
        }
    }

    // ReSharper restore InconsistentNaming
}
