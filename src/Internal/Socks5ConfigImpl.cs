using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal
{
    internal class Socks5ConfigImpl
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="hostname">The hostname of the SOCKS5 server.</param>
        /// <param name="port">The port number of the SOCKS5 server.</param>
        /// <param name="provider">The <see cref="SocksConfigProvider"/> that specified the configuration.</param>
        public Socks5ConfigImpl(string hostname, int port, SocksConfigProvider provider = SocksConfigProvider.User)
        {
            Host = hostname;
            Port = port;
            Provider = provider;
        }

        /// <summary>
        /// The hostname of the SOCKS5 server.
        /// </summary>
        public string Host { get; }

        /// <summary>
        /// The port number of the SOCKS5 server.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// The <see cref="SocksConfigProvider"/> that specified the configuration.
        /// </summary>
        public SocksConfigProvider Provider { get; }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // Objects of other types, and null, are never equal.
            if (!(obj is Socks5ConfigImpl other))
            {
                return false;
            }

            // The host is compared ordinally, so host names that differ only in case count as
            // different configurations.
            return Port == other.Port
                && Provider == other.Provider
                && string.CompareOrdinal(Host, other.Host) == 0;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal configurations give
            // equal hash codes.
            return (int)HashCode<Socks5ConfigImpl>.Hash(Host)
                .Hash(Port)
                .Hash(Provider);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // For example, host "proxy", port 1080 and provider User give "proxy:1080(User)".
            return $"{ToMessageString()}({Provider})";
        }

        /// <summary>
        /// Get the SOCKS5 server string representation for typical configuration objects.
        /// Excludes the provider in the output.
        /// </summary>
        public string ToMessageString()
        {
            return $"{Host}:{Port}";
        }
    }
}
