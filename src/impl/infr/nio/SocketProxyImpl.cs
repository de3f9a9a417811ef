/*
 * Wraps one Socket and passes the asynchronous connect pair, the connected state and
 * shutdown-and-close straight through to it. Every member is virtual and simply delegates to the
 * wrapped socket.
 */
namespace Talrotrolp.Bravelor.impl.infr.nio
{
using System;
using System.Net.Sockets;

internal class SocketProxyImpl : SocketProxy
{
    private Socket d_socket;

    /**
     * Construct an instance with the specified <code>socket</code>.
     *
     * @param socket
     */
    public SocketProxyImpl(Socket socket)
    {
        d_socket = socket;
    }

    /**
     * Return the socket associated with this proxy.
     *
     * @return socket
     */
    public Socket Socket {
       get {
           return d_socket;
       }
    }

    public virtual IAsyncResult BeginConnect(
            System.Net.EndPoint remoteEP,
            AsyncCallback callback,
            object state)
    {
        return d_socket.BeginConnect(remoteEP, callback, state);
    }

    public virtual void EndConnect(IAsyncResult asyncResult)
    {
        d_socket.EndConnect(asyncResult);
    }

    public virtual bool IsConnected()
    {
        return d_socket.Connected;
    }

    public virtual void ShutdownNClose()
    {
        // Close runs in finally, so the socket is closed even when Shutdown throws, for example on
        // a socket that never connected; that exception still reaches the caller.
        try {
            d_socket.Shutdown(SocketShutdown.Both);
        } finally {
            d_socket.Close();
        }
    }
}
}
