/*
 * Callback invoked with the index of an entry in a resolution list.
 */
namespace Talrotrolp.Bravelor.Internal
{
    internal delegate void TopicResolvedCallback(int index);
}
