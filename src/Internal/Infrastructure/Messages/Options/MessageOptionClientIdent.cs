/*
 * Builds a type 1042 option of ten words and streams ten ints after the base header in a fixed
 * order. The constructor sets every value to 0 except the session id, which is 1, and nothing in
 * the class changes them afterwards.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    // ReSharper disable InconsistentNaming

    internal class MessageOptionClientIdent : MessageOption
    {
        private const int MESSAGE_OPTION_CLIENT_IDENT = 1042;
        /// <summary>
        /// Must equal the number of ints streamOut writes, ten here, so the header's length matches
        /// the data that follows.
        /// </summary>
        private const int NUM_WORDS = 10;

        private int d_version;
        private int d_uuid;
        private int d_privSid;
        private int d_privSidInst;
        private int d_termSid;
        private int d_termSidInst;
        private int d_sessionId;

        private int d_asid;
        private int d_asidSN;

        private int d_prodType;

        public MessageOptionClientIdent()
            : base(MESSAGE_OPTION_CLIENT_IDENT, NUM_WORDS)
        {
            d_version = 0;
            d_uuid = 0;
            d_privSid = 0;
            d_privSidInst = 0;
            d_termSid = 0;
            d_termSidInst = 0;
            d_sessionId = 1; // SYSTEM_SESSION_ID 
            d_asid = 0;
            d_asidSN = 0;
            d_prodType = 0;
        }

        /// <summary>
        /// The order of these writes is the wire layout, so reordering the calls changes the
        /// message.
        /// </summary>
        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);

            bbos.WriteInt(d_version);
            bbos.WriteInt(d_uuid);
            bbos.WriteInt(d_privSid);
            bbos.WriteInt(d_privSidInst);
            bbos.WriteInt(d_termSid);
            bbos.WriteInt(d_termSidInst);
            bbos.WriteInt(d_sessionId);
            bbos.WriteInt(d_asid);
            bbos.WriteInt(d_asidSN);
            bbos.WriteInt(d_prodType);
        }
    }

    // ReSharper restore InconsistentNaming
}
