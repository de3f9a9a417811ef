/*
 * One connection to a platform server: started with an event handler and connection timeout,
 * stopped, and queried for its addresses, session info, context and platform ID. Messages and
 * requests go out as a prolog plus an array of ByteBuffer payload parts. The two cancel methods
 * both take a RequestId. Out-of-band messages go to the handler set by setProviderEventHandler.
 */
using System.Net;
using Talrotrolp.Bravelor.impl.infr.sm;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.intf
{
    interface IPlatformConnection
    {
        void cancelRequest(RequestProvider.RequestId requestId);
        void cancelRequestOnNetwork(RequestProvider.RequestId requestId);
        ConnectionContext connectionContext();
        IPEndPoint currentServer();
        SessionOptions.ServerAddress getServerAddress();
        IPEndPoint getLocalAddress();
        SessionInfo getSessionInfo();
        bool isConnected();
        ConnectionContext.PlatformId platformId();
        void sendMessage(MessageProlog prolog, ByteBuffer[] payload);
        void sendRequest(MessageProlog prolog, ByteBuffer[] payload);

        // Allow Platform (at common request prolog level) to determine whether
        // to register request for correlation and multiple response reassembly

        void sendRequest(MessageProlog prolog, ByteBuffer[] payload,
                         PlatformProxy.ResponseCallback responseCallback,
                         RequestProvider.RequestId requestId,
                         bool registerRequest, bool forceBuffering);
        void setProviderEventHandler(PlatformProxy.OutOfBandMsgCallback providerOutofBandEventHandler);
        /// <summary>
        /// Returns an int, as does stop.
        /// </summary>
        int start(PlatformConnection.ConnectionEventHandler eventHandler, int connectionTimeout);
        int stop();
    }
}
