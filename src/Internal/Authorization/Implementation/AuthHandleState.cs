/*
 * States of an authorization handle: new, pending permission, pending authorization, completed.
 */
namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal enum AuthHandleState
    {
        NewRequest = 0,
        PendingPerm = 1,
        PendingAuth = 2,
        Completed = 3,
    }
}
