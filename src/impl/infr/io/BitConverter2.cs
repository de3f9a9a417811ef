using System.Runtime.InteropServices;

namespace Talrotrolp.Bravelor.impl.infr.io
{
    class BitConverter2
    {
        private BitConverter2() { }

        // This is a struct that overlaps floats and int32s in the same memory
        // This is done to obtain the exact bits of a single precision floating
        // point value.
        [StructLayout(LayoutKind.Explicit)]
        private struct SingleAndInt32Union
        {
            [FieldOffset(0)]
            public float single;
            [FieldOffset(0)]
            public int int32;
        }

        /// <summary>
        /// Returns the raw IEEE 754 bits of the float with no conversion. For example, 1.0f gives
        /// 0x3F800000 and -0.0f gives unchecked((int)0x80000000).
        /// </summary>
        public static int SingleToInt32Bits(float value)
        {
            SingleAndInt32Union suu;
            //Needed to avoid warning CS0165
            suu.int32 = 0;
            suu.single = value;
            return suu.int32;
        }

        /// <summary>
        /// Inverse of SingleToInt32Bits: the int bits are reread as a float unchanged, so
        /// 0x3F800000 becomes 1.0f.
        /// </summary>
        public static float Int32BitsToSingle(int value)
        {
            SingleAndInt32Union suu;
            //Needed to avoid warning CS0165
            suu.single = 0;
            suu.int32 = value;
            return suu.single;
        }
    }
}
