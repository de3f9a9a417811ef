/*
 * Kind of credential: none, a token, or something other than a token.
 */
namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal enum AuthCredentialType
    {
        None = 0,
        Token = 1,
        NonToken = 2,
    }
}
