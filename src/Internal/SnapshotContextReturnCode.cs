/*
 * Result codes returned by ISnapshotContext.AddWaitingRequest when adding a waiting request.
 */
namespace Talrotrolp.Bravelor.Internal
{
    internal enum SnapshotContextReturnCode
    {
        Success,
        AddedFirstRequestToCached,
        SnapshotIsTerminated
    }
}
