/*
 * Carries thirteen int identity fields that are read and written in the same fixed order. It has
 * no option header of its own, because it implements ByteBufferStreamable directly rather than
 * extending MessageOption. streamIn fills every field from the stream and streamOut writes them
 * back in that order, so a read followed by a write reproduces the same values. Only the
 * application id and uuid can be changed after reading; the other fields have getters only.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    internal class MessageOptionApiIdent : ByteBufferStreamable
    {
        /// <summary>
        /// Declaration order mirrors the wire order used by streamIn and streamOut, so a new field
        /// must be added to both at the same position.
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
        private int terminalSid;
        private int terminalSidInst;
        private int applicationId;
        
        /// <summary>
        /// Leaves every field at 0, so an instance written without a prior streamIn sends zeros
        /// apart from any value set through setApplicationId or setUUID.
        /// </summary>
        public MessageOptionApiIdent()
        {
            return;
        }

        /// <summary>
        /// Reads exactly thirteen ints and performs no length or version check on the data.
        /// </summary>
        public void streamIn(ByteBufferInputStream bbis)
        {
            version = bbis.ReadInt();
            productType = bbis.ReadInt();
            clientId = bbis.ReadInt();
            userType = bbis.ReadInt();
            serialNumber = bbis.ReadInt();
            customerNumber = bbis.ReadInt();
            firmNumber = bbis.ReadInt();
            uuid = bbis.ReadInt();
            sessionSid = bbis.ReadInt();
            sessionSidInst = bbis.ReadInt();
            terminalSid = bbis.ReadInt();
            terminalSidInst = bbis.ReadInt();
            applicationId = bbis.ReadInt();
        }

        public int getVersion()
        {
            return version;
        }

        public int getProductType()
        {
            return productType;
        }

        public int getClientId()
        {
            return clientId;
        }

        public int getUserType()
        {
            return userType;
        }

        public int getSerialNumber()
        {
            return serialNumber;
        }

        public int getCustomerNumber()
        {
            return customerNumber;
        }

        public int getFirmNumber()
        {
            return firmNumber;
        }

        public int getUuid()
        {
            return uuid;
        }

        public int getSessionSid()
        {
            return sessionSid;
        }

        public int getSessionSidInst()
        {
            return sessionSidInst;
        }

        public int getTerminalSid()
        {
            return terminalSid;
        }

        public int getTerminalSidInst()
        {
            return terminalSidInst;
        }

        public int getApplicationId()
        {
            return applicationId;
        }

        /// <summary>
        /// Returns the newly stored value, since an assignment expression yields the assigned
        /// value.
        /// </summary>
        public int setApplicationId(int applicationId)
        {
            return this.applicationId = applicationId;
        }

        public int setUUID(int uuid)
        {
            return this.uuid = uuid;
        }

        public void streamOut(ByteBufferOutputStream bbos)
        {
            bbos.WriteInt(version);
            bbos.WriteInt(productType);
            bbos.WriteInt(clientId);
            bbos.WriteInt(userType);
            bbos.WriteInt(serialNumber);
            bbos.WriteInt(customerNumber);
            bbos.WriteInt(firmNumber);
            bbos.WriteInt(uuid);
            bbos.WriteInt(sessionSid);
            bbos.WriteInt(sessionSidInst);
            bbos.WriteInt(terminalSid);
            bbos.WriteInt(terminalSidInst);
            bbos.WriteInt(applicationId);
        }
    }
}
