/*
 * Whether a failure was an error or an exception.
 */
namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal enum ErrorType
    {
        Error = 0,
        Exception = 1,
    }
}
