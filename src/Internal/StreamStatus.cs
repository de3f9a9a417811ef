/*
 * Status values for a stream: Activated, Deactivated or Snapshot.
 */
namespace Talrotrolp.Bravelor.Internal
{
    internal enum StreamStatus
    {
        Activated,
        Deactivated,
        Snapshot
    }
}
