

using System.Net.Sockets;


namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
    // The default factory which simply creates a new
    // SocketProxy that wraps a non-blocking TCP socket
    internal class SocketProxyFactory
    {
        /// <summary>
        /// Virtual so a subclass can supply a different SocketProxy.
        /// </summary>
        public virtual SocketProxy createSocket(AddressFamily addressFamily)
        {
            // In non-blocking mode, synchronous connect, send and receive fail with WouldBlock
            // instead of waiting.
            return new SocketProxyImpl(new Socket(addressFamily, SocketType.Stream, ProtocolType.Tcp)
            {Blocking = false});
        }
    }
}
