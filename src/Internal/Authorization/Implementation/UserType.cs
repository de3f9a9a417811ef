/*
 * Ways a user identity is given: LogonName, ActiveDirectory, or Manual.
 */
namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal enum UserType
    {
        LogonName = 0,
        ActiveDirectory = 1,
        Manual = 2,
    }
}
