using System.IO;
using System.Net.Sockets;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Implementation
{
    /// <summary>
    /// Wraps a connected socket in a NetworkStream that owns it, so closing the stream closes the
    /// socket.
    /// </summary>
    internal class SocketStreamFactory : ISocketStreamFactory
    {
        public Stream CreateStream(Socket socket)
        {
            // NetworkStream refuses a non-blocking socket; its async reads and writes do not
            // block either way.
            socket.Blocking = true;
            return new NetworkStream(socket, true);
        }
    }
}
