/*
 * Delivers a negotiation outcome: the result code, the channel involved, the negotiated session
 * details and error information. The channel arrives typed as ICbChannel, although the negotiator
 * factory is given an ICbStreamChannel.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Sessions;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions.Negotiation
{
  internal delegate void NegotiationCallback(NegotiationResult result,
                                             ICbChannel channel,
                                             SessionInfo sessionInfo,
                                             ErrorInfo errorInfo);
}
