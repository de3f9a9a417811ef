using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml
{
    /// <summary>
    /// Formatting modes the generated schema classes pass with an attribute's name: required
    /// attributes are the text ones (name, description), the others default.
    /// </summary>
    internal static class CodecXmlAttribute
    {
        public const int OPTIONAL_NONE = BerConstants.Default;
        public const int OPTIONAL_REQUIRED = BerConstants.Text;
    }
}
