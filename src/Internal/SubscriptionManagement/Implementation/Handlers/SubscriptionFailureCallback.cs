/*
 * Delegate that takes only a CorrelationID and returns nothing.
 */
namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Handlers
{
    internal delegate void SubscriptionFailureCallback(CorrelationID cid);
}
