using Talrotrolp.Bravelor.impl.infr.util;
using System;
using System.Net;
using System.Diagnostics;
using System.Threading;
using Talrotrolp.Bravelor.impl.infr.nio.intf;

namespace Talrotrolp.Bravelor.impl.infr.nio
{

/// <summary>
/// Starts one connect at a time per instance and reports exactly one status: the timer and the
/// connect callback race, and whichever clears d_timerHandle first under the lock wins.
/// </summary>
internal class CbSocketChannelConnector : CbChannelConnector
{
    internal class ConnectInfo
    {
        public ConnectInfo(ConnectStatusCallback connectCb, SocketProxy socket)
        {
            d_connectCb = connectCb;
            d_socketProxy = socket;
        }

        public ConnectStatusCallback d_connectCb;
        public SocketProxy d_socketProxy;
    }

    private class TimerCbData
    {
        private SocketProxy   d_socketProxy;
        private EndPoint      d_serverAddress;
        private ConnectStatusCallback   d_callback;

        public TimerCbData(SocketProxy socketProxy,
                           EndPoint    serverAddress,
                           ConnectStatusCallback callback)
        {
            d_socketProxy   = socketProxy;
            d_serverAddress = serverAddress;
            d_callback      = callback;
        }
        public SocketProxy SocketProxy {
            get {
               return d_socketProxy;
            }
        }
        public EndPoint ServerAddress {
            get {
                return d_serverAddress;
            }
        }
        public ConnectStatusCallback Callback {
            get {
                return d_callback;
            }
        }
    }
    /**
     * Construct a unconnected <code>CbSocketChannelConnect</code>
     * instance using the specified <code>socketProxyFactory</code>.
     *
     * @param socketProxyFactory
     */
    public CbSocketChannelConnector(SocketProxyFactory socketProxyFactory)
    {
        d_asyncCb = asyncCallback;
        d_timerHandle = null;
        d_socketProxyFactory = socketProxyFactory;
    }

    /// <summary>
    /// Fires once when the connect timeout elapses, unless asyncCallback cleared the handle first.
    /// </summary>
    private void timerCallback(object state)
    {
        CbSocketChannelConnector.TimerCbData timerData = null;

        lock (this) {
            // A null handle means asyncCallback already claimed completion, so this must not
            // report a second status.
            if (d_timerHandle == null) {
                return;  // The operation completed.
            }
            // Clearing the handle under the lock is what tells asyncCallback to drop the late
            // connect result.
            d_timerHandle = null;  // Not eligible for cancellation
        }

        timerData = (CbSocketChannelConnector.TimerCbData)state;

        SocketProxy socketProxy      = timerData.SocketProxy;
        EndPoint    serverAddress    = timerData.ServerAddress;
        ConnectStatusCallback connectCb = timerData.Callback;

        s_logger.warning("Connection timeout to " + serverAddress);

        // Closing the socket is what aborts the pending BeginConnect; a failure here is only
        // logged so the TIMEOUT callback is still delivered.
        try {
            socketProxy.ShutdownNClose();
        } catch (Exception e) {
            s_logger.log(TraceLevel.Warning,
                    "Failed to shutdown socket channel on connect " +
                    "timeout", e);
        }

        connectCb.handleConnectStatus(CbChannelConnector.Status.TIMEOUT, null);
    }

    /// <summary>
    /// Always returns true; setup failures surface as exceptions, and every later outcome goes to
    /// the callback.
    /// </summary>
    public override bool connect(
            EndPoint remoteAddress,
            int highWaterMark, ConnectStatusCallback callback,
            long timeoutMillis)
    {
        if (Logger.isLoggable(TraceLevel.Verbose)) {
            s_logger.verbose("Connecting to " + remoteAddress.ToString());
        }
        SocketProxy socketProxy =
            d_socketProxyFactory.createSocket(remoteAddress.AddressFamily);

        ConnectInfo connInfo =
            new ConnectInfo(callback, socketProxy);

        // The timer is created and BeginConnect issued inside the lock, so a fast completion
        // cannot run asyncCallback before d_timerHandle is set.
        lock (this) {
            d_highWaterMark = highWaterMark;

            CbSocketChannelConnector.TimerCbData timerData =
                new CbSocketChannelConnector.TimerCbData(
                        socketProxy, remoteAddress, callback);

            // A period of -1 makes the timer fire only once. The cast truncates timeoutMillis to
            // int.
            d_timerHandle = new Timer(timerCallback, timerData,
                    (int) timeoutMillis, -1);

            try {
                socketProxy.BeginConnect(remoteAddress, d_asyncCb, connInfo);
            }
            catch (Exception) {
                d_timerHandle.Dispose();
                d_timerHandle = null;
                throw;
            }
        }
        return true;
    }

    /// <summary>
    /// Completion of BeginConnect, run on a pool thread. It reports SUCCESS or FAILURE unless the
    /// timeout has already claimed the attempt.
    /// </summary>
    public void asyncCallback(IAsyncResult ar)
    {
        int highWaterMark;
        lock (this) {
            // Reset the timeout timer
            if (d_timerHandle == null) {
                return; // The timeout operation has fired
            }

            d_timerHandle.Dispose();
            d_timerHandle = null;

            // Copied while still in the lock, because a later connect call can overwrite the
            // field.
            highWaterMark  = d_highWaterMark;
        }

        ConnectInfo connectInfo = (ConnectInfo) ar.AsyncState;
        // Stays FAILURE unless EndConnect succeeds and the socket reports it is connected.
        CbChannelConnector.Status status = Status.FAILURE;
        CbSocketChannel cbChannel = null;

        try {
            if (null != connectInfo.d_socketProxy)
            {
                connectInfo.d_socketProxy.EndConnect(ar);
                if (connectInfo.d_socketProxy.IsConnected())
                {
                    cbChannel = new CbSocketChannel(
                            connectInfo.d_socketProxy.Socket,
                            highWaterMark);
                    status    = CbChannelConnector.Status.SUCCESS;
                }
            }
        } catch (Exception e) {
            s_logger.log(TraceLevel.Warning, "Failed to open socket", e);
            status = CbChannelConnector.Status.FAILURE;
        }

        // Only a failed attempt closes the socket here; on success the socket belongs to the new
        // CbSocketChannel.
        if (status == CbChannelConnector.Status.FAILURE &&
            null != connectInfo.d_socketProxy) {

            try {
                connectInfo.d_socketProxy.ShutdownNClose();
            } catch (Exception  e) {
                s_logger.log(TraceLevel.Warning,
                    "Failed to shutdown socket channel on connect failure", e);
            }
        }
        // Exceptions from the user callback are logged and swallowed so they do not escape on the
        // pool thread.
        try {
            if (Logger.isLoggable(TraceLevel.Verbose)) {
                s_logger.verbose("Calling connection callback with " + status);
            }

            connectInfo.d_connectCb.handleConnectStatus(status, cbChannel);
        } catch (Exception e) {
            s_logger.log(TraceLevel.Warning,
                    String.Format(
                        "handleConnectStatus failed. " +
                        "Status={0} cbChannel={1}", status, cbChannel),
                    e);
        }
    }

    static CbSocketChannelConnector()
    {
        s_logger = Logger.getLogger("bravelor.infr.CbSocketChannelConnector");
    }

    private       AsyncCallback     d_asyncCb;
    private       Timer             d_timerHandle;
    private       SocketProxyFactory d_socketProxyFactory;
    private       int               d_highWaterMark;

    static private Logger s_logger;
}
}
