/*
 * Builds resolve-and-route requests for groups of topics, splits each group's topics into
 * size-limited request parts, and matches responses back to the caller's result ids.
 * EncodeRequestGroup builds one template that carries the group's connectivity and measures its
 * payload size once. It then packs topics into parts through the splitter; topics that are too
 * large and parts that fail to encode become bundle errors, which are passed to HandleBundleErrors
 * at the end. EncodeRequestPart fills the shared template with numbered entries and attaches a
 * response handler. ProcessMessage maps the returned ids back to topics by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Logging;
using static Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    class ResolveAndRouteRequestContentManager : RoutableRequestContentManagerBase<ResolveAndRouteRequestContent, ResolveAndRouteResult, ResolveAndRouteRequest>
    {
        /// <summary>
        /// Used only by the response handlers to decode replies to each sent part.
        /// </summary>
        private readonly IResponseContentDecoder responseContentDecoder;

        public ResolveAndRouteRequestContentManager(IRequestContentEncoder requestContentEncoder, IResponseContentDecoder responseContentDecoder, IRequestSplitter requestSplitter, IAsyncDispatcher asyncDispatcher, LoggerCreator loggerCreator)
            : base(requestContentEncoder, requestSplitter, asyncDispatcher, loggerCreator)
        {
            this.responseContentDecoder = responseContentDecoder ?? throw new ArgumentNullException(nameof(responseContentDecoder));
        }

        protected override string SingleItemTooLargeMessage => "The specified topic exceeds the maximum size.";

        protected override void EncodeRequestGroup(ICollection<EncodedRequestWithHandler> requests, RequestGroup group)
        {
            // An empty group produces neither a request nor any errors.
            if (group.Topics.Count < 1)
            {
                return;
            }

            var request = this.CreateRequestTemplate(group.Connectivity);
            // The payload size of the template, with connectivity but no topics, is the base
            // figure for every length and split check in this group.
            var bytes = this.RequestContentEncoder.CalculatePayloadBytes(request);

            var bundleErrors = new List<BundleError<Tuple<string, TopicAndResultId>>>();
            // Built lazily on the first oversized topic and then shared by every later size error
            // in the same group.
            string connectivityDump = null;

            int currentRequestBytes = 0;
            var nextRequest = new List<TopicAndResultId>();
            // Sends the topics collected so far as one part; it reads nextRequest and
            // currentRequestBytes through the closure. An empty list is skipped, so a group whose
            // topics were all too large sends nothing.
            void EncodeRequest()
            {
                if (nextRequest.Count > 0)
                {
                    var requestPart = new RequestPart<ResolveAndRouteResult, TopicAndResultId>(group, nextRequest, this.RaiseOnResultEvent);

                    try
                    {
                        // The same template object is passed for every part, and EncodeRequestPart
                        // replaces its entry list each time.
                        var encodedRequestWithHandler = this.EncodeRequestPart(request, requestPart);
                        requests.Add(encodedRequestWithHandler);
                    }
                    catch (EncodingErrorException exception)
                    {
                        // An encoding failure turns every topic of that part into one
                        // exception-type error. Later parts are still built and added.
                        var items = RoutableRequestContentManagerBase<ResolveAndRouteRequestContent, ResolveAndRouteResult, ResolveAndRouteRequest>.Enumerate(requestPart).ToList();
                        var error = BundleError.Create(
                            exception.ToString(),
                            ErrorType.Exception,
                            items,
                            AppendContentItemDump,
                            GetResultIdForItem
                            );
                        bundleErrors.Add(error);
                    }
                }
            }

            foreach (var topicAndResultId in group.Topics)
            {
                var topicLength = topicAndResultId.Topic.Length;
                // A topic too large to fit even on its own is reported against the group's
                // connectivity and left out of every part.
                if (!RequestSplitter.IsEntryValidLength<ResolveAndRouteRequest>(bytes, topicLength))
                {
                    if (connectivityDump == null)
                    {
                        connectivityDump = ContentManagerErrorHelper.DumpConnectivity(
                            group.Connectivity);
                    }
                    var error = BundleError.Create(
                        SingleItemTooLargeMessage,
                        ErrorType.Error,
                        new[] { Tuple.Create(connectivityDump, topicAndResultId) },
                        AppendContentItemDump,
                        GetResultIdForItem
                        );
                    bundleErrors.Add(error);
                    continue;
                }

                // When the splitter says this topic would not fit, the current part is sent and a
                // fresh list and byte count are started before the topic is added.
                if (RequestSplitter.ShouldSplit<ResolveAndRouteRequest>(bytes, nextRequest.Count, currentRequestBytes, topicLength))
                {
                    EncodeRequest();
                    currentRequestBytes = 0;
                    nextRequest = new List<TopicAndResultId>();
                }

                // Only topic lengths are summed here; the template's own size is passed separately
                // as bytes.
                currentRequestBytes += topicLength;
                nextRequest.Add(topicAndResultId);
            }

            // Sends the trailing part that the loop left unsent.
            EncodeRequest();

            // Errors are reported only after all valid parts have been encoded and added to
            // requests.
            HandleBundleErrors(bundleErrors);
        }

        protected override ResolveAndRouteRequest CreateRequestTemplate(IReadOnlyList<string> connectivity)
        {
            var request = new ResolveAndRouteRequest();
            // Each point-of-presence id becomes one reachable entry, in the same order as the
            // connectivity list.
            request.connectivity().reachableList().Capacity = connectivity.Count;
            foreach (var pop in connectivity)
            {
                var reachable = new Reachable();
                reachable.choice().makePointOfPresenceId(pop);
                request.connectivity().reachableList().Add(reachable);
            }

            return request;
        }

        protected override EncodedRequestWithHandler EncodeRequestPart(ResolveAndRouteRequest request, RequestPart<ResolveAndRouteResult, TopicAndResultId> requestPart)
        {
            var toBeResolvedList = request.resolveAndRouteList();
            // The template is reused across parts, so without clearing it, entries from the
            // previous part would be sent again.
            toBeResolvedList.Clear();
            toBeResolvedList.Capacity = requestPart.ResultItems.Count;
            // Ids are positions within this part: topics A, B and C get ids 0, 1 and 2, and
            // ProcessMessage uses those ids to index ResultItems.
            var resolveAndRouteId = 0;
            foreach (var topicAndResultId in requestPart.ResultItems)
            {
                var resolveAndRoute = new ResolveAndRoute();
                resolveAndRoute.setTopic(topicAndResultId.Topic);
                resolveAndRoute.setId(resolveAndRouteId);
                ++resolveAndRouteId;
                toBeResolvedList.Add(resolveAndRoute);
            }

            var encodedRequestWithHandler = this.RequestContentEncoder.EncodeRequest(
                request,
                CreateResponseHandler(requestPart),
                MessageType.RESOLVEANDROUTE_REQUEST);

            Logger.Verbose("ResolveAndRouteRequest = {0}", request);
            return encodedRequestWithHandler;
        }

        private IResponseHandler CreateResponseHandler(RequestPart<ResolveAndRouteResult, TopicAndResultId> requestPart)
        {
            // The handler captures requestPart, so each response is matched against the topics of
            // the part it answers.
            return new DelegateResponseHandler((status, prolog, payload, guid) =>
            {
                this.responseContentDecoder.ProcessSubscriptionManagementResponse<ResolveAndRouteResponse, ResolveAndRouteResult, TopicAndResultId>(
                    requestPart,
                    status,
                    prolog,
                    payload,
                    guid,
                    ProcessMessage);
            });
        }

        private void ProcessMessage(RequestResult status, ResolveAndRouteResponse response, RequestPart<ResolveAndRouteResult, TopicAndResultId> requestPart, [CanBeNull] RequestGuid guid)
        {
            Logger.Verbose("ResolveAndRouteResponse = {0}", response);
            var results = response.resultList();
            var resultIdAndResults = Wrapper.Set<ResultIdAndResult<ResolveAndRouteResult>>();
            for (var i = 0; i < results.Count; i++)
            {
                var result = results[i];
                var routeId = result.resolveAndRouteId();
                // An id outside 0..Count-1 cannot be mapped to a topic, so it is logged and
                // dropped.
                if (routeId < 0 || routeId >= requestPart.ResultItems.Count)
                {
                    Logger.Warning("Unexpected route id: {0} in ResolveAndRouteResponse", routeId);
                    continue;
                }

                var resultItem = requestPart.ResultItems[routeId];
                // A ResultId of zero marks an item that has already been answered, because it is
                // zeroed below after its first result. Any repeat result for the same id is
                // ignored.
                if (resultItem.ResultId == 0)
                {
                    Logger.Warning("Multiple results for resolve and route id: {0}. Ignoring.", routeId);
                    continue;
                }

                resultIdAndResults.Add(new ResultIdAndResult<ResolveAndRouteResult>(resultItem.ResultId, result));
                resultItem.ResultId = 0;
            }

            // Raised once per response with every accepted result, even if none were accepted.
            this.RaiseOnResultEvent(status, resultIdAndResults, guid);
        }
    }
}
