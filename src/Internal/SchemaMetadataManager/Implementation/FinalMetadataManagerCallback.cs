/*
 * Binds a metadata request handle to a delegate, so that a completed metadata lookup reaches that
 * delegate with the handle attached. OnComplete passes on the result, definition, definition id
 * and guid, and drops the shell id and service name.
 */
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.SchemaMetadataManager.Implementation
{
    internal class FinalMetadataManagerCallback : IMetadataManagerCallback
    {
        private readonly InvokePendingHandle invokePendingHandle;
        private readonly MetadataRequestHandle handle;

        /// <summary>
        /// The delegate returns an int, but OnComplete discards it, so whatever it reports goes
        /// unused.
        /// </summary>
        public delegate int InvokePendingHandle(
            DetailedResult result, 
            ServiceDefinition serviceDefinition, 
            ServiceDefinitionId serviceDefinitionId,
            MetadataRequestHandle handle,
            [CanBeNull] RequestGuid guid);

        public FinalMetadataManagerCallback(InvokePendingHandle invokePendingHandle, MetadataRequestHandle handle)
        {
            this.invokePendingHandle = invokePendingHandle;
            this.handle = handle;
        }

        public void OnComplete(DetailedResult result, ServiceDefinition serviceDefinition, ServiceDefinitionId serviceDefinitionId, uint? shellId, string serviceName, [CanBeNull] RequestGuid guid)
        {
            invokePendingHandle(result, serviceDefinition, serviceDefinitionId, handle, guid);
        }
    }
}
