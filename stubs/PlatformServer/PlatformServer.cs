using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// Answers one V1 message that a client sent after the handshake. The payload is the bytes
    /// after the prolog, without the padding.
    /// </summary>
    internal delegate void MessageHandler(ServerConnection connection, MessageProlog prolog, byte[] payload);

    /// <summary>
    /// Listens on 127.0.0.1, runs the handshake with each client on a thread of its own, then hands
    /// every message to the handler registered for its type; messages with no handler are dropped.
    /// The console program and the tests both start it through Start/Stop.
    /// </summary>
    internal class PlatformServer
    {
        /// <summary>
        /// The features the server grants in CONNECTGRANT: none of ROUTER_ID, CLUSTER_INFO_SUPPORTED,
        /// ALIVE_REQUEST_SUPPORTED, KEEPALIVE_SEND_INTERVAL or RDPAUTH_SUPPORTED, so the client takes
        /// its legacy start path and legacy subscriptions; AIK_ENABLED at the required level 2 the
        /// library supports, so a session's application identity key is checked at start.
        /// </summary>
        public const string DefaultFeatures = "APIPLUS_SUPPORTED:1\r\nAIK_ENABLED:1\r\nAIK_REQUIRED_LEVEL:2\r\n";

        /// <summary>
        /// The point of presence the subscription management routes name; a server whose Features
        /// add "ROUTER_ID:" + RouterId takes the client onto that path.
        /// </summary>
        public const string RouterId = "stub-1";

        private readonly X509Certificate2 d_certificate;
        private readonly Dictionary<MessageType, MessageHandler> d_handlers =
            new Dictionary<MessageType, MessageHandler>();
        private readonly Dictionary<uint, MessageHandler> d_requestHandlers = new Dictionary<uint, MessageHandler>();
        private readonly List<ServerConnection> d_connections = new List<ServerConnection>();
        private readonly object d_lock = new object();
        private TcpListener d_listener;
        private Thread d_acceptThread;

        /// <param name="certificate">With a certificate the server asks each client for TLS
        /// (START_TLS) after CONNECTGRANT and serves it with this certificate; null for plain TCP.
        /// </param>
        /// <param name="servicesDirectory">Where the service-definition XML files of the services the
        /// server holds are; null for Services/ beside the program.</param>
        public PlatformServer(X509Certificate2 certificate = null, string servicesDirectory = null)
        {
            d_certificate = certificate;
            Features = DefaultFeatures;
            Catalog = new ServiceCatalog(servicesDirectory ?? ServiceCatalog.DefaultDirectory);
            RefData = new RefDataService();
            Subscriptions = new SubscriptionService(Catalog.ServiceCode(SubscriptionService.ServiceName));
            SubscriptionManagement = new SubscriptionManagementService(
                Catalog.ServiceCode(SubscriptionService.ServiceName), RouterId);
            SetHandler(MessageType.ALIVE_REQUEST, AnswerAliveRequest);
            SetHandler(MessageType.REQUEST, DispatchRequest);
            SetHandler(MessageType.CANCEL, RefData.HandleCancel);
            SetHandler(MessageType.SUBSCRIPTION_REQUEST, Subscriptions.HandleSubscribe);
            SetHandler(MessageType.UNSUBSCRIPTION_REQUEST, Subscriptions.HandleUnsubscribe);
            SetHandler(MessageType.RESUBSCRIPTION_REQUEST, Subscriptions.HandleResubscribe);
            SetHandler(MessageType.RESOLVEANDROUTE_REQUEST, SubscriptionManagement.HandleResolveAndRoute);
            SetHandler(MessageType.OPEN_REQUEST, SubscriptionManagement.HandleOpen);
            SetHandler(MessageType.RECAP_REQUEST, SubscriptionManagement.HandleRecap);
            SetRequestHandler(ServiceCatalog.SchemaDownloadServiceCode, Catalog.HandleRequest);
            SetRequestHandler(Catalog.ServiceCode(RefDataService.ServiceName), RefData.HandleRequest);
            Providers = new ProviderRouter(this, Subscriptions.HandleSubscribe, Subscriptions.HandleUnsubscribe);
            SignIn = new SignInService(Catalog);
            SetRequestHandler(SignInService.TokenServiceCode, SignIn.HandleTokenRequest);
            SetHandler(MessageType.AUTHORIZATION_REQUEST, SignIn.HandleAuthorizationRequest);
            SetRequestHandler(SignInService.RdpAuthServiceCode, SignIn.HandleRdpAuthRequest);
            Playlist = new PlaylistService(this);
            SetHandler(MessageType.CLIENTREQUEST, Playlist.HandleRequest);
        }

        /// <summary>
        /// The services the server holds, for resolution and schema download.
        /// </summary>
        public ServiceCatalog Catalog { get; }

        public RefDataService RefData { get; }

        public SubscriptionService Subscriptions { get; }

        public SubscriptionManagementService SubscriptionManagement { get; }

        public ProviderRouter Providers { get; }

        /// <summary>
        /// Tokens, authorization and the application identity key (SignInService.cs).
        /// </summary>
        public SignInService SignIn { get; }

        /// <summary>
        /// The zero-footprint playlist service (PlaylistService.cs).
        /// </summary>
        public PlaylistService Playlist { get; }

        public int Port { get; private set; }

        public string Features { get; set; }

        /// <summary>
        /// Where the server writes one line per connection and per unhandled message; null for none.
        /// </summary>
        public TextWriter Log { get; set; }

        public X509Certificate2 Certificate
        {
            get { return d_certificate; }
        }

        /// <summary>
        /// Registers the handler for a message type, replacing the one before.
        /// </summary>
        public void SetHandler(MessageType messageType, MessageHandler handler)
        {
            lock (d_lock)
            {
                d_handlers[messageType] = handler;
            }
        }

        /// <summary>
        /// Registers the handler for REQUEST messages to a service code, replacing the one before;
        /// requests to other service codes are echoed.
        /// </summary>
        public void SetRequestHandler(uint serviceCode, MessageHandler handler)
        {
            lock (d_lock)
            {
                d_requestHandlers[serviceCode] = handler;
            }
        }

        /// <summary>
        /// Starts listening on 127.0.0.1:port (0 takes a free port; Port gives the one taken).
        /// </summary>
        public void Start(int port)
        {
            d_listener = new TcpListener(IPAddress.Loopback, port);
            d_listener.Start();
            Port = ((IPEndPoint)d_listener.LocalEndpoint).Port;
            d_acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "PlatformServer.Accept" };
            d_acceptThread.Start();
            Subscriptions.Start();
        }

        /// <summary>
        /// Stops listening and closes every connection.
        /// </summary>
        public void Stop()
        {
            if (d_listener == null)
            {
                return;
            }
            Subscriptions.Stop();
            d_listener.Stop();
            d_acceptThread.Join();
            d_listener = null;
            List<ServerConnection> connections;
            lock (d_lock)
            {
                connections = new List<ServerConnection>(d_connections);
                d_connections.Clear();
            }
            foreach (ServerConnection connection in connections)
            {
                connection.Close();
            }
        }

        internal void Write(string format, params object[] args)
        {
            TextWriter log = Log;
            if (log != null)
            {
                lock (log)
                {
                    log.WriteLine(format, args);
                }
            }
        }

        internal void Dispatch(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            MessageHandler handler;
            lock (d_lock)
            {
                d_handlers.TryGetValue(prolog.MessageType, out handler);
            }
            if (handler == null)
            {
                Write("{0}: no handler for {1}, dropped", connection, prolog.MessageType);
                return;
            }
            try
            {
                handler(connection, prolog, payload);
            }
            catch (EncodingErrorException e)
            {
                Write("{0}: {1} not understood, dropped ({2})", connection, prolog.MessageType, e.InnerException?.Message);
            }
        }

        internal void Remove(ServerConnection connection)
        {
            lock (d_lock)
            {
                d_connections.Remove(connection);
            }
            Subscriptions.Remove(connection);
            Providers.Remove(connection);
        }

        /// <summary>
        /// A RESPONSE to the same service with the request's context id, request GUID and payload
        /// encoding.
        /// </summary>
        internal static MessageProlog CreateResponse(MessageProlog request)
        {
            MessageProlog response = new MessageProlog(MessageType.RESPONSE, request.ServiceCode);
            response.SetContextId(request.ContextId, request.ContextIdNumWords);
            response.PayloadEncoding = request.PayloadEncoding;
            RequestGuid guid = request.GetRequestGuid();
            if (guid != null)
            {
                response.SetRequestGuid(guid);
            }
            return response;
        }

        internal static byte[] ToArray(ByteBuffer buffer)
        {
            byte[] bytes = new byte[buffer.Remaining()];
            Array.Copy(buffer.Array(), buffer.Position, bytes, 0, bytes.Length);
            return bytes;
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = d_listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                ServerConnection connection = new ServerConnection(this, client);
                lock (d_lock)
                {
                    d_connections.Add(connection);
                }
                connection.Start();
            }
        }

        /// <summary>
        /// ALIVE_REQUEST is answered with ALIVE_RESPONSE carrying the same context id and options
        /// (the client's TIMESTAMP), as the client itself answers one.
        /// </summary>
        private static void AnswerAliveRequest(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            prolog.MessageType = MessageType.ALIVE_RESPONSE;
            connection.Send(prolog, null);
        }

        private void DispatchRequest(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            MessageHandler handler;
            lock (d_lock)
            {
                d_requestHandlers.TryGetValue(prolog.ServiceCode, out handler);
            }
            (handler ?? EchoRequest)(connection, prolog, payload);
        }

        /// <summary>
        /// A REQUEST to a service code with no handler is answered by a RESPONSE carrying the
        /// request's own payload.
        /// </summary>
        private static void EchoRequest(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            connection.Send(CreateResponse(prolog), payload);
        }
    }
}
