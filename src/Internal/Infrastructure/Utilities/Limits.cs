namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    internal class Limits
    {
        /// <summary>
        /// Sizes in bytes of the matching C# primitive types.
        /// </summary>
        public const byte ByteSize = 1;
        public const byte ShortSize = 2;
        public const byte UnsignedShortSize = 2;
        public const byte CharSize = 2;
        public const byte IntSize = 4;
        public const byte LongSize = 8;
        public const byte FloatSize = 4;
        public const byte DoubleSize = 8;

        /// <summary>
        /// Bits per octet
        /// </summary> 
        public const int BitsPerOctet = 8;

        /// <summary>
        /// No. of bits in int
        /// </summary>  
        public const byte IntegerNumBits = sizeof(int) * BitsPerOctet;

        // Size of a Long in bits
        public const byte LongNumBits = sizeof(long) * BitsPerOctet;
    }
}
