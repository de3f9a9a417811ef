/*
 * Cancels the request named by one correlation ID.
 */
namespace Talrotrolp.Bravelor.impl.intf
{
    interface IRequestCanceller
    {
        void cancel(CorrelationID cid);
    }
}
