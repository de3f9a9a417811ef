/*
 * Wraps a SOCKS5 proxy host and port in an internal config object marked with the user provider,
 * and delegates its text form to that object.
 */
using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor
{
    public class Socks5Config
    {
        public Socks5Config(string hostname, int port)
        {
            Socks5ConfigImpl = new Socks5ConfigImpl(hostname, port, SocksConfigProvider.User);
        }

        internal Socks5ConfigImpl Socks5ConfigImpl { get; }
        
        public override string ToString()
        {
            return Socks5ConfigImpl.ToString();
        }
    }
}
