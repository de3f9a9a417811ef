/*
 * Queue contract: producers put events, consumers poll or wait (optionally with a timeout), and
 * requests register cancellers by correlation id.
 */
namespace Talrotrolp.Bravelor.Internal.Interfaces
{
    internal interface IEventQueue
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
