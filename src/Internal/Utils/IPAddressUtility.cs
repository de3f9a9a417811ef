namespace Talrotrolp.Bravelor.Internal.Utils
{
    /// <summary>
    /// Sizes of IP addresses as written in message options.
    /// </summary>
    internal static class IPAddressUtility
    {
        public const int NumIPv4Bytes = 4;
    }
}
