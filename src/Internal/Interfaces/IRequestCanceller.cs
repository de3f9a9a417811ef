/*
 * Cancels the request tied to a given correlation ID.
 */
namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal interface IRequestCanceller
  {
    void cancel(CorrelationID cid);
  }
}
