using System.Security.Cryptography.X509Certificates;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// TLS settings of a session: the certificates trusted to sign the server certificate, the
    /// client's own certificate if the server asks for one, and how long the handshake may take.
    /// </summary>
    public sealed class TlsOptions
    {
        public const int DEFAULT_TLS_HANDSHAKE_TIMEOUT_MS = 10000;

        private readonly X509Certificate2Collection d_trustedCertificates;

        public TlsOptions(X509Certificate2Collection trustedCertificates)
        {
            d_trustedCertificates = trustedCertificates;
            TlsHandshakeTimeoutMs = DEFAULT_TLS_HANDSHAKE_TIMEOUT_MS;
        }

        public X509Certificate2Collection TrustedCertificates
        {
            get { return d_trustedCertificates; }
        }

        /// <summary>The client certificate offered to the server; null offers none.</summary>
        public X509Certificate2 ClientCredentials { get; set; }

        public int TlsHandshakeTimeoutMs { get; set; }
    }
}
