/*
 * Authorization return codes; UNDEFINED is -1, outside the 0 to 3 range.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal enum AuthorizationReturnCode
    {
        SUCCESS = 0,
        INTERNAL_ERROR = 1,
        TIMEOUT = 2,
        FAILED = 3,
        UNDEFINED = -1,
    }
}
