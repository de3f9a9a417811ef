/*
 * SOCKS5 negotiation states, from Initial through hello and connect waits to success or failure.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
  internal enum Socks5NegotiatorState
  {
    Initial,
    HelloWait,
    ConnectWait,
    ConnectSuccess,
    Failure
  }
}
