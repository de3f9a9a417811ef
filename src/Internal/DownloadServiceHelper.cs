/*
 * Abstract contract for the service download exchange: building resolve and schema download
 * requests as IEncodable, parsing a response from its prolog and payload into an ElementImpl, and
 * processing resolve and download responses. The static names are element names that responses are
 * matched against, and the context-id methods process, complete or clear download state for a
 * given long context id.
 */
namespace Talrotrolp.Bravelor.Internal
{
    using System;

    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

    internal abstract class DownloadServiceHelper
    {
        public const int DOWNLOAD_COMPLETE  = 0;
        public const int DOWNLOAD_PENDING   = 1;

        public static readonly Name RESOLVE_RESPONSE  = Name.GetName("resolveResponse");
        public static readonly Name DOWNLOAD_RESPONSE = Name.GetName("downloadResponse");
        public static readonly Name ERROR_RESPONSE    = Name.GetName("errorResponse");

        public abstract IEncodable createResolveServiceRequest(string serviceName);
        public abstract IEncodable createDownloadSchemaRequest(ServiceDefinitionId ServiceDefinitionId);
        public abstract ElementImpl parseResponse(MessageProlog prolog, ByteBuffer payload);
        /// <summary>
        /// Yields the resolved ServiceDefinitionId paired with an optional unsigned value.
        /// </summary>
        public abstract Tuple<ServiceDefinitionId, uint?> processResolveResponse(ElementImpl resolveResponse);
        public abstract int processDownloadResponse(long contextId, ElementImpl response);
        public abstract ServiceDefinition completeDownloadResponse(long contextId);
        public abstract void clearDownloadResponse(long contextId);
    }
}
