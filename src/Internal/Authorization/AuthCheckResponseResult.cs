/*
 * Three outcomes of an authorization check: passed, retried, or failed.
 */
namespace Talrotrolp.Bravelor.Internal.Authorization
{
    internal enum AuthCheckResponseResult
    {
        CheckOk = 0,
        CheckRetried = 1,
        CheckFail = 2,
    }
}
