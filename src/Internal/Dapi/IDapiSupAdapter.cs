using System.Net;

namespace Talrotrolp.Bravelor.Internal.Dapi
{
    internal interface IDapiSupAdapter
    {
        /// <summary>
        /// Given a desired server to connect to and a protocol mode for the
        /// session, start bbcomm if needed or return a 'tunnel' to the bbcomm that
        /// is already running.
        /// </summary>
        /// <returns>
        /// The endpoint to use for connection. Either the one provided or others
        /// that we know of, e.g. bbcomm.
        /// </returns>
        IPEndPoint StartBbcommIfNeeded(SessionOptions.ClientModeType clientMode, IPEndPoint server);
    }
}
