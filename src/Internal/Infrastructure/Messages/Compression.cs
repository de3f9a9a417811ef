namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Represents the compression algorithm used on the encoded message payload.
    /// </summary>
    internal enum Compression
    {
        /// <summary>
        /// No compression.
        /// </summary>
        None = 0,

        /// <summary>
        /// ZLIB compression.
        /// </summary>
        Zlib = 1,

        /// <summary>
        /// LZW compression.
        /// </summary>
        Lzw = 2,

        /// <summary>
        /// LZ4 compression.
        /// </summary>
        Lz4 = 3
    }
}
