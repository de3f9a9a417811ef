/*
 * Starts client sessions against a local PlatformServerFixture and checks the sign-in flows end to
 * end. It covers token generation for logon and manual users, authorization requests that make an
 * Identity entitled on the reference data service, one-step authorized identities, session
 * identities, application keys and zero footprint options built from a host playlist. Each test
 * owns its server through a using block. It starts sessions through StartSession and reads replies
 * through WaitFor, matching each reply to the CorrelationID that the call returned. Sessions that
 * started are stopped before the server is disposed.
 */
using System;
using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Stubs;
using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    /// <summary>
    /// Tokens, authorization and identities against the stand-in server's sign-in service.
    /// </summary>
    public class AuthorizationJobTests
    {
        /// <summary>
        /// Points the options at the server's loopback port, so any host or port the caller set is
        /// overwritten, and the caller's SessionOptions object is changed in place. The test fails
        /// unless Start returns true and a SessionStarted message arrives within WaitFor's ten
        /// seconds, so the returned session is ready for requests.
        /// </summary>
        private static Session StartSession(PlatformServerFixture server, SessionOptions options)
        {
            options.ServerHost = "127.0.0.1";
            options.ServerPort = server.Port;
            Session session = new Session(options);
            Assert.True(session.Start());
            Assert.NotNull(WaitFor(session, "SessionStarted"));
            return session;
        }

        /// <summary>
        /// The first message of the given type within 10 seconds, or null.
        /// </summary>
        private static Message WaitFor(Session session, string messageType)
        {
            // The limit is a wall-clock deadline rather than a count of polls. Each NextEvent call
            // may block for up to one second, so the loop makes about ten polls when nothing
            // arrives.
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < end)
            {
                Event ev = session.NextEvent(1000);
                // Messages of other types, in this event and in earlier ones, are dropped, so a
                // caller can't wait for them afterwards.
                foreach (Message message in ev)
                {
                    // Compares the text of the type's Name, so callers pass type names such as
                    // SessionStarted as plain strings.
                    if (message.MessageType.ToString() == messageType)
                    {
                        return message;
                    }
                }
            }
            // Returns null on timeout, which callers check with Assert.NotNull.
            return null;
        }

        /// <summary>
        /// Requests a token with the session's own authentication options, waits for the success
        /// message and checks that it answers this request by CorrelationID, then returns the token
        /// element's text. A failure message is never matched, so a refused request times out and
        /// fails at Assert.NotNull.
        /// </summary>
        private static string GenerateToken(Session session)
        {
            CorrelationID cid = session.GenerateToken();
            Message message = WaitFor(session, "TokenGenerationSuccess");
            Assert.NotNull(message);
            Assert.Equal(cid, message.CorrelationID);
            return message.GetElementAsString(Name.GetName("token"));
        }

        [Fact]
        public void GenerateTokenForLogonAndManualUser()
        {
            using (PlatformServerFixture server = new PlatformServerFixture())
            {
                SessionOptions logonOptions = new SessionOptions();
                logonOptions.AuthenticationOptions = "AuthenticationType=OS_LOGON";
                Session logon = StartSession(server, logonOptions);
                string logonToken = GenerateToken(logon);
                // The server's sign-in service maps a token back to the identity it was issued
                // for. For OS_LOGON only the "user:" prefix is asserted, because the rest comes
                // from the account running the test.
                Assert.StartsWith("user:", server.Server.SignIn.IdentityOf(logonToken));

                SessionOptions manualOptions = new SessionOptions();
                manualOptions.AuthenticationOptions = "AuthenticationType=MANUAL;AuthenticationMode=USER_AND_APPLICATION;ApplicationName=example:app";
                Session manual = StartSession(server, manualOptions);
                // In manual mode the user name and IP address are passed per call. With
                // USER_AND_APPLICATION the identity joins that user with the ApplicationName from
                // the options, as the expected "user:...+app:..." text shows.
                CorrelationID cid = manual.GenerateToken("jdoe", "10.0.0.7", new CorrelationID(), null);
                Message message = WaitFor(manual, "TokenGenerationSuccess");
                Assert.Equal(cid, message.CorrelationID);
                Assert.Equal("user:jdoe+app:example:app", server.Server.SignIn.IdentityOf(message.GetElementAsString(Name.GetName("token"))));
                logon.Stop();
                manual.Stop();
            }
        }
    
        [Fact]
        public void SendAuthorizationRequestWithToken()
        {
            using (PlatformServerFixture server = new PlatformServerFixture())
            {
                SessionOptions options = new SessionOptions();
                options.AuthenticationOptions = "AuthenticationType=OS_LOGON";
                Session session = StartSession(server, options);
                string token = GenerateToken(session);
                Assert.True(session.OpenService("//jaltetra/apiauth"));
                Assert.True(session.OpenService("//stub/refdata"));
                Service authService = session.GetService("//jaltetra/apiauth");
                Service refData = session.GetService("//stub/refdata");

                // The request carries the token from GenerateToken. The Identity created next
                // holds no entitlements until the AuthorizationSuccess for this request arrives,
                // as the IsAuthorized check before sending confirms.
                Request request = authService.CreateAuthorizationRequest();
                request.Set(Name.GetName("token"), token);
                Identity identity = session.CreateIdentity();
                Assert.False(identity.IsAuthorized(refData));
                CorrelationID cid = session.SendAuthorizationRequest(request, identity, new CorrelationID());
                Message success = WaitFor(session, "AuthorizationSuccess");
                Assert.NotNull(success);
                Assert.Equal(cid, success.CorrelationID);
                Assert.True(identity.IsAuthorized(refData));
                // HasEntitlements is true only when every listed id is granted. Ids 1001 and 1003
                // are both granted, but a list holding 4242 fails even though it also holds 1001.
                Assert.True(identity.HasEntitlements(new[] { 1001, 1003 }, refData));
                Assert.False(identity.HasEntitlements(new[] { 1001, 4242 }, refData));

                // A token the sign-in service never issued gets AuthorizationFailure, and the
                // identity it targeted stays unauthorized.
                Request madeUp = authService.CreateAuthorizationRequest();
                madeUp.Set(Name.GetName("token"), "made-up-token");
                Identity stranger = session.CreateIdentity();
                cid = session.SendAuthorizationRequest(madeUp, stranger, new CorrelationID());
                Message failure = WaitFor(session, "AuthorizationFailure");
                Assert.NotNull(failure);
                Assert.Equal(cid, failure.CorrelationID);
                Assert.False(stranger.IsAuthorized(refData));
                session.Stop();
            }
        }
    
        [Fact]
        public void AuthorizedIdentityInOneStepAndSessionIdentity()
        {
            using (PlatformServerFixture server = new PlatformServerFixture())
            {
                Session session = StartSession(server, new SessionOptions());
                Assert.True(session.OpenService("//stub/refdata"));
                Service refData = session.GetService("//stub/refdata");
                // Generates the token and authorizes in one call, without opening an auth service.
                // The Identity is then fetched by the CorrelationID that the success message
                // carried.
                CorrelationID cid = session.GenerateAuthorizedIdentity(
                    new AuthOptions(AuthUser.CreateWithLogonName()), new CorrelationID());
                Message success = WaitFor(session, "AuthorizationSuccess");
                Assert.NotNull(success);
                Assert.Equal(cid, success.CorrelationID);
                Identity identity = session.GetAuthorizedIdentity(cid);
                Assert.True(identity.IsAuthorized(refData));
                Assert.True(identity.HasEntitlements(new[] { 1002 }, refData));
                session.Stop();

                SessionOptions options = new SessionOptions();
                // With session identity options the session authorizes during Start, so a
                // SessionStarted message already means an authorized identity exists; it is
                // fetched here with no argument.
                options.SetSessionIdentityOptions(new AuthOptions(AuthUser.CreateWithLogonName()));
                Session withIdentity = StartSession(server, options);
                Assert.True(withIdentity.OpenService("//stub/refdata"));
                Identity sessionIdentity = withIdentity.GetAuthorizedIdentity();
                Assert.True(sessionIdentity.IsAuthorized(withIdentity.GetService("//stub/refdata")));
                withIdentity.Stop();
            }
        }
    
        [Fact]
        public void ManualUserWithLoopbackAddressIsAuthorized()
        {
            using (PlatformServerFixture server = new PlatformServerFixture())
            {
                Session session = StartSession(server, new SessionOptions());
                // A manual user with a loopback IP plus an application name; only the
                // AuthorizationSuccess for this CorrelationID is checked, not any entitlements.
                CorrelationID cid = session.GenerateAuthorizedIdentity(
                    new AuthOptions(AuthUser.CreateWithManualOptions("user1", "127.0.0.1"), new AuthApplication("app")),
                    new CorrelationID());
                Message success = WaitFor(session, "AuthorizationSuccess");
                Assert.NotNull(success);
                Assert.Equal(cid, success.CorrelationID);
                session.Stop();
            }
        }

        [Fact]
        public void RefusedSessionIdentityStopsTheSession()
        {
            using (PlatformServerFixture server = new PlatformServerFixture())
            {
                // The server refuses every token: the first byte of its text is changed.
                server.Server.SetHandler(Internal.Infrastructure.Messages.MessageType.AUTHORIZATION_REQUEST, (connection, prolog, payload) =>
                {
                    // The handler changes a copy, so the received payload buffer is left as it
                    // was. The copy then goes to the normal sign-in handler, so only the token
                    // text differs.
                    byte[] copy = (byte[])payload.Clone();
                    // ASCII decoding gives one char per byte, so the index found in the string is
                    // also the byte index to overwrite.
                    int at = System.Text.Encoding.ASCII.GetString(copy).IndexOf("stub-token-", StringComparison.Ordinal);
                    copy[at] = (byte)'x';
                    server.Server.SignIn.HandleAuthorizationRequest(connection, prolog, copy);
                });
                // The server's log is captured to see the connection close, since after its
                // startup failure the refused session gives no other signal.
                System.IO.StringWriter log = new System.IO.StringWriter();
                server.Server.Log = log;
                SessionOptions options = new SessionOptions();
                options.ServerHost = "127.0.0.1";
                options.ServerPort = server.Port;
                options.SetSessionIdentityOptions(new AuthOptions(AuthUser.CreateWithLogonName()));
                Session session = new Session(options);
                // A refused session identity makes Start itself return false, and a
                // SessionStartupFailure message still follows.
                Assert.False(session.Start());
                Assert.NotNull(WaitFor(session, "SessionStartupFailure"));

                // The session lets go of its connection.
                DateTime end = DateTime.UtcNow.AddSeconds(10);
                // Polls every 100 ms for up to ten seconds, because the close is logged some time
                // after Start returns.
                while (!log.ToString().Contains("closed") && DateTime.UtcNow < end)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Contains("closed", log.ToString());
            }
        }

        [Fact]
        public void ApplicationIdentityKeyCheckedAtStart()
        {
            using (PlatformServerFixture server = new PlatformServerFixture())
            {
                // The stand-in's default features ask for the key.
                SessionOptions options = new SessionOptions();
                // A key the server knows lets StartSession succeed.
                options.ApplicationIdentityKey = "stub-application-key-1";
                Session session = StartSession(server, options);
                session.Stop();

                SessionOptions unknown = new SessionOptions();
                unknown.ServerHost = "127.0.0.1";
                unknown.ServerPort = server.Port;
                unknown.ApplicationIdentityKey = "made-up-key";
                // This session sets its host and port itself instead of using StartSession,
                // because StartSession asserts a successful start.
                Session refused = new Session(unknown);
                Assert.False(refused.Start());
                Assert.NotNull(WaitFor(refused, "SessionStartupFailure"));
            }
        }
    
        [Fact]
        public void ZeroFootprintOptionsFromPlaylist()
        {
            // Every playlist host is asked on the port of the remote's task: 8196 for Remote_8196.
            PlatformServer server = new PlatformServer();
            // The server listens on the fixed port 8196 to match Remote_8196, so the test needs
            // that port to be free. The try/finally stops the server even when an assertion fails.
            server.Start(8196);
            try
            {
                // The options come back with the session name __zfp and a single address: the
                // playlist host that answered, on the remote's port.
                SessionOptions options = ZfpUtil.GetZfpOptionsForLeasedLines(
                    new[] { "127.0.0.1" }, ZfpUtil.Remote.Remote_8196, null);
                Assert.Equal("__zfp", options.SessionName);
                SessionOptions.ServerAddress address = Assert.Single(options.ServerAddresses);
                Assert.Equal("127.0.0.1:8196", address.Host + ":" + address.Port);
                Session session = new Session(options);
                Assert.True(session.Start());
                Assert.NotNull(WaitFor(session, "SessionStarted"));
                session.Stop();

                // Nothing listens on 127.0.0.2; the next playlist host answers.
                options = ZfpUtil.GetZfpOptionsForLeasedLines(
                    new[] { "127.0.0.2", "127.0.0.1" }, ZfpUtil.Remote.Remote_8196, null);
                // One address comes back on port 8196, so the host that did not answer was
                // skipped.
                Assert.Equal(8196, Assert.Single(options.ServerAddresses).Port);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
