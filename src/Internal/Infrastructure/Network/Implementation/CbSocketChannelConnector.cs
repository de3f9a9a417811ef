using System;
using System.IO;
using System.Net;
using System.Threading;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Dapi;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;

using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Implementation
{
    /// <summary>
    /// Opens the TCP socket to one server address and hands the connected socket over as a
    /// CbStreamChannel. Each connect reports exactly one status: the timeout timer and the
    /// connect callback race, and whichever clears connectTimer first under the lock wins.
    /// </summary>
    internal class CbSocketChannelConnector : ICbChannelConnector
    {
        private readonly ServerAddressImpl serverAddress;
        private readonly SessionOptions.ClientModeType clientMode;
        private readonly SessionFactory sessionFactory;
        private readonly int writeHighWatermark;
        private readonly IAsyncDispatcher asyncDispatcher;
        private readonly ITimerEventManagerFactory timerEventManagerFactory;
        private readonly IDnsResolver dnsResolver;
        private readonly IDapiSupAdapter dapiSupAdapter;
        private readonly SocketProxyFactory socketProxyFactory;
        private readonly ISocketStreamFactory socketStreamFactory;
        private readonly LoggerCreator loggerCreator;
        private readonly Logger logger;
        private readonly object key = new object();

        private ITimerEventManager connectTimer;
        private ConnectStatusCallback connectStatusCallback;

        public CbSocketChannelConnector(ServerAddressImpl serverAddress,
                                        SessionOptions.ClientModeType clientMode,
                                        SessionFactory sessionFactory,
                                        int writeHighWatermark,
                                        IAsyncDispatcher asyncDispatcher,
                                        ITimerEventManagerFactory timerEventManagerFactory,
                                        IDnsResolver dnsResolver,
                                        IDapiSupAdapter dapiSupAdapter,
                                        SocketProxyFactory socketProxyFactory,
                                        ISocketStreamFactory socketStreamFactory,
                                        LoggerCreator loggerCreator)
        {
            this.serverAddress = serverAddress;
            this.clientMode = clientMode;
            this.sessionFactory = sessionFactory;
            this.writeHighWatermark = writeHighWatermark;
            this.asyncDispatcher = asyncDispatcher;
            this.timerEventManagerFactory = timerEventManagerFactory;
            this.dnsResolver = dnsResolver;
            this.dapiSupAdapter = dapiSupAdapter;
            this.socketProxyFactory = socketProxyFactory;
            this.socketStreamFactory = socketStreamFactory;
            this.loggerCreator = loggerCreator;
            this.logger = loggerCreator.Create(nameof(CbSocketChannelConnector));
        }

        /// <summary>
        /// Resolves the host to its first IPv4 address, lets the DAPI adapter choose the local
        /// endpoint when the client mode asks for it, and starts the connect. A host that cannot
        /// be resolved throws IOException; every later outcome goes to the callback.
        /// </summary>
        public IPEndPoint Connect(ConnectStatusCallback callback, int timeoutMills)
        {
            var ipAddress = dnsResolver.Resolve(serverAddress.Host);
            if (ipAddress == null)
            {
                throw new IOException("Unable to resolve ipv4 host " + serverAddress.Host);
            }

            var connectAddress = dapiSupAdapter.StartBbcommIfNeeded(clientMode,
                                                                    new IPEndPoint(ipAddress, serverAddress.Port));
            logger.Verbose("Connecting to {0}", connectAddress);

            // Negotiation later gets what is left of this timeout.
            sessionFactory.onConnectStart(timeoutMills);

            var socketProxy = socketProxyFactory.createSocket(connectAddress.AddressFamily);

            // The timer is created and BeginConnect issued inside the lock, so a fast completion
            // cannot run ConnectCallback before connectTimer is set.
            lock (key)
            {
                connectStatusCallback = callback;
                connectTimer = timerEventManagerFactory.TimerEventManager(TimeoutCallback,
                                                                          socketProxy,
                                                                          timeoutMills,
                                                                          Timeout.Infinite);
                try
                {
                    socketProxy.BeginConnect(connectAddress, ConnectCallback, socketProxy);
                }
                catch (Exception)
                {
                    connectTimer.Dispose();
                    connectTimer = null;
                    throw;
                }
            }
            return connectAddress;
        }

        /// <summary>
        /// Fires once when the connect timeout elapses, unless ConnectCallback cleared the timer
        /// first. Closing the socket aborts the pending connect.
        /// </summary>
        private void TimeoutCallback(object state)
        {
            lock (key)
            {
                if (connectTimer == null)
                {
                    return; // The connect completed.
                }
                connectTimer.Dispose();
                connectTimer = null;
            }

            var socketProxy = (SocketProxy)state;
            logger.Warning("Connection timeout to {0}", serverAddress);
            CloseSocket(socketProxy, "connect timeout");
            Report(CbChannelConnectorStatus.Timeout, null,
                   AdminEventsUtil.CreateIoErrorInfo("Connection timeout to " + serverAddress));
        }

        /// <summary>
        /// Completion of BeginConnect, run on a pool thread. It reports Success or Failure unless
        /// the timeout has already claimed the attempt.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            lock (key)
            {
                if (connectTimer == null)
                {
                    return; // The timeout has fired.
                }
                connectTimer.Dispose();
                connectTimer = null;
            }

            var socketProxy = (SocketProxy)ar.AsyncState;
            var status = CbChannelConnectorStatus.Failure;
            CbStreamChannel channel = null;
            string failure = "Failed to connect to " + serverAddress;
            try
            {
                socketProxy.EndConnect(ar);
                if (socketProxy.IsConnected())
                {
                    var socket = socketProxy.Socket;
                    channel = new CbStreamChannel(socketStreamFactory.CreateStream(socket),
                                                  timerEventManagerFactory,
                                                  asyncDispatcher,
                                                  socket.LocalEndPoint,
                                                  socket.RemoteEndPoint,
                                                  loggerCreator,
                                                  writeHighWatermark);
                    status = CbChannelConnectorStatus.Success;
                }
            }
            catch (Exception e)
            {
                logger.Warning("Failed to open socket to {0}", serverAddress, e);
                failure += ": " + e.Message;
            }

            // Only a failed attempt closes the socket here; on success the socket belongs to the
            // new channel.
            if (status != CbChannelConnectorStatus.Success)
            {
                CloseSocket(socketProxy, "connect failure");
                Report(status, null, AdminEventsUtil.CreateIoErrorInfo(failure));
                return;
            }
            Report(status, channel, null);
        }

        private void CloseSocket(SocketProxy socketProxy, string reason)
        {
            try
            {
                socketProxy.ShutdownNClose();
            }
            catch (Exception e)
            {
                logger.Verbose("Socket shutdown on {0} failed", reason, e);
            }
        }

        /// <summary>
        /// Exceptions from the callback are logged and swallowed so they do not escape on the
        /// pool thread.
        /// </summary>
        private void Report(CbChannelConnectorStatus status, ICbStreamChannel channel, ErrorInfo errorInfo)
        {
            try
            {
                logger.Verbose("Calling connection callback with {0}", status);
                connectStatusCallback(status, channel, errorInfo);
            }
            catch (Exception e)
            {
                logger.Warning("Connect status callback failed. Status={0}", status, e);
            }
        }
    }
}
