/*
 * Serialises six 32-bit values (peer number, pid, signal, ASID, ASID serial number and product
 * type), followed, when set, by a length-prefixed and word-padded feature byte array. The values
 * are kept in Int64 fields but forced into the unsigned 32-bit range through Convert.ToUInt32.
 * They are written as signed ints and read back as uint, so the full range from 0 to 4294967295
 * survives a round trip. streamIn also accepts a message that ends right after the six values.
 */
using System;
using System.Text;
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class ConnectMsg : ByteBufferStreamable
    {
        /// <summary>
        /// Every setter and constructor passes its value through Convert.ToUInt32, which throws
        /// OverflowException for negatives or for anything above 4294967295.
        /// </summary>
        Int64 d_peerNum;
        Int64 d_pid;
        Int64 d_signal;
        Int64 d_ASID;
        Int64 d_ASIDSerialNumber;
        Int64 d_productType;
        /// <summary>
        /// Null means there is no feature section; streamOut then writes nothing after the six
        /// values.
        /// </summary>
        Byte[] d_feature;

        public Int64 PeerNum { set { d_peerNum = Convert.ToUInt32(value); } }

        public Int64 Pid { set { d_pid = Convert.ToUInt32(value); } }

        public Int64 ProductType { set { d_productType = Convert.ToUInt32(value); } }

        public Int64 Signal { set { d_signal = Convert.ToUInt32(value); } }

        public ConnectMsg()
        {
        }

        /// <summary>
        /// Product type defaults to 0; neither constructor sets the signal, so it stays 0.
        /// </summary>
        public ConnectMsg(Int64 peerNumber, Int64 pid, Int64 ASID, Int64 ASIDSerialNumber) :
            this(peerNumber, pid, ASID, ASIDSerialNumber, 0)
        {
        }

        public ConnectMsg(Int64 peerNumber, Int64 pid, Int64 ASID, Int64 ASIDSerialNumber, Int64 productType)
        {
            d_peerNum            = Convert.ToUInt32(peerNumber);
            d_pid                = Convert.ToUInt32(pid);
            d_ASID               = Convert.ToUInt32(ASID);
            d_ASIDSerialNumber   = Convert.ToUInt32(ASIDSerialNumber);
            d_productType        = Convert.ToUInt32(productType);
            d_feature            = null;
        }

        public void streamOut(ByteBufferOutputStream bbos)
        {
            // The int cast keeps the bit pattern: 4294967295 is written as -1, and the uint cast
            // in streamIn turns it back.
            bbos.WriteInt((int)Convert.ToUInt32(d_peerNum));
            bbos.WriteInt((int)Convert.ToUInt32(d_pid));
            bbos.WriteInt((int)Convert.ToUInt32(d_signal));
            bbos.WriteInt((int)Convert.ToUInt32(d_ASID));
            bbos.WriteInt((int)Convert.ToUInt32(d_ASIDSerialNumber));
            bbos.WriteInt((int)Convert.ToUInt32(d_productType));

            if (d_feature != null)
            {
                bbos.WriteInt(d_feature.Length);
                bbos.WriteBytes(d_feature);
                // Adds padding after the feature bytes up to a word boundary, with the amount
                // computed by SystemUtilities.
                Int32 delta = SystemUtilities.ComputeWordAlignedPaddingLength(d_feature.Length);
                bbos.WritePadding(delta);
            }
        }

        public void streamIn(ByteBufferInputStream bbis)
        {
            d_peerNum             = (uint)bbis.ReadInt();
            d_pid                 = (uint)bbis.ReadInt();
            d_signal              = (uint)bbis.ReadInt();
            d_ASID                = (uint)bbis.ReadInt();
            d_ASIDSerialNumber    = (uint)bbis.ReadInt();
            d_productType         = (uint)bbis.ReadInt();

            Int32 featureLength = 0;
            if (bbis.Available() >= 4)
            {
                featureLength = bbis.ReadInt();
            }
            // A missing or zero length returns early and leaves d_feature as it was.
            if (featureLength == 0)
                return;
            // A negative length, or one larger than the bytes remaining, throws IOException, as
            // does a short read.
            if (featureLength < 0 || featureLength > bbis.Available())
                throw new IOException("Not enough data");
            Byte[] featureBytes = new Byte[featureLength];
            if (bbis.Read(featureBytes) != featureBytes.Length)
                throw new IOException("Not enough data");
            d_feature = featureBytes;
        }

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

        public Byte[] feature()
        {
            return d_feature;
        }

        public Int32 dataLength()
        {
            // Counts six 4-byte values plus, when a feature is set, its 4-byte length and its
            // bytes; a 3-byte feature gives 24 + 4 + 3 = 31.
            return 6 * 4 + (d_feature != null ? 4 + d_feature.Length : 0);
        }

        public void setASID(Int64 asid)
        {
            d_ASID = Convert.ToUInt32(asid);
        }

        public void setASIDSerialNumber(Int64 serialNumber)
        {
            d_ASIDSerialNumber = Convert.ToUInt32(serialNumber);
        }

        public void setProductType(ProductType productType)
        {
            d_productType = Convert.ToUInt32(productType.value());
        }

        /// <summary>
        /// Stores the UTF-8 bytes of the text, so "ab" becomes 2 bytes. An empty string still keeps
        /// a section with length 0, while null removes the section.
        /// </summary>
        public void setFeature(String feature)
        {
            if (feature != null)
            {
                d_feature = System.Text.Encoding.UTF8.GetBytes(feature);
                return;
            }
            d_feature = null;
        }
    }
}
