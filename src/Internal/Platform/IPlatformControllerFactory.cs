/*
 * Creates a platform controller from a point-of-presence map, a static connection count and a
 * connection timeout. It also takes an auto-restart-on-disconnect flag, keep-alive settings and a
 * maximum number of attempts.
 */
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Platform
{
  internal interface IPlatformControllerFactory
  {
    IPlatformController Create(PointOfPresenceIdMap popMap,
                                                   int staticConnectionCount,
                                                   int connectionTimeout,
                                                   bool autoRestartOnDisconnect,
                                                   PluginCbSessionFactory.KeepAliveInfo keepAliveInfo,
                                                   int maxAttempts);
  }
}
