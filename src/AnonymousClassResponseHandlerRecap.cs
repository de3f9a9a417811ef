/*
 * Routes the response to a recap request back to the subscription manager. The handler keeps the
 * enclosing manager and the RecapRequest it was built for. When a response arrives, it passes the
 * result, prolog, payload and guid, together with that stored request, to RecapRequestCb.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.
        Implementation.Handlers
{
    internal class AnonymousClassResponseHandlerRecap : IResponseHandler
    {
        private readonly ISubscriptionManagerPrivateMethods enclosingInstance;
        private readonly RecapRequest recapRequest;

        public
        AnonymousClassResponseHandlerRecap(
            ISubscriptionManagerPrivateMethods enclosingInstance,
            RecapRequest recapRequest)
        {
            this.enclosingInstance = enclosingInstance;
            this.recapRequest = recapRequest;
        }

        public virtual void OnResponse(
            PlatformProxy.RequestResult result,
            MessageProlog prolog,
            ByteBuffer payload,
            [CanBeNull] RequestGuid guid)
        {
            // The guid can be null, as its annotation marks, and is passed on unchanged.
            enclosingInstance.RecapRequestCb(result, prolog, payload,
                recapRequest,
                guid);
        }
    }
}
