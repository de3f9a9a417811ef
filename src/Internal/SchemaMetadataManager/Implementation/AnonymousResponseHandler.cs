/*
 * Adapts a response callback to a delegate. The constructor captures a request handle, a service
 * name and a completion callback. OnResponse passes these on to the resolve delegate together with
 * the result, prolog and payload it receives. The request GUID given to OnResponse is not passed
 * on.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.SchemaMetadataManager.Implementation {
    class AnonymousResponseHandler : IResponseHandler {
        public delegate void ResolveCallback(MetadataRequestHandle handle,PlatformProxy.RequestResult requestResult,MessageProlog prolog,ByteBuffer payload, string serviceName, SchemaDownloadCallback callback);
        readonly ResolveCallback resloveCallback;
        readonly string serviceName;
        readonly SchemaDownloadCallback completionCallback;
        readonly MetadataRequestHandle handle;

        public AnonymousResponseHandler(ResolveCallback resloveCallback, string serviceName, SchemaDownloadCallback completionCallback, MetadataRequestHandle handle ) {
            this.resloveCallback = resloveCallback;
            this.serviceName = serviceName;
            this.completionCallback = completionCallback;
            this.handle = handle;
        }

        public void OnResponse(PlatformProxy.RequestResult result, MessageProlog prolog, ByteBuffer payload, RequestGuid guid) {
            // Runs the delegate synchronously on the thread that delivers the response.
            resloveCallback(handle, result, prolog, payload, serviceName, completionCallback);
        }
    }
}
