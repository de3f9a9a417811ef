// ServerAddressImpl.cs
namespace Talrotrolp.Bravelor.Internal
{
    using System;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

    /// <summary>
    /// Holds a host, a port and an optional SOCKS5 setting that are fixed at construction, and is
    /// compared and hashed by value.
    /// </summary>
    internal class ServerAddressImpl
    {
        public ServerAddressImpl(string host, int port, Socks5ConfigImpl socks5ConfigImpl = null)
        {
            this.Host = host;
            this.Port = port;
            this.Socks5ConfigImpl = socks5ConfigImpl;
        }

        /// <summary>
        /// Copies the public address's host, port and SOCKS5 setting; an absent SOCKS5 config
        /// becomes null.
        /// </summary>
        public ServerAddressImpl(SessionOptions.ServerAddress serverAddress)
            : this(serverAddress.Host, serverAddress.Port, serverAddress.Socks5Config?.Socks5ConfigImpl)
        {
            Precondition.ParameterNotNull(serverAddress, nameof(serverAddress));
        }

        public string Host { get; }

        public int Port { get; }

        public Socks5ConfigImpl Socks5ConfigImpl { get; }

        public override bool Equals(object obj)
        {
            ServerAddressImpl other = obj as ServerAddressImpl;

            if (other is null)
            {
                return false;
            }

            // Equal when both configs are null, or when this config's Equals accepts the other's.
            bool socksEqual = (this.Socks5ConfigImpl?.Equals(other.Socks5ConfigImpl))
                              ?? (other.Socks5ConfigImpl is null);

            // Host comparison is ordinal and so case-sensitive.
            return string.CompareOrdinal(this.Host, other.Host) == 0
                   && this.Port == other.Port
                   && socksEqual;
        }

        public override int GetHashCode()
        {
            // Hashes the same three values that Equals compares.
            return (int)HashCode<ServerAddressImpl>.Hash(this.Host)
                                                   .Hash(this.Port)
                                                   .Hash(this.Socks5ConfigImpl);
        }

        /// <summary>
        /// With Host a, Port 8194 and no proxy this gives {a:8194}; with a proxy, the SOCKS5 part
        /// comes before the closing brace.
        /// </summary>
        public override string ToString()
        {
            string str = "{" + this.ToEndpointString();

            if (this.Socks5ConfigImpl != null)
            {
                str += $", socks5Proxy={Socks5ConfigImpl}";
            }

            return str + "}";
        }

        /// <summary>
        /// Host and port only, with the proxy left out.
        /// </summary>
        internal string ToEndpointString()
        {
            return $"{this.Host}:{this.Port}";
        }
    }
}
