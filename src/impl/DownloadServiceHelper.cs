/*
 * Declares the steps of a service download as abstract members: build a resolve request from a
 * service name, build a schema request from a definition id, parse a reply into an element, then
 * process replies per context id.
 */
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;

namespace Talrotrolp.Bravelor.impl {
    internal abstract class DownloadServiceHelper {
        public static readonly Name RESOLVE_RESPONSE             =  Name.GetName("resolveResponse");
        public static readonly Name DOWNLOAD_RESPONSE            =  Name.GetName("downloadResponse");
        public static readonly Name ERROR_RESPONSE        =  Name.GetName("errorResponse");

        /// <summary>
        /// These are two int status codes, complete and pending. processDownloadResponse is the
        /// only member here that returns an int.
        /// </summary>
        public const int              DOWNLOAD_COMPLETE = 0;
        public const int              DOWNLOAD_PENDING  = 1;
        public abstract Encodeable createResolveServiceRequest(string serviceName);
        public abstract Encodeable createDownloadSchemaRequest(ServiceDefinitionId ServiceDefinitionId);

        public abstract ElementImpl parseResponse(MessageProlog prolog, ByteBuffer payload);

        public abstract ServiceDefinitionId processResolveResponse(ElementImpl resolveResponse);
        /// <summary>
        /// Members 20 to 22 all take a context id, so state from several downloads can be held at
        /// once, each under its own id.
        /// </summary>
        public abstract int processDownloadResponse(long contextId, ElementImpl response);
        public abstract ServiceDefinition completeDownloadResponse(long contextId);
        public abstract void clearDownloadResponse(long contextId);
    }
} // namespace Talrotrolp.Bravelor.impl
