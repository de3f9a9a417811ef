using System;
using System.Net;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
    /// <summary>
    /// Represents a channel connector that uses the socks5 proxy and
    /// delivers a <see cref="ICbStreamChannel"/> instance that was created using the socks5 proxy negotiation
    /// </summary>
    internal class CbSocks5Connector: ICbChannelConnector
    {
        private readonly ServerAddressImpl serverAddress;
        private readonly LoggerCreator loggerCreator;
        private readonly ICbChannelConnector socketChannelConnector;
        private readonly ISocks5NegotiatorFactory socks5NegotiatorFactory;
        private readonly Logger logger;
        private ConnectStatusCallback connectStatusCallback;
        private DateTime expiryTime;

        /// <summary>
        ///  Creates a <see cref="CbSocks5Connector"/> instance using the specified server
        /// address, write high watermark and logger creator.
        /// </summary>
        /// <param name="serverAddress">the server address information</param>
        /// <param name="connectorFactory">the connector factory</param>
        /// <param name="loggerCreator">the logger creator</param>
        /// <param name="watermark">the write high watermark</param>
        /// <param name="negotiatorFactory">socks5 negotiator factory</param>
        public CbSocks5Connector(
            ServerAddressImpl serverAddress,
            ICbChannelConnectorFactory connectorFactory,
            LoggerCreator loggerCreator,
            int watermark,
            ISocks5NegotiatorFactory negotiatorFactory = null)
        {
            Precondition.ParameterNotNull(connectorFactory, nameof(connectorFactory));
            this.serverAddress = serverAddress;
            this.loggerCreator = loggerCreator;
            this.logger = loggerCreator.Create("CbSocks5Connector");
            this.socks5NegotiatorFactory = negotiatorFactory ?? new Socks5NegotiatorFactory();
            var proxyServerAddress = serverAddress.Socks5ConfigImpl;
            // The socket connector dials the proxy, not the data server; the real target is passed
            // to the SOCKS5 negotiator later.
            var socketServerInfo = new ServerAddressImpl(proxyServerAddress.Host, proxyServerAddress.Port, null);
            this.socketChannelConnector = connectorFactory.Create(socketServerInfo, watermark);
        }

        /// <summary>
        /// Provides CbChannel to client once socket connections and socks5 negotiation established.
        /// Call back the client when the channel is ready to communicate with the server
        /// when it begins a session with the host .
        /// </summary>
        /// <param name="callback">the callback</param>
        /// <param name="timeoutMillis">the connect timeout</param>
        /// <returns>the endpoint returned by the underlying socket connector</returns>
        public IPEndPoint Connect(ConnectStatusCallback callback, int timeoutMillis)
        {
            // The whole connect, proxy socket plus SOCKS5 negotiation, shares one deadline, so the
            // negotiation later gets only what the socket connect left over.
            expiryTime = DateTime.Now.AddMilliseconds(timeoutMillis);
            connectStatusCallback = callback;
            return socketChannelConnector.Connect(HandleSocketConnectionStatus, timeoutMillis);
        }

        /// <summary>
        /// On socket failure the client callback gets the socket status directly and no negotiation
        /// starts.
        /// </summary>
        private void HandleSocketConnectionStatus(CbChannelConnectorStatus status, ICbStreamChannel channel,
            ErrorInfo error)
        {
            if (status != CbChannelConnectorStatus.Success) // SOCKET error
            {
                logger.Info("Unable to connect to proxy server: {0} {1}", serverAddress.Socks5ConfigImpl, error);
                connectStatusCallback(status, channel, error);
                return;
            }
            //Socket connected
            var negotiator = socks5NegotiatorFactory.Create(channel, serverAddress, loggerCreator);
            // Remaining budget, e.g. a 5000 ms limit with a 1200 ms socket connect leaves about
            // 3800 ms; it can be zero or negative if the deadline already passed.
            var timeoutMillis = (int)expiryTime.Subtract(DateTime.Now).TotalMilliseconds;
            logger.Verbose("Socket connection succeeded. Start socks5 negotiation with timeout: {0}", timeoutMillis);
            negotiator.Connect((s, e) => HandleSocks5NegotiationStatus(s, channel, e), timeoutMillis);
        }

        private void HandleSocks5NegotiationStatus(CbChannelConnectorStatus status, ICbStreamChannel channel, ErrorInfo error)
        {
            // The channel is closed here on negotiation failure, so the callback receives a
            // channel that is already closed; on success it is handed over open.
            if (status != CbChannelConnectorStatus.Success) // SOCKS5 error
            {
                logger.Warning("Socks5 negotiation failure. Closing channel. {0}", error);
                channel.Close();
            }
            connectStatusCallback(status, channel, error);
        }

    }
}
