/*
 * Sends one request together with its identity, the event queue to use, a correlation ID, a user
 * options string and a completion callback.
 */
using Talrotrolp.Bravelor.Internal.Authorization;

namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal interface IRequestManager
  {
    void SendRequest(RequestImpl request,
                            AbstractIdentity identity,
                            IEventQueueImpl eventQueue,
                            CorrelationID correlationId,
                            string userOptions,
                            RequestCompletionCallback completionCb);
  }
}
