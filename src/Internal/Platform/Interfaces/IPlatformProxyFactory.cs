/*
 * Creates a PlatformProxy from its proxy config, the list of connection configs, and the handler
 * for out-of-band messages.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Platform.Interfaces
{
  internal interface IPlatformProxyFactory
  {
    PlatformProxy CreatePlatformProxy(PlatformProxy.Config platformProxyConfig,
                                      List<ConnectionConfig> connectionConfigList,
                                      IOutOfBandMessageHandler outOfBandMsgHandler);
  }
}
