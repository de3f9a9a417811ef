/*
 * Adapts a schema download to the generic response-handler interface. The constructor captures the
 * service name and schema id. OnResponse then hands the raw result, prolog, payload and guid,
 * together with those two values, to the callback, so one callback can serve downloads for many
 * services.
 */
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using static Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy;

namespace Talrotrolp.Bravelor.Internal.SchemaMetadataManager.Implementation {
    internal class DownloadSchemaResponseHandler : IResponseHandler {
        private readonly string serviceName;
        private readonly ServiceDefinitionId schemaId;
        private readonly SchemaDownloadCallback schemaDownloadCallback;

        public DownloadSchemaResponseHandler(string serviceName, ServiceDefinitionId schemaId, SchemaDownloadCallback schemaDownloadCallback) {
            this.serviceName = serviceName;
            this.schemaId = schemaId;
            this.schemaDownloadCallback = schemaDownloadCallback;
        }

        /// <summary>
        /// Nothing is decoded or checked here; failures reach the callback the same way successes
        /// do.
        /// </summary>
        public void OnResponse(RequestResult result, MessageProlog prolog, ByteBuffer payload, RequestGuid guid) {
            schemaDownloadCallback.OnComplete(result, prolog, payload, guid, serviceName, schemaId);
        }
    }
}
