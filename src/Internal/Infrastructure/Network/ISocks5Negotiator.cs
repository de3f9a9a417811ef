/*
 * Starts SOCKS5 negotiation and reports a status and error details to the callback; the timeout is
 * in milliseconds.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
  internal interface ISocks5Negotiator
  {
    void Connect(Socks5NegotiatorCallback cb, int timeoutMillis);
  }
}
