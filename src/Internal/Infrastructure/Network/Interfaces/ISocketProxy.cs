/*
 * Wraps a Socket behind the asynchronous BeginConnect/EndConnect pattern, where each EndConnect
 * takes the IAsyncResult from its BeginConnect, plus a connected check and combined shutdown and
 * close.
 */
using System;
using System.Net;
using System.Net.Sockets;


namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal interface ISocketProxy
  {
    Socket Socket { get; }
    IAsyncResult BeginConnect(EndPoint remoteEp, AsyncCallback callback, Object state);
    void EndConnect(IAsyncResult asyncResult);
    bool IsConnected();
    void ShutdownNClose();
  }
}
