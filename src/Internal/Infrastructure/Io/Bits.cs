/*
 * Reads and writes shorts, ints, longs, floats and doubles in big-endian order at offset bi of a
 * byte array, with the most significant byte at bi, whatever the machine's byte order. Unsigned
 * variants reuse the signed ones and reinterpret the same bits, and doubles go through the long
 * path. Offsets are not checked: an index past the array end throws IndexOutOfRangeException from
 * the array access, and a Put may already have written its leading bytes.
 */
using System;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io {
    /// <summary>
    /// Static methods that read and write big-endian primitive values in byte arrays.
    /// </summary>
    internal class Bits {
        // short

        public static short GetShort(byte[] bb, int bi) {
            // Bytes FF FE give 0xFFFE, which the cast to short turns into -2; the sign comes from
            // the high byte.
            return (short)(((bb[bi + 0] << 8) | (bb[bi + 1] & 0xff)));
        }
        public static ushort GetUnsignedShort(byte[] bb, int bi) {
            // In an unchecked context the cast keeps the 16 bits, so FF FE reads as 65534.
            return (ushort)(GetShort(bb,bi));
        }
        public static void PutShort(byte[] bb, int bi, short x) {
            // Casting to byte keeps the low eight bits of each shift, so 0x1234 is written as 12
            // then 34.
            bb[bi + 0] = (byte)(x >> 8);
            bb[1 + bi] = (byte)(x >> 0);
        }
        public static void PutUnsignedShort(byte[] bb, int bi, ushort x) {
            PutShort(bb, bi, (short)x);
        }

        // int

        public static int GetInt(byte[] bb, int bi) {
            return (((bb[bi + 0] & 0xff) << 24) |
                            ((bb[1 + bi] & 0xff) << 16) |
                            ((bb[2 + bi] & 0xff) << 8) |
                            ((bb[3 + bi] & 0xff) << 0));
        }
        public static uint GetUnsignedInt(byte[] bb, int bi) {
            return (uint)GetInt(bb, bi);
        }
        public static void PutInt(byte[] bb, int bi, int x) {
            bb[bi + 0] = (byte)(x >> 24);
            bb[1 + bi] = (byte)(x >> 16);
            bb[2 + bi] = (byte)(x >> 8);
            bb[3 + bi] = (byte)(x >> 0);
        }
        public static void PutUnsignedInt(byte[] bb, int bi, uint x) {
            PutInt(bb, bi, (int)x);
        }

        // float

        public static float GetFloat(byte[] bb, int bi) {
            UnionBytesFloat conv;
            conv.FloatValue = 0;
            // Byte0 takes the last input byte on little-endian machines and the first otherwise,
            // mirroring the reversal in PutFloat.
            if (BitConverter.IsLittleEndian) {
                conv.Byte0 = bb[3 + bi];
                conv.Byte1 = bb[2 + bi];
                conv.Byte2 = bb[1 + bi];
                conv.Byte3 = bb[0 + bi];
            }
            else {
                conv.Byte0 = bb[0 + bi];
                conv.Byte1 = bb[1 + bi];
                conv.Byte2 = bb[2 + bi];
                conv.Byte3 = bb[3 + bi];
            }
            return conv.FloatValue;
        }
        public static void PutFloat(byte[] bb, int bi, float x) {
            // GetBytes returns machine order; on little-endian hardware it is reversed, so 1.0f
            // (bits 0x3F800000) is written as 3F 80 00 00.
            byte[] f = BitConverter.GetBytes(x);
            if (BitConverter.IsLittleEndian) {
                for (int i = 0; i < 4; ++i) {
                    bb[i + bi] = f[3 - i];
                }
            }
            else {
                for (int i = 0; i < 4; ++i) {
                    bb[i + bi] = f[i];
                }
            }
        }

        // long
        public static long GetLong(byte[] bb, int bi) {
            // Each byte is widened to long before shifting, because an int shift uses only the low
            // five bits of its count and would turn a shift of 56 into 24.
            return
                    (((long)bb[bi + 0] & 0xff) << 56) |
                    (((long)bb[1 + bi] & 0xff) << 48) |
                    (((long)bb[2 + bi] & 0xff) << 40) |
                    (((long)bb[3 + bi] & 0xff) << 32) |
                    (((long)bb[4 + bi] & 0xff) << 24) |
                    (((long)bb[5 + bi] & 0xff) << 16) |
                    (((long)bb[6 + bi] & 0xff) << 8) |
                    (((long)bb[7 + bi] & 0xff) << 0);
        }
        public static ulong GetUnsignedLong(byte[] bb, int bi) {
            return (ulong)GetLong(bb, bi);
        }


        public static void PutLong(byte[] bb, int bi, long x) {
            bb[bi + 0] = (byte)(x >> 56);
            bb[1 + bi] = (byte)(x >> 48);
            bb[2 + bi] = (byte)(x >> 40);
            bb[3 + bi] = (byte)(x >> 32);
            bb[4 + bi] = (byte)(x >> 24);
            bb[5 + bi] = (byte)(x >> 16);
            bb[6 + bi] = (byte)(x >> 8);
            bb[7 + bi] = (byte)(x >> 0);
        }

        public static void PutUnsignedLong(byte[] bb, int bi, ulong x) {
                PutLong(bb,bi,(long)x);
        }


        // double
        public static double GetDouble(byte[] bb, int bi) {
            return BitConverter.Int64BitsToDouble(GetLong(bb, bi));
        }

        public static void PutDouble(byte[] bb, int bi, double x) {
            long tmp = BitConverter.DoubleToInt64Bits(x);
            PutLong(bb, bi, tmp);
        }


    }
}
