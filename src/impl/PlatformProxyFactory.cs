/*
 * Builds a PlatformProxy from its config, a concrete List of connection configs, a callback for
 * out-of-band messages and a session ID.
 */
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.nio.intf;
using Talrotrolp.Bravelor.impl.infr.sm;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
    interface PlatformProxyFactory
    { 
        PlatformProxy createPlatformProxy(
                PlatformProxy.Config platformProxyConfig, 
                List<ConnectionConfig> connectionConfigList,
                PlatformProxy.OutOfBandMsgCallback outOfBandMsgCallback, int sessionId);
    }
}
