/*
 * Same single cancel method as IRequestCanceller, but a separate type with no relation to it.
 */
namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal interface RequestCanceller
  {
    void cancel(CorrelationID cid);
  }
}
