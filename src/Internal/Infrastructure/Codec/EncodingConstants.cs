namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec
{
    /// <summary>
    /// Status values returned by the IEncodable access and manipulate members; 0 is success.
    /// </summary>
    internal static class EncodingConstants
    {
        public const int ENCODING_SUCCESS = 0;
        public const int SUCCESS = 0;
    }
}
