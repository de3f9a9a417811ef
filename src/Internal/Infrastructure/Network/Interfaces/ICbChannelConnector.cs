/*
 * Starts a connection that is reported through the callback and returns an IPEndPoint.
 */
using System.Net;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal interface ICbChannelConnector
  {
    IPEndPoint Connect(ConnectStatusCallback callback, int timeoutMills);
  }
}
