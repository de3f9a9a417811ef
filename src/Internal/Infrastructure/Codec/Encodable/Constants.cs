namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Return codes of the IEncodable members.
    /// </summary>
    internal static class Constants
    {
        public const int RC_SUCCESS = 0;
    }
}
