/*
 * Builds route requests in which each topic string becomes a Route entry under a connectivity list
 * of points of presence, and maps the route responses back to the callers' result ids. For grouped
 * content, EncodeRequestGroup walks a group's topics, splits them into parts that the splitter
 * allows and encodes each part, collecting oversized topics and encoding failures as bundle
 * errors. EncodeRequestPart numbers the routes by their position in the part, and that number is
 * what ProcessMessage later uses to find the matching item in each response result.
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
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

using static Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers.ContentManagerErrorHelper;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    internal class RouteRequestContentManager
        : RoutableRequestContentManagerBase<RouteRequestContent, RouteResult, RouteRequest>
    {
        public RouteRequestContentManager(
            IRequestContentEncoder requestContentEncoder,
            IResponseContentDecoder responseContentDecoder,
            IRequestSplitter requestSplitter,
            IAsyncDispatcher asyncDispatcher,
            LoggerCreator loggerCreator)
            : base(requestContentEncoder, requestSplitter, asyncDispatcher, loggerCreator)
        {
            this.responseContentDecoder = responseContentDecoder ?? throw new ArgumentNullException(nameof(responseContentDecoder));
        }

        protected override string SingleItemTooLargeMessage => "The specified uts exceeds the maximum size.";

        /// <summary>
        /// Errors for this group are collected while the parts are built and handed over together
        /// at the end, so one bad topic does not stop the others.
        /// </summary>
        protected override void EncodeRequestGroup(ICollection<EncodedRequestWithHandler> requests, RequestGroup group)
        {
            if (group.Topics.Count < 1)
            {
                return;
            }

            // One template serves every part of the group, which works because EncodeRequestPart
            // clears and refills its route list each time.
            var request = CreateRequestTemplate(group.Connectivity);
            var requestOverhead = RequestContentEncoder.CalculatePayloadBytes(request);

            var bundleErrors = new List<BundleError<Tuple<string, TopicAndResultId>>>();

            // Dumped lazily, and at most once per group, and only when a topic is too large.
            string dumpedConnectivity = null;

            int utsChars = 0;

            var nextRequest = new List<TopicAndResultId>();

            // Encodes the pending batch if it is not empty. A failure becomes a single
            // Exception-type bundle error that lists every item of that batch.
            void EncodeRequest()
            {
                if (nextRequest.Count > 0)
                {
                    var multi = new RequestPart<RouteResult, TopicAndResultId>(
                        group,
                        nextRequest,
                        new PartResultHandler<RouteResult>(RaiseOnResultEvent));

                    try
                    {
                        var encodedRequest = EncodeRequestPart(request, multi);

                        requests.Add(encodedRequest);
                    }
                    catch (EncodingErrorException ex)
                    {
                        var bundleError = BundleError.Create(
                            ex.ToString(),
                            ErrorType.Exception,
                            Enumerate(multi).ToList(),
                            AppendContentItemDump,
                            GetResultIdForItem);

                        bundleErrors.Add(bundleError);
                    }
                }
            }

            foreach (TopicAndResultId taqid in group.Topics)
            {
                var uts = taqid.Topic;
                int utsLength = uts.Length;
                // A topic that cannot fit even alone is recorded as an Error-type bundle error and
                // skipped, so it joins no batch.
                if (!RequestSplitter.IsEntryValidLength<RouteRequest>(requestOverhead, utsLength))
                {
                    if (dumpedConnectivity == null)
                    {
                        dumpedConnectivity = DumpConnectivity(group.Connectivity);
                    }

                    var bundleErrorEntry = BundleError.Create(
                        "The specified uts exceeds the maximum size.",
                        ErrorType.Error,
                        new[] { Tuple.Create(dumpedConnectivity, taqid) },
                        AppendContentItemDump,
                        GetResultIdForItem);

                    bundleErrors.Add(bundleErrorEntry);
                    continue;
                }

                // For example, if the splitter judges that the overhead plus the pending topics
                // plus this one exceed the limit, the pending batch is encoded first, and this
                // topic becomes the first item of a new batch with utsChars reset to zero.
                if (RequestSplitter.ShouldSplit<RouteRequest>(requestOverhead, nextRequest.Count, utsChars, utsLength))
                {
                    EncodeRequest();
                    utsChars = 0;
                    nextRequest = new List<TopicAndResultId>();
                }

                utsChars += utsLength;
                nextRequest.Add(taqid);
            }

            // Flushes the last batch, which the loop never closes itself.
            EncodeRequest();

            HandleBundleErrors(bundleErrors);
        }

        protected override RouteRequest CreateRequestTemplate(IReadOnlyList<string> connectivity)
        {
            var request = new RouteRequest();
            // Capacity is preset to the number of points of presence, each of which becomes one
            // Reachable entry.
            request.connectivity().reachableList().Capacity = connectivity.Count;
            foreach (var pop in connectivity)
            {
                var reachable = new Reachable();
                reachable.choice().makePointOfPresenceId(pop);
                request.connectivity().reachableList().Add(reachable);
            }
            return request;
        }

        protected override EncodedRequestWithHandler EncodeRequestPart(RouteRequest request, RequestPart<RouteResult, TopicAndResultId> requestPart)
        {
            var routeList = request.routeList();
            // Clearing the routes from a previous part keeps a reused template from carrying
            // routes into the next request.
            routeList.Clear();
            routeList.Capacity = requestPart.ResultItems.Count;

            // Route ids run 0 to n−1 in ResultItems order. For items a, b and c, ids 0, 1 and 2
            // let a response id of 2 resolve to c.
            int routeId = 0;
            foreach (var taqid in requestPart.ResultItems)
            {
                var route = new Route();
                route.setUts(taqid.Topic);
                route.setId(routeId);
                ++routeId;
                routeList.Add(route);
            }

            var encodedRequestWithHandler = RequestContentEncoder.EncodeRequest(request, CreateResponseHandler(requestPart), MessageType.ROUTE_REQUEST);
            Logger.Verbose("RouteRequest = {0}", request);

            return encodedRequestWithHandler;
        }

        /// <summary>
        /// The handler closes over this requestPart, so the decoded response is matched against
        /// exactly the items that were sent.
        /// </summary>
        private IResponseHandler CreateResponseHandler(RequestPart<RouteResult, TopicAndResultId> requestPart)
        {
            return new DelegateResponseHandler((PlatformProxy.RequestResult status, MessageProlog prolog, ByteBuffer payload, RequestGuid guid) =>
            {
                responseContentDecoder.ProcessSubscriptionManagementResponse<RouteResponse, RouteResult, TopicAndResultId>(requestPart, status, prolog, payload, guid,
                    new MessageProcessor<RouteResponse, RouteResult, TopicAndResultId>(ProcessMessage));
            });
        }

        /// <summary>
        /// A single response result can name several route ids, and each of them yields a result
        /// for that item's ResultId. All results are raised together with the response status and
        /// guid.
        /// </summary>
        private void ProcessMessage(PlatformProxy.RequestResult status, RouteResponse response, RequestPart<RouteResult, TopicAndResultId> requestPart, [CanBeNull] RequestGuid guid)
        {
            Logger.Verbose("RouteResponse = {0}", response);
            List<RouteResult> resultList = response.resultList();

            SetWrapper<ResultIdAndResult<RouteResult>> results = Wrapper.Set<ResultIdAndResult<RouteResult>>();
            for (int i = 0; i < resultList.Count; ++i)
            {
                var res = resultList[i];
                foreach (int routeId in res.routeIdList())
                {
                    // Ids outside the part's range are only logged, so their items get no result
                    // from this response.
                    if (routeId < 0 || routeId >= requestPart.ResultItems.Count)
                    {
                        Logger.Warning("Unexpected route id: {0} in RouteResponse", routeId);
                    }
                    else
                    {
                        var taqid = requestPart.ResultItems[routeId];
                        // A ResultId of 0 is treated as already answered, which is why the branch
                        // below sets it after adding a result.
                        if (taqid.ResultId == 0)
                        {
                            Logger.Warning("Multiple results for route id: {0}. Ignoring.", routeId);
                        }
                        else
                        {
                            results.Add(new ResultIdAndResult<RouteResult>(taqid.ResultId, res));
                            taqid.ResultId = 0; // 0 means it's been handled
                        }
                    }
                }
            }

            RaiseOnResultEvent(status, results, guid);
        }

        private readonly IResponseContentDecoder responseContentDecoder;
    }
}
