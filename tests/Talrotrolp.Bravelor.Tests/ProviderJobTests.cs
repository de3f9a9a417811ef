using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Test;
using Talrotrolp.Bravelor.Test;

using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    /// <summary>
    /// The provider jobs, each with its provider (and consumer or second provider) sessions on one
    /// stand-in server that routes between them; the provider's service is //stub/provider
    /// (Services/stub.provider.xml).
    /// </summary>
    public class ProviderJobTests
    {
        private const string ServiceName = "//stub/provider";
        private static readonly Name ServiceRegistered = Name.GetName("ServiceRegistered");
        private static readonly Name ServiceRegisterFailure = Name.GetName("ServiceRegisterFailure");
        private static readonly Name ServiceDeregistered = Name.GetName("ServiceDeregistered");
        private static readonly Name TopicCreated = Name.GetName("TopicCreated");
        private static readonly Name TopicDeleted = Name.GetName("TopicDeleted");
        private static readonly Name TopicSubscribed = Name.GetName("TopicSubscribed");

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
                    provider.ActivateSubServiceCodeRange(ServiceName, 20, 30, 2);
                    provider.DeactivateSubServiceCodeRange(ServiceName, 0, 10);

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

        [Fact]
        public void ResolveCreateGetAndDeleteTopics()
        {
            using (PlatformServerFixture fixture = new PlatformServerFixture())
            {
                ProviderSession provider = StartProvider(fixture);
                try
                {
                    Assert.True(provider.RegisterService(ServiceName, null));
                    ResolutionList resolutionList = new ResolutionList();
                    resolutionList.Add(ServiceName + "/IBM");
                    resolutionList.Add(ServiceName + "/MSFT");
                    provider.Resolve(resolutionList);
                    Assert.Equal(ResolutionStatus.RESOLVED, resolutionList.StatusAt(0));
                    Assert.Equal(ResolutionStatus.RESOLVED, resolutionList.StatusAt(1));

                    TopicList topicList = new TopicList();
                    topicList.Add(ServiceName + "/IBM");
                    topicList.Add(ServiceName + "/MSFT");
                    provider.CreateTopics(topicList);
                    Assert.Equal(TopicList.TopicStatus.CREATED, topicList.StatusAt(0));
                    Assert.Equal(TopicList.TopicStatus.CREATED, topicList.StatusAt(1));
                    Assert.NotNull(WaitFor(provider, TopicCreated));
                    Topic ibm = provider.GetTopic(topicList.MessageAt(0));
                    Assert.Equal(ServiceName, ibm.Service.Name);

                    TopicList asyncList = new TopicList();
                    asyncList.Add(ServiceName + "/ORCL", new CorrelationID(7));
                    asyncList.Add(ServiceName + "/SAP", new CorrelationID(8));
                    provider.CreateTopicsAsync(asyncList);
                    Message created = WaitFor(provider, TopicCreated, new CorrelationID(8));
                    Assert.Equal(ServiceName + "/SAP", created.GetElementAsString(Name.GetName("topic")));
                    Assert.Equal(TopicList.TopicStatus.CREATED, asyncList.StatusAt(0));

                    provider.DeleteTopics(new List<Topic> { ibm, provider.GetTopic(topicList.MessageAt(1)) });
                    Assert.NotNull(WaitFor(provider, TopicDeleted));
                    Assert.Null(provider.GetTopic(topicList.MessageAt(0)));
                }
                finally
                {
                    provider.Stop();
                }
            }
        }

        [Fact]
        public void PublishReachesTheSubscribedConsumer()
        {
            using (PlatformServerFixture fixture = new PlatformServerFixture())
            {
                ProviderSession provider = StartProvider(fixture);
                Session consumer = new Session(Options(fixture));
                try
                {
                    Assert.True(provider.RegisterService(ServiceName, null));
                    Assert.True(consumer.Start());
                    CorrelationID cid = new CorrelationID(31);
                    consumer.Subscribe(new List<Subscription> { new Subscription(ServiceName + "/IBM", cid) });

                    Assert.NotNull(WaitFor(consumer, Name.GetName("SubscriptionStarted"), cid));
                    Message subscribed = WaitFor(provider, TopicSubscribed);
                    Assert.NotNull(subscribed);
                    TopicList topicList = new TopicList();
                    topicList.Add(subscribed);
                    provider.CreateTopics(topicList);
                    Topic topic = provider.GetTopic(topicList.MessageAt(0));

                    Service service = provider.GetService(ServiceName);
                    WritableEvent publishEvent = (WritableEvent)service.CreatePublishEvent();
                    IMessageFormatter formatter =
                        new MessageFormatter(publishEvent.AppendMessage((TopicImpl)topic, Name.GetName("QuoteEvents")));
                    formatter.SetElement(Name.GetName("topic"), "IBM");
                    formatter.SetElement(Name.GetName("price"), 101.25);
                    provider.Publish(publishEvent);

                    Message quote = WaitFor(consumer, Name.GetName("QuoteEvents"), cid);
                    Assert.NotNull(quote);
                    Assert.Equal("IBM", quote.GetElementAsString(Name.GetName("topic")));
                    Assert.Equal(101.25, quote.GetElementAsFloat64(Name.GetName("price")));
                }
                finally
                {
                    consumer.Stop();
                    provider.Stop();
                }
            }
        }

        [Fact]
        public void RequestIsAnsweredByTheProvider()
        {
            using (PlatformServerFixture fixture = new PlatformServerFixture())
            {
                ProviderSession provider = StartProvider(fixture);
                Session consumer = new Session(Options(fixture));
                try
                {
                    Assert.True(provider.RegisterService(ServiceName, null));
                    Assert.True(consumer.Start());
                    Assert.True(consumer.OpenService(ServiceName));
                    Request request = consumer.GetService(ServiceName).CreateRequest("QuoteRequest");
                    request.Set(Name.GetName("security"), "IBM");
                    CorrelationID cid = consumer.SendRequest(request, new CorrelationID(41));

                    Message asked = WaitFor(provider, Name.GetName("QuoteRequest"));
                    Assert.NotNull(asked);
                    Assert.Equal("IBM", asked.GetElementAsString(Name.GetName("security")));
                    Service service = provider.GetService(ServiceName);
                    WritableEvent response = (WritableEvent)service.CreateResponseEvent(asked.CorrelationID);
                    IMessageFormatter formatter = new MessageFormatter(response.SetResponseMessage(Name.GetName("QuoteRequest")));
                    formatter.SetElement(Name.GetName("security"), "IBM");
                    formatter.SetElement(Name.GetName("price"), 99.5);
                    provider.SendResponse(response);

                    Message answer = WaitFor(consumer, Name.GetName("QuoteResponse"), cid);
                    Assert.NotNull(answer);
                    Assert.Equal("IBM", answer.GetElementAsString(Name.GetName("security")));
                    Assert.Equal(99.5, answer.GetElementAsFloat64(Name.GetName("price")));
                }
                finally
                {
                    consumer.Stop();
                    provider.Stop();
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
        /// The first message of the given type (and correlation id, if given) among the session's
        /// events, or null after 10 seconds without one.
        /// </summary>
        private static Message WaitFor(AbstractSession session, Name messageType, CorrelationID correlationId = null)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < end)
            {
                Event ev = session.NextEvent(500);
                foreach (Message message in ev)
                {
                    if (message.MessageType == messageType
                        && (correlationId == null || correlationId.Equals(message.CorrelationID)))
                    {
                        return message;
                    }
                }
            }
            return null;
        }
    }
}
