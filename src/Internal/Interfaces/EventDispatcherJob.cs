/*
 * Job delegate with no parameters and no result.
 */
namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal delegate void EventDispatcherJob();
}
