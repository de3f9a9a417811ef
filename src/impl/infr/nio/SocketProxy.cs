/*
 * Exposes a socket with the Begin and End asynchronous connect pair, a connected check and a
 * combined shutdown and close.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Talrotrolp.Bravelor.impl.infr.nio
{
    interface SocketProxy
    {
        IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, Object state);
        Socket Socket { get; }
        void EndConnect(IAsyncResult asyncResult);
        bool IsConnected();
        void ShutdownNClose();
    }
}
