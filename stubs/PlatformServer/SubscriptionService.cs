/*
 * Subscriptions live in d_topics, keyed by a handle from a counter shared across connections, and
 * the same number serves as the stream id. The timer stays idle until Start and then fires Tick
 * every TickInterval milliseconds, so a later change to TickInterval takes effect only when Start
 * is called again. Tick gathers values and stream ids under the d_topics lock but sends outside
 * it. A send that fails with IOException or ObjectDisposedException drops every topic of that
 * connection. Values is deterministic: with a reference price of 10, tick 3 gives last 10.03 and
 * volume 300. Resubscribe resets the sequence number, so the next tick is number 1 again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// The subscription service //stub/mktdata (Services/stub.mktdata.xml) on the legacy path the
    /// library takes when the server advertises no ROUTER_ID: SUBSCRIPTION_REQUEST is answered by
    /// SUBSCRIPTION_RESPONSE with a handle and stream id per topic (topics of other services
    /// fail), UNSUBSCRIPTION_REQUEST and RESUBSCRIPTION_REQUEST by their responses. Every
    /// TickInterval milliseconds each subscribed topic gets one SUBSCRIPTION_DATA tick whose values
    /// come from the topic and its own sequence number (SubscriptionTicks.cs writes them).
    /// </summary>
    internal partial class SubscriptionService
    {
        public const string ServiceName = "//stub/mktdata";

        private readonly uint d_serviceCode;
        private readonly EncodableCodec d_codec = new EncodableCodec();
        private readonly Dictionary<long, Topic> d_topics = new Dictionary<long, Topic>();
        private readonly Timer d_timer;
        private long d_nextHandle;

        public SubscriptionService(uint serviceCode)
        {
            d_serviceCode = serviceCode;
            d_timer = new Timer(state => Tick(), null, Timeout.Infinite, Timeout.Infinite);
            TickInterval = 500;
        }

        /// <summary>
        /// Milliseconds between ticks.
        /// </summary>
        public int TickInterval { get; set; }

        public void Start()
        {
            d_timer.Change(TickInterval, TickInterval);
        }

        public void Stop()
        {
            d_timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// The values of a topic's tick number sequenceNumber (from 1): last is the price of the
        /// topic's name plus a cent per tick, volume 100 per tick.
        /// </summary>
        public static MarketData Values(string topic, int sequenceNumber)
        {
            return new MarketData(topic, sequenceNumber, Math.Round(RefDataService.Price(topic) + sequenceNumber / 100.0, 2),
                                  100L * sequenceNumber);
        }

        public void HandleSubscribe(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            SubscriptionRequest request = d_codec.DecodeRequest<SubscriptionRequest>(ByteBuffer.Wrap(payload));
            SubscriptionResponse response = new SubscriptionResponse();
            foreach (string topicString in request.topicStringList())
            {
                SubscriptionResult result = new SubscriptionResult();
                result.setTopicString(topicString);
                if (topicString.StartsWith(ServiceName + "/", StringComparison.Ordinal))
                {
                    Topic topic = Add(connection, topicString);
                    result.setSubscriptionHandle(topic.Handle);
                    result.setSubscriptionStreamId(topic.Handle);
                    result.setResultCode(Code(Result.SUCCESS, ""));
                }
                else
                {
                    result.setResultCode(Code(Result.INVALID_TOPIC_STRING, "Not a topic of " + ServiceName));
                }
                response.subscriptionResult().Add(result);
            }
            Reply(connection, prolog, MessageType.SUBSCRIPTION_RESPONSE, response);
        }

        /// <summary>
        /// How many subscriptions an UNSUBSCRIPTION_REQUEST has ended.
        /// </summary>
        public int Unsubscribed { get; private set; }

        public void HandleUnsubscribe(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            UnsubscriptionRequest request = d_codec.DecodeRequest<UnsubscriptionRequest>(ByteBuffer.Wrap(payload));
            UnsubscriptionResponse response = new UnsubscriptionResponse();
            foreach (long handle in request.subscriptionHandle())
            {
                bool removed;
                lock (d_topics)
                {
                    removed = d_topics.Remove(handle);
                    if (removed)
                    {
                        ++Unsubscribed;
                    }
                }
                UnsubscriptionResult result = new UnsubscriptionResult();
                result.setSubscriptionHandle(handle);
                result.setResultCode(removed ? Code(Result.SUCCESS, "")
                                             : Code(Result.INVALID_SECURITY_KEY, "No subscription " + handle));
                response.unsubscriptionResult().Add(result);
            }
            Reply(connection, prolog, MessageType.UNSUBSCRIPTION_RESPONSE, response);
        }

        /// <summary>
        /// A resubscription keeps the handle and stream id and takes the new topic string; its
        /// sequence numbers start again.
        /// </summary>
        public void HandleResubscribe(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            ResubscriptionRequest request = d_codec.DecodeRequest<ResubscriptionRequest>(ByteBuffer.Wrap(payload));
            ResubscriptionResponse response = new ResubscriptionResponse();
            foreach (Resubscription resubscription in request.resubscriptionList())
            {
                ResubscriptionResult result = new ResubscriptionResult();
                result.setTopicString(resubscription.TopicString());
                result.setSubscriptionHandle(resubscription.subscriptionHandle());
                result.setSubscriptionStreamId(resubscription.subscriptionHandle());
                Topic topic;
                lock (d_topics)
                {
                    d_topics.TryGetValue(resubscription.subscriptionHandle(), out topic);
                    if (topic != null)
                    {
                        topic.TopicString = resubscription.TopicString();
                        topic.SequenceNumber = 0;
                    }
                }
                result.setResultCode(topic != null ? Code(Result.SUCCESS, "")
                                     : Code(Result.INVALID_SECURITY_KEY, "No subscription " + resubscription.subscriptionHandle()));
                response.resubscriptionResult().Add(result);
            }
            Reply(connection, prolog, MessageType.RESUBSCRIPTION_RESPONSE, response);
        }

        /// <summary>
        /// The topics of one connection, each with its next tick, grouped by connection.
        /// </summary>
        private void Tick()
        {
            Dictionary<ServerConnection, List<MarketData>> ticks = new Dictionary<ServerConnection, List<MarketData>>();
            Dictionary<ServerConnection, List<long>> streams = new Dictionary<ServerConnection, List<long>>();
            lock (d_topics)
            {
                foreach (Topic topic in d_topics.Values)
                {
                    if (!ticks.ContainsKey(topic.Connection))
                    {
                        ticks[topic.Connection] = new List<MarketData>();
                        streams[topic.Connection] = new List<long>();
                    }
                    ticks[topic.Connection].Add(Values(topic.TopicString, ++topic.SequenceNumber));
                    streams[topic.Connection].Add(topic.Handle);
                }
            }
            foreach (ServerConnection connection in ticks.Keys)
            {
                try
                {
                    SendTicks(connection, d_serviceCode, streams[connection], ticks[connection]);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    Remove(connection);
                }
            }
        }

        /// <summary>
        /// Sends one SUBSCRIPTION_DATA message holding a tick per stream.
        /// </summary>
        partial void SendTicks(ServerConnection connection, uint serviceCode, List<long> streamIds, List<MarketData> ticks);

        /// <summary>
        /// Forgets the topics of a connection that has gone.
        /// </summary>
        public void Remove(ServerConnection connection)
        {
            lock (d_topics)
            {
                List<long> handles = new List<long>();
                foreach (Topic topic in d_topics.Values)
                {
                    if (topic.Connection == connection)
                    {
                        handles.Add(topic.Handle);
                    }
                }
                foreach (long handle in handles)
                {
                    d_topics.Remove(handle);
                }
            }
        }

        private Topic Add(ServerConnection connection, string topicString)
        {
            lock (d_topics)
            {
                Topic topic = new Topic { Connection = connection, TopicString = topicString, Handle = ++d_nextHandle };
                d_topics[topic.Handle] = topic;
                return topic;
            }
        }

        private static ResultCode Code(Result result, string text)
        {
            ResultCode code = new ResultCode();
            code.setResult(result);
            code.setResultText(text);
            return code;
        }

        private void Reply(ServerConnection connection, MessageProlog request, MessageType type, IEncodable body)
        {
            MessageProlog response = PlatformServer.CreateResponse(request);
            response.MessageType = type;
            connection.Send(response, PlatformServer.ToArray(d_codec.EncodeResponse(body)));
        }

        private class Topic
        {
            public ServerConnection Connection;
            public string TopicString;
            public long Handle;
            public int SequenceNumber;
        }
    }
}
