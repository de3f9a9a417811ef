/*
 * Creates a SOCKS5 negotiator that runs over an existing channel toward a destination address,
 * with a logger source.
 */
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal interface ISocks5NegotiatorFactory
  {
    ISocks5Negotiator Create(ICbChannel channel, ServerAddressImpl destinationAddress, LoggerCreator loggerCreator);
  }
}
