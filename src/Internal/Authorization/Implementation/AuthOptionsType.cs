/*
 * Kinds of authorization options: None, User, App, UserApp, or Token.
 */
namespace Talrotrolp.Bravelor.Internal.Authorization.Implementation
{
    internal enum AuthOptionsType
    {
        None = 0,
        User = 1,
        App = 2,
        UserApp = 3,
        Token = 4,
    }
}
