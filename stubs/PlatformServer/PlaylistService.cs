using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;
using PlaylistResponse = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc.Response;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// The zero-footprint playlist service: a CLIENTREQUEST (service code 126) asking for a task's
    /// platform configuration is answered with one configuration file whose playlist names the
    /// servers to connect to: Hosts ("host:port" each), or this server itself when Hosts is empty.
    /// </summary>
    internal class PlaylistService
    {
        private readonly PlatformServer d_server;
        private readonly EncodableCodec d_codec = new EncodableCodec();

        public PlaylistService(PlatformServer server)
        {
            d_server = server;
        }

        public List<string> Hosts { get; } = new List<string>();

        public void HandleRequest(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            StringBuilder xml = new StringBuilder("<Configuration><Playlist>");
            List<string> hosts = Hosts.Count > 0 ? Hosts : new List<string> { "127.0.0.1:" + d_server.Port };
            for (int i = 0; i < hosts.Count; ++i)
            {
                string[] hostAndPort = hosts[i].Split(':');
                xml.AppendFormat("<Host><Name>host{0}</Name><Hostname>{1}</Hostname><Port>{2}</Port><Priority>{0}</Priority></Host>",
                                 i, hostAndPort[0], hostAndPort[1]);
            }
            xml.Append("<MaxNumConnections>-1</MaxNumConnections></Playlist><PlaylistId>stub</PlaylistId>"
                       + "<Source>PlatformServer</Source></Configuration>");
            PlaylistResponse response = new PlaylistResponse();
            ConfigFile file = new ConfigFile();
            file.SetName("playlist.xml");
            file.SetBody(xml.ToString());
            response.MakePlatformConfig().files().Add(file);
            connection.Send(PlatformServer.CreateResponse(prolog), PlatformServer.ToArray(d_codec.EncodeResponse(response)));
        }
    }
}
