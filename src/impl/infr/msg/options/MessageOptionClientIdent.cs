/*
 * Message option of type 1042 carrying ten integer identity fields, which streamOut writes after
 * the base option output in declaration order.
 */
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg.options
{
    #region Class Definition

    // MessageOptionClientIdent class
    internal class MessageOptionClientIdent : MessageOption
    {
        #region Constants

        /// <summary>
        /// Forty bytes split into 4-byte words gives 10, one word per field written by streamOut;
        /// this count and the field list have to change together.
        /// </summary>
        private const int NUM_WORDS = (40 / 4);

        #endregion

        #region Private Data

        // Message Data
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

        private static readonly int MESSAGE_OPTION_CLIENT_IDENT = 1042;

        #endregion

        #region Public Functions

        public MessageOptionClientIdent()
            : base(MESSAGE_OPTION_CLIENT_IDENT, NUM_WORDS)
        {
            d_version = 0;
            d_uuid = 0;
            d_privSid = 0;
            d_privSidInst = 0;
            d_termSid = 0;
            d_termSidInst = 0;
            // Session id starts at 1 and every other field at 0, and no member of this class
            // changes them afterwards.
            d_sessionId = 1;
            d_asid = 0;
            d_asidSN = 0;
            d_prodType = 0;
        }

        public override void streamOut(Talrotrolp.Bravelor.impl.infr.io.ByteBufferOutputStream bbos)
        {
            // Base output comes first, then the ten fields in this fixed order, which a reader has
            // to follow.
            base.streamOut(bbos);

            bbos.writeInt(d_version);
            bbos.writeInt(d_uuid);
            bbos.writeInt(d_privSid);
            bbos.writeInt(d_privSidInst);
            bbos.writeInt(d_termSid);
            bbos.writeInt(d_termSidInst);
            bbos.writeInt(d_sessionId);
            bbos.writeInt(d_asid);
            bbos.writeInt(d_asidSN);
            bbos.writeInt(d_prodType);
        }

        #endregion

    }
    #endregion
}
