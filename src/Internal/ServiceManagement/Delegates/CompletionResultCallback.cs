/*
 * Callback that reports a detailed completion result for a given service.
 */
namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Delegates
{
    internal delegate void CompletionResultCallback(DetailedResult result,
        Talrotrolp.Bravelor.Internal.ServiceImplementation.ServiceImpl service);
}
