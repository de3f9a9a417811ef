/*
 * Read outcomes, including timeout, closed channel, dead peer and cancellation.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal enum ReadStatus
  {
    Success,
    Timeout,
    Closed,
    DeadPeer,
    Cancelled
  }
}
