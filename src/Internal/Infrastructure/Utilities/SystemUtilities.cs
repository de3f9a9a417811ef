namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    internal static class SystemUtilities
    {
        private const int WordSize = 4;

        /// <summary>
        /// The number of bytes that brings <paramref name="numBytes"/> up to a multiple of the
        /// 4-byte word: 10 gives 2, 12 gives 0.
        /// </summary>
        public static int ComputeWordAlignedPaddingLength(long numBytes)
        {
            return (int)((WordSize - numBytes % WordSize) % WordSize);
        }
    }
}
