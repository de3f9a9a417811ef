using System.Security.Cryptography.X509Certificates;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// TLS settings of a session: the certificates trusted to sign the server certificate.
    /// </summary>
    public sealed class TlsOptions
    {
        private readonly X509Certificate2Collection d_trustedCertificates;

        public TlsOptions(X509Certificate2Collection trustedCertificates)
        {
            d_trustedCertificates = trustedCertificates;
        }

        public X509Certificate2Collection TrustedCertificates
        {
            get { return d_trustedCertificates; }
        }
    }
}
