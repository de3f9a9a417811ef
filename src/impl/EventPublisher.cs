/*
 * Declares a sink that takes one built EventImpl and publishes it.
 */
using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl
{
    interface EventPublisher
    {
        void publishEvent(EventImpl eventObj);
    }
}
