/*
 * Reads the long result id from an item; the delegate is contravariant in the item type.
 */
namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal delegate long GetResultIdDelegate<in TItem>(TItem item);
}
