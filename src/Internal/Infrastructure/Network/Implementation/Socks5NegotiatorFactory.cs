using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Implementation
{
    /// <summary>
    /// Builds one SOCKS5 negotiator for one channel already connected to the proxy.
    /// </summary>
    internal class Socks5NegotiatorFactory : ISocks5NegotiatorFactory
    {
        public ISocks5Negotiator Create(ICbChannel channel, ServerAddressImpl destinationAddress, LoggerCreator loggerCreator)
        {
            return new Socks5Negotiator(channel, destinationAddress, loggerCreator);
        }
    }
}
