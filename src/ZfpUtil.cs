using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Infrastructure.Xml;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;
using Talrotrolp.Bravelor.Internal.SessionImplementation;
using Talrotrolp.Bravelor.Internal.ZeroFootprint;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// Zero-footprint (ZFP) connection: finds the server addresses to use over leased lines by
    /// asking the playlist service.
    /// </summary>
    public static class ZfpUtil
    {
        /// <summary>
        /// The remote whose playlist is asked for.
        /// </summary>
        public enum Remote
        {
            Remote_8194,
            Remote_8196
        }

        /// <summary>
        /// Opens a transient session to the playlist hosts, retrieves the server addresses for the
        /// remote and returns session options that connect to them with the given TLS options.
        /// </summary>
        public static SessionOptions GetZfpOptionsForLeasedLines(IList<string> playlistHosts, Remote remote,
            TlsOptions tlsOptions)
        {
            SessionOptionsImpl playlistOptions =
                ZfpOptionsGenerator.GetPlaylistSessionOptions(playlistHosts, remote, tlsOptions);
            ISessionImpl session = new SessionImplFactory().Create(playlistOptions, null, null);
            var generator = new ZfpOptionsGenerator(
                new ApinisvcAdapter(new EncodableCodec(), new XmlDeserializer()), session);
            return generator.GetZfpOptionsForLeasedLines(remote, tlsOptions);
        }
    }
}
