/*
 * Turns a group of topics and point-of-presence ids into encoded route requests, and matches the
 * route results in each response back to their topics. EncodeRequestGroup builds one RouteRequest
 * holding the group's connectivity and sorts the topics into batches as the splitter allows. Each
 * batch is encoded by EncodeRequestPart, which rewrites the request's route list with ids counted
 * from zero. Each part gets a response handler that passes the decoded response to ProcessMessage,
 * where those ids index back into the part's items. Oversized topics and encoding failures are
 * collected as bundle errors and handed to HandleBundleErrors once every batch has been tried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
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


namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    /// <summary>
    /// Content manager for route requests; the type arguments tie it to RouteRequestContent input
    /// and RouteResult output.
    /// </summary>
    class RouteRequestContentManager :
        RoutableRequestContentManagerBase<RouteRequestContent, RouteResult>
    {
        readonly IRequestContentEncoder requestContentEncoder;
        readonly IResponseContentDecoder responseContentDecoder;
        public RouteRequestContentManager(
            IRequestContentEncoder requestContentEncoder,
            IResponseContentDecoder responseContentDecoder,
            IRequestSplitter requestSplitter,
            IAsyncDispatcher asyncDispatcher,
            LoggerCreator loggerCreator)
            : base(requestSplitter, asyncDispatcher, loggerCreator)
        {
            if (requestContentEncoder == null)
            {
                throw new ArgumentNullException(nameof(requestContentEncoder));
            }
            this.requestContentEncoder = requestContentEncoder;
            if (responseContentDecoder == null)
            {
                throw new ArgumentNullException(nameof(responseContentDecoder));
            }
            this.responseContentDecoder = responseContentDecoder;
        }

        protected override void EncodeRequestGroup(ICollection<EncodedRequestWithHandler> requests,
            RequestGroup group)
        {
            // A group with no topics adds no request and reports no errors.
            if (group.Topics.Count < 1)
            {
                return;
            }

            // This one request object is shared by every part of the group: its connectivity is
            // filled once here and only its route list is replaced per part.
            var request = new RouteRequest();
            request.connectivity().reachableList().Capacity = group.Connectivity.Count;
            foreach (string pointOfPresenceId in group.Connectivity)
            {
                var reachable = new Reachable();
                reachable.choice().makePointOfPresenceId(pointOfPresenceId);
                request.connectivity().reachableList().Add(reachable);
            }

            // Size of the request with connectivity but no routes; the splitter measures each
            // topic against this base.
            int subscriptionManagementBaseRequestPayloadSize =
                this.requestContentEncoder.CalculatePayloadBytes(request);

            var bundleErrors = new List<BundleError<Tuple<string, TopicAndResultId>>>();
            // Built lazily, at most once per group, and only if some topic is too long.
            string connectivityDump = null;
            var nextRequestPerEntryTotalSize = 0;
            List<TopicAndResultId> nextRequest = new List<TopicAndResultId>();

            // Encodes the current batch, skipping an empty one. An encoding failure becomes an
            // Exception-type bundle error covering every item of that part, and the remaining
            // batches are still encoded.
            void EncodeRequest()
            {
                if (nextRequest.Count > 0)
                {
                    var requestPart =
                        new RequestPart<RouteResult, TopicAndResultId>(group,
                            nextRequest, this.RaiseOnResultEvent);
                    try
                    {
                        EncodedRequestWithHandler guidWithHandlerRequest = this.EncodeRequestPart(request, requestPart);
                        requests.Add(guidWithHandlerRequest);
                    }
                    catch (EncodingErrorException encodingException)
                    {
                        List<Tuple<string, TopicAndResultId>> uts = Enumerate(requestPart).ToList();
                        BundleError<Tuple<string, TopicAndResultId>> bundleError = BundleError.Create(
                            encodingException.ToString(),
                            ErrorType.Exception,
                            uts,
                            AppendContentItemDump,
                            GetResultIdForItem);
                        bundleErrors.Add(bundleError);
                    }
                }
            }

            foreach (TopicAndResultId topicAndResultId in group.Topics)
            {
                var topicLength = topicAndResultId.Topic.Length;
                // A topic the splitter rejects by length is reported as an Error and never placed
                // in any batch.
                if (!this.RequestSplitter.IsEntryValidLength<RouteRequest>(
                        subscriptionManagementBaseRequestPayloadSize, topicLength))
                {
                    if (connectivityDump == null)
                    {
                        connectivityDump = ContentManagerErrorHelper.DumpConnectivity(group.Connectivity);
                    }

                    BundleError<Tuple<string, TopicAndResultId>> bundleError = BundleError.Create(
                        "The specified uts exceeds the maximum size.",
                        ErrorType.Error,
                        new[]
                        {
                            Tuple.Create(connectivityDump, topicAndResultId)
                        },
                        AppendContentItemDump,
                        GetResultIdForItem);
                    bundleErrors.Add(bundleError);
                    continue;
                }

                // If adding this topic would overflow the batch, the current batch is encoded
                // first and the topic starts a new one; for topics A, B, C with a split signalled
                // before C, the parts are [A, B] and [C].
                if (this.RequestSplitter.ShouldSplit<RouteRequest>(
                        subscriptionManagementBaseRequestPayloadSize, nextRequest.Count,
                        nextRequestPerEntryTotalSize, topicLength))
                {
                    EncodeRequest();
                    nextRequestPerEntryTotalSize = 0;
                    nextRequest = new List<TopicAndResultId>();
                }

                nextRequestPerEntryTotalSize += topicLength;
                nextRequest.Add(topicAndResultId);
            }

            // The loop only encodes a batch when a later topic forces a split, so the last batch
            // is flushed here; it is empty only when every topic was rejected.
            EncodeRequest();

            // Errors from both length checks and encoding are reported together, once per group.
            this.HandleBundleErrors(bundleErrors);
        }

        private EncodedRequestWithHandler EncodeRequestPart(RouteRequest request,
            RequestPart<RouteResult, TopicAndResultId> requestPart)
        {
            // Clearing is needed because the request is reused; without it, routes from earlier
            // parts would be sent again with this part.
            List<Route> routeList = request.routeList();
            routeList.Clear();
            routeList.Capacity = requestPart.ResultItems.Count;
            var nextId = 0;
            foreach (TopicAndResultId topicAndResultId in requestPart.ResultItems)
            {
                var route = new Route();
                route.setUts(topicAndResultId.Topic);
                // Ids are positions in ResultItems, from 0 to n-1, and ProcessMessage uses them as
                // indexes; the third item gets id 2.
                route.setId(nextId++);
                routeList.Add(route);
            }

            // The handler is bound to this part, so its response is matched against this part's
            // items only.
            IResponseHandler responseHandler = this.CreateResponseHandler(requestPart);
            EncodedRequestWithHandler request2 =
                this.requestContentEncoder.EncodeRequest(request, responseHandler, MessageType.ROUTE_REQUEST);

            Logger.Verbose("RouteRequest = {0}", request);

            return request2;
        }

        private IResponseHandler CreateResponseHandler(RequestPart<RouteResult, TopicAndResultId> requestPart)
        {
            // Captures requestPart so the decoder can hand the parsed RouteResponse, together with
            // this part, to the private ProcessMessage overload.
            void ProcessMessage(RequestResult status, MessageProlog prolog, ByteBuffer payload, RequestGuid guid) =>
                this.responseContentDecoder.ProcessSubscriptionManagementResponse<RouteResponse, RouteResult,
                    TopicAndResultId>(requestPart, status, prolog, payload, guid,
                    this.ProcessMessage);

            var responseHandler =
                new DelegateResponseHandler((status, prolog, payload, guid) => ProcessMessage(status, prolog, payload, guid));
            return responseHandler;
        }

        private void ProcessMessage(RequestResult status, RouteResponse response,
            RequestPart<RouteResult, TopicAndResultId> requestPart, [CanBeNull] RequestGuid guid)
        {
            Logger.Verbose("RouteResponse = {0}", response);

            // A single result can list several route ids, and the same result object is then
            // recorded for each matching topic.
            List<RouteResult> routeResult = response.resultList();
            var results = Wrapper.Set<ResultIdAndResult<RouteResult>>();

            for (var responseId = 0; responseId < routeResult.Count; ++responseId)
            {
                RouteResult result = routeResult[responseId];
                List<int> routeIdList = result.routeIdList();
                foreach (int routeId in routeIdList)
                {
                    // Ids outside the part's item range cannot be mapped to a topic, so they are
                    // logged and skipped.
                    if (routeId < 0 || routeId >= requestPart.ResultItems.Count)
                    {
                        Logger.Warning("Unexpected route id: {0} in RouteResponse", routeId);
                        continue;
                    }

                    TopicAndResultId topicAndResultId = requestPart.ResultItems[routeId];

                    // The request is done.
                    if (topicAndResultId.ResultId == 0L)
                    {
                        Logger.Warning("Multiple results for route id: {0}. Ignoring.", routeId);
                        continue;
                    }

                    results.Add(new ResultIdAndResult<RouteResult>(topicAndResultId.ResultId, result));
                    // Setting ResultId to zero marks the item as answered, so a later result
                    // naming the same route id hits the check above and is ignored.
                    topicAndResultId.ResultId = 0L;
                }
            }

            // One event is raised per response with all results gathered from it, even when none
            // matched.
            this.RaiseOnResultEvent(status, results, guid);
        }
    }
}
