/*
 * Reports a SOCKS5 negotiation outcome using the same status enum as channel connection.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal delegate void Socks5NegotiatorCallback(CbChannelConnectorStatus status, ErrorInfo errorInfo);
}
