/*
 * Negotiator states, covering waits for alive, connect grant, TLS start and stop, and the SSL
 * authentication response, before Complete.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions.Negotiation
{
  internal enum NegotiatorState
  {
    Initial,
    AliveWait,
    ConnectgrantWait,
    AliveOrStartTlsWait,
    SslAuthResponseWait,
    AliveOrStopTlsWait,
    AliveAfterStopTlsWait,
    Complete
  }
}
