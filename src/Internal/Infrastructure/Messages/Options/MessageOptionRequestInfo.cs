/*
 * Builds a type 8 option describing a request's origin and its position among split items,
 * streamed after the base header.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    // ReSharper disable InconsistentNaming

    internal class MessageOptionRequestInfo : MessageOption
    {
        /// <summary>
        /// Four words are 16 bytes: two shorts for version and origin make 4, and three ints make
        /// 12.
        /// </summary>
        private const int NUM_WORDS = 4;

        // All RequestInfo messageOptions are constructed with latest version
        private const short d_version = 1;

        private RequestOrigin d_origin;
        private int d_requestPartNumber;
        private int d_itemNumber;
        private int d_totalNumItems;

        /// <summary>
        /// Uses 0 for the part number, item number and item count.
        /// </summary>
        public MessageOptionRequestInfo(RequestOrigin origin)
            : this(origin, 0, 0, 0)
        {
        }

        public MessageOptionRequestInfo(RequestOrigin origin, int requestPartNumber, int itemNumber, int numItems)
            : base(8, NUM_WORDS)
        {
            d_origin = origin;
            d_requestPartNumber = requestPartNumber;
            d_itemNumber = itemNumber;
            d_totalNumItems = numItems;
        }

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            bbos.WriteShort(d_version);
            // The enum is backed by short, so the cast keeps its full value in the 2-byte field.
            bbos.WriteShort((short)d_origin);
            bbos.WriteInt(d_requestPartNumber);
            bbos.WriteInt(d_itemNumber);
            bbos.WriteInt(d_totalNumItems);
        }

        internal enum RequestOrigin : short
        {
            ClientSplit = 0,
            ServerResubmit = 1
        }
    }

    // ReSharper restore InconsistentNaming
}
