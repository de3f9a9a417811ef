/*
 * An event queue polled without waiting, with waiting or with a millisecond timeout; it can be
 * purged and tracks a canceller per registered correlation ID.
 */
namespace Talrotrolp.Bravelor.impl.intf
{
    interface IEventQueue
    {
        Event TryNextEvent();
        Event NextEvent();
        Event NextEvent(long timeoutMillis);
        void Purge();
        void RegisterRequest(CorrelationID correlationId, RequestCanceller canceller);
        void DeregisterRequest(CorrelationID correlationId);
        void PutEvent(EventImpl eventObj);
    }
}
