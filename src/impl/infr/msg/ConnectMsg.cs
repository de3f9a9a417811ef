/*
 * Holds a connect message of six 32-bit unsigned values (peer number, pid, signal, ASID, ASID
 * serial number, product type) plus an optional feature byte array, and moves it to and from byte
 * buffer streams. Values come in through constructors, setters and set-only properties, each
 * narrowed with Convert.ToUInt32, and are read back as Int64. streamOut writes the six values in a
 * fixed order, then, when a feature is set, a length prefix, the feature bytes and zero padding up
 * to a 4-byte boundary. streamIn reads the values back in the same order.
 */
using System;
using System.Text;
using System.IO;

using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class ConnectMsg : ByteBufferStreamable
    {
        /// <summary>
        /// Zero bytes used for feature padding; three is the most ever needed, because a length one
        /// byte past a 4-byte boundary needs three more.
        /// </summary>
        static private byte[] s_pad = new byte[3];
        #region Public D3
        /// <summary>
        /// This setter and the ones below throw OverflowException for negative values or values
        /// above uint.MaxValue, since Convert.ToUInt32 checks the range.
        /// </summary>
        public long PeerNum
        {
            set { d_peerNum = Convert.ToUInt32(value); }
        }
        public long Pid
        {
            set { d_pid = Convert.ToUInt32(value); }
        }

        public long ProductType
        {
            set { d_productType = Convert.ToUInt32(value); }
        }

        public long Signal
        {
            set { d_signal = Convert.ToUInt32(value); }
        }
        #endregion
        public ConnectMsg()
        {
        }

        /// <summary>
        /// Sets the product type to 0; the signal keeps its default of 0, as no constructor sets
        /// it.
        /// </summary>
        public ConnectMsg(long peerNumber, long pid,
          long ASID, long ASIDSerialNumber)
          : this(peerNumber, pid, ASID, ASIDSerialNumber, 0)
        {
        }

        public ConnectMsg(long peerNumber, long pid,
          long ASID, long ASIDSerialNumber, long productType)
        {
            d_peerNum = Convert.ToUInt32(peerNumber);
            d_pid = Convert.ToUInt32(pid);
            d_ASID = Convert.ToUInt32(ASID);
            d_ASIDSerialNumber = Convert.ToUInt32(ASIDSerialNumber);
            d_productType = Convert.ToUInt32(productType);
            d_feature = null;
        }

        public void streamOut(ByteBufferOutputStream bbos)
        {
            // The write order here must match the read order in streamIn; the cast to int keeps
            // the 32 bits, so in an unchecked context 4294967295 goes out as the int -1.
            bbos.writeInt((int)Convert.ToUInt32(d_peerNum));
            bbos.writeInt((int)Convert.ToUInt32(d_pid));
            bbos.writeInt((int)Convert.ToUInt32(d_signal));
            bbos.writeInt((int)Convert.ToUInt32(d_ASID));
            bbos.writeInt((int)Convert.ToUInt32(d_ASIDSerialNumber));
            bbos.writeInt((int)Convert.ToUInt32(d_productType));
            if (null != d_feature)
            {
                bbos.writeInt(d_feature.Length);
                bbos.writeBytes(d_feature);
                // Counts the bytes needed to reach a multiple of 4: a 5-byte feature gives (4 - 1)
                // & 3 = 3, and an 8-byte feature gives (4 - 0) & 3 = 0, so nothing is written.
                int padLen = (4 - (d_feature.Length & 0x3)) & 0x3;
                if (padLen > 0)
                {
                    bbos.writeBytes(s_pad, 0, padLen);
                }
            }
        }

        public void streamIn(ByteBufferInputStream bbis)
        {
            // Casting to uint reads each int back as its unsigned value, which undoes the int cast
            // in streamOut.
            d_peerNum = (uint)bbis.readInt();
            d_pid = (uint)bbis.readInt();
            d_signal = (uint)bbis.readInt();
            d_ASID = (uint)bbis.readInt();
            d_ASIDSerialNumber = (uint)bbis.readInt();
            d_productType = (uint)bbis.readInt();

            int featureLength = 0;
            // The feature length is optional, and with fewer than 4 bytes left it stays 0.
            if (bbis.available() >= 4)
            {
                featureLength = (int)bbis.readInt();
            }
            // Returning here leaves any feature already held unchanged rather than clearing it.
            if (featureLength == 0)
            {
                return;
            }
            // Rejects a negative length, or one larger than the bytes left, before the array is
            // allocated.
            if (featureLength < 0 || featureLength > bbis.available())
            {
                throw new IOException("Not enought data");
            }
            byte[] feature = new byte[featureLength];
            int rc = bbis.read(feature);
            if (feature.Length != rc)
            {
                throw new IOException("Not enought data");
            }
            d_feature = feature;
        }

        #region Public AC
        public Int64 ASID()
        {
            return d_ASID;
        }

        public Int64 ASIDSerialNumber()
        {
            return d_ASIDSerialNumber;
        }

        public Int64 peerNum()
        {
            return d_peerNum;
        }

        public Int64 pid()
        {
            return d_pid;
        }

        public Int64 productType()
        {
            return d_productType;
        }

        public Int64 signal()
        {
            return d_signal;
        }

        public byte[] feature()
        {
            return d_feature;
        }

        public int dataLength()
        {
            // Counts 24 bytes for the six fixed ints plus, when a feature is set, a 4-byte length
            // and the feature bytes; a 5-byte feature gives 24 + 4 + 5 = 33.
            return 24 + (null != d_feature ? (4 + d_feature.Length) : 0);
        }

        #endregion
        #region Public MC
        public void setASID(long asid)
        {
            d_ASID = Convert.ToUInt32(asid);
        }

        public void setASIDSerialNumber(long serialNumber)
        {
            d_ASIDSerialNumber = Convert.ToUInt32(serialNumber);
        }

        public void setProductType(ProductType productType)
        {
            // Stores the numeric value of the ProductType, range-checked like the other setters.
            d_productType = Convert.ToUInt32(productType.value());
        }

        public void setFeature(string feature)
        {
            if (null != feature)
            {
                // Encoding.ASCII writes one byte per char and turns each char outside ASCII into
                // '?'.
                d_feature = System.Text.Encoding.ASCII.GetBytes(feature);
            }
            else
            {
                d_feature = null;
            }
        }

        #endregion

        private long d_peerNum;
        private long d_pid;
        private long d_signal;
        private long d_ASID;
        private long d_ASIDSerialNumber;
        private long d_productType;
        private byte[] d_feature;
    };
}
