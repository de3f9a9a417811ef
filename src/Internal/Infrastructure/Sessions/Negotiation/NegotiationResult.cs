/*
 * Negotiation outcomes: success, or a failure cause such as I/O, cancellation, TLS or an
 * unsupported peer protocol version.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions.Negotiation
{
  internal enum NegotiationResult
  {
    Success,
    IoError,
    Canceled,
    NegotiationError,
    TlsNegotiationError,
    InternalError,
    UnsupportedPeerProtVersion
  }
}
