// A plain stand-in for the platform server, for the library's tests and its example. It is not the
// platform: it speaks the wire protocol as the library's own classes define it (the handshake, the
// keepalive, service resolution and schema download, requests, legacy subscriptions and their
// ticks), over plain TCP or TLS, on 127.0.0.1 only. The services it holds are the definitions in
// Services/*.xml: //stub/refdata (request/response, RefDataService.cs) and //stub/mktdata
// (subscriptions, SubscriptionService.cs; with a ROUTER_ID in its features, snapshot request
// templates through SubscriptionManagementService.cs), and //stub/provider, which a provider
// session registers and serves through the server (ProviderRouter.cs). As a plain stand-in for a
// sign-in service it issues tokens, authorizes identities against //jaltetra/apiauth with the
// entitlements in Entitlements.txt, and checks application identity keys (SignInService.cs); it
// also serves the zero-footprint playlist (PlaylistService.cs). Requests to other service codes
// are echoed.
//
//     dotnet run --project stubs/PlatformServer -- --port N [--tls --cert server.pfx --password pw]
//         [--router-id ID] [--items-per-response N] [--response-delay MS]
//
// Port 0 takes a free port; the port listened on is printed. --router-id adds ROUTER_ID:ID to the
// features (snapshot request templates); --items-per-response and --response-delay set how
// //stub/refdata splits and delays its responses.

using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Talrotrolp.Bravelor.Stubs
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 8194;
            bool tls = false;
            string certPath = null;
            string password = null;
            string routerId = null;
            int itemsPerResponse = int.MaxValue;
            int responseDelay = 0;
            for (int i = 0; i < args.Length; ++i)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[++i]);
                        break;
                    case "--tls":
                        tls = true;
                        break;
                    case "--cert":
                        certPath = args[++i];
                        break;
                    case "--password":
                        password = args[++i];
                        break;
                    case "--router-id":
                        routerId = args[++i];
                        break;
                    case "--items-per-response":
                        itemsPerResponse = int.Parse(args[++i]);
                        break;
                    case "--response-delay":
                        responseDelay = int.Parse(args[++i]);
                        break;
                    default:
                        Console.Error.WriteLine("usage: PlatformServer --port N [--tls --cert file.pfx [--password pw]]"
                                                + " [--router-id ID] [--items-per-response N] [--response-delay MS]");
                        return 2;
                }
            }
            if (tls && certPath == null)
            {
                Console.Error.WriteLine("--tls needs --cert file.pfx");
                return 2;
            }

            X509Certificate2 certificate =
                tls ? X509CertificateLoader.LoadPkcs12FromFile(certPath, password) : null;
            PlatformServer server = new PlatformServer(certificate);
            server.Log = Console.Out;
            if (routerId != null)
            {
                server.Features += "ROUTER_ID:" + routerId + "\r\n";
                server.SubscriptionManagement.RouterId = routerId;
            }
            server.RefData.ItemsPerResponse = itemsPerResponse;
            server.RefData.ResponseDelay = responseDelay;
            server.Start(port);
            Console.WriteLine("PlatformServer listening on 127.0.0.1:{0}{1}", server.Port, tls ? " (TLS)" : "");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
