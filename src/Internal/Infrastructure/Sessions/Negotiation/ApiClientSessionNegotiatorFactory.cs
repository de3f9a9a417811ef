/*
 * Creates an ApiClientSessionNegotiator for an already-connected stream channel, passing every
 * argument through unchanged and null as the final constructor argument; the factory holds no
 * state.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions.Negotiation
{
    internal class ApiClientSessionNegotiatorFactory : INegotiatorFactory
    {
        public IApiSessionNegotiator Create(ICbStreamChannel channel, ITlsInitialHandshaker tlsInitialHandshaker, NegotiationCallback negotiationCb, VersionNumber appVersion, ProductType productType, string feature, long negotiationTimeout, LoggerCreator loggerCreator)
        {
            return new ApiClientSessionNegotiator(channel, tlsInitialHandshaker, negotiationCb,
                appVersion, productType, feature, negotiationTimeout, loggerCreator, null);
        }
    }
}
