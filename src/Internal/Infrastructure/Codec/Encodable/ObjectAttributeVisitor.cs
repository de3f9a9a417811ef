namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Visitor applied to each element of an encodable array.
    /// </summary>
    internal interface ObjectAttributeVisitor
    {
        // Visit the given object. Return 0 on success or a nonzero value
        // on failure.
        int visit(object obj);
    }
}
