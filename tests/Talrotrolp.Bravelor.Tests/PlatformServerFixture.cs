using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Talrotrolp.Bravelor.Stubs;

namespace Talrotrolp.Bravelor.Tests
{
    /// <summary>
    /// Runs the stand-in platform server (stubs/PlatformServer) inside the test process on a free
    /// 127.0.0.1 port, plain TCP or, given a certificate, TLS; Dispose stops it.
    /// </summary>
    public sealed class PlatformServerFixture : IDisposable
    {
        public PlatformServerFixture()
            : this(null)
        {
        }

        public PlatformServerFixture(X509Certificate2 certificate)
        {
            Server = new PlatformServer(certificate);
            Server.Start(0);
        }

        internal PlatformServer Server { get; }

        public int Port
        {
            get { return Server.Port; }
        }

        /// <summary>
        /// A self-signed server certificate with its private key, valid for a day, for the TLS
        /// server; the client trusts it through TlsOptions.
        /// </summary>
        public static X509Certificate2 CreateCertificate()
        {
            using (RSA key = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest(
                    "CN=PlatformServer", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 certificate =
                    request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
                {
                    // Exported and loaded again so the key is usable by SslStream on every platform.
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                }
            }
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
