/*
 * Whether a response is partial or final; the values are implicit, 0 and 1.
 */
namespace Talrotrolp.Bravelor.Internal.Events
{
    internal enum ResponseType
    {
        PartialResponse,
        FinalResponse,
    }
}
