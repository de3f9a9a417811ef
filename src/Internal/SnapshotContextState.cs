/*
 * States of an ISnapshotContext, as reported by State and the TryTransition methods.
 */
namespace Talrotrolp.Bravelor.Internal
{
    internal enum SnapshotContextState
    {
        Pending,
        Cached,
        Terminated
    }
}
