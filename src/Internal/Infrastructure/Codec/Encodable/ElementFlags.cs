using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Formatting modes the generated schema classes pass to AttributeInfo. They follow the
    /// property type as the numbered siblings do (SimpleType): string properties are text,
    /// optional numbers and booleans decimal, enumerations and sequences default.
    /// </summary>
    internal static class ElementFlags
    {
        public const int None = BerConstants.Default;
        public const int IsOptional = BerConstants.Dec;
        public const int IsNillable = BerConstants.Text;
    }
}
