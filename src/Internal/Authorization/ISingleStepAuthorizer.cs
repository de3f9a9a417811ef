/*
 * Authorizes a user handle in one call, given auth options and an IP address hint. The outcome
 * arrives through a SingleStepAuthCompletionCallback.
 */
using System.Net;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;

namespace Talrotrolp.Bravelor.Internal.Authorization
{
    internal interface ISingleStepAuthorizer
    {
        void Authorize(
            UserHandleImpl identity,
            CorrelationID correlationId,
            AuthOptions authOptions,
            IPAddress ipAddressHint,
            SingleStepAuthCompletionCallback completionCb);
    }
}
