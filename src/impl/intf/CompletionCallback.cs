/*
 * Signals completion with no result; both failover methods take it.
 */
namespace Talrotrolp.Bravelor.impl.intf
{
    interface CompletionCallback
    {
        void onCompletion();
    }
}
