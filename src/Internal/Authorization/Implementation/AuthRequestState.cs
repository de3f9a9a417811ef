/*
 * State of an authorization request: new, succeeded, or failed.
 */
namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal enum AuthRequestState
    {
        NewRequest = 0,
        Success = 1,
        Fail = 2,
    }
}
