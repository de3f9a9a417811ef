using System.IO;
using System.Net.Security;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network
{
  /// <summary>
  /// Wraps the transport stream in an SslStream that owns it, so closing the TLS stream closes
  /// the transport too.
  /// </summary>
  internal class DefaultSslStreamFactory : SslStreamFactory
  {
    public SslStream Create(Stream transportStream,
                            LocalCertificateSelectionCallback chooseClientCertCb,
                            RemoteCertificateValidationCallback checkPeerCertCb)
    {
      return new SslStream(transportStream, false, checkPeerCertCb, chooseClientCertCb);
    }
  }
}
