/*
 * Builds a session negotiator for one stream channel, handing it a TLS initial handshaker and the
 * callback that receives the outcome. It also takes the application version, product type, a
 * feature string, a long negotiation timeout and a logger source. The outcome reaches the caller
 * only through that NegotiationCallback, as a result code with session info.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions.Negotiation
{
  internal interface INegotiatorFactory
  {
    IApiSessionNegotiator Create(ICbStreamChannel channel, 
                              ITlsInitialHandshaker tlsInitialHandshaker,
                              NegotiationCallback negotiationCb,
                              VersionNumber appVersion, 
                              ProductType productType,
                              string feature, 
                              long negotiationTimeout,
                              LoggerCreator loggerCreator);
  }
}
