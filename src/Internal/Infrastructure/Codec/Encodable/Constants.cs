namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Return codes of the IEncodable members.
    /// </summary>
    internal static class Constants
    {
        public const int RC_SUCCESS = 0;
        public const int SUCCESS = RC_SUCCESS;
        public const int CODEC_NOTFOUND_ELEMENT = -1;
        public const int CODEC_NULLELEMENT = -2;
    }
}
