/*
 * Outcome of single-step authorization: success, already authorized, or the stage that failed. The
 * failure stages are options, token generation, service open, request creation and authorization.
 */
namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal enum SingleStepAuthStatus
    {
        AuthSuccess = 0,
        AlreadyAuthorized = 1,
        InvalidAuthOptions = 2,
        TokenGenerationFailure = 3,
        AuthServiceOpenFailure = 4,
        AuthRequestCreationFailure = 5,
        AuthFailure = 6,
    }
}
