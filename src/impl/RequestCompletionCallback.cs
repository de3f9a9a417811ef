/*
 * Called with the correlation ID of a request that has completed.
 */
namespace Talrotrolp.Bravelor.impl
{
    interface RequestCompletionCallback
    {
        void onCompletion(CorrelationID cid);
    }
}
