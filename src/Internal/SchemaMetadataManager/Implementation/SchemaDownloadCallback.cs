/*
 * Binds one metadata request handle and its final callback to the schema download step, so
 * response handlers need only pass the response or an error. OnComplete forwards a raw download
 * response to the download delegate together with the stored handle and final callback. OnError
 * skips that step and reports the result straight to the final callback, with no service
 * definition, definition ID or catalog ID.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.SchemaMetadataManager.Implementation
{
    internal class SchemaDownloadCallback
    {
        /// <summary>
        /// Receives the stored handle and final callback along with the response;
        /// MetadataManager.DownloadSchemaCallback is passed in as this delegate.
        /// </summary>
        public delegate void DownloadCompleteCallback(MetadataRequestHandle handle,
            PlatformProxy.RequestResult requestResult, MessageProlog prolog, ByteBuffer payload,
            [CanBeNull] RequestGuid guid,
            string serviceName,
            ServiceDefinitionId schemaId, IMetadataManagerCallback callback);

        public delegate void AddServiceDefinition(ServiceDefinitionId serviceDefinitionId,
            ServiceDefinition serviceDefinition);

        private readonly DownloadCompleteCallback downloadCompleteCallback;
        private readonly AddServiceDefinition addServiceDefinition;
        private readonly IMetadataManagerCallback finalCallback;
        private readonly MetadataRequestHandle handle;

        public SchemaDownloadCallback(DownloadCompleteCallback downloadCompleteCallback,
            AddServiceDefinition addServiceDefinition, IMetadataManagerCallback finalCallback,
            MetadataRequestHandle handle)
        {
            this.downloadCompleteCallback = downloadCompleteCallback;
            this.addServiceDefinition = addServiceDefinition;
            this.finalCallback = finalCallback;
            this.handle = handle;
        }

        public void OnComplete(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload,
            [CanBeNull] RequestGuid guid,
            string serviceName, ServiceDefinitionId schemaId)
        {
            downloadCompleteCallback(handle, result, prolog, payload, guid, serviceName, schemaId, finalCallback);
        }

        /// <summary>
        /// Used by ResolveCallback for each resolve failure. The service name given here is passed
        /// on as the object name reported to the final callback.
        /// </summary>
        public void OnError(DetailedResult result, string serviceName, RequestGuid guid)
        {
            finalCallback.OnComplete(result, null, null, null, serviceName, guid);
        }
    }
}
