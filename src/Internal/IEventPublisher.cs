/*
 * Single-method sink through which internal code hands over an EventImpl for publishing.
 */
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface IEventPublisher
    {
        void PublishEvent(EventImpl eventObj);
    }
}
