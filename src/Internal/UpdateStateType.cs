/*
 * Which update, if any, is in progress: route, resolve or legacy failover.
 */
namespace Talrotrolp.Bravelor.Internal
{
    internal enum UpdateStateType
    {
        None,
        UpdateRouteInProgress,
        UpdateResolveInProgress,
        LegacyFailoverInProgress
    }
}
