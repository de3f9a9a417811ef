/*
 * Delegate for reporting a failure, given a PlatformProxy.RequestResult, an ErrorInfo and the
 * RequestGuid of the request involved.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal delegate void ConnectionAuthorizerFailureCallback(
        PlatformProxy.RequestResult result,
        ErrorInfo errorInfo,
        RequestGuid guid);
}
