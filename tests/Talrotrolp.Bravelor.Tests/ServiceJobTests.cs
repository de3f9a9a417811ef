/*
 * Drives a consumer Session against the local server fixture through service opening and schema
 * reading, reference data requests split into partial and final responses, market data
 * subscriptions, cancellation and snapshot request templates. WaitFor and Responses share the
 * d_pending queue: a message read while looking for something else is kept there, so a later wait
 * can still find it. xUnit makes a new instance for each test, so the queue never carries messages
 * from one test into the next.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor;
using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    /// <summary>
    /// Runs against the stand-in server: open services, send requests, subscribe,
    /// snapshot templates and cancel.
    /// </summary>
    public class ServiceJobTests
    {
        private const string RefData = "//stub/refdata";
        private const string MktData = "//stub/mktdata";

        private Session StartSession(PlatformServerFixture server)
        {
            SessionOptions options = new SessionOptions();
            options.ServerHost = "127.0.0.1";
            options.ServerPort = server.Port;
            Session session = new Session(options);
            Assert.True(session.Start());
            // On failure this wait throws TimeoutException rather than returning null.
            WaitFor(session, "SessionStarted");
            return session;
        }

        /// <summary>
        /// Messages read from the session but not yet waited for (one session per test).
        /// </summary>
        private readonly Queue<Message> d_pending = new Queue<Message>();

        /// <summary>
        /// Reads messages until one of the given type (and correlation id) arrives, bounded wait;
        /// the messages before it are skipped, those after it kept for the next wait.
        /// </summary>
        private Message WaitFor(Session session, string messageType, CorrelationID cid = null)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < end) {
                // Pending messages are searched first. Non-matching ones are dequeued and lost, so
                // only messages that came after the match stay queued.
                while (d_pending.Count > 0) {
                    Message message = d_pending.Dequeue();
                    if (message.MessageType.ToString() == messageType && (cid == null || cid.Equals(message.CorrelationID))) {
                        return message;
                    }
                }
                // New messages go to the end of the queue and are examined on the next pass; each
                // poll waits at most one second.
                foreach (Message message in session.NextEvent(1000)) {
                    d_pending.Enqueue(message);
                }
            }
            // Throwing makes a missing message fail the test with the awaited type in its text.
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

                // The async open is matched by the id that OpenServiceAsync chose, and the service
                // is read only after ServiceOpened arrives.
                CorrelationID cid = session.OpenServiceAsync(MktData);
                WaitFor(session, "ServiceOpened", cid);
                Assert.Equal("MarketDataEvents", session.GetService(MktData).GetEventDefinition(0).Name.ToString());

                // An unknown name makes the blocking form return false, and the async form reports
                // ServiceOpenFailure under the caller's id 7.
                Assert.False(session.OpenService("//stub/nosuch"));
                session.OpenServiceAsync("//stub/nosuch", new CorrelationID(7));
                WaitFor(session, "ServiceOpenFailure", new CorrelationID(7));
                session.Stop();
            }
        }

        /// <summary>
        /// Reads the PARTIAL_RESPONSE and RESPONSE messages of one request from a queue (bounded
        /// wait), with the type of the event each came in; other messages are kept for WaitFor.
        /// </summary>
        private List<KeyValuePair<Event.EventType, Message>> Responses(Func<Event> next, CorrelationID cid)
        {
            List<KeyValuePair<Event.EventType, Message>> responses = new List<KeyValuePair<Event.EventType, Message>>();
            // At most 20 events are read, each with the caller's own timeout, so a request that
            // never completes ends the loop instead of hanging.
            for (int i = 0; i < 20; ++i) {
                Event ev = next();
                foreach (Message message in ev) {
                    if (cid.Equals(message.CorrelationID)) {
                        responses.Add(new KeyValuePair<Event.EventType, Message>(ev.Type, message));
                    }
                    else {
                        // Other messages are queued for WaitFor, so reading responses never loses
                        // a subscription or status message.
                        d_pending.Enqueue(message);
                    }
                }
                // Stops once the latest match came in a RESPONSE event. PARTIAL_RESPONSE events,
                // and RESPONSE events for other requests, keep the loop going.
                if (ev.Type == Event.EventType.RESPONSE && responses.Count > 0
                    && responses[responses.Count - 1].Key == Event.EventType.RESPONSE) {
                    break;
                }
            }
            return responses;
        }

        private static void AssertSecurityData(Message message, string security, int sequenceNumber)
        {
            // Checks each value the server computes per security: its position in the request as
            // sequenceNumber, its length as nameLength, its price from RefDataService.Price, and a
            // field count of 1 for the single field requested.
            Element data = message.GetElement("securityData").GetValueAsElement(0);
            Assert.Equal(security, data.GetElementAsString("security"));
            Assert.Equal(sequenceNumber, data.GetElementAsInt32("sequenceNumber"));
            Assert.Equal(security.Length, data.GetElementAsInt32("nameLength"));
            Assert.Equal(Stubs.RefDataService.Price(security), data.GetElementAsFloat64("price"));
            Assert.Equal(1, data.GetElementAsInt32("fieldCount"));
        }

        [Fact]
        public void SendRequestGetsComputedResponses()
        {
            using (PlatformServerFixture server = new PlatformServerFixture()) {
                // With one item per response, the two securities arrive as a PARTIAL_RESPONSE and
                // then a RESPONSE, with sequence numbers 1 and 2.
                server.Server.RefData.ItemsPerResponse = 1;
                Session session = StartSession(server);
                Assert.True(session.OpenService(RefData));
                Request request = session.GetService(RefData).CreateRequest("ReferenceDataRequest");
                request.Append(new Name("securities"), "IBM US Equity");
                request.Append(new Name("securities"), "VOD LN Equity");
                request.Append(new Name("fields"), "PX_LAST");

                CorrelationID cid = session.SendRequest(request, new CorrelationID(21));
                List<KeyValuePair<Event.EventType, Message>> responses = Responses(() => session.NextEvent(5000), cid);
                Assert.Equal(2, responses.Count);
                Assert.Equal(Event.EventType.PARTIAL_RESPONSE, responses[0].Key);
                Assert.Equal(Event.EventType.RESPONSE, responses[1].Key);
                AssertSecurityData(responses[0].Value, "IBM US Equity", 1);
                AssertSecurityData(responses[1].Value, "VOD LN Equity", 2);

                // int.MaxValue puts every item in one response. That request goes to its own
                // EventQueue, so its replies never appear in session.NextEvent.
                server.Server.RefData.ItemsPerResponse = int.MaxValue;
                EventQueue queue = new EventQueue();
                session.SendRequest(request, queue, new CorrelationID(22));
                responses = Responses(() => queue.NextEvent(5000), new CorrelationID(22));
                Assert.Single(responses);
                Assert.Equal(Event.EventType.RESPONSE, responses[0].Key);
                Assert.Equal(2, responses[0].Value.GetElement("securityData").NumValues);

                Request bad = session.GetService(RefData).CreateRequest("ReferenceDataRequest");
                // Append checks names against the request schema, and this schema has no currency
                // element.
                Assert.Throws<NotFoundException>(() => bad.Append(new Name("currency"), "USD"));
                session.Stop();
            }
        }

        /// <summary>
        /// Reads SUBSCRIPTION_DATA until a tick for the given correlation id arrives; checks its
        /// values are those the stand-in computes from its topic and sequence number.
        /// </summary>
        private Message NextTick(Session session, CorrelationID cid)
        {
            return AssertTick(WaitFor(session, "MarketDataEvents", cid));
        }

        private static Message AssertTick(Message tick)
        {
            // The server's tick values follow from topic and sequence number. For sequence 3, last
            // is the topic's price plus 0.03, rounded to two places, and volume is 300.
            string topic = tick.GetElementAsString("topic");
            int sequenceNumber = tick.GetElementAsInt32("sequenceNumber");
            Assert.True(sequenceNumber > 0);
            Assert.Equal(Math.Round(Stubs.RefDataService.Price(topic) + sequenceNumber / 100.0, 2),
                         tick.GetElementAsFloat64("last"));
            Assert.Equal(100L * sequenceNumber, tick.GetElementAsInt64("volume"));
            return tick;
        }

        [Fact]
        public void SubscribeReceivesComputedTicks()
        {
            using (PlatformServerFixture server = new PlatformServerFixture()) {
                // A tick every 100 ms keeps the waits short.
                server.Server.Subscriptions.TickInterval = 100;
                Session session = StartSession(server);
                CorrelationID ibm = new CorrelationID(31);
                CorrelationID vod = new CorrelationID(32);
                session.Subscribe(new List<Subscription> {
                    new Subscription(MktData + "/IBM", ibm), new Subscription(MktData + "/VOD", vod) });
                WaitFor(session, "SubscriptionStarted", ibm);
                WaitFor(session, "SubscriptionStarted", vod);
                Assert.EndsWith("IBM", NextTick(session, ibm).GetElementAsString("topic"));
                Assert.EndsWith("VOD", NextTick(session, vod).GetElementAsString("topic"));
                // The library's Subscribed state.
                Assert.Equal(Session.SubscriptionStatus.WAITING_FOR_MESSAGES, session.GetSubscriptionStatus(ibm));
                Assert.Equal(2, new List<Subscription>(session.GetSubscriptions()).Count);

                // Resubscribe keeps id 31 but moves it to another topic. Ticks for the old topic
                // may still be in flight, so ticks are read until one for the new topic arrives.
                session.Resubscribe(new List<Subscription> { new Subscription(MktData + "/MSFT", ibm) });
                Message tick = NextTick(session, ibm);
                while (!tick.GetElementAsString("topic").EndsWith("MSFT")) {
                    tick = NextTick(session, ibm);
                }

                session.Unsubscribe(new List<Subscription> { new Subscription(MktData + "/VOD", vod) });
                WaitFor(session, "SubscriptionTerminated", vod);
                Assert.Single(session.GetSubscriptions());
                // The stand-in saw the unsubscription: it reads in order, so a later round trip is
                // answered after it.
                Assert.True(session.OpenService(RefData));
                Assert.Equal(1, server.Server.Subscriptions.Unsubscribed);

                // An empty subscription string fails preprocessing; with ReturnIndividualErrors
                // the failure comes back as one entry in the returned list.
                IList<SubscriptionPreprocessError> errors = session.Subscribe(
                    new List<Subscription> { new Subscription("", new CorrelationID(33)) },
                    SubscriptionPreprocessMode.ReturnIndividualErrors);
                Assert.Equal(SubscriptionPreprocessError.ErrorCode.InvalidSubscriptionString, Assert.Single(errors).Code);
                session.Stop();
            }
        }

        [Fact]
        public void CancelDropsAnOutstandingRequest()
        {
            using (PlatformServerFixture server = new PlatformServerFixture()) {
                // A 500 ms delay keeps both requests outstanding when Cancel is called.
                server.Server.RefData.ResponseDelay = 500;
                Session session = StartSession(server);
                Assert.True(session.OpenService(RefData));
                Request request = session.GetService(RefData).CreateRequest("ReferenceDataRequest");
                request.Append(new Name("securities"), "IBM US Equity");
                CorrelationID cancelled = session.SendRequest(request, new CorrelationID(51));
                CorrelationID kept = session.SendRequest(request, new CorrelationID(52));
                session.Cancel(cancelled);

                // Both were delayed alike and the cancelled one was sent first: by the time the
                // kept one's response is here, no response came for the cancelled one.
                List<KeyValuePair<Event.EventType, Message>> responses = Responses(() => session.NextEvent(5000), kept);
                Assert.Equal(Event.EventType.RESPONSE, Assert.Single(responses).Key);
                // d_pending holds every other message read while waiting for the kept response,
                // and none of them carries the cancelled id.
                Assert.DoesNotContain(d_pending, message => cancelled.Equals(message.CorrelationID));
                Assert.Equal(1, server.Server.RefData.Cancelled);
                session.Stop();
            }
        }

        [Fact]
        public void SnapshotRequestTemplateGetsSnapshot()
        {
            using (PlatformServerFixture server = new PlatformServerFixture()) {
                // The feature list is set before StartSession, so the session sees ROUTER_ID when
                // it connects.
                server.Server.Features = Stubs.PlatformServer.DefaultFeatures
                                         + "ROUTER_ID:" + Stubs.PlatformServer.RouterId + "\r\n";
                Session session = StartSession(server);
                RequestTemplate template = session.createSnapshotRequestTemplate(MktData + "/IBM", new CorrelationID(41));
                WaitFor(session, "RequestTemplateAvailable", new CorrelationID(41));
                int last = 0;
                for (int i = 1; i <= 2; ++i) {
                    // The template is reused for two requests, each with its own id, 42 and then
                    // 43.
                    CorrelationID cid = session.SendRequest(template, new CorrelationID(41 + i));
                    KeyValuePair<Event.EventType, Message> snapshot =
                        Assert.Single(Responses(() => session.NextEvent(5000), cid));
                    Assert.Equal(Event.EventType.RESPONSE, snapshot.Key);
                    AssertTick(snapshot.Value);
                    Assert.Equal(MktData + "/IBM", snapshot.Value.GetElementAsString("topic"));
                    // Each request gets a recap of its own.
                    Assert.True(snapshot.Value.GetElementAsInt32("sequenceNumber") > last);
                    last = snapshot.Value.GetElementAsInt32("sequenceNumber");
                }
                session.Stop();
            }
        }
    }
}
