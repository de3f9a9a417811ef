namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Defines method to enable object manipulation.
    /// </summary>
    internal interface ObjectAttributeManipulator
    {
        // Manipulate the given object
        object manipulate(object obj);
    }
}
