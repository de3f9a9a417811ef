/*
 * Makes two kinds of Event for one ServiceImpl: a publish event and an admin event.
 */
using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.impl
{
    interface PublishEventMaker
    {
        Event createPublishEvent(ServiceImpl service);
        Event createAdminEvent(ServiceImpl service);
    }
}
