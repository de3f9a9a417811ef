/*
 * Holds a long header followed by seven Int32 fields (peer number, process id, signal, ASID, ASID
 * serial number, product type and feature length) and moves them to and from a byte stream.
 * streamIn and streamOut both handle the header first and then the fields in one fixed order. The
 * two methods must therefore change together and stay consistent with SIZE.
 */
using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    using Infrastructure.Io;

    internal class ConnectAskV0Message : ByteBufferStreamable
    {
        /// <summary>
        /// Shared with the caller when passed to the constructor; setVersionString writes into it.
        /// </summary>
        private BbcommV0MessageLongHeader d_header;

        /** Total number of bytes required in ByteBuffer to store the
         *  header. It is equal to the sum of individual primitive serialized
         *  data type lengths as fields are stored using stream formatting.
         */
        public const int SIZE = 28;

        private Int32 d_peerNum;

        private Int32 d_pid;

        private Int32 d_signal;

        private Int32 d_ASID;

        private Int32 d_ASIDSerialNumber;

        private Int32 d_productType;

        /// <summary>
        /// Number of feature bytes the peer declares; this class stores only the length, never the
        /// bytes themselves.
        /// </summary>
        private Int32 d_featureLen;


        public ConnectAskV0Message()
        : this(new BbcommV0MessageLongHeader())
        {
        }
        
        public ConnectAskV0Message(BbcommV0MessageLongHeader header)
        {
             d_header = header;
        }
        
        public void setPeerNum(Int32 peerNum)
        {
            d_peerNum = peerNum;
        }

        public Int32 peerNum()
        {
            return d_peerNum;
        }

        public void setPID(Int32 value)
        {
            d_pid = value;
        }

        public Int32 peerPID()
        {
            return d_pid;
        }

        public Int32 signal()
        {
            return d_signal;
        }

        public void setSignal(Int32 val)
        {
            d_signal = val;
        }

        public Int32 ASID()
        {
            return d_ASID;
        }

        public void setASID(Int32 val)
        {
            d_ASID = val;
        }

        public Int32 ASIDSerialNumber()
        {
            return d_ASIDSerialNumber;
        }

        public void setASIDSerialNumber(Int32 val)
        {
            d_ASIDSerialNumber = val;
        }

        public Int32 productType()
        {
            return d_productType;
        }

        /// <summary>
        /// Stores the enum's numeric value, so productType() returns an Int32 rather than a
        /// ProductType.
        /// </summary>
        public void setProductType(ProductType val)
        {
            d_productType = val.value();
        }
        
        public Int32 featureLength()
        {
            return d_featureLen;
        }

        public void setFeatureLength(Int32 val)
        {
            d_featureLen = val;
        }

        /// <summary>
        /// Puts the bytes into the header's serviceKey, so d_header.streamOut is what writes them
        /// out.
        /// </summary>
        public void setVersionString(Byte[] val)
        {
            d_header.serviceKey = val;
        }

        public void streamIn(ByteBufferInputStream bbis)
        {
            d_header.streamIn(bbis);
            d_peerNum = bbis.ReadInt();
            d_pid = bbis.ReadInt();
            d_signal = bbis.ReadInt();
            d_ASID = bbis.ReadInt();
            d_ASIDSerialNumber = bbis.ReadInt();
            d_productType = bbis.ReadInt();
            // The feature length is optional on input: when fewer than 4 bytes remain it becomes
            // 0, so a body of 24 bytes after the header is still accepted.
            if (bbis.Available() >= 4)
            {
                d_featureLen = bbis.ReadInt();
            }
            else
            {
                d_featureLen = 0;
            }
        }

        /// <summary>
        /// The feature length is always written, so the output is 28 bytes after the header even
        /// when that length is 0.
        /// </summary>
        public void streamOut(ByteBufferOutputStream bbos)
        {
            d_header.streamOut(bbos);
            bbos.WriteInt(d_peerNum);
            bbos.WriteInt(d_pid);
            bbos.WriteInt(d_signal);
            bbos.WriteInt(d_ASID);
            bbos.WriteInt(d_ASIDSerialNumber);
            bbos.WriteInt(d_productType);
            bbos.WriteInt(d_featureLen);
        }

    } // class ConnectAskV0Message
} // namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
