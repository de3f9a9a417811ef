/*
 * HandleOpen hands out stream ids from one counter shared by all connections and records each
 * stream's UTS in d_streams. HandleRecap reads that map, so a recap produces a tick only for a
 * stream an earlier open created and skips any other id without error. d_recaps counts recaps per
 * stream: the first recap of a stream uses count 1 and the next uses 2. A recap is answered first
 * by a RECAP_RESPONSE with no body, then by one SUBSCRIPTION_DATA message that carries every tick.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;
using SubscriptionDataEventHeaderExtended2 =
    Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionDataEvents.SubscriptionDataEventHeaderExtended2;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// The subscription management path the library takes when the server advertises a ROUTER_ID
    /// (PlatformServer.Features), as far as snapshot request templates need it: a
    /// RESOLVEANDROUTE_REQUEST routes each topic of //stub/mktdata to this server as one data set
    /// whose UTS is the topic without its filters, an OPEN_REQUEST opens each data set on a stream
    /// of its own, and a RECAP_REQUEST is answered and followed by one recap tick (an initial
    /// paint) per stream, with the values SubscriptionService.Values computes for the data set's
    /// topic and its own recap count.
    /// </summary>
    internal class SubscriptionManagementService
    {
        private readonly uint d_serviceCode;
        private readonly EncodableCodec d_codec = new EncodableCodec();
        private readonly Dictionary<long, string> d_streams = new Dictionary<long, string>();
        private readonly Dictionary<long, int> d_recaps = new Dictionary<long, int>();
        private long d_nextStream;

        public SubscriptionManagementService(uint serviceCode, string routerId)
        {
            d_serviceCode = serviceCode;
            RouterId = routerId;
        }

        /// <summary>
        /// The point of presence the routes name: the ROUTER_ID the server advertises.
        /// </summary>
        public string RouterId { get; set; }

        public void HandleResolveAndRoute(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            ResolveAndRouteRequest request = d_codec.DecodeRequest<ResolveAndRouteRequest>(ByteBuffer.Wrap(payload));
            ResolveAndRouteResponse response = new ResolveAndRouteResponse();
            foreach (ResolveAndRoute entry in request.resolveAndRouteList())
            {
                ResolveAndRouteResult result = new ResolveAndRouteResult();
                result.setResolveAndRouteId(entry.id());
                ResolveAndRouteResultChoice choice = new ResolveAndRouteResultChoice();
                choice.makeTopicRouting();
                DataSet dataSet = new DataSet();
                dataSet.setUts(entry.topic().Split('?')[0]);
                RouteSuccessRoute route = new RouteSuccessRoute();
                route.setRouterId(RouterId);
                RouteSuccess routeSuccess = new RouteSuccess();
                routeSuccess.setRoute(route);
                RoutedStream stream = new RoutedStream();
                stream.setDataSet(dataSet);
                stream.setRouteResult(routeSuccess);
                choice.topicRouting().routedStreamList().Add(stream);
                result.setChoice(choice);
                response.resultList().Add(result);
            }
            Reply(connection, prolog, MessageType.RESOLVEANDROUTE_RESPONSE, response);
        }

        public void HandleOpen(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            OpenRequest request = d_codec.DecodeRequest<OpenRequest>(ByteBuffer.Wrap(payload));
            OpenResponse response = new OpenResponse();
            foreach (Open open in request.openList())
            {
                long stream;
                lock (d_streams)
                {
                    stream = ++d_nextStream;
                    d_streams[stream] = open.uts();
                }
                OpenResult result = new OpenResult();
                result.setOpenId(open.id());
                OpenResultChoice choice = new OpenResultChoice();
                choice.makeOpened();
                choice.opened().setStreamId(stream);
                choice.opened().setStreamHandle(stream);
                result.setChoice(choice);
                response.resultList().Add(result);
            }
            Reply(connection, prolog, MessageType.OPEN_RESPONSE, response);
        }

        public void HandleRecap(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            RecapRequest request = d_codec.DecodeRequest<RecapRequest>(ByteBuffer.Wrap(payload));
            MessageProlog response = PlatformServer.CreateResponse(prolog);
            response.MessageType = MessageType.RECAP_RESPONSE;
            connection.Send(response, null);

            SubscriptionDataMsgFormatter formatter = new SubscriptionDataMsgFormatter();
            foreach (RecapRequestEntry entry in request.RecapList)
            {
                string uts;
                int recap;
                lock (d_streams)
                {
                    if (!d_streams.TryGetValue(entry.TopicId, out uts))
                    {
                        continue;
                    }
                    d_recaps.TryGetValue(entry.TopicId, out recap);
                    d_recaps[entry.TopicId] = ++recap;
                }
                SubscriptionDataEventHeaderExtended2 header = new SubscriptionDataEventHeaderExtended2();
                header.InitPaintType = InitPaintType.SolicitedInitPaint;
                formatter.appendEvent(0, (int)entry.TopicId, 0, MarketData.EventId, header,
                                      SubscriptionService.Values(uts, recap));
            }
            connection.Send(new MessageProlog(MessageType.SUBSCRIPTION_DATA, d_serviceCode),
                            PlatformServer.ToArray(Internal.Common.Utilities.StreamUtilities.MergeBuffers(formatter.data())));
        }

        private void Reply(ServerConnection connection, MessageProlog request, MessageType type, IEncodable body)
        {
            MessageProlog response = PlatformServer.CreateResponse(request);
            response.MessageType = type;
            connection.Send(response, PlatformServer.ToArray(d_codec.EncodeResponse(body)));
        }
    }
}
