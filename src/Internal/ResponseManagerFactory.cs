/*
 * Builds a ResponseManager from its collaborators: service manager, event publisher, admin schema,
 * deferred request manager, platform proxy and logger creator.
 */
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceManagement;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface ResponseManagerFactory
    {
        ResponseManager CreateResponseManager(
            IServiceManager serviceManager,
            IEventPublisher eventPublisher,
            SchemaImpl adminSchema,
            IDeferredRequestManager deferredRequestManager,
            PlatformProxy platform,
            LoggerCreator loggerCreator);
    }
}
