/*
 * Event queue offering TryNextEvent, NextEvent and a NextEvent with a millisecond timeout for
 * taking events, plus Purge, PutEvent, and registration of a RequestCanceller per correlation ID.
 */
namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal interface IEventQueueImpl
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
