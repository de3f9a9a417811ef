/*
 * Collects subscription topics with their result ids, grouped by service and by whether resolution
 * is required, and turns them into encoded subscription requests split to size limits. Include
 * adds entries and EncodeRequests drains both collections under one lock, unresolved content
 * first, building size-limited batches per service and clearing the stored content. Each encoded
 * request carries a response handler bound to that batch's topic-to-result-id map. ProcessResult
 * uses the map to match response topics back to result ids, and DeliverError uses it to give one
 * error to every result id in the batch. Oversized topics and encoding failures become bundle
 * errors, handled after each service's batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    internal class SubscriptionRequestContentManager : ContentManagerBase<SubscriptionRequestContent,
        SubscriptionResult>
    {
        private readonly IRequestContentEncoder requestContentEncoder;
        private readonly IResponseContentDecoder responseContentDecoder;
        /// <summary>
        /// Guards both content dictionaries, so Include cannot add entries while EncodeRequests is
        /// reading and clearing them.
        /// </summary>
        private readonly object @lock = new object();

        /// <summary>
        /// Service, then topic, then the set of result ids waiting for that topic; holds content
        /// whose ResolveRequired is false.
        /// </summary>
        private readonly Dictionary<ServiceImpl, Dictionary<string, HashSet<long>>> preresolvedContent =
            new Dictionary<ServiceImpl, Dictionary<string, HashSet<long>>>();

        /// <summary>
        /// Same shape as preresolvedContent, but for content whose ResolveRequired is true.
        /// </summary>
        private readonly Dictionary<ServiceImpl, Dictionary<string, HashSet<long>>> unresolvedContent =
            new Dictionary<ServiceImpl, Dictionary<string, HashSet<long>>>();

        public SubscriptionRequestContentManager(IRequestContentEncoder requestContentEncoder,
                                                 IResponseContentDecoder responseContentDecoder,
                                                 IRequestSplitter requestSplitter,
                                                 IAsyncDispatcher asyncDispatcher, LoggerCreator loggerCreator)
            : base(requestSplitter, asyncDispatcher, loggerCreator)
        {
            if (requestContentEncoder == null)
            {
                throw new ArgumentNullException("requestContentEncoder");
            }
            if (responseContentDecoder == null)
            {
                throw new ArgumentNullException("responseContentDecoder");
            }

            this.requestContentEncoder = requestContentEncoder;
            this.responseContentDecoder = responseContentDecoder;
        }

        /// <summary>
        /// Unresolved content is encoded before preresolved content, so its requests come first in
        /// the returned list. Both collections are cleared, so a second call with no Include in
        /// between returns an empty list.
        /// </summary>
        public override IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests()
        {
            lock (@lock)
            {
                List<EncodedRequestWithHandler> requests = new List<EncodedRequestWithHandler>();
                EncodeRequests(requests, unresolvedContent, true);
                EncodeRequests(requests, preresolvedContent, false);
                return requests;
            }
        }

        public override void Include(SubscriptionRequestContent content, long resultId)
        {
            lock (@lock)
            {
                // The ResolveRequired flag picks the collection, and EncodeRequests later stamps
                // that flag on every request built from it.
                var contentCollection = content.ResolveRequired ? unresolvedContent : preresolvedContent;

                Dictionary<string, HashSet<long>> multi;
                if (!contentCollection.TryGetValue(content.Service, out multi))
                {
                    multi = new Dictionary<string, HashSet<long>>();
                    contentCollection.Add(content.Service, multi);
                }

                HashSet<long> set;
                if (!multi.TryGetValue(content.Topic, out set))
                {
                    set = new HashSet<long>();
                    multi.Add(content.Topic, set);
                }

                // Adding a result id already present for this service and topic has no effect. The
                // same result id under another topic is kept as a separate entry.
                set.Add(resultId);
            }
        }

        /// <summary>
        /// Flattens the topic map into topic and result id pairs, for example {"a":{1,2},"b":{3}}
        /// becomes (a,1), (a,2), (b,3).
        /// </summary>
        private static IEnumerable<Tuple<string, long>> Enumerate(Dictionary<string, HashSet<long>> multi)
        {
            Precondition.ParameterNotNull(multi, "multi");
            return multi.SelectMany(pair => pair.Value, (pair, resultId) => Tuple.Create(pair.Key, resultId));
        }

        private void EncodeRequests(ICollection<EncodedRequestWithHandler> requests,
            Dictionary<ServiceImpl, Dictionary<string, HashSet<long>>> content, bool resolveRequired)
        {
            foreach (var serviceAndContent in content)
            {
                EncodeRequests(requests, serviceAndContent.Value, resolveRequired);
            }

            // Cleared after the loop because a dictionary cannot be modified while it is being
            // enumerated.
            content.Clear();
        }

        /// <summary>
        /// Batches one service's topics into as few requests as the splitter allows. golden is the
        /// payload size of an empty request with the flag set, and goldenAlt is the total topic
        /// length in the current batch.
        /// </summary>
        private void EncodeRequests(ICollection<EncodedRequestWithHandler> requests,
                                    Dictionary<string, HashSet<long>> requestElements, bool resolveRequired)
        {
            SubscriptionRequest request = new SubscriptionRequest();
            request.setResolveRequired(resolveRequired);
            int golden = requestContentEncoder.CalculatePayloadBytes(request);
            var bundleErrors = new List<BundleError<Tuple<string, long>>>();
            int goldenAlt = 0;

            Dictionary<string, HashSet<long>> originalRequest = new Dictionary<string, HashSet<long>>();
            foreach (var multi in requestElements)
            {
                string topic = multi.Key;
                foreach (long resultId in multi.Value)
                {
                    // A topic too long to fit even in an empty request becomes a bundle error and
                    // is left out of every batch.
                    if (!RequestSplitter.IsEntryValidLength<SubscriptionRequest>(golden, multi.Key.Length))
                    {
                        BundleError<Tuple<string, long>> error = BundleError.Create("The specified topic exceeds the maximum size.",
                            ErrorType.Error, new[] { Tuple.Create(topic, resultId) }, AppendContentItemDump, GetResultIdForItem);
                        bundleErrors.Add(error);
                        continue;
                    }

                    if (RequestSplitter.ShouldSplit<SubscriptionRequest>(golden, request.topicStringList().Count, goldenAlt, multi.Key.Length))
                    {
                        // A split with an empty batch means the single entry cannot fit. The
                        // exception leaves EncodeRequests, and the Clear for the collection being
                        // encoded is not reached.
                        if (originalRequest.Count < 1)
                        {
                            throw new ArgumentException(
                                "Failed to encode the specified subscription requests because one of the requests exceeds the maximum supported size.");
                        }

                        // Flushes the current batch. A new map is started because the response
                        // handler keeps a reference to the old one. The same request object is
                        // reused with its topic list emptied.
                        EncodeRequest(originalRequest, ref request, ref requests, ref bundleErrors);
                        originalRequest = new Dictionary<string, HashSet<long>>();

                        request.topicStringList().Clear();
                        goldenAlt = 0;
                    }

                    // The batch map records every pair sent in this request, so the response
                    // handler can map topics back to result ids.
                    originalRequest.AddToSet(topic, resultId);

                    request.topicStringList().Add(topic);
                    goldenAlt += topic.Length;
                }
            }

            // Encodes the last partial batch. If every topic failed the length check, no request
            // is sent.
            if (originalRequest.Count > 0)
            {
                EncodeRequest(originalRequest, ref request, ref requests, ref bundleErrors);
            }

            // Errors are handled once per service, after all of that service's batches are
            // encoded.
            HandleBundleErrors(bundleErrors);
        }

        /// <summary>
        /// The handler keeps this batch's map and passes it to the decoder with ProcessResult as
        /// the success path and DeliverError as the failure path.
        /// </summary>
        private IResponseHandler CreateResponseHandler(Dictionary<string, HashSet<long>> requestElements)
        {
            return
                new DelegateResponseHandler(
                    (status, prolog, payload, guid) =>
                    {
                        responseContentDecoder.ProcessResponse<SubscriptionResponse, string, HashSet<long>>(
                            requestElements, ProcessResult, DeliverError, status, prolog, payload, guid);
                    });
        }

        /// <summary>
        /// Gives the same error string to every result id in the map, for example
        /// {"a":{1,2},"b":{3}} yields three results.
        /// </summary>
        private void DeliverError(PlatformProxy.RequestResult status, IDictionary<string, HashSet<long>> resultIds,
                                  [CanBeNull] RequestGuid guid, string error)
        {
            var errors =
                resultIds.Values.SelectMany(
                    set => set, (set, value) => new ResultIdAndResult<SubscriptionResult>(value, error));
            
            RaiseOnResultEvent(status, errors.ToSetWrapper(), guid);
        }
        
        /// <summary>
        /// Matches each returned topic to a result id through the batch map. Topics not in the map
        /// are logged and skipped, and result ids whose topic is missing from the response get no
        /// result from this call.
        /// </summary>
        private void ProcessResult(PlatformProxy.RequestResult status, IDictionary<string, HashSet<long>> topicToResultId,
                                   SubscriptionResponse response, [CanBeNull] RequestGuid guid)
        {
            Logger.Verbose("SubscriptionResponse = {0}", response);

            SetWrapper<ResultIdAndResult<SubscriptionResult>> idAndResults =
                Wrapper.Set<ResultIdAndResult<SubscriptionResult>>();

            foreach (SubscriptionResult message in response.subscriptionResult())
            {
                long resultId;
                if (!ContentManagerUtil.GetResultIdAndRemoveMapping(out resultId, message.topicString(), topicToResultId))
                {
                    Logger.Warning("Unexpected topic '{0}' in SubscriptionResponse", message.topicString());
                    continue;
                }

                idAndResults.Add(new ResultIdAndResult<SubscriptionResult>(resultId, message));
            }
            
            RaiseOnResultEvent(status, idAndResults, guid);
        }

        /// <summary>
        /// Tells BundleError which result id a failed pair belongs to.
        /// </summary>
        private long GetResultIdForItem(Tuple<string, long> pair)
        {
            Precondition.ParameterNotNull(pair, "pair");
            return pair.Item2;
        }

        /// <summary>
        /// Writes one failed pair as a JSON-like block with resultId and Topic fields for the
        /// bundle error text.
        /// </summary>
        private void AppendContentItemDump(StringBuilder sb, Tuple<string, long> pair)
        {
            Precondition.ParameterNotNull(sb, "sb");
            Precondition.ParameterNotNull(pair, "pair");

            string topic = pair.Item1;
            long resultId = pair.Item2;
            sb.Append("    {" + Environment.NewLine
                      + string.Format("        \"resultId\": {0},{1}", resultId, Environment.NewLine)
                      + "        \"Topic\": \"" + topic + "\"" + Environment.NewLine
                      + "    }" + Environment.NewLine);
        }

        /// <summary>
        /// Only EncodingErrorException is caught. It turns every pair in the batch into one bundle
        /// error of type Exception, and any other exception propagates to the caller.
        /// </summary>
        private void EncodeRequest(Dictionary<string, HashSet<long>> originalRequest, ref SubscriptionRequest request,
            ref ICollection<EncodedRequestWithHandler> requests,
            ref List<BundleError<Tuple<string, long>>> bundleErrors)
        {
            try
            {
                var encodedRequest = requestContentEncoder.EncodeRequest(
                    request, CreateResponseHandler(originalRequest), MessageType.SUBSCRIPTION_REQUEST);

                requests.Add(encodedRequest);
                Logger.Verbose("{0}", request);
            }
            catch (EncodingErrorException encodingErrorException)
            {
                var failedItems = Enumerate(originalRequest).ToList();
                BundleError<Tuple<string, long>> error = BundleError.Create(encodingErrorException.ToString(), ErrorType.Exception,
                                                            failedItems, AppendContentItemDump, GetResultIdForItem);
                bundleErrors.Add(error);
            }
        }
    }
}
