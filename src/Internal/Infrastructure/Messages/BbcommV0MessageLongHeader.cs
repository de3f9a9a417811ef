/*
 * Reads and writes a fixed-layout long v0 packet header: a sequence of 32-bit integers followed by
 * a 32-byte service key. Fields are held as long but kept in the uint range. Setters pass values
 * through Convert.ToUInt32, which throws OverflowException for negative or too-large values, and
 * streamIn casts each read int to uint. Bit 256 of the service flags marks the short form, so both
 * reading and setting flags reject it. Field order in streamIn and streamOut is the wire layout
 * and must stay identical in both.
 */
using System;
using System.Globalization;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class BbcommV0MessageLongHeader :
        ByteBufferStreamable
    {
        private const int SHORT_HEADER = 256;
        /// <summary>
        /// This is the full encoded size. Fourteen 4-byte integers (nine fields, four user-id words
        /// and the service code) make 56 bytes, plus the 32-byte key gives 88.
        /// </summary>
        private const int HEADER_LEN = 88;

        private MessageType cPacketType = 0;
        private long cPacketLen = 0;
        private long cPacketId = 0;
        private long cPacketServiceFlags = 0;
        private long cPacketToAddr = 0;
        private long cPacketToPort = 0;
        private long cPacketSpare = 0;
        private long cPacketFromAddr = 0;
        private long cPacketFromPort = 0;
        /// <summary>
        /// Fixed at four words. streamIn and streamOut loop over its length, so the array size sets
        /// how many ints go on the wire.
        /// </summary>
        private int[] cPacketUserID;

        private long cPacketServiceCode = 0;
        private byte[] cPacketServiceKey;

        public BbcommV0MessageLongHeader()
        {
            cPacketUserID = new int[4];
            cPacketServiceKey = new byte[32];
            // The default length covers only the header, with no body counted.
            cPacketLen = HEADER_LEN;
        }

        public virtual void streamIn(ByteBufferInputStream bbis)
        {
            // The uint cast keeps values above int.MaxValue; for example, a read of -1 is stored
            // as 4294967295.
            cPacketType = (MessageType)(uint)bbis.ReadInt();
            cPacketLen = (uint)bbis.ReadInt();
            cPacketId = (uint)bbis.ReadInt();
            cPacketServiceFlags = (uint)bbis.ReadInt();

            // Rejects the short form after only four fields have been read, leaving the rest of
            // the stream unread.
            if ((cPacketServiceFlags & SHORT_HEADER) != 0)
            {
                throw new System.IO.IOException("Long Header expected");
            }

            cPacketToAddr = (uint)bbis.ReadInt();
            cPacketToPort = (uint)bbis.ReadInt();
            cPacketSpare = (uint)bbis.ReadInt();
            cPacketFromAddr = (uint)bbis.ReadInt();
            cPacketFromPort = (uint)bbis.ReadInt();

            // User-id words are stored as signed ints, with no uint conversion, unlike the other
            // fields.
            for (int i = 0; i < cPacketUserID.Length; ++i)
            {
                cPacketUserID[i] = bbis.ReadInt();
            }

            cPacketServiceCode = (uint)bbis.ReadInt();

            // Reads into the existing 32-byte array, so the array size decides how many key bytes
            // are requested.
            bbis.Read(cPacketServiceKey);
        }

        public virtual long fromAddress
        {
            get
            {
                return cPacketFromAddr;
            }
            set
            {
                cPacketFromAddr = Convert.ToUInt32(value);
            }
        }

        public virtual long fromPort
        {
            get
            {
                return cPacketFromPort;
            }
            set
            {
                cPacketFromPort = Convert.ToUInt32(value);
            }
        }

        public virtual long packetId
        {
            get
            {
                return cPacketId;
            }
            set
            {
                cPacketId = Convert.ToUInt32(value);
            }
        }

        public virtual long packetLen
        {
            get
            {
                return cPacketLen;
            }
            set
            {
                cPacketLen = Convert.ToUInt32(value);
            }
        }

        public virtual long serviceCode
        {
            get
            {
                return cPacketServiceCode;
            }
            set
            {
                cPacketServiceCode = Convert.ToUInt32(value);
            }
        }

        public virtual long serviceFlags
        {
            get
            {
                return cPacketServiceFlags;
            }
            set
            {
                // For example, 257 has bit 256 set and makes this throw ArgumentException, while 1
                // passes.
                cPacketServiceFlags = Convert.ToUInt32(value);
                if ((cPacketServiceFlags & SHORT_HEADER) != 0)
                {
                    throw new ArgumentException(
                        string.Format("Invalid service flags : {0}.", value));
                }
            }
        }

        public virtual byte[] serviceKey
        {
            get
            {
                return cPacketServiceKey;
            }
            set
            {
                // Always allocates 32 bytes and copies value to the front. A shorter array leaves
                // trailing zeros, a longer one makes Array.Copy throw, and null throws.
                cPacketServiceKey = new byte[32];
                Array.Copy(value, 0, cPacketServiceKey, 0, value.Length);
            }
        }

        public virtual long spare
        {
            get
            {
                return cPacketSpare;
            }
            set
            {
                cPacketSpare = Convert.ToUInt32(value);
            }
        }

        public virtual long toAddress
        {
            get
            {
                return cPacketToAddr;
            }
            set
            {
                cPacketToAddr = Convert.ToUInt32(value);
            }
        }

        public virtual long toPort
        {
            get
            {
                return cPacketToPort;
            }
            set
            {
                cPacketToPort = Convert.ToUInt32(value);
            }
        }

        public virtual MessageType packetType
        {
            get
            {
                return cPacketType;
            }
            set
            {
                cPacketType = value;
            }
        }

        public virtual int[] packetUserID
        {
            get
            {
                return cPacketUserID;
            }
            set
            {
                // Same pattern as serviceKey: four ints, with shorter input zero-padded and longer
                // input rejected by Array.Copy.
                cPacketUserID = new int[4];
                Array.Copy(value, 0, cPacketUserID, 0, value.Length);
            }
        }

        public virtual void streamOut(ByteBufferOutputStream bbos)
        {
            // Each uint is cast to int to write its bit pattern. In an unchecked context
            // 4294967295 is written as -1, which streamIn turns back into 4294967295.
            bbos.WriteInt((int)Convert.ToUInt32(cPacketType, CultureInfo.InvariantCulture));
            bbos.WriteInt((int)Convert.ToUInt32(cPacketLen));
            bbos.WriteInt((int)Convert.ToUInt32(cPacketId));
            bbos.WriteInt((int)Convert.ToUInt32(cPacketServiceFlags));
            bbos.WriteInt((int)Convert.ToUInt32(cPacketToAddr));
            bbos.WriteInt((int)Convert.ToUInt32(cPacketToPort));
            bbos.WriteInt((int)Convert.ToUInt32(cPacketSpare));
            bbos.WriteInt((int)Convert.ToUInt32(cPacketFromAddr));
            bbos.WriteInt((int)Convert.ToUInt32(cPacketFromPort));
            for (int i = 0; i < cPacketUserID.Length; ++i)
            {
                // Words are written as stored, matching the plain int reads in streamIn.
                bbos.WriteInt(cPacketUserID[i]);
            }
            bbos.WriteInt((int)Convert.ToUInt32(cPacketServiceCode));
            // The key goes last and is always 32 bytes long, since both setter and constructor
            // allocate that size.
            bbos.WriteBytes(cPacketServiceKey);
        }
    }
}
