/*
 * HandshakeFinished reports a handshake's Status, the FAILURE/SUCCESS enum of this namespace,
 * together with the resulting SslStream.
 */
using System.Net.Security;

namespace Talrotrolp.Bravelor.Internal.Interfaces
{


  internal delegate void HandshakeFinished(Status status, SslStream stream);
}
