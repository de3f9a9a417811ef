using System.Runtime.InteropServices;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    /// <summary>
    /// This type exists to provide some byte-level versatility to floating point values. It is used internally by <see cref="ByteBufferOutputStream"/> and <see cref="ByteBufferInputStream"/> to encode and decode raw floating point values with the included byte array.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct UnionBytesFloat
    {
        /**
         * Encoded Byte 0.
         */
        [FieldOffset(0)]
        public byte Byte0;

        /**
         * Encoded Byte 1.
         */
        [FieldOffset(1)]
        public byte Byte1;

        /**
         * Encoded Byte 2.
         */
        [FieldOffset(2)]
        public byte Byte2;
        
        /**
         * Encoded Byte 3.
         */
        [FieldOffset(3)]
        public byte Byte3;

        /**
         * Full Encoded Object.
         */
        [FieldOffset(0)]
        public float FloatValue;
    }
}
