namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Return codes of the IEncodable members.
    /// </summary>
    internal static class Codes
    {
        internal static class Rc
        {
            public const int SUCCESS = 0;
        }
    }
}
