/*
 * Static helpers that read and write 16-, 32- and 64-bit integers, floats and doubles at an index
 * in a byte array, always in big-endian order whatever the host's byte order. Integers are
 * assembled and split with shifts. Floats go through an explicit-layout overlay or BitConverter,
 * with bytes reversed on little-endian hosts. Doubles reuse the 64-bit integer routines by
 * reinterpreting their bits, and indexes are checked only by normal array bounds.
 */
using System;
using System.Runtime.InteropServices;

namespace Talrotrolp.Bravelor.impl.infr.io
{
    class Bits
    {
        public static short getShort(byte[] bb, int bi) {
            // Bytes are unsigned, so no sign extension occurs; {0xFF, 0xFE} gives 0xFFFE, which
            // the cast turns into -2.
            return (short)((bb[bi] << 8) | (bb[bi + 1] & 0xff));
        }

        public static ushort getUshort(byte[] bb, int bi) {
            return (ushort)((bb[bi] << 8) | (bb[bi + 1] & 0xff));
        }

        public static void putShort(byte[] bb, int bi, short x) {
            bb[bi] = (byte)(x >> 8);
            bb[bi + 1] = (byte)x;
        }

        public static int getInt(byte[] bb, int bi) {
            return (((bb[bi] & 0xff) << 24) | 
                    ((bb[bi + 1] & 0xff) << 16) | 
                    ((bb[bi + 2] & 0xff) << 8) | 
                    ((bb[bi + 3] & 0xff) << 0));
        }

        /// <summary>
        /// Takes a long but stores only its low 32 bits.
        /// </summary>
        public static void putInt(byte[] bb, int bi, long x) {
            bb[bi] = (byte)(x >> 24);
            bb[bi + 1] = (byte)(x >> 16);
            bb[bi + 2] = (byte)(x >> 8);
            bb[bi + 3] = (byte)(x >> 0);
        }

        // float is 32-bit in .NET and Java
        [StructLayout(LayoutKind.Explicit)]
        private struct UnionBytesFloat
        {
            /// <summary>
            /// The four byte fields share storage with floatValue, so setting them fills the
            /// float's memory byte by byte.
            /// </summary>
            [FieldOffset(0)]
            public byte byte0;
            [FieldOffset(1)]
            public byte byte1;
            [FieldOffset(2)]
            public byte byte2;
            [FieldOffset(3)]
            public byte byte3;
            [FieldOffset(0)]
            public float floatValue;
        }

        public static float getFloat(byte[] bb, int bi) {
            UnionBytesFloat helper = new UnionBytesFloat();
            helper.floatValue = 0.0F; // will be initialized below
            // A little-endian host holds the low byte first in memory, so the big-endian bytes are
            // reversed; 3F 80 00 00 reads as 1.0f on either kind of host.
            if (BitConverter.IsLittleEndian) {
                helper.byte0 = bb[bi + 3];
                helper.byte1 = bb[bi + 2];
                helper.byte2 = bb[bi + 1];
                helper.byte3 = bb[bi + 0];
            } else {
                helper.byte0 = bb[bi + 0];
                helper.byte1 = bb[bi + 1];
                helper.byte2 = bb[bi + 2];
                helper.byte3 = bb[bi + 3];
            }
            return helper.floatValue;
        }

        // BitConverter conversion is not efficient
        public static float getFloatSlow(byte[] bb, int bi) {
            // Gives the same result as getFloat but builds a temporary array for
            // BitConverter.ToSingle.
            byte[] bPrim = new byte[4];
            if (BitConverter.IsLittleEndian) {
                for (int i = 0; i < 4; ++i)
                    bPrim[i] = bb[bi + 3 - i];
            } else {
                for (int i = 0; i < 4; ++i)
                    bPrim[i] = bb[bi + i];
            }
            return BitConverter.ToSingle(bPrim, 0);
        }

        public static void putFloat(byte[] bb, int bi, float x) {
            // GetBytes returns host order, so on little-endian hosts the bytes are reversed before
            // being stored.
            byte[] valBytes = BitConverter.GetBytes(x);
            if (BitConverter.IsLittleEndian) {
                for (int i = 0; i < 4; ++i)
                    bb[i + bi] = valBytes[3 - i];
            } else {
                for (int i = 0; i < 4; ++i)
                    bb[i + bi] = valBytes[i];
            }
        }

        public static long getLong(byte[] bb, int bi) {
            // Each byte is widened to long before shifting, so the shift by 56 keeps all 64 bits.
            return ((((long)bb[bi + 0] & 0xffL) << 56) |
                    (((long)bb[bi + 1] & 0xffL) << 48) |
                    (((long)bb[bi + 2] & 0xffL) << 40) |
                    (((long)bb[bi + 3] & 0xffL) << 32) |
                    (((long)bb[bi + 4] & 0xffL) << 24) |
                    (((long)bb[bi + 5] & 0xffL) << 16) |
                    (((long)bb[bi + 6] & 0xffL) << 8) |
                    (((long)bb[bi + 7] & 0xffL) << 0));
        }

        public static void putLong(byte[] bb, int bi, long x) {
            bb[bi+0] = (byte)(x >> 56);
            bb[bi+1] = (byte)(x >> 48);
            bb[bi+2] = (byte)(x >> 40);
            bb[bi+3] = (byte)(x >> 32);
            bb[bi+4] = (byte)(x >> 24);
            bb[bi+5] = (byte)(x >> 16);
            bb[bi+6] = (byte)(x >> 8);
            bb[bi+7] = (byte)(x >> 0);
        }

        public static double getDouble(byte[] bb, int bi) {
            long longVal = getLong(bb, bi);
            // Reinterprets the 64 bits as an IEEE 754 double without numeric conversion.
            return BitConverter.Int64BitsToDouble(longVal);
        }

        public static void putDouble(byte[] bb, int bi, double x) {
            long longVal = BitConverter.DoubleToInt64Bits(x);
            putLong(bb, bi, longVal);
        }
    }
}
