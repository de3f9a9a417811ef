/*
 * Exercises ProviderSession against the local server fixture: service registration and its
 * exclusive ownership, topic resolution and creation, publishing to a subscribed consumer, and
 * answering a consumer's request. Provider and consumer sessions both reach the fixture's loopback
 * port through Options. Every test stops its sessions in a finally block, so a failed assertion
 * doesn't leave them running. The two WaitFor overloads match messages by type and an optional
 * CorrelationID, and discard every other message read while waiting.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Test;

using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    /// <summary>
    /// The provider tests, each with its provider (and consumer or second provider) sessions on one
    /// stand-in server that routes between them; the provider's service is //stub/provider
    /// (Services/stub.provider.xml).
    /// </summary>
    public class ProviderJobTests
    {
        private const string ServiceName = "//stub/provider";
        /// <summary>
        /// These Names are looked up once and compared with each message's MessageType in WaitFor.
        /// </summary>
        private static readonly Name ServiceRegistered = Name.GetName("ServiceRegistered");
        private static readonly Name ServiceRegisterFailure = Name.GetName("ServiceRegisterFailure");
        private static readonly Name ServiceDeregistered = Name.GetName("ServiceDeregistered");
        private static readonly Name TopicCreated = Name.GetName("TopicCreated");
        private static readonly Name TopicDeleted = Name.GetName("TopicDeleted");
        private static readonly Name TopicSubscribed = Name.GetName("TopicSubscribed");
        private static readonly Name QuoteEvents = Name.GetName("QuoteEvents");
        private static readonly Name TopicElement = Name.GetName("topic");
        private static readonly Name Security = Name.GetName("security");
        private static readonly Name Price = Name.GetName("price");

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
                    // No reply is awaited for these range changes; the test checks only that they
                    // don't throw.
                    provider.ActivateSubServiceCodeRange(ServiceName, 20, 30, 2);
                    provider.DeactivateSubServiceCodeRange(ServiceName, 0, 10);

                    // A second provider asking for a name that is already registered gets
                    // ServiceRegisterFailure, under the CorrelationID that RegisterServiceAsync
                    // returned.
                    CorrelationID cid = other.RegisterServiceAsync(ServiceName, null, new ServiceRegistrationOptions());
                    Message failure = WaitFor(other, ServiceRegisterFailure);
                    Assert.Equal(cid, failure.CorrelationID);

                    Assert.True(provider.DeregisterService(ServiceName));
                    Assert.NotNull(WaitFor(provider, ServiceDeregistered));

                    // After deregistration the name is free again, so the other session now
                    // registers it with the first provider's options.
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
                    // Resolve blocks until the statuses are filled in, so they can be checked
                    // before any event is read.
                    provider.Resolve(resolutionList);
                    Assert.Equal(ResolutionStatus.RESOLVED, resolutionList.StatusAt(0));
                    Assert.Equal(ResolutionStatus.RESOLVED, resolutionList.StatusAt(1));

                    TopicList topicList = new TopicList();
                    topicList.Add(ServiceName + "/IBM");
                    topicList.Add(ServiceName + "/MSFT");
                    // CreateTopics also sets the statuses before it returns, yet a TopicCreated
                    // message still arrives as an event.
                    provider.CreateTopics(topicList);
                    Assert.Equal(TopicList.TopicStatus.CREATED, topicList.StatusAt(0));
                    Assert.Equal(TopicList.TopicStatus.CREATED, topicList.StatusAt(1));
                    Assert.NotNull(WaitFor(provider, TopicCreated));
                    // A topic is looked up by the message stored for it in the list, not by its
                    // string.
                    Topic ibm = provider.GetTopic(topicList.MessageAt(0));
                    Assert.Equal(ServiceName, ibm.Service.Name);

                    TopicList asyncList = new TopicList();
                    asyncList.Add(ServiceName + "/ORCL", new CorrelationID(7));
                    asyncList.Add(ServiceName + "/SAP", new CorrelationID(8));
                    // The async form returns at once. Waiting on CorrelationID 8 skips the first
                    // topic's message, and by the time the second topic's message is read the
                    // first entry's status is already CREATED.
                    provider.CreateTopicsAsync(asyncList);
                    Message created = WaitFor(provider, TopicCreated, new CorrelationID(8));
                    Assert.Equal(ServiceName + "/SAP", created.GetElementAsString(Name.GetName("topic")));
                    Assert.Equal(TopicList.TopicStatus.CREATED, asyncList.StatusAt(0));

                    provider.DeleteTopics(new List<Topic> { ibm, provider.GetTopic(topicList.MessageAt(1)) });
                    Assert.NotNull(WaitFor(provider, TopicDeleted));
                    // Once deleted, GetTopic returns null for the same message.
                    Assert.Null(provider.GetTopic(topicList.MessageAt(0)));
                }
                finally
                {
                    provider.Stop();
                }
            }
        }

        [Fact]
        public void CreateTopicsWithAnEmptyListReturns()
        {
            using (PlatformServerFixture fixture = new PlatformServerFixture())
            {
                ProviderSession provider = StartProvider(fixture);
                try
                {
                    TopicList topicList = new TopicList();
                    // An empty list is accepted and the call returns without waiting for any
                    // reply, and the size stays 0.
                    provider.CreateTopics(topicList);
                    Assert.Equal(0, topicList.Size);
                }
                finally
                {
                    provider.Stop();
                }
            }
        }

        /// <summary>
        /// Values computed per topic, then a recap, reach the consumer under its
        /// own correlation ids; an event no service made takes no message.
        /// </summary>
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
                    string[] topics = { ServiceName + "/IBM", ServiceName + "/MSFT" };
                    consumer.Subscribe(new List<Subscription>
                    {
                        new Subscription(topics[0], new CorrelationID(31)), new Subscription(topics[1], new CorrelationID(32))
                    });

                    TopicList topicList = new TopicList();
                    // The provider learns of each subscription through a TopicSubscribed message.
                    // These messages seed the TopicList, so topics are created for exactly what
                    // the consumer asked for, in arrival order.
                    foreach (Message subscribed in WaitFor(provider, TopicSubscribed, 2))
                    {
                        topicList.Add(subscribed);
                    }
                    provider.CreateTopics(topicList);
                    Service service = provider.GetService(ServiceName);
                    Event publishEvent = service.CreatePublishEvent();
                    EventFormatter eventFormatter = new EventFormatter(publishEvent);
                    for (int i = 0; i < 2; ++i)
                    {
                        // Index i follows arrival order, which may differ from the order of
                        // topics, so the topic string is read from each message rather than taken
                        // from topics[i].
                        string topicString = topicList.MessageAt(i).GetElementAsString(TopicElement);
                        IMessageFormatter formatter =
                            eventFormatter.AppendMessage(QuoteEvents, provider.GetTopic(topicList.MessageAt(i)), null);
                        formatter.SetElement(TopicElement, topicString);
                        // The price is derived from the topic's length: a 19-character topic
                        // string gives 190.0, and the consumer recomputes this from its own
                        // strings.
                        formatter.SetElement(Price, 10.0 * topicString.Length);
                    }
                    provider.Publish(publishEvent);

                    List<Message> quotes = WaitFor(consumer, QuoteEvents, 2);
                    for (int i = 0; i < 2; ++i)
                    {
                        // Quotes are matched to topics by correlation id, 31 for topics[0] and 32
                        // for topics[1], since the two may arrive in either order.
                        Message quote = quotes.Find(q => q.CorrelationID.Equals(new CorrelationID(31 + i)));
                        Assert.Equal(topics[i], quote.GetElementAsString(TopicElement));
                        Assert.Equal(10.0 * topics[i].Length, quote.GetElementAsFloat64(Price));
                    }

                    Event recapEvent = service.CreatePublishEvent();
                    // A recap goes to one topic only. It reaches the consumer as QuoteRecap under
                    // that subscription's id, 31.
                    new EventFormatter(recapEvent).AppendRecapMessage(provider.GetTopic(topicList.MessageAt(0)), null, null)
                        .SetElement(Price, 1.5);
                    provider.Publish(recapEvent);
                    Message recap = WaitFor(consumer, Name.GetName("QuoteRecap"), new CorrelationID(31));
                    Assert.Equal(1.5, recap.GetElementAsFloat64(Price));

                    // The topic's last consumer leaves: the provider hears of it.
                    consumer.Unsubscribe(new List<Subscription> { new Subscription(topics[0], new CorrelationID(31)) });
                    Assert.Equal(topics[0], WaitFor(provider, Name.GetName("TopicUnsubscribed")).GetElementAsString(TopicElement));

                    // An event from TestUtil has no service behind it, so EventFormatter rejects
                    // AppendMessage, and the exception text is asserted verbatim.
                    EventFormatter notAServiceEvent = new EventFormatter(TestUtil.CreateEvent(Event.EventType.SUBSCRIPTION_DATA));
                    Assert.Equal("AppendMessage is not supported for test events.", Assert.Throws<NotSupportedException>(
                        () => notAServiceEvent.AppendMessage(QuoteEvents, provider.GetTopic(topicList.MessageAt(0)), null)).Message);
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
                    request.Set(Security, "IBM");
                    CorrelationID cid = consumer.SendRequest(request, new CorrelationID(41));

                    Message asked = WaitFor(provider, Name.GetName("QuoteRequest"));
                    string security = asked.GetElementAsString(Security);
                    // The provider answers through a response event built on the request's own
                    // CorrelationID, which reaches the consumer as a QuoteResponse under its id
                    // 41.
                    Event response = provider.GetService(ServiceName).CreateResponseEvent(asked.CorrelationID);
                    IMessageFormatter formatter = new EventFormatter(response).AppendResponse(Name.GetName("QuoteRequest"));
                    formatter.SetElement(Security, security);
                    // The price follows the same length rule: a three-letter security gives 10.0 ×
                    // 3 = 30.0, the value the consumer asserts.
                    formatter.SetElement(Price, 10.0 * security.Length);
                    provider.SendResponse(response);

                    Message answer = WaitFor(consumer, Name.GetName("QuoteResponse"), cid);
                    Assert.Equal("IBM", answer.GetElementAsString(Security));
                    Assert.Equal(30.0, answer.GetElementAsFloat64(Price));
                }
                finally
                {
                    consumer.Stop();
                    provider.Stop();
                }
            }
        }

        /// <summary>
        /// Sets only host and port; the same options serve both provider and consumer sessions.
        /// </summary>
        private static SessionOptions Options(PlatformServerFixture fixture)
        {
            SessionOptions options = new SessionOptions();
            options.ServerHost = "127.0.0.1";
            options.ServerPort = fixture.Port;
            return options;
        }

        /// <summary>
        /// Start must return true, but no SessionStarted is awaited, so a later WaitFor may read
        /// that message and drop it.
        /// </summary>
        private static ProviderSession StartProvider(PlatformServerFixture fixture)
        {
            ProviderSession session = new ProviderSession(Options(fixture));
            Assert.True(session.Start());
            return session;
        }

        private static Message WaitFor(AbstractSession session, Name messageType, CorrelationID correlationId = null)
        {
            // The single-message form returns the first match, or null once the ten-second
            // deadline passes.
            List<Message> found = WaitFor(session, messageType, 1, correlationId);
            return found.Count == 0 ? null : found[0];
        }

        /// <summary>
        /// The first count messages of the given type (and correlation id, if given) among the
        /// session's events, or fewer after 10 seconds.
        /// </summary>
        private static List<Message> WaitFor(
            AbstractSession session, Name messageType, int count, CorrelationID correlationId = null)
        {
            List<Message> found = new List<Message>();
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (found.Count < count && DateTime.UtcNow < end)
            {
                // Polls every half second. Messages with another type or correlation id are
                // dropped, not saved.
                Event ev = session.NextEvent(500);
                foreach (Message message in ev)
                {
                    // The count is checked only between events, so every match in one event is
                    // added and the list can hold more than count.
                    if (message.MessageType == messageType
                        && (correlationId == null || correlationId.Equals(message.CorrelationID)))
                    {
                        found.Add(message);
                    }
                }
            }
            return found;
        }
    }
}
