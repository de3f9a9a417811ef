/*
 * Implements the platform proxy over a fixed list of platform connections, one per connection
 * config, each built by a connection factory and all sharing one event dispatcher. Every request,
 * message, cancel and address query goes through getConnection, which picks either the connection
 * chosen by setPrimary or the connection at the list index given by the context's platform id.
 * Connections are started one at a time with startPlatform. start only flips the started flag;
 * stop flips it back, stops every connection and then the dispatcher. setPrimary has to run before
 * any call routed to the primary context, because the primary connection is null until then.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talrotrolp.Bravelor.impl.infr.exception;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.sm;
using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.impl.compat;
using Talrotrolp.Bravelor.impl.compat.util;
using Talrotrolp.Bravelor.impl.compat.util.concurrent.atomic;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl {

    internal class PlatformProxyImpl : PlatformProxy {
        /// <summary>
        /// Appended after the configured features in the string given to every connection this
        /// proxy creates.
        /// </summary>
        const string ALIVE_REQUEST_SUPPORTED = "ALIVE_REQUEST_SUPPORTED:1\r\n";

        /// <summary>
        /// Holds 0 while stopped and 1 while started. start and stop switch it with
        /// compare-and-set, so only one of several concurrent callers succeeds and a repeated call
        /// gets ERR_INVALID_STATE.
        /// </summary>
        private JaltetraAtomicInteger d_proxyStarted;

        // might be null for some time
        private IPlatformConnection d_primaryConnection;
        /// <summary>
        /// A connection's position in this list equals the platform id it was created with, and the
        /// index lookups in getConnection, startPlatform and getConnectionContext depend on that.
        /// </summary>
        private IList<IPlatformConnection> d_platformConnections;
        /// <summary>
        /// Only stored by setProtocolMode and returned by protocolMode; nothing else in this class
        /// reads it.
        /// </summary>
        private ProtocolMode d_protcolMode;
        private EventDispatcherImpl d_eventDispatcher;
		
        public PlatformProxyImpl(Config platformProxyConfig,
                                 List<ConnectionConfig> connectionConfigList,
                                 OutOfBandMsgCallback outOfBandMsgCallback,
                                 int sessionId)
                        : this(platformProxyConfig, connectionConfigList, outOfBandMsgCallback, null, sessionId) {
        }
		
        /// <summary>
        /// A null connectionFactory falls back to AnonymousPlatformConnectionFactory. The
        /// dispatcher is started here rather than in start(), so it runs from construction until a
        /// successful stop.
        /// </summary>
        public PlatformProxyImpl(Config platformProxyConfig,
                                 List<ConnectionConfig> connectionConfigList,
                                 OutOfBandMsgCallback outOfBandMsgCallback,
                                 PlatformConnectionFactory connectionFactory,
                                 int sessionId) {

            this.d_proxyStarted = new JaltetraAtomicInteger(0);
            if (connectionFactory == null) {
                connectionFactory = new AnonymousPlatformConnectionFactory();
            }
            this.d_platformConnections = new List<IPlatformConnection>(connectionConfigList.Count);

            this.d_eventDispatcher = new EventDispatcherImpl();
            d_eventDispatcher.start();

            String features = platformProxyConfig.features();
            // C# treats a null string as empty when concatenating, so a null features value leaves
            // just this constant.
            features += ALIVE_REQUEST_SUPPORTED;
            // Connection i gets PlatformId(i), so with two configs the ids are 0 and 1, matching
            // their list positions.
            for (int i = 0; i < connectionConfigList.Count; i++) {
                this.d_platformConnections.Add(
                        connectionFactory.create(connectionConfigList[i],
                                new ConnectionContext.PlatformId(i),
                                d_eventDispatcher,
                                platformProxyConfig.productType(), 
                                features,
                                platformProxyConfig.clientMode(),
                                platformProxyConfig.maxPendingRequests(),
                                platformProxyConfig.maxOutstandingRequests(),
                                outOfBandMsgCallback,
                                sessionId));
            }

            this.d_primaryConnection = null;
            this.d_protcolMode = ProtocolMode.PROTOCOL_NOT_SELECTED;
        }

        public override void setProviderEventHandler(OutOfBandMsgCallback providerOutofBandEventHandler) {
            foreach (IPlatformConnection platformConnection in d_platformConnections) {
                platformConnection.setProviderEventHandler(providerOutofBandEventHandler);
            }
        }

        public override int start() {
            // Starts no connection; each platform is started separately through startPlatform.
            if (!this.d_proxyStarted.compareAndSet(0, 1)) {
                return ERR_INVALID_STATE;
            }
            return 0;
        }

        public override int stop() {
            // A proxy that was never started, or is already stopped, returns ERR_INVALID_STATE
            // here and leaves the connections and the dispatcher running as they are.
            if (!this.d_proxyStarted.compareAndSet(1, 0)) {
                return ERR_INVALID_STATE;
            }
            // Connections are stopped before the dispatcher they were created with.
            for (int i = 0; i < d_platformConnections.Count; ++i) {
                d_platformConnections[i].stop();
            }

            d_eventDispatcher.stop();

            return 0;
        }

        /// <summary>
        /// Always sends with forceBuffering true. A QueueOverflowException is swallowed and null is
        /// returned instead of a request id; any other exception reaches the caller.
        /// </summary>
        public override RequestProvider.RequestId sendForceRequest(MessageProlog prolog, ByteBuffer[] payload, UserHandleImpl identity, ResponseCallback responseCallback, bool registerRequest, ConnectionContext ctx) {
            RequestProvider.RequestId requestId = null;
            try {
                requestId = sendRequest(prolog, payload, identity, responseCallback,
                        registerRequest, true, ctx);
            } catch (QueueOverflowException ) {
                // Ignore
            }
            return requestId;
        }

        /// <summary>
        /// Same as the overload above, but routed to the primary connection through the
        /// six-argument sendRequest.
        /// </summary>
        public override RequestProvider.RequestId sendForceRequest(MessageProlog prolog, ByteBuffer[] payload, UserHandleImpl identity, ResponseCallback responseCallback, bool registerRequest) {
            RequestProvider.RequestId requestId = null;
            try {
                requestId = sendRequest(prolog, payload, identity, responseCallback,
                        registerRequest, true);
            } catch (QueueOverflowException ) {
                // Ignore
            }
            return requestId;
        }

        /// <summary>
        /// Passes the shared primary context marker, so the request goes to whichever connection
        /// setPrimary last selected.
        /// </summary>
        public override RequestProvider.RequestId sendRequest(MessageProlog prolog, ByteBuffer[] payload, UserHandleImpl identity, ResponseCallback responseCallback, bool registerRequest, bool forceBuffering) {
            return sendRequest(prolog, payload, identity,responseCallback,
                registerRequest, forceBuffering, ConnectionContext.primaryConnection());
        }

        public override RequestProvider.RequestId sendRequest(MessageProlog prolog, ByteBuffer[] payload, UserHandleImpl identity, ResponseCallback responseCallback, bool registerRequest, bool forceBuffering, ConnectionContext ctx) {

            // The request id is produced before the connection is looked up, and it is returned
            // whether or not registerRequest asks for the request to be registered.
            RequestProvider.RequestId requestId = RequestProvider.RequestId.getNextRequestId();

            IPlatformConnection rootConnection = getConnection(ctx);

            // The identity rewrites the prolog against the context of the connection that will
            // actually carry the request. For a primary-routed send, that is the primary
            // connection's own context rather than the marker.
            if (identity != null) {
                identity.replaceIdentity(prolog, rootConnection.connectionContext());
            }

            rootConnection.sendRequest(prolog, payload,
                responseCallback, requestId,
                registerRequest, forceBuffering);
            return requestId;
        }

        public override void cancelRequest(RequestProvider.RequestId requestId) {
            cancelRequest(requestId, ConnectionContext.primaryConnection());
        }

        public void cancelRequest(RequestProvider.RequestId requestId, ConnectionContext ctx) {
            getConnection(ctx).cancelRequest(requestId);
        }

        public override void sendMessage(MessageProlog prolog, ByteBuffer[] payload) {
            this.sendMessage(prolog, payload, ConnectionContext.primaryConnection());
        }

        public override void sendMessage(MessageProlog prolog, ByteBuffer[] payload, ConnectionContext ctx) {
            this.getConnection(ctx).sendMessage(prolog, payload);
        }
        
        /// <summary>
        /// Builds a new list on each call, in connection order, so callers can change it without
        /// affecting the proxy.
        /// </summary>
        public override IList<ConnectionContext.PlatformId> getPlatformIds() {
            IList<ConnectionContext.PlatformId> result =
                    new List<ConnectionContext.PlatformId>();
            foreach (IPlatformConnection platformConnection in d_platformConnections) {
                result.Add(platformConnection.platformId());
            }
            return result;
        }

        /// <summary>
        /// Passing the primary marker itself resolves to the current primary and so changes
        /// nothing; any other context selects the connection at its platform id.
        /// </summary>
        public override void setPrimary(ConnectionContext ctx) {
            this.d_primaryConnection = getConnection(ctx);
        }
        
        /// <summary>
        /// platId.id() is used directly as a list index, so an id outside 0 to count-1 makes the
        /// List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public override int startPlatform(ConnectionContext.PlatformId platId, PlatformConnection.ConnectionEventHandler eventHandler, int connectionTimeout) {
            return d_platformConnections[((platId.id()))].start(eventHandler, connectionTimeout);
        }

        public override ConnectionContext getConnectionContext(ConnectionContext.PlatformId platId) {
            return d_platformConnections[((platId.id()))].connectionContext();
        }

        public override ProtocolMode protocolMode() {
            return d_protcolMode;
        }

        public override SessionInfo getConnectionSessionInfo(ConnectionContext ctx) {
            return getConnection(ctx).getSessionInfo();
        }

        public override void setProtocolMode(ProtocolMode mode) {
            this.d_protcolMode = mode;
        }

        public override SessionOptions.ServerAddress getServerAddress(ConnectionContext ctx) {
            return getConnection(ctx).getServerAddress();
        }

        public override IPEndPoint getLocalAddress(ConnectionContext ctx) {
            return getConnection(ctx).getLocalAddress();
        }

        /// <summary>
        /// Reports the connection's currentServer value, which is separate from the configured
        /// ServerAddress returned by getServerAddress.
        /// </summary>
        public override IPEndPoint getSocketAddress(ConnectionContext ctx) {
            return getConnection(ctx).currentServer();
        }

        /// <summary>
        /// The primary marker is matched by reference, not by value, so only the exact object from
        /// ConnectionContext.primaryConnection() selects d_primaryConnection, and that field is
        /// null until setPrimary runs. Every other context is looked up by its platform id as a
        /// list index.
        /// </summary>
        private IPlatformConnection getConnection(ConnectionContext ctx) {
            if (ReferenceEquals(ctx , ConnectionContext.primaryConnection())) {
                return d_primaryConnection;
            } else {
                return d_platformConnections[((ctx.platformId().id()))];
            }
        }

        public override bool isConnectionUp(ConnectionContext ctx) {
            return getConnection(ctx).isConnected();
        }

        /// <summary>
        /// Default factory used when the constructor gets no factory; it passes every argument
        /// straight to the PlatformConnection constructor.
        /// </summary>
        private class AnonymousPlatformConnectionFactory : PlatformConnectionFactory {
            public IPlatformConnection create(ConnectionConfig connectionConfig, ConnectionContext.PlatformId platformId, IEventDispatcher eventDispatcher, ProductType productType, String feature, SessionOptions.ClientModeType clientMode, int maxPendingRequests, int maxOutstandingRequests, OutOfBandMsgCallback outOfBandMsgCallback, int sessionId) {
                return new PlatformConnection(connectionConfig, platformId,
                         eventDispatcher, productType, feature, clientMode,
                         maxPendingRequests, maxOutstandingRequests,
                         outOfBandMsgCallback, sessionId);
            }
        }
    }
}
