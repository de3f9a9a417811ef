/*
 * Creates a Stream over a given Socket.
 */
using System.IO;
using System.Net.Sockets;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal interface ISocketStreamFactory
  {
    Stream CreateStream(Socket socket);
  }
}
