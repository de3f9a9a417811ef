using System;
using System.Net;
using Talrotrolp.Bravelor.impl.infr.exception;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.sm;
using Talrotrolp.Bravelor.impl.intf;
using Talrotrolp.Bravelor.impl.compat;
using Talrotrolp.Bravelor.impl.compat.util;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl {

    /// <summary>
    /// Session-side view of one or more platform connections. Requests and messages go either to a
    /// given connection or to whichever one is primary.
    /// </summary>
    internal abstract class PlatformProxy {
        /// <summary>
        /// Settings that are passed to each connection when the proxy is created. Later changes
        /// here do not reach connections that already exist.
        /// </summary>
        public class Config {

            ProductType d_productType;
            String d_features;
            SessionOptions.ClientModeType d_clientMode;
            int d_defaultKeepAliveSendIntervalSecs;
            int d_defaultKeepAliveRecvIntervalSecs;
            //NOTE: make sure that maxPendingRequests < Integer.MAX_VALUE >> 1
            //That is needed for the RequestManager to assign limited 
            //pending request ids (i.e. maxPendingRequests)  and
            //unlimited (i.e. Integer.MAX_VALUE - maxPendingRequests) ids.
            int d_maxPendingRequests;
            int d_maxOutstandingRequests;

            /**
             * @return the maxOutstandingRequests
             */
            public int maxOutstandingRequests() {
                return d_maxOutstandingRequests;
            }

            /**
             * @param maxOutstandingRequests the maxOutstandingRequests to set
             */
            public void setMaxOutstandingRequests(int maxOutstandingRequests) {
                this.d_maxOutstandingRequests = maxOutstandingRequests;
            }

            /**
             * @return the clientMode
             */
            public SessionOptions.ClientModeType clientMode() {
                return d_clientMode;
            }

            /**
             * @param clientMode the clientMode to set
             */
            public void setClientMode(SessionOptions.ClientModeType clientMode) {
                this.d_clientMode = clientMode;
            }

            /**
             * @return the features
             */
            public String features() {
                return d_features;
            }

            /**
             * @param features the features to set
             */
            public void setFeatures(String features) {
                this.d_features = features;
            }

            /**
             * @return the defaultKeepAliveSendIntervalSecs
             */
            public int defaultKeepAliveSendIntervalSecs() {
                return d_defaultKeepAliveSendIntervalSecs;
            }

            /**
             * @return the defaultKeepAliveRecvIntervalSecs
             */
            public int defaultKeepAliveRecvIntervalSecs() {
                return d_defaultKeepAliveRecvIntervalSecs;
            }

            /// <summary>
            /// The interval for the client to send a keep alive ping to the endpoint, in seconds.
            /// </summary>
            /// <param name="keepAliveSendIntervalSecs"></param>
            public void setDefaultKeepAliveSendIntervalSecs(int keepAliveSendIntervalSecs) {
                this.d_defaultKeepAliveSendIntervalSecs = keepAliveSendIntervalSecs;
            }

            /// <summary>
            /// The interval for the client to receive a keep alive ping from the endpoint, in seconds.
            /// </summary>
            /// <param name="keepAliveRecvIntervalSecs"></param>
            public void setDefaultKeepAliveRecvIntervalSecs(int keepAliveRecvIntervalSecs) {
                this.d_defaultKeepAliveRecvIntervalSecs = keepAliveRecvIntervalSecs;
            }

            /**
             * @return the maxPendingRequests
             */
            public int maxPendingRequests() {
                return d_maxPendingRequests;
            }

            /**
             * @param maxPendingRequests the maxPendingRequests to set
             */
            public void setMaxPendingRequests(int maxPendingRequests) {
                this.d_maxPendingRequests = maxPendingRequests;
            }

            /**
             * @return the productType
             */
            public ProductType productType() {
                return d_productType;
            }

            /**
             * @param productType the productType to set
             */
            public void setProductType(ProductType productType) {
                this.d_productType = productType;
            }

        }

        /// <summary>
        /// Codes returned by start and stop and used for failures. Zero means success.
        /// </summary>
        public const int ERR_INTERNAL_ERROR = 1000;
        public const int ERR_ILLEGAL_ARG = 1001;
        public const int ERR_INVALID_STATE = 1002;
        public const int ERR_IO_ERROR = 1005;
        public const int ERR_REQUEST_QUEUE_OVERFLOW = 1012;
        public const int ERR_INVALID_SESSION = 1015;

        public enum ConnFailureReason {
            SUCCESS,
            STARTING_FAILURE,
            CONNECTION_FAILURE,
            CONNECTION_TIMEOUT,
            START_NEGOTIATION_FAILURE,
            NEGOTIATION_FAILURE,
            SESSION_TERMINATED,
            SESSION_IO_ERROR
        }

        public enum RequestResult {
            FINAL_RESPONSE,
            PARTIAL_RESPONSE,
            TIMEOUT,
            IO_ERROR,
            FAILED
        }

        public enum ProtocolMode {
            PROTOCOL_NOT_SELECTED,
            PROTOCOL_V2,
            PROTOCOL_V3
        }

        public enum EventType {
            IDLE,
            FAILED,
            STARTED,
            DISCONNECTED,
            RECONNECTED
        }

        /// <summary>
        /// Callback for when a response is recieved for a request
        /// </summary>
        /// <returns>true if this request is fully complete and can be deregistered</returns>
        public delegate bool ResponseCallback(RequestResult result, MessageProlog prolog, ByteBuffer payload, RequestProvider.RequestId requestId);

        /// <summary>
        /// Callback for when an event is recieved out-of-band from a request
        /// </summary>
        /// <returns>true if the event was successfully handled, false otherwise</returns>
        public delegate bool OutOfBandMsgCallback(MessageProlog prolog, ByteBuffer payload, ConnectionContext context);

        public interface ConnectionEventHandler {
            void onConnectionEvent(PlatformProxy.EventType eventType, PlatformProxy.ConnFailureReason reason, IPEndPoint server);
        }

        /// <summary>
        /// Replaces the out-of-band handler on every connection.
        /// </summary>
        public abstract void setProviderEventHandler(OutOfBandMsgCallback providerOutofBandEventHandler);

        public abstract int start();

        public abstract int stop();

        /// <summary>
        /// forceBuffering and registerRequest are passed through to the connection. ctx picks the
        /// connection, and the primary-connection context goes to whichever connection setPrimary
        /// last chose.
        /// </summary>
        public abstract RequestProvider.RequestId sendRequest(MessageProlog prolog, 
                ByteBuffer[] payload,
                UserHandleImpl identity,
                ResponseCallback responseCallback,
                bool registerRequest,
                bool forceBuffering,
                ConnectionContext ctx);

        public abstract RequestProvider.RequestId sendRequest(MessageProlog prolog, 
                ByteBuffer[] payload,
                UserHandleImpl identity,
                ResponseCallback responseCallback,
                bool registerRequest,
                bool forceBuffering);

        /// <summary>
        /// Same as sendRequest with forceBuffering set to true. A queue overflow does not throw and
        /// yields a null request id instead.
        /// </summary>
        public abstract RequestProvider.RequestId sendForceRequest(MessageProlog prolog, ByteBuffer[] payload, UserHandleImpl identity, 
                ResponseCallback responseCallback, bool registerRequest,
                ConnectionContext ctx);

        public abstract RequestProvider.RequestId sendForceRequest(MessageProlog prolog, ByteBuffer[] payload, UserHandleImpl identity,
                ResponseCallback responseCallback, bool registerRequest);

        public abstract void cancelRequest(RequestProvider.RequestId requestId);

        public abstract void sendMessage(MessageProlog prolog, ByteBuffer[] payload);

        public abstract void sendMessage(MessageProlog prolog,
        ByteBuffer[] payload,
        ConnectionContext ctx);

        public abstract System.Collections.Generic.IList<ConnectionContext.PlatformId>
                getPlatformIds();

        public abstract void setPrimary(ConnectionContext ctx);

        /// <summary>
        /// platId indexes the list of connections, in the order of the configuration list used at
        /// construction.
        /// </summary>
        public abstract int startPlatform(ConnectionContext.PlatformId platId,
          PlatformConnection.ConnectionEventHandler eventHandler,
                                               int connectionTimeout);

        public abstract ConnectionContext getConnectionContext(ConnectionContext.PlatformId platId);

        public abstract ProtocolMode protocolMode();

        public abstract void setProtocolMode(ProtocolMode mode);

        public abstract SessionInfo getConnectionSessionInfo(ConnectionContext ctx);

        public abstract SessionOptions.ServerAddress getServerAddress(ConnectionContext ctx);

        public abstract IPEndPoint getLocalAddress(ConnectionContext ctx);

        public abstract IPEndPoint getSocketAddress(ConnectionContext ctx);
        
        public abstract bool isConnectionUp(ConnectionContext ctx);
    }
}
