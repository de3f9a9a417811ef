/*
 * Appends text for one item to a StringBuilder; the delegate is contravariant in the item type.
 */
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal delegate void AppendItemStringDelegate<in TItem>(StringBuilder sb, TItem item);
}
