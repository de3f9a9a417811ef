/*
 * Reads and writes a fixed 88-byte long packet header: nine 32-bit fields, four user-id ints, a
 * service code and a 32-byte service key, in the same order both ways. The unsigned fields are
 * held in longs, so values up to 4294967295 stay positive. A header whose service flags carry the
 * short-header bit is rejected both on read and when the flags are set.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg
{
    using System;
    
    using Talrotrolp.Bravelor.impl.infr.io;

    internal class BbcommV0MessageLongHeader : ByteBufferStreamable
    {        
        /// <summary>
        /// The bit in the service flags that marks a short header, which this class does not
        /// accept.
        /// </summary>
        private const int SHORT_HEADER = 0x100;
        /// <summary>
        /// Nine 4-byte fields (36 bytes), four user-id ints (16), the service code (4) and the
        /// 32-byte key add up to 88.
        /// </summary>
        private static readonly int HEADER_LEN = 88;
        
        private long  cPacketType;
        private long  cPacketLen;
        private long  cPacketId;
        private long  cPacketServiceFlags;
        private long  cPacketToAddr;
        private long  cPacketToPort;
        private long  cPacketSpare;
        private long  cPacketFromAddr;
        private long  cPacketFromPort;
        private int[] cPacketUserID;
        private long  cPacketServiceCode;
        private byte[] cPacketServiceKey;

        public BbcommV0MessageLongHeader()
        {
            this.cPacketUserID = new int[4];
            this.cPacketServiceKey = new byte[32];
            // A new header starts with its length set to the size of the header alone.
            this.cPacketLen    = BbcommV0MessageLongHeader.HEADER_LEN;
        }

        // ByteBufferStreamable OVERRIDE
        public virtual void streamIn( ByteBufferInputStream bbis ) 
        {
            // Casting the read int to uint keeps its 32 bits as an unsigned value, so 0xFFFFFFFF
            // becomes 4294967295 rather than -1.
            this.cPacketType  = (uint) bbis.readInt();
            this.cPacketLen   = (uint) bbis.readInt();
            this.cPacketId    = (uint) bbis.readInt();
            this.cPacketServiceFlags = (uint) bbis.readInt();
            
            // The check comes right after the flags are read, before any address field is read.
            if (0 != (this.cPacketServiceFlags & SHORT_HEADER)) {
                throw new System.IO.IOException("Long Header expected");
            }
            
            this.cPacketToAddr = (uint) bbis.readInt();
            this.cPacketToPort = (uint) bbis.readInt();
            this.cPacketSpare  = (uint) bbis.readInt();

            this.cPacketFromAddr = (uint) bbis.readInt();
            this.cPacketFromPort = (uint) bbis.readInt();
            for (int i = 0;i < this.cPacketUserID.Length;++i) {
                // The user-id ints are stored as read, without the unsigned conversion.
                this.cPacketUserID[i] = bbis.readInt();
            }
            this.cPacketServiceCode = (uint) bbis.readInt();
            bbis.read(this.cPacketServiceKey);
        }

        // MANIPULATORS

        //     "attribute" set functions

        public virtual long fromAddress {
            // Convert.ToUInt32 throws OverflowException for values below 0 or above 4294967295, so
            // setters written this way accept only 32-bit unsigned values.
            set { this.cPacketFromAddr = Convert.ToUInt32(value); }
            get { return this.cPacketFromAddr; }
        }

        public virtual long fromPort {
            set { this.cPacketFromPort = Convert.ToUInt32(value); }
            get { return this.cPacketFromPort; } 
        }

        public virtual long packetId {
            set { this.cPacketId = Convert.ToUInt32(value); }
            get { return this.cPacketId; }
        }

        public virtual long packetLen {
            set { this.cPacketLen = Convert.ToUInt32(value); }
            get { return this.cPacketLen; }
        }

        public virtual long serviceCode {
            set { this.cPacketServiceCode = Convert.ToUInt32(value); }
            get { return this.cPacketServiceCode; }
        }

        public virtual long serviceFlags {
            set {
                this.cPacketServiceFlags = Convert.ToUInt32(value);
                // Setting flags that include the short-header bit throws ArgumentException.
                if (0 != (this.cPacketServiceFlags & SHORT_HEADER)) {
                    throw new System.ArgumentException();
                }
            }
            get { return this.cPacketServiceFlags; }
        }

        public virtual byte[] serviceKey {
            set {
                // A fresh 32-byte key is filled from the start of value; a shorter value leaves
                // the rest zero, and a longer one makes Array.Copy throw.
                this.cPacketServiceKey = new byte[32];
                System.Array.Copy(value, 0, this.cPacketServiceKey, 0,value.Length);}
            get { return this.cPacketServiceKey; }
        }

        public virtual long spare {
            set { this.cPacketSpare = Convert.ToUInt32(value); }
            get { return this.cPacketSpare; }
        }

        public virtual long toAddress {
            set { this.cPacketToAddr = Convert.ToUInt32(value); }
            get { return this.cPacketToAddr; }
        }

        public virtual long toPort {
            set { this.cPacketToPort = Convert.ToUInt32(value); }
            get { return this.cPacketToPort; }
        }

        public virtual long packetType {
            // Unlike the other setters, this one stores the value unconverted; streamOut later
            // converts it with Convert.ToUInt32, which throws there for values outside the
            // unsigned 32-bit range.
            set { this.cPacketType = value; }
            get { return this.cPacketType; }
        }              

        public virtual int[] packetUserID {
            // Follows the same copying rule as serviceKey, with room for four ints.
            set {this.cPacketUserID = new int[4];
                System.Array.Copy(value, 0, this.cPacketUserID, 0,value.Length);}
            get { return this.cPacketUserID; }
        }
     
        // ByteBufferStreamable OVERRIDE
        public virtual void streamOut( ByteBufferOutputStream bbos) 
        {
            // Fields go out in the order streamIn reads them, each written as one 32-bit int.
            bbos.writeInt((int) Convert.ToUInt32(cPacketType));
            bbos.writeInt((int) Convert.ToUInt32(cPacketLen));
            bbos.writeInt((int) Convert.ToUInt32(cPacketId));
            bbos.writeInt((int) Convert.ToUInt32(cPacketServiceFlags));
            bbos.writeInt((int) Convert.ToUInt32(cPacketToAddr));
            bbos.writeInt((int) Convert.ToUInt32(cPacketToPort));
            bbos.writeInt((int) Convert.ToUInt32(cPacketSpare));
            bbos.writeInt((int) Convert.ToUInt32(cPacketFromAddr));
            bbos.writeInt((int) Convert.ToUInt32(cPacketFromPort));
            for (int i = 0;i < this.cPacketUserID.Length;++i) {
                bbos.writeInt(cPacketUserID[i]);
            }
            bbos.writeInt((int) Convert.ToUInt32(cPacketServiceCode));
            bbos.writeBytes(cPacketServiceKey);
        }
    }
}
