/*
 * Creates a non-blocking TCP stream socket for the given address family and wraps it in a
 * SocketProxyImpl.
 */
using System.Net.Sockets;

namespace Talrotrolp.Bravelor.impl.infr.nio
{ 

internal class SocketProxyFactory
{
    public virtual SocketProxy createSocket(AddressFamily addressFamily)
    {
        Socket socket = new Socket(addressFamily, SocketType.Stream,
                ProtocolType.Tcp);
        socket.Blocking = false;
        return new SocketProxyImpl(socket);
    }
}
}
