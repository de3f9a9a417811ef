using System;

using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    /// <summary>
    /// The provider jobs, each with a provider and a consumer session on one stand-in server that
    /// routes between them; the provider's service is //stub/provider (Services/stub.provider.xml).
    /// </summary>
    public class ProviderJobTests
    {
        private const string ServiceName = "//stub/provider";
        private static readonly Name ServiceRegistered = Name.GetName("ServiceRegistered");
        private static readonly Name ServiceRegisterFailure = Name.GetName("ServiceRegisterFailure");
        private static readonly Name ServiceDeregistered = Name.GetName("ServiceDeregistered");

        [Fact]
        public void RegisterAndDeregisterService()
        {
            using (PlatformServerFixture fixture = new PlatformServerFixture())
            {
                ProviderSession provider = StartProvider(fixture);
                ProviderSession other = StartProvider(fixture);
                try
                {
                    ServiceRegistrationOptions options = new ServiceRegistrationOptions();
                    options.GroupId = "group1";
                    options.ServicePriority = 5;
                    options.AddActiveSubServiceCodeRange(0, 10, 1);
                    Assert.True(provider.RegisterService(ServiceName, null, options));
                    Assert.NotNull(WaitFor(provider, ServiceRegistered));
                    Assert.NotNull(provider.GetService(ServiceName));

                    CorrelationID cid = other.RegisterServiceAsync(ServiceName, null, new ServiceRegistrationOptions());
                    Message failure = WaitFor(other, ServiceRegisterFailure);
                    Assert.Equal(cid, failure.CorrelationID);

                    Assert.True(provider.DeregisterService(ServiceName));
                    Assert.NotNull(WaitFor(provider, ServiceDeregistered));

                    other.RegisterServiceAsync(ServiceName, null, options);
                    Assert.NotNull(WaitFor(other, ServiceRegistered));
                }
                finally
                {
                    provider.Stop();
                    other.Stop();
                }
            }
        }

        private static SessionOptions Options(PlatformServerFixture fixture)
        {
            SessionOptions options = new SessionOptions();
            options.ServerHost = "127.0.0.1";
            options.ServerPort = fixture.Port;
            return options;
        }

        private static ProviderSession StartProvider(PlatformServerFixture fixture)
        {
            ProviderSession session = new ProviderSession(Options(fixture));
            Assert.True(session.Start());
            return session;
        }

        /// <summary>
        /// The first message of the given type among the session's events, or null after 10
        /// seconds without one.
        /// </summary>
        private static Message WaitFor(AbstractSession session, Name messageType)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < end)
            {
                Event ev = session.NextEvent(500);
                foreach (Message message in ev)
                {
                    if (message.MessageType == messageType)
                    {
                        return message;
                    }
                }
            }
            return null;
        }
    }
}
