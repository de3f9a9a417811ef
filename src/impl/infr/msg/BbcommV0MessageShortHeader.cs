/*
 * Reads and writes a fixed 24-byte header of six 32-bit words in this order: packet type, length,
 * id, service flags, misc and service code. Values are kept as longs holding unsigned 32-bit
 * numbers. The SHORT_HEADER flag bit is set on construction, forced on by setServiceFlags, and
 * required by streamIn.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;

namespace Talrotrolp.Bravelor.impl.infr.msg {
    internal class BbcommV0MessageShortHeader : ByteBufferStreamable {
	private const int SHORT_HEADER = 0x100;
        /// <summary>
        /// Six 4-byte words; this is also the default packet length.
        /// </summary>
        private static readonly int HEADER_LEN = 24;
 
        private long cPacketType;
        private long cPacketLen;
        private long cPacketId;
        private long cPacketServiceFlags;
        private long cPacketMisc;
        private long cPacketServiceCode;

	public BbcommV0MessageShortHeader() {
            cPacketLen          = HEADER_LEN;
            cPacketServiceFlags = SHORT_HEADER;
	}

	public long packetType() {
            return cPacketType;
	}

	public long packetLen() {
            return cPacketLen;
	}

	public long packetId() {
            return cPacketId;
	}

	public long serviceFlags() {
            return cPacketServiceFlags;
	}

	public long misc() {
            return cPacketMisc;
	}

	public long serviceCode() {
            return cPacketServiceCode;
	}

	public void setPacketType(long packetType) {
            // Convert.ToUInt32 throws OverflowException for values below 0 or above 4294967295, so
            // the setters keep each field within the unsigned 32-bit range.
            cPacketType         = Convert.ToUInt32(packetType);
	}

	public void setPacketLen(long packetLen) {
            cPacketLen          = Convert.ToUInt32(packetLen);
	}

	public void setPacketId(long packetId) {
            cPacketId           = Convert.ToUInt32(packetId);
	}

	public void setServiceFlags(long serviceFlags) {
            // The flag is ORed in, so setServiceFlags(0x5) stores 0x105 and callers cannot clear
            // the flag.
            cPacketServiceFlags = Convert.ToUInt32(serviceFlags | SHORT_HEADER);
	}

	public void setMisc(long misc) {
            cPacketMisc         = Convert.ToUInt32(misc);
	}

	public void setServiceCode(long serviceCode) {
            cPacketServiceCode  = Convert.ToUInt32(serviceCode);
	}

	public void streamIn(ByteBufferInputStream bbis) {
	    // Casting the signed read to uint keeps the raw bits; for example, a read of -1 becomes
	    // 4294967295.
	    cPacketType = (uint)bbis.readInt();
	    cPacketLen = (uint)bbis.readInt();
	    cPacketId = (uint)bbis.readInt();
	    cPacketServiceFlags = (uint)bbis.readInt();
	    // Checked after the fourth word, so on failure 16 bytes have already been consumed and the
	    // first four fields already overwritten.
	    if (0 == (cPacketServiceFlags & SHORT_HEADER)) {
		throw new System.IO.IOException("Short Header expected");
	    }
	    cPacketMisc = (uint)bbis.readInt();
	    cPacketServiceCode = (uint)bbis.readInt();
	}
  
	public void streamOut(ByteBufferOutputStream bbos) {
	    // Reverse of streamIn: 4294967295 passes Convert.ToUInt32 and is cast back to int -1, so
	    // the same 32 bits are written.
	    bbos.writeInt((int)Convert.ToUInt32(cPacketType));
	    bbos.writeInt((int)Convert.ToUInt32(cPacketLen));
	    bbos.writeInt((int)Convert.ToUInt32(cPacketId));
	    bbos.writeInt((int)Convert.ToUInt32(cPacketServiceFlags));
	    bbos.writeInt((int)Convert.ToUInt32(cPacketMisc));
	    bbos.writeInt((int)Convert.ToUInt32(cPacketServiceCode));
	}
    }
}
