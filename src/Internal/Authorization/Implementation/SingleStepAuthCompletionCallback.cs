/*
 * Reports the end of ISingleStepAuthorizer.Authorize as a SingleStepAuthStatus, together with the
 * CorrelationID, user handle and RequestGuid.
 */
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal delegate void SingleStepAuthCompletionCallback(
        SingleStepAuthStatus authorizationStatus,
        CorrelationID correlationId,
        UserHandleImpl identity,
        RequestGuid guid);
}
