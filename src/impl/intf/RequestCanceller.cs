/*
 * Declares cancelling a request identified by its CorrelationID.
 */
namespace Talrotrolp.Bravelor.impl.intf
{
    interface RequestCanceller
    {
        void cancel(CorrelationID cid);
    }
}
