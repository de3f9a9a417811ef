/*
 * Reads one untyped element and returns an int.
 */
namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    interface ObjectAttributeVisitor
    {
        int visit(object obj);
    }
}
