/*
 * A disposable manager for authorization requests. It sends a request for a user handle with
 * success and failure callbacks and an event queue, cancels a request by CorrelationID, and looks
 * up the identity by CorrelationID. It also receives stateless authorization updates as a prolog
 * plus payload, and is told when a connection goes up or down.
 */
using System;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Authorization
{
    internal interface IAuthorizationManager : IDisposable
    {
        void SendAuthorizationRequest(
            RequestImpl request,
            UserHandleImpl identity,
            CorrelationID correlationId,
            AuthorizationSuccessCallback successCallback,
            AuthorizationFailureCallback failureCallback,
            IEventQueueImpl eventQueue);

        void CancelAuthorizationRequest(CorrelationID cid);

        void HandleStatelessAuthorizationUpdate(MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx);

        void ConnectionUp(ConnectionContext ctx, CompletionCallback completeCb);

        void ConnectionDown(ConnectionContext ctx);

        bool IsAuthorizationDone(ConnectionContext ctx);

        UserHandleImpl GetIdentity(CorrelationID cid);
    }
}
