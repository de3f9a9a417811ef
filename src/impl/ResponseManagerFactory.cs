/*
 * Builds a ResponseManager from an event publisher, the admin schema, a platform proxy and a
 * session ID.
 */
namespace Talrotrolp.Bravelor.impl
{
    interface ResponseManagerFactory
    {
        ResponseManager createResponseManager(
                EventPublisher eventPublisher,
                SchemaImpl adminSchema,
                PlatformProxy platform, int sessionId);
    }
}
