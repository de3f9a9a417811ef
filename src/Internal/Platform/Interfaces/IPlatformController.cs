/*
 * Manages a set of connections. Start takes one callback for initial setup and one for connection
 * status, and that status callback carries the context, status and a description. AddAndStart and
 * Remove change the set by endpoint configs and point-of-presence IDs, while NotifyClusterFailure
 * and ForceRestart act on a single connection context.
 */
using System.Collections.Generic;


namespace Talrotrolp.Bravelor.Internal.Platform.Interfaces
{
  internal delegate void ConnectionStatusCallback(ConnectionContext ctx,
                                                 PlatformControllerStatus status,
                                                 string description);

  internal interface IPlatformController
  {
    int Start(InitialSetupCallback callback,
              ConnectionStatusCallback connectionStatusCallback);

    void Stop();

    void AddAndStart(ConnectionContext updater,
                     List<EndPointConfig> endPointConfigs,
                     bool includeInSessionStart);

    void Remove(List<PointOfPresenceId> popIds);
 
    PointOfPresenceIdMap PointOfPresenceIdMap { get; }

    void NotifyClusterFailure(ConnectionContext ctx,
                              string description);

    void ForceRestart(ConnectionContext ctx);
  }
}
