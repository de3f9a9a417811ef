/*
 * Callback notified with a request's CorrelationID when that request completes.
 */
namespace Talrotrolp.Bravelor.Internal
{
    internal interface RequestCompletionCallback
    {
        void onCompletion(CorrelationID cid);
    }
}
