/*
 * Connection events: connected, failed, or terminated.
 */
namespace Talrotrolp.Bravelor.Internal.Platform.Implementation
{
  internal enum PlatformConnectionEventType
  {
    EventConnected,
    EventFailed,
    EventTerminated
  }
}
