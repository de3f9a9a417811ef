/*
 * Carries thirteen int fields and moves them to and from byte buffer streams. streamIn and
 * streamOut read and write them in one fixed order, from version to applicationId. The two methods
 * must change together, or a round trip misplaces every later field. Other fields are set only by
 * streamIn, while uuid and applicationId also have setters. Every field starts at 0, so an
 * instance that never streamed in writes thirteen zeros, apart from what the two setters stored.
 */
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg.options
{
    class MessageOptionApiIdent : ByteBufferStreamable
    {
        /// <summary>
        /// Declaration order here matches the stream order used by both streamIn and streamOut.
        /// </summary>
        private int version;
        private int productType;
        private int clientId;
        private int userType;
        private int serialNumber;
        private int customerNumber;
        private int firmNumber;
        private int uuid;
        private int sessionSid;
        private int sessionSidInst;
        private int terminalSid; // Gateway session hosting terminal Sid
        private int terminalSidInst; // Monotonically increasing
        // identifies host gateway
        // session instance
        private int applicationId;

        /// <summary>
        /// Leaves every field at 0; values come from streamIn or the two setters.
        /// </summary>
        public MessageOptionApiIdent() 
        {
        }

        /// <summary>
        /// The version value is read like any other field and does not change how the rest is read.
        /// </summary>
        public void streamIn(ByteBufferInputStream bbis)
        {
            this.version = bbis.readInt();
            this.productType = bbis.readInt();
            this.clientId = bbis.readInt();
            this.userType = bbis.readInt();
            this.serialNumber = bbis.readInt();
            this.customerNumber = bbis.readInt();
            this.firmNumber = bbis.readInt();
            this.uuid = bbis.readInt();
            this.sessionSid = bbis.readInt();
            this.sessionSidInst = bbis.readInt();
            this.terminalSid = bbis.readInt();
            this.terminalSidInst = bbis.readInt();
            this.applicationId = bbis.readInt();
        }

        public int getVersion() 
        {
            return this.version;
        }
        public int getProductType() 
        {
            return this.productType;
        }
        public int getClientId() 
        {
            return this.clientId;
        }
        public int getUserType() 
        {
            return this.userType;
        }
        public int getSerialNumber() 
        {
            return this.serialNumber;
        }
        public int getCustomerNumber() 
        {
            return this.customerNumber;
        }
        public int getFirmNumber() 
        {
            return this.firmNumber;
        }
        public int getUuid() 
        {
            return this.uuid;
        }
        public int getSessionSid() 
        {
            return this.sessionSid;
        }
        public int getSessionSidInst() 
        {
            return this.sessionSidInst;
        }
        public int getTerminalSid() 
        {
            return this.terminalSid;
        }
        public int getTerminalSidInst() 
        {
            return this.terminalSidInst;
        }
        public int getApplicationId() 
        {
            return this.applicationId;
        }
        /// <summary>
        /// Returns the value just assigned, since a C# assignment expression yields it; setUUID
        /// below does the same.
        /// </summary>
        public int setApplicationId(int applicationId) 
        {
            return this.applicationId = applicationId;
        }

        public int setUUID(int uuid) 
        {
            return this.uuid = uuid;
        }

        /// <summary>
        /// Writes the same thirteen fields in the order streamIn reads them.
        /// </summary>
        public void streamOut(ByteBufferOutputStream bbos)
        {
            bbos.writeInt(this.version);
            bbos.writeInt(this.productType);
            bbos.writeInt(this.clientId);
            bbos.writeInt(this.userType);
            bbos.writeInt(this.serialNumber);
            bbos.writeInt(this.customerNumber);
            bbos.writeInt(this.firmNumber);
            bbos.writeInt(this.uuid);
            bbos.writeInt(this.sessionSid);
            bbos.writeInt(this.sessionSidInst);
            bbos.writeInt(this.terminalSid);
            bbos.writeInt(this.terminalSidInst);
            bbos.writeInt(this.applicationId);
        }
    }
}
