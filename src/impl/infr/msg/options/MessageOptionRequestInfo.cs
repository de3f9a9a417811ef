/*
 * Builds the request-info option. Its streamOut writes the base header, then a version, the origin
 * and three ints: part number, item number and total item count.
 */
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.util;


namespace Talrotrolp.Bravelor.impl.infr.msg.options {
    internal class MessageOptionRequestInfo : MessageOption
    {
        internal enum RequestOrigin : short
        {
            ClientSplit  = 0,
            ServerResubmit = 1
        };

        private const int NUM_WORDS = 4;

        private const short d_version = 1;

        private RequestOrigin d_origin;

        private int d_requestPartNumber;
        private int d_itemNumber;

        private int d_totalNumItems;
        /// <summary>
        /// Sets part number, item number and total item count to 0.
        /// </summary>
        public MessageOptionRequestInfo(
             RequestOrigin origin)
            : this(origin, 0, 0, 0)
        {
        }
        public MessageOptionRequestInfo(
             RequestOrigin origin,
             int requestPartNumber,
             int itemNumber,
             int numItems)
            : base(PROTOCOL_OPTION_REQUESTINFO, NUM_WORDS)
        {
            d_origin = origin;
            d_requestPartNumber = requestPartNumber;
            d_itemNumber = itemNumber;
            d_totalNumItems = numItems;
        }

        /// <summary>
        /// The data after the header is two shorts and three ints, 16 bytes in all; NUM_WORDS must
        /// stay in step if fields are added.
        /// </summary>
        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            bbos.writeShort(d_version);
            bbos.writeShort((short)d_origin);
            bbos.writeInt(d_requestPartNumber);
            bbos.writeInt(d_itemNumber);
            bbos.writeInt(d_totalNumItems);
        }
    }
}
