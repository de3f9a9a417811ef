using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor;
using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    /// <summary>
    /// Issue 7's jobs against the stand-in server: open services, send requests, subscribe,
    /// snapshot templates and cancel.
    /// </summary>
    public class ServiceJobTests
    {
        private const string RefData = "//stub/refdata";
        private const string MktData = "//stub/mktdata";

        private static Session StartSession(PlatformServerFixture server)
        {
            SessionOptions options = new SessionOptions();
            options.ServerHost = "127.0.0.1";
            options.ServerPort = server.Port;
            Session session = new Session(options);
            Assert.True(session.Start());
            WaitFor(session, "SessionStarted");
            return session;
        }

        /// <summary>
        /// Reads events until a message of the given type arrives (bounded wait); returns it.
        /// </summary>
        private static Message WaitFor(Session session, string messageType, CorrelationID cid = null)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < end) {
                Event ev = session.NextEvent(1000);
                foreach (Message message in ev) {
                    if (message.MessageType.ToString() == messageType && (cid == null || cid.Equals(message.CorrelationID))) {
                        return message;
                    }
                }
            }
            throw new TimeoutException("no " + messageType);
        }

        [Fact]
        public void OpenServiceAndReadItsSchema()
        {
            using (PlatformServerFixture server = new PlatformServerFixture()) {
                Session session = StartSession(server);
                Assert.True(session.OpenService(RefData));
                Service service = session.GetService(RefData);
                Assert.Equal(RefData, service.Name);
                Assert.Equal(1, service.NumOperations);
                Operation operation = service.GetOperation("ReferenceDataRequest");
                Assert.Equal("securities", operation.RequestDefinition.TypeDefinition.GetElementDefinition(0).Name.ToString());
                Assert.Equal("securityData", operation.GetResponseDefinition(0).TypeDefinition.GetElementDefinition(0).Name.ToString());

                CorrelationID cid = session.OpenServiceAsync(MktData);
                WaitFor(session, "ServiceOpened", cid);
                Assert.Equal("MarketDataEvents", session.GetService(MktData).GetEventDefinition(0).Name.ToString());

                Assert.False(session.OpenService("//stub/nosuch"));
                session.OpenServiceAsync("//stub/nosuch", new CorrelationID(7));
                WaitFor(session, "ServiceOpenFailure", new CorrelationID(7));
                session.Stop();
            }
        }
    }
}
