namespace Talrotrolp.Bravelor.impl.infr.util
{
    /// <summary>	 Defines the limits on the values and parameters of the supported
    /// fundamental .NET data types.
    /// </summary>
    internal class Limits
    {

        /// <summary> the maximum unsigned value of a byte</summary>
        public const short MAX_UNSIGNED_BYTE = (1 << BITS_PER_OCTET*BYTE_SIZE) - 1;

        /// <summary> the number of bits per octet</summary>
        public const int BITS_PER_OCTET = 8;

        /// <summary> the number of bytes per .NET Framework byte type</summary>
        public const byte BYTE_SIZE = 1;

        /// <summary> number of bits in .NET Framework 4-byte int</summary>
        public static readonly byte INTEGER_NUM_BITS = INT_SIZE * BITS_PER_OCTET;

        /// <summary> number of bits in .NET Framework 8-byte long</summary>
        public static readonly byte LONG_NUM_BITS = LONG_SIZE * BITS_PER_OCTET;

        /// <summary> the maximum unsigned value of an unsigned short</summary>
        public const int MAX_UNSIGNED_SHORT = (1 << BITS_PER_OCTET*SHORT_SIZE) - 1;

        /// <summary> the maximum unsigned value of an unsigned int</summary>
        public const long MAX_UNSIGNED_INT = ((long) 1 << (int) (BITS_PER_OCTET*INT_SIZE)) - 1;
        
        /// <summary> the maximum unsigned value of an unsigned long</summary>
        public static readonly decimal MAX_UNSIGNED_LONG = (decimal) ulong.MaxValue;

        /// <summary> the number of bytes per .NET Framework short type</summary>
        public const byte SHORT_SIZE = 2;

        /// <summary> the number of bytes per .NET Framework char type</summary>
        public const byte CHAR_SIZE = 2;

        /// <summary> the number of bytes per .NET Framework int type</summary>
        public const byte INT_SIZE = 4;

        /// <summary> the number of bytes per .NET Framework long type</summary>
        public const byte LONG_SIZE = 8;

        /// <summary> the number of bytes per .NET Framework float type</summary>
        public const byte FLOAT_SIZE = 4;

        /// <summary> the number of bytes per .NET Framework double type</summary>
        public const byte DOUBLE_SIZE = 8;
    }
}
