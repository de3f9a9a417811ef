using System;
using System.Collections.Generic;
using System.IO;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Api;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// Routes between the sessions connected to the stand-in: a provider session registers a
    /// service by name and service codes (REGISTER_SUBSCRIPTION/RESOLVE/REQUEST_SERVICE_REQUEST,
    /// DEREGISTER_SERVICE); a name or code that another connection holds fails. A consumer's
    /// SUBSCRIPTION_REQUEST for topics of a registered service is answered with a handle of the
    /// router's and passed on to the provider, one topic per request; the stream id of the
    /// provider's SUBSCRIPTION_RESPONSE ties its SUBSCRIPTION_DATA ticks to the consumers, each tick
    /// sent on with the consumer's own stream id; the last consumer's unsubscription goes on to the
    /// provider. A consumer's REQUEST to a registered operation
    /// code goes to the provider under a context id of the router's, and the provider's RESPONSEs
    /// go back under the consumer's. Subscriptions to other codes go to the fallback handlers.
    /// </summary>
    internal class ProviderRouter
    {
        /// <summary>
        /// Handles of the router start here, apart from those of the other services.
        /// </summary>
        public const long FirstHandle = 1L << 32;

        /// <summary>
        /// Context ids (one word) of the router's forwarded messages start here.
        /// </summary>
        public const long FirstContextId = 0x40000000L;

        private readonly PlatformServer d_server;
        private readonly MessageHandler d_subscribeFallback;
        private readonly MessageHandler d_unsubscribeFallback;
        private readonly object d_lock = new object();
        private readonly Dictionary<string, ServerConnection> d_serviceOwners = new Dictionary<string, ServerConnection>();
        private readonly Dictionary<uint, ServerConnection> d_codeOwners = new Dictionary<uint, ServerConnection>();
        // Forwarded subscription or request, by the context id the router gave it.
        private readonly Dictionary<long, Pending> d_pending = new Dictionary<long, Pending>();
        // Consumer subscriptions, by router handle.
        private readonly Dictionary<long, Subscriber> d_subscribers = new Dictionary<long, Subscriber>();
        private long d_next = FirstHandle;
        private long d_nextContextId = FirstContextId;

        public ProviderRouter(PlatformServer server, MessageHandler subscribeFallback, MessageHandler unsubscribeFallback)
        {
            d_server = server;
            d_subscribeFallback = subscribeFallback;
            d_unsubscribeFallback = unsubscribeFallback;
            server.SetHandler(MessageType.REGISTER_SUBSCRIPTION_SERVICE_REQUEST, HandleRegisterSubscription);
            server.SetHandler(MessageType.REGISTER_RESOLVE_SERVICE_REQUEST, HandleRegisterResolve);
            server.SetHandler(MessageType.REGISTER_REQUEST_SERVICE_REQUEST, HandleRegisterRequest);
            server.SetHandler(MessageType.DEREGISTER_SERVICE, HandleDeregister);
            server.SetHandler(MessageType.SUB_SERVICE_CODE_STATUS, (connection, prolog, payload) => { });
            server.SetHandler(MessageType.SUBSCRIPTION_REQUEST, HandleSubscribe);
            server.SetHandler(MessageType.UNSUBSCRIPTION_REQUEST, HandleUnsubscribe);
            server.SetHandler(MessageType.SUBSCRIPTION_RESPONSE, HandleProviderSubscriptionResponse);
            server.SetHandler(MessageType.UNSUBSCRIPTION_RESPONSE, (connection, prolog, payload) => { });
            server.SetHandler(MessageType.SUBSCRIPTION_DATA, HandleProviderData);
            server.SetHandler(MessageType.RESPONSE, HandleProviderResponse);
        }

        /// <summary>
        /// Forgets what a connection that has gone registered, subscribed or asked.
        /// </summary>
        public void Remove(ServerConnection connection)
        {
            lock (d_lock)
            {
                RemoveWhere(d_serviceOwners, owner => owner == connection);
                RemoveWhere(d_codeOwners, owner => owner == connection);
                RemoveWhere(d_pending, pending => pending.Consumer == connection || pending.Provider == connection);
                RemoveWhere(d_subscribers, subscriber => subscriber.Consumer == connection || subscriber.Provider == connection);
            }
        }

        private void HandleRegisterSubscription(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            RegisterSubscriptionServiceRequest request = Decode(new RegisterSubscriptionServiceRequest(), payload);
            RegisterSubscriptionServiceResponse response = new RegisterSubscriptionServiceResponse();
            response.setResultCode(Claim(connection, request.serviceName(), new[] { request.serviceCode() }));
            Reply(connection, prolog, MessageType.REGISTER_SUBSCRIPTION_SERVICE_RESPONSE, response);
        }

        private void HandleRegisterResolve(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            RegisterResolveServiceRequest request = Decode(new RegisterResolveServiceRequest(), payload);
            RegisterResolveServiceResponse response = new RegisterResolveServiceResponse();
            response.setResultCode(Claim(connection, request.ServiceName, new[] { (uint)request.ServiceCode }));
            Reply(connection, prolog, MessageType.REGISTER_RESOLVE_SERVICE_RESPONSE, response);
        }

        private void HandleRegisterRequest(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            RegisterRequestServiceRequest request = Decode(new RegisterRequestServiceRequest(), payload);
            RegisterRequestServiceResponse response = new RegisterRequestServiceResponse();
            foreach (RegisterRequestServiceRequestEntry entry in request.list)
            {
                RegisterRequestServiceResponseEntry result = new RegisterRequestServiceResponseEntry();
                result.setResultCode(Claim(connection, request.ServiceName, new[] { entry.serviceCode() }));
                if (result.resultCode().result() == Result.SUCCESS)
                {
                    d_server.SetRequestHandler(entry.serviceCode(), ForwardRequest);
                }
                response.list().Add(result);
            }
            Reply(connection, prolog, MessageType.REGISTER_REQUEST_SERVICE_RESPONSE, response);
        }

        /// <summary>
        /// DEREGISTER_SERVICE names the codes alone; the service name goes with its last code.
        /// </summary>
        private void HandleDeregister(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            DeregisterService request = Decode(new DeregisterService(), payload);
            lock (d_lock)
            {
                foreach (DeregisterServiceEntry entry in request.list())
                {
                    ServerConnection owner;
                    if (d_codeOwners.TryGetValue((uint)entry.serviceCode(), out owner) && owner == connection)
                    {
                        d_codeOwners.Remove((uint)entry.serviceCode());
                    }
                }
                if (!d_codeOwners.ContainsValue(connection))
                {
                    RemoveWhere(d_serviceOwners, owner => owner == connection);
                }
            }
        }

        /// <summary>
        /// The service name and codes for a connection: a failure if another connection holds the
        /// name or any code.
        /// </summary>
        private ResultCode Claim(ServerConnection connection, string serviceName, uint[] codes)
        {
            lock (d_lock)
            {
                ServerConnection owner;
                if (serviceName != null && d_serviceOwners.TryGetValue(serviceName, out owner) && owner != connection)
                {
                    return Code(Result.NOT_AUTHORIZED, "Service " + serviceName + " is registered by another provider");
                }
                foreach (uint code in codes)
                {
                    if (d_codeOwners.TryGetValue(code, out owner) && owner != connection)
                    {
                        return Code(Result.NOT_AUTHORIZED, "Service code " + code + " is registered by another provider");
                    }
                }
                if (serviceName != null)
                {
                    d_serviceOwners[serviceName] = connection;
                }
                foreach (uint code in codes)
                {
                    d_codeOwners[code] = connection;
                }
            }
            d_server.Write("{0}: registered {1} ({2})", connection, serviceName, string.Join(", ", codes));
            return Code(Result.SUCCESS, "");
        }

        private ServerConnection Owner(uint code)
        {
            lock (d_lock)
            {
                ServerConnection owner;
                d_codeOwners.TryGetValue(code, out owner);
                return owner;
            }
        }

        /// <summary>
        /// The provider of the registered service a topic string starts with, or null.
        /// </summary>
        private ServerConnection TopicOwner(string topicString)
        {
            lock (d_lock)
            {
                foreach (KeyValuePair<string, ServerConnection> service in d_serviceOwners)
                {
                    if (topicString.StartsWith(service.Key + "/", StringComparison.Ordinal))
                    {
                        return service.Value;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Subscriptions come with service code 0 and go to the provider of the first topic's
        /// service. Each topic gets a handle (also its stream id) at once and goes to the provider in a
        /// SubscriptionRequest of its own.
        /// </summary>
        private void HandleSubscribe(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            SubscriptionRequest request = Decode(new SubscriptionRequest(), payload);
            ServerConnection provider = request.topicStringList().Count > 0 ? TopicOwner(request.topicStringList()[0]) : null;
            if (provider == null)
            {
                d_subscribeFallback(connection, prolog, payload);
                return;
            }
            SubscriptionResponse response = new SubscriptionResponse();
            List<Tuple<long, string>> forwards = new List<Tuple<long, string>>();
            lock (d_lock)
            {
                foreach (string topicString in request.topicStringList())
                {
                    Subscriber subscriber = new Subscriber { Consumer = connection, Provider = provider, Handle = d_next++ };
                    d_subscribers[subscriber.Handle] = subscriber;
                    long contextId = d_nextContextId++;
                    d_pending[contextId] = new Pending { Consumer = connection, Provider = provider, Subscriber = subscriber };
                    forwards.Add(Tuple.Create(contextId, topicString));
                    SubscriptionResult result = new SubscriptionResult();
                    result.setTopicString(topicString);
                    result.setSubscriptionHandle(subscriber.Handle);
                    result.setSubscriptionStreamId(subscriber.Handle);
                    result.setResultCode(Code(Result.SUCCESS, ""));
                    response.subscriptionResult().Add(result);
                }
            }
            Reply(connection, prolog, MessageType.SUBSCRIPTION_RESPONSE, response);
            foreach (Tuple<long, string> forward in forwards)
            {
                SubscriptionRequest single = new SubscriptionRequest();
                single.topicStringList().Add(forward.Item2);
                single.contextList().Add(new SourceIdAndSequenceNumber());
                MessageProlog forwarded = new MessageProlog(MessageType.SUBSCRIPTION_REQUEST, prolog.ServiceCode);
                forwarded.SetContextId(forward.Item1);
                forwarded.PayloadEncoding = Encoding.BER;
                provider.Send(forwarded, Encode(single));
            }
        }

        private void HandleUnsubscribe(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            UnsubscriptionRequest request = Decode(new UnsubscriptionRequest(), payload);
            if (request.subscriptionHandle().Count == 0 || request.subscriptionHandle()[0] < FirstHandle)
            {
                d_unsubscribeFallback(connection, prolog, payload);
                return;
            }
            UnsubscriptionResponse response = new UnsubscriptionResponse();
            foreach (long handle in request.subscriptionHandle())
            {
                Subscriber subscriber;
                bool removed;
                bool last = false;
                lock (d_lock)
                {
                    removed = d_subscribers.TryGetValue(handle, out subscriber) && d_subscribers.Remove(handle);
                    if (removed)
                    {
                        last = true;
                        foreach (Subscriber other in d_subscribers.Values)
                        {
                            last &= other.Provider != subscriber.Provider || other.ProviderStreamId != subscriber.ProviderStreamId;
                        }
                    }
                }
                if (last && subscriber.ProviderStreamId != null)
                {
                    // The provider's stream ends with its last consumer.
                    UnsubscriptionRequest forward = new UnsubscriptionRequest();
                    forward.subscriptionHandle().Add(subscriber.ProviderStreamId.Value);
                    MessageProlog forwarded = new MessageProlog(MessageType.UNSUBSCRIPTION_REQUEST, prolog.ServiceCode);
                    forwarded.PayloadEncoding = Encoding.BER;
                    subscriber.Provider.Send(forwarded, Encode(forward));
                }
                UnsubscriptionResult result = new UnsubscriptionResult();
                result.setSubscriptionHandle(handle);
                result.setResultCode(removed ? Code(Result.SUCCESS, "") : Code(Result.INVALID_SECURITY_KEY, "No subscription " + handle));
                response.unsubscriptionResult().Add(result);
            }
            Reply(connection, prolog, MessageType.UNSUBSCRIPTION_RESPONSE, response);
        }

        /// <summary>
        /// The provider's answer to a forwarded subscription gives the stream its ticks come on.
        /// </summary>
        private void HandleProviderSubscriptionResponse(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            SubscriptionResponse response = Decode(new SubscriptionResponse(), payload);
            lock (d_lock)
            {
                Pending pending;
                if (!d_pending.TryGetValue(prolog.ContextIdAsLong(), out pending) || pending.Provider != connection)
                {
                    return;
                }
                d_pending.Remove(prolog.ContextIdAsLong());
                foreach (SubscriptionResult result in response.subscriptionResult())
                {
                    if (result.resultCode().result() == Result.SUCCESS)
                    {
                        pending.Subscriber.ProviderStreamId = result.subscriptionStreamId();
                    }
                }
            }
        }

        /// <summary>
        /// Each tick of the provider's SUBSCRIPTION_DATA goes to every consumer subscribed to its
        /// stream, with the consumer's stream id in place of the provider's.
        /// </summary>
        private void HandleProviderData(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            ByteBuffer buffer = ByteBuffer.Wrap(payload);
            int seqNo = buffer.GetInt(0);
            int numTicks = buffer.GetInt(4);
            Dictionary<ServerConnection, List<byte[]>> ticks = new Dictionary<ServerConnection, List<byte[]>>();
            int offset = SubscriptionDataMsgFormatter.HEADER_SIZE;
            for (int i = 0; i < numTicks && offset < payload.Length; ++i)
            {
                SubscriptionDataTickHeader header = new SubscriptionDataTickHeader();
                ByteBufferInputStream input = new ByteBufferInputStream(ByteBuffer.Wrap(payload));
                input.Skip(0, offset);
                header.streamIn(input);
                int length = header.headerLength() + header.dataLength();
                lock (d_lock)
                {
                    foreach (Subscriber subscriber in d_subscribers.Values)
                    {
                        if (subscriber.Provider != connection || subscriber.ProviderStreamId != header.streamId())
                        {
                            continue;
                        }
                        byte[] tick = new byte[length];
                        Array.Copy(payload, offset, tick, 0, length);
                        ByteBuffer.Wrap(tick).PutLong(subscriber.Handle);
                        if (!ticks.ContainsKey(subscriber.Consumer))
                        {
                            ticks[subscriber.Consumer] = new List<byte[]>();
                        }
                        ticks[subscriber.Consumer].Add(tick);
                    }
                }
                offset += length;
            }
            foreach (KeyValuePair<ServerConnection, List<byte[]>> consumer in ticks)
            {
                MemoryStream message = new MemoryStream();
                byte[] header = new byte[SubscriptionDataMsgFormatter.HEADER_SIZE];
                ByteBuffer.Wrap(header).PutInt(0, seqNo).PutInt(4, consumer.Value.Count);
                message.Write(header, 0, header.Length);
                foreach (byte[] tick in consumer.Value)
                {
                    message.Write(tick, 0, tick.Length);
                }
                consumer.Key.Send(new MessageProlog(MessageType.SUBSCRIPTION_DATA, prolog.ServiceCode), message.ToArray());
            }
        }

        /// <summary>
        /// A consumer's REQUEST to a registered operation code, passed to its provider.
        /// </summary>
        private void ForwardRequest(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            ServerConnection provider = Owner(prolog.ServiceCode);
            if (provider == null)
            {
                d_server.Write("{0}: no provider for service code {1}, request dropped", connection, prolog.ServiceCode);
                return;
            }
            long contextId;
            lock (d_lock)
            {
                contextId = d_nextContextId++;
                d_pending[contextId] = new Pending { Consumer = connection, Provider = provider, Request = prolog };
            }
            MessageProlog forwarded = new MessageProlog(MessageType.REQUEST, prolog.ServiceCode);
            forwarded.SetContextId(contextId);
            forwarded.PayloadEncoding = prolog.PayloadEncoding;
            provider.Send(forwarded, payload);
        }

        /// <summary>
        /// The provider's RESPONSE goes back to the consumer under its own context id; the last
        /// (not partial) one ends the request.
        /// </summary>
        private void HandleProviderResponse(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            Pending pending;
            lock (d_lock)
            {
                if (!d_pending.TryGetValue(prolog.ContextIdAsLong(), out pending) || pending.Request == null)
                {
                    return;
                }
                if (!prolog.IsPartialResponse)
                {
                    d_pending.Remove(prolog.ContextIdAsLong());
                }
            }
            MessageProlog response = PlatformServer.CreateResponse(pending.Request);
            response.IsPartialResponse = prolog.IsPartialResponse;
            response.PayloadEncoding = prolog.PayloadEncoding;
            pending.Consumer.Send(response, payload);
        }

        private static T Decode<T>(T message, byte[] payload) where T : IEncodable
        {
            BerDecoderUtil.Decode(new ByteBufferInputStream(ByteBuffer.Wrap(payload)), message);
            return message;
        }

        private static byte[] Encode(IEncodable message)
        {
            ByteBufferOutputStream output = new ByteBufferOutputStream();
            BerEncoderUtil.Encode(output, message);
            MemoryStream bytes = new MemoryStream();
            foreach (ByteBuffer buffer in output.Reset())
            {
                bytes.Write(buffer.Array(), buffer.Position, buffer.Remaining());
            }
            return bytes.ToArray();
        }

        private static ResultCode Code(Result result, string text)
        {
            ResultCode code = new ResultCode();
            code.setResult(result);
            code.setResultText(text);
            return code;
        }

        private static void Reply(ServerConnection connection, MessageProlog request, MessageType type, IEncodable body)
        {
            MessageProlog response = PlatformServer.CreateResponse(request);
            response.MessageType = type;
            response.PayloadEncoding = Encoding.BER;
            connection.Send(response, Encode(body));
        }

        private static void RemoveWhere<TKey, TValue>(Dictionary<TKey, TValue> map, Func<TValue, bool> match)
        {
            List<TKey> keys = new List<TKey>();
            foreach (KeyValuePair<TKey, TValue> entry in map)
            {
                if (match(entry.Value))
                {
                    keys.Add(entry.Key);
                }
            }
            foreach (TKey key in keys)
            {
                map.Remove(key);
            }
        }

        private class Subscriber
        {
            public ServerConnection Consumer;
            public ServerConnection Provider;
            public long Handle;
            // Null until the provider answers; its stream ids are its topic ids, -2, -3, ...
            public long? ProviderStreamId;
        }

        private class Pending
        {
            public ServerConnection Consumer;
            public ServerConnection Provider;
            public Subscriber Subscriber;
            public MessageProlog Request;
        }
    }
}
