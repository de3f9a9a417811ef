

using System;
using System.Net;
using System.Net.Sockets;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
    internal class SocketProxyImpl : SocketProxy
    {
        public SocketProxyImpl(Socket socket)
        {
            d_socket = socket;
        }

        public Socket Socket
        {
            get
            {
                return d_socket;
            }
        }

        // Begin an asynchronous connection to the specified remote endpoint.
        public virtual IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, Object state)
        {
            return d_socket.BeginConnect(remoteEP, callback, state);
        }

        // Ends a pending asynchronous connection request. The 'asyncResult' parameter
        // is the IAsyncResult returned by BeginConnect.
        public virtual void EndConnect(IAsyncResult asyncResult)
        {
            d_socket.EndConnect(asyncResult);
        }

        // Returns the connection state of the Socket.
        public virtual bool IsConnected()
        {
            // Socket.Connected reflects the state as of the last I/O operation, not a live check
            // of the peer.
            return d_socket.Connected;
        }

        // Attempt to properly shutdown the Socket then close it.
        public virtual void ShutdownNClose()
        {
            try
            {
                // Shutdown throws on a socket that never connected. The finally block still closes
                // it, and the exception then propagates.
                d_socket.Shutdown(SocketShutdown.Both);
            }
            finally
            {
                d_socket.Close();
            }
        }

        private Socket d_socket;
    }
}
