// Version 0.
using System;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    /// <summary>
    /// Connect request message of protocol version 0: a long header followed by int fields, which
    /// streamIn and streamOut read and write in one fixed order.
    /// </summary>
    internal class ConnectAskV0Message : ByteBufferStreamable
    {
        public const int SIZE = 28;

        /// <summary>
        /// The default form starts with a new, empty header.
        /// </summary>
        public ConnectAskV0Message() :
                this (new BbcommV0MessageLongHeader())
        {
        }

        public ConnectAskV0Message(BbcommV0MessageLongHeader header)
        {
            d_header = header;
        }

        public void setPeerNum(int peerNum)
        {
            d_peerNum = peerNum;
        }

        public int peerNum()
        {
            return d_peerNum;
        }

        public void setPID(int value)
        {
            d_pid = value;
        }

        public int peerPID()
        {
            return d_pid;
        }

        public int signal()
        {
            return d_signal;
        }

        public void setSignal(int val)
        {
            d_signal = val;
        }

        public int ASID()
        {
            return d_ASID;
        }

        public void setASID(int val)
        {
            d_ASID = val;
        }

        public int ASIDSerialNumber()
        {
            return d_ASIDSerialNumber;
        }

        public void setASIDSerialNumber(int val)
        {
            d_ASIDSerialNumber = val;
        }

        public int productType()
        {
            return d_productType;
        }

        /// <summary>
        /// Only the enum's numeric value is kept, so productType() returns an int rather than a
        /// ProductType.
        /// </summary>
        public void setProductType(ProductType val)
        {
            d_productType = val.value();
        }

        public int featureLength()
        {
            return d_featureLen;
        }

        public void setFeatureLength(int val)
        {
            d_featureLen = val;
        }

        /// <summary>
        /// Stores the bytes as the header's serviceKey; the message has no field of its own for the
        /// version string.
        /// </summary>
        public void setVersionString(byte[] val)
        {
            d_header.serviceKey = val;
        }

        /// <summary>
        /// Reads the header and then six ints in the same order streamOut writes them. featureLen
        /// is read only when at least 4 bytes remain and is otherwise 0, so a message without it
        /// still parses.
        /// </summary>
        public void streamIn(
                ByteBufferInputStream bbis)
        {
            d_header.streamIn(bbis);
            d_peerNum = bbis.readInt();
            d_pid = bbis.readInt();
            d_signal = bbis.readInt();
            d_ASID = bbis.readInt();
            d_ASIDSerialNumber = bbis.readInt();
            d_productType = bbis.readInt();
            if (bbis.available() >= 4) {
                d_featureLen = bbis.readInt();
            }
            else {
                d_featureLen = 0;
            }
        }

        /// <summary>
        /// Always writes featureLen, so the output carries all seven ints even when the input
        /// lacked the last one.
        /// </summary>
        public void streamOut(
                ByteBufferOutputStream bbos)
        {
            d_header.streamOut(bbos);
            bbos.writeInt(d_peerNum);
            bbos.writeInt(d_pid);
            bbos.writeInt(d_signal);
            bbos.writeInt(d_ASID);
            bbos.writeInt(d_ASIDSerialNumber);
            bbos.writeInt(d_productType);
            bbos.writeInt(d_featureLen);
        }

        private BbcommV0MessageLongHeader d_header;
        private int d_peerNum;
        private int d_pid;
        private int d_signal;

        private int d_ASID;
        private int d_ASIDSerialNumber;
        private int d_productType = 0;
        private int d_featureLen = 0;
    }
}
