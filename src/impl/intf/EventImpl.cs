/*
 * Declares an abstract Event base with only a protected, empty constructor.
 */
namespace Talrotrolp.Bravelor.impl.intf
{
    internal abstract class EventImpl: Event
    {
        protected EventImpl()
        {
        }
    }
}
