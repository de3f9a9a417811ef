/*
 * Builds the connector for one server address and write high watermark, giving every connector it
 * returns the same five collaborators captured at construction. The address alone picks the
 * branch. A CbSocks5Connector receives this factory itself, so it can call Create again. A
 * CbSocketChannelConnector also gets its own new DNS, socket proxy, socket stream and
 * DapiSupAdapter helpers. Every field is readonly and set only in the constructor, so one instance
 * can serve any number of Create calls.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Implementation
{
    /// <summary>
    /// Builds the connector for one server address: through the SOCKS5 proxy when the address
    /// names one, otherwise a plain TCP connector.
    /// </summary>
    internal class CbChannelConnectorFactory : ICbChannelConnectorFactory
    {
        /// <summary>
        /// These five readonly values are shared by every connector this factory returns; the
        /// SOCKS5 branch uses only loggerCreator, and the socket branch uses all five.
        /// </summary>
        private readonly SessionOptions.ClientModeType clientMode;
        private readonly SessionFactory sessionFactory;
        private readonly IAsyncDispatcher asyncDispatcher;
        private readonly ITimerEventManagerFactory timerEventManagerFactory;
        private readonly LoggerCreator loggerCreator;

        public CbChannelConnectorFactory(SessionOptions.ClientModeType clientMode,
                                         SessionFactory sessionFactory,
                                         IAsyncDispatcher asyncDispatcher,
                                         ITimerEventManagerFactory timerEventManagerFactory,
                                         LoggerCreator loggerCreator)
        {
            this.clientMode = clientMode;
            this.sessionFactory = sessionFactory;
            this.asyncDispatcher = asyncDispatcher;
            this.timerEventManagerFactory = timerEventManagerFactory;
            this.loggerCreator = loggerCreator;
        }

        /// <summary>
        /// writeHighWatermark passes unchanged to whichever connector is built.
        /// </summary>
        public ICbChannelConnector Create(ServerAddressImpl address, int writeHighWatermark)
        {
            // The SOCKS5 connector asks this factory again for the connector to the proxy, whose
            // address has no SOCKS5 config.
            if (address.Socks5ConfigImpl != null)
            {
                return new CbSocks5Connector(address, this, loggerCreator, writeHighWatermark);
            }

            // The resolver, adapter and the two socket factories are created anew on each call, so
            // no two connectors returned here share them.
            return new CbSocketChannelConnector(address,
                                                clientMode,
                                                sessionFactory,
                                                writeHighWatermark,
                                                asyncDispatcher,
                                                timerEventManagerFactory,
                                                new DnsResolver(),
                                                new Dapi.DapiSupAdapter(),
                                                new SocketProxyFactory(),
                                                new SocketStreamFactory(),
                                                loggerCreator);
        }
    }
}
