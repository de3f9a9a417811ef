/*
 * Builds an SslStream over an existing transport stream, taking the standard callbacks that pick a
 * local client certificate and validate the remote certificate.
 */
using System.IO;
using System.Net.Security;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
  internal interface SslStreamFactory
  {
    SslStream Create(Stream transportStream,
                     LocalCertificateSelectionCallback chooseClientCertCb,
                     RemoteCertificateValidationCallback checkPeerCertCb);
  }
}
