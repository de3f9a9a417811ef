using System.Net;
using System.Net.Sockets;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Implementation
{
    /// <summary>
    /// Resolves through DNS and keeps the first IPv4 address; a host with no IPv4 address gives
    /// null.
    /// </summary>
    internal class DnsResolver : IDnsResolver
    {
        public IPAddress Resolve(string host)
        {
            foreach (var ipAddress in Dns.GetHostAddresses(host))
            {
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ipAddress;
                }
            }
            return null;
        }
    }
}
