/*
 * A disposable handler that sends or cancels one authorization request and exposes its
 * AuthorizationHandle.
 */
using System;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;

namespace Talrotrolp.Bravelor.Internal.Authorization
{
    internal interface IAuthorizationProtocolHandler : IDisposable
    {
        void SendAuthRequest();

        void CancelAuthRequest();

        AuthorizationHandle GetHandle();
    }
}
