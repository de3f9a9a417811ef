/*
 * Performs a TLS handshake over a stream and reports through HandshakeFinished.
 */
using System.Net.Security;
using System.IO;

namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal interface ITlsInitialHandshaker
  {
    void DoHandshake(HandshakeFinished cb, Stream stream);
  }
}
