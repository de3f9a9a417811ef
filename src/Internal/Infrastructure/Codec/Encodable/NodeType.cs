using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Formatting mode of a choice selection; selections are encoded in the default mode.
    /// </summary>
    internal static class NodeType
    {
        public const int CHOICE = BerConstants.Default;
    }
}
