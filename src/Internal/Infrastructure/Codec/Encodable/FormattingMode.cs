using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// The BPE formatting modes an AttributeInfo carries, under the names the generated message
    /// classes use.
    /// </summary>
    internal static class FormattingMode
    {
        public const int DEFAULT = BerConstants.Default;
        public const int DEC = BerConstants.Dec;
        public const int TEXT = BerConstants.Text;
    }
}
