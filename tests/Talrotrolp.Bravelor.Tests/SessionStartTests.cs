/*
 * Tests that client and provider sessions start and stop against a local test server fixture,
 * checking the exact order of session status messages. The synchronous tests call Start and then
 * drain the event queue through TypesUntil, which fails the test on a wait that times out. The
 * asynchronous test instead collects message types from a handler run by an event dispatcher into
 * a blocking collection. Other cases cover a port with no listener, a connection through a SOCKS5
 * proxy process and a TLS connection using a certificate the fixture creates.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Tests;
using Xunit;

public class SessionStartTests
{
    /// <summary>
    /// Points the session at the loopback address on the given port, where the fixture or no
    /// listener at all is waiting.
    /// </summary>
    private static SessionOptions Options(int port)
    {
        SessionOptions options = new SessionOptions();
        options.ServerHost = "127.0.0.1";
        options.ServerPort = port;
        return options;
    }

    /// <summary>The message types the queue gives until one named last, each event waited for at most 10 s.</summary>
    private static List<string> TypesUntil(AbstractSession session, string last)
    {
        List<string> types = new List<string>();
        // Whole events are drained, so any types that came in the same event as the last one are
        // kept too.
        while (!types.Contains(last)) {
            Event ev = session.NextEvent(10000);
            // A TIMEOUT event means nothing arrived within 10 s, so the test fails here instead of
            // looping forever.
            Assert.NotEqual(Event.EventType.TIMEOUT, ev.Type);
            foreach (Message message in ev) {
                types.Add(message.MessageType.ToString());
            }
        }
        return types;
    }

    private static void StartsAndStops(AbstractSession session)
    {
        Assert.True(session.Start());
        // Exact equality means no other message may arrive before or together with SessionStarted.
        Assert.Equal(new[] { "SessionConnectionUp", "SessionStarted" }, TypesUntil(session, "SessionStarted"));
        session.Stop();
        Assert.Equal(new[] { "SessionConnectionDown", "SessionTerminated" }, TypesUntil(session, "SessionTerminated"));
        // Once SessionTerminated has been read, the queue must hold nothing more.
        Assert.Null(session.TryNextEvent());
    }

    private static int FreePort()
    {
        // Binding to port 0 lets the operating system pick an unused port, which is read back and
        // released for the test to use.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void SessionStartsAndStops()
    {
        using (PlatformServerFixture server = new PlatformServerFixture()) {
            StartsAndStops(new Session(Options(server.Port)));
        }
    }

    [Fact]
    public void SessionStartsAsyncWithHandlerOnDispatcher()
    {
        using (PlatformServerFixture server = new PlatformServerFixture()) {
            BlockingCollection<string> types = new BlockingCollection<string>();
            EventDispatcher dispatcher = new EventDispatcher(2);
            Session session = new Session(Options(server.Port), (ev, s) => {
                foreach (Message message in ev) {
                    types.Add(message.MessageType.ToString());
                }
            }, dispatcher);
            // The dispatcher is started before StartAsync, so it is already running when the first
            // events reach it.
            Assert.True(dispatcher.Start());
            session.StartAsync();
            string type;
            // TryTake waits up to 10 s and returns false if no type has been added by then.
            Assert.True(types.TryTake(out type, 10000));
            Assert.Equal("SessionConnectionUp", type);
            Assert.True(types.TryTake(out type, 10000));
            Assert.Equal("SessionStarted", type);
            session.Stop();
            Assert.True(types.TryTake(out type, 10000));
            Assert.Equal("SessionConnectionDown", type);
            Assert.True(types.TryTake(out type, 10000));
            Assert.Equal("SessionTerminated", type);
            dispatcher.Stop();
        }
    }

    [Fact]
    public void ProviderSessionStartsAndStops()
    {
        using (PlatformServerFixture server = new PlatformServerFixture()) {
            StartsAndStops(new ProviderSession(Options(server.Port)));
        }
    }

    [Fact]
    public void StartWithNoServerFails()
    {
        // Nothing listens on this port, and NumStartAttempts limits the session to a single start
        // attempt.
        SessionOptions options = Options(FreePort());
        options.NumStartAttempts = 1;
        Session session = new Session(options);
        Assert.False(session.Start());
        // Contains rather than Equal, because other messages may come before the failure.
        Assert.Contains("SessionStartupFailure", TypesUntil(session, "SessionStartupFailure"));
    }

    [Fact]
    public void SessionStartsThroughSocks5Proxy()
    {
        using (PlatformServerFixture server = new PlatformServerFixture()) {
            int proxyPort = FreePort();
            using (Process proxy = Process.Start("microsocks", "-i 127.0.0.1 -p " + proxyPort)) {
                try {
                    // Polls up to 100 times, 50 ms apart (about 5 s), until the proxy accepts a
                    // TCP connection; the loop ends without asserting if it never does.
                    for (int i = 0; i < 100; ++i) {
                        try {
                            using (new TcpClient("127.0.0.1", proxyPort)) {
                                break;
                            }
                        }
                        catch (SocketException) {
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                    SessionOptions options = new SessionOptions();
                    // The Socks5Config sends the connection to the fixture's port through the
                    // proxy on proxyPort.
                    options.ServerAddresses = new[] { new SessionOptions.ServerAddress(
                        "127.0.0.1", server.Port, new Socks5Config("127.0.0.1", proxyPort)) };
                    StartsAndStops(new Session(options));
                }
                finally {
                    // Runs even when an assertion throws, so the proxy process does not outlive
                    // the test.
                    proxy.Kill();
                }
            }
        }
    }

    [Fact]
    public void SessionStartsOverTls()
    {
        X509Certificate2 certificate = PlatformServerFixture.CreateCertificate();
        using (PlatformServerFixture server = new PlatformServerFixture(certificate)) {
            SessionOptions options = Options(server.Port);
            // The client trusts the server's certificate, reloaded from its raw encoded bytes so
            // the collection holds only the public certificate.
            options.TlsOptions = new TlsOptions(new X509Certificate2Collection(
                X509CertificateLoader.LoadCertificate(certificate.RawData)));
            StartsAndStops(new Session(options));
        }
    }
}
