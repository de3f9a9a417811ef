/*
 * Session lifecycle from Idle through Starting, Started, Stopping and Stopped, or Failed.
 */
namespace Talrotrolp.Bravelor.Internal.Platform.Implementation
{
  internal enum SessionState
  {
    Idle,
    Starting,
    Started,
    Stopping,
    Stopped,
    Failed,
  }
}
