/*
 * Creates one platform connection from its connection configuration and platform identifier. It
 * passes in the services the connection uses: event dispatcher, TLS initial handshaker, async
 * dispatcher, timer factory and logger source. Product type, feature string and client mode
 * describe the client. Two separate int limits cover pending and outstanding requests, and an
 * out-of-band message handler is handed over as well.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Platform.Implementation
{


  internal interface PlatformConnectionFactory
  {
    IPlatformConnection create(ConnectionConfig connectionConfig,
                               ConnectionContext.PlatformIdentifier platformId,
                               IEventDispatcher eventDispatcher,
                               ITlsInitialHandshaker tlsInitialHandshaker,
                               IAsyncDispatcher asyncDispatcher,
                               ProductType productType,
                               string feature,
                               SessionOptions.ClientModeType clientMode,
                               int maxPendingRequests,
                               int maxOutstandingRequests,
                               IOutOfBandMessageHandler outOfBandMsgHandler,
                               ITimerEventManagerFactory timerEventManagerFactory,
                               LoggerCreator loggerCreator);
  }
}
