/*
 * Takes one untyped element and returns the object to use in its place.
 */
namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    interface ObjectAttributeManipulator
    {
        object manipulate(object obj);
    }
}
