/*
 * Receives a metadata result with the service definition, its ID and the service name.
 */
namespace Talrotrolp.Bravelor.impl
{
    interface MetadataManagerCallback
    {
        void onComplete(DetailedResult result, ServiceDefinition svcDefinition, ServiceDefinitionId svcDefinitionId, string serviceName);
    }
}
