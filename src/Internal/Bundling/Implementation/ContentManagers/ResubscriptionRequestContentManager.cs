/*
 * Queues resubscription entries per service and turns them into encoded resubscription requests,
 * each paired with a handler that maps the response back to result ids. Include files each entry
 * into one of two per-service tables, chosen by whether it needs resolving. EncodeRequests drains
 * both tables under one lock. Each service group is split into batches by the request splitter and
 * encoded, and the tables are then cleared. Oversized topics and failed encodings become bundle
 * errors instead of requests. Responses and errors for a batch are raised as result events through
 * the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using static Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using JetBrains.Annotations;
using ResubscriptionResult = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ResubscriptionResult;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers {
    internal class ResubscriptionRequestContentManager
        : ContentManagerBase<ResubscriptionRequestContent, ResubscriptionResult>
    {
        /// <summary>
        /// Guards both tables. Include and EncodeRequests both take it, so an entry included while
        /// encoding runs waits until the tables have been drained and cleared.
        /// </summary>
        private readonly object @lock = new object();
        /// <summary>
        /// Holds entries whose ResolveRequired is false, keyed by service and then by topic plus
        /// subscription handle, with the caller's result id as the value.
        /// </summary>
        private readonly Dictionary<ServiceImpl, Dictionary<TopicSubhandle, long>> preresolvedContent =
            new Dictionary<ServiceImpl, Dictionary<TopicSubhandle, long>>();
        /// <summary>
        /// Same shape as preresolvedContent, but holds entries whose ResolveRequired is true; these
        /// are encoded with the resolve flag set.
        /// </summary>
        private readonly Dictionary<ServiceImpl, Dictionary<TopicSubhandle, long>> unresolvedContent =
            new Dictionary<ServiceImpl, Dictionary<TopicSubhandle, long>>();
        private readonly IRequestContentEncoder requestContentEncoder;
        private readonly IResponseContentDecoder responseContentDecoder;

        public ResubscriptionRequestContentManager(
           IRequestContentEncoder requestContentEncoder,
           IResponseContentDecoder responseContentDecoder,
           IRequestSplitter requestSplitter,
           IAsyncDispatcher asyncDispatcher,
           LoggerCreator loggerCreator)
            : base(requestSplitter, asyncDispatcher, loggerCreator)
        {
            // A null encoder or decoder fails at construction rather than at the first
            // EncodeRequests call.
            this.requestContentEncoder = requestContentEncoder ?? throw new ArgumentNullException("requestContentEncoder");
            this.responseContentDecoder = responseContentDecoder ?? throw new ArgumentNullException("responseContentDecoder");
        }

        public override IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests() {
            lock (@lock) {
                List<EncodedRequestWithHandler> requests = new List<EncodedRequestWithHandler>();
                // Unresolved content is encoded first, so in the returned list every
                // resolve-required request comes before the preresolved ones. Each call empties
                // both tables.
                EncodeRequests(requests, unresolvedContent, true);
                EncodeRequests(requests, preresolvedContent, false);

                return requests;
            }
        }

        public override void Include(ResubscriptionRequestContent content, long resultId) {
            lock (@lock) {
                // The ResolveRequired flag alone picks the table, so one service can have entries
                // in both tables and is then encoded in two separate groups.
                Dictionary<ServiceImpl, Dictionary<TopicSubhandle, long>> contentDictionary = content.ResolveRequired
                    ? unresolvedContent
                    : preresolvedContent;

                Dictionary<TopicSubhandle, long> dictionary;
                if (!contentDictionary.TryGetValue(content.Service, out dictionary)) {
                    dictionary = new Dictionary<TopicSubhandle, long>();
                    contentDictionary.Add(content.Service, dictionary);
                }

                TopicSubhandle topicAndSubhandle = new TopicSubhandle(content.Topic, content.SubscriptionHandle);
                // A repeated topic and handle for the same service and table keeps the first
                // result id. A later result id is not recorded, so no result from this manager is
                // tied to it.
                if (!dictionary.ContainsKey(topicAndSubhandle)) {
                    dictionary.Add(topicAndSubhandle, resultId);
                }
            }
        }

        /// <summary>
        /// Writes one JSON-like object holding the result id, topic and subscription handle,
        /// indented to sit inside a bundle error dump.
        /// </summary>
        private static void AppendContentItemDump(
            StringBuilder sb,
            TopicSubhandle topicSubhandle,
            long resultId)
        {
            Precondition.ParameterNotNull(sb, "sb");
            Precondition.ParameterNotNull(topicSubhandle, "topicSubhandle");

            sb.Append(
                "    {" + Environment.NewLine +
                    string.Format("        \"resultId\": {0},{1}", resultId, Environment.NewLine) +
                    "        \"content\": {" + Environment.NewLine +
                        "            \"Topic\": \"" + topicSubhandle.Topic + "\"," + Environment.NewLine +
                        string.Format("            \"SubscriptionHandle\": {0}{1}", topicSubhandle.SubscriptionHandle, Environment.NewLine) +
                    "        }" + Environment.NewLine +
                "    }" + Environment.NewLine);
        }

        /// <summary>
        /// Flattens a batch into (key, result id) tuples, the item shape that BundleError.Create
        /// takes here, in dictionary enumeration order.
        /// </summary>
        private static IEnumerable<Tuple<TopicSubhandle, long>> Enumerate(Dictionary<TopicSubhandle, long> multi) {
            return multi.Select(x => Tuple.Create(x.Key, x.Value));
        }

        private void EncodeRequests(
            ICollection<EncodedRequestWithHandler> requests, 
            Dictionary<ServiceImpl, Dictionary<TopicSubhandle, long>> content, 
            bool resolveRequired) {
            // Each service is encoded separately, so no request mixes entries from two services;
            // the resolve flag is the same for the whole table.
            foreach (KeyValuePair<ServiceImpl, Dictionary<TopicSubhandle, long>> serviceRequestGroup in content) {
                this.EncodeRequests(requests, serviceRequestGroup.Value, resolveRequired);
            }

            // Clearing after encoding means nothing is retried on the next call; rejected or
            // failed entries have already been reported through bundle errors.
            content.Clear();
        }

        private void EncodeRequests(
                ICollection<EncodedRequestWithHandler> requests,
                Dictionary<TopicSubhandle, long> requestElements,
                bool resolveRequired) {
                // One request object serves every batch of this service group; its list is emptied
                // after each flush.
                ResubscriptionRequest request = new ResubscriptionRequest();
                request.setResolveRequired(resolveRequired);

                // Computed once, before any entry is added, and passed to the splitter as the
                // limit for every batch of this group.
                int maxRequestBytes = this.requestContentEncoder.CalculatePayloadBytes(request);
                List<BundleError<Tuple<TopicSubhandle, long>>> bundleErrors =
                    new List<BundleError<Tuple<TopicSubhandle, long>>>();

                int currentBytes = 0;
                Dictionary<TopicSubhandle, long> originalRequest = new Dictionary<TopicSubhandle, long>();
                foreach (KeyValuePair<TopicSubhandle, long> pair in requestElements) {
                    // A topic too long to fit is reported on its own as an Error bundle error and
                    // is never placed in any request.
                    if (!this.RequestSplitter.IsEntryValidLength<ResubscriptionRequest>(maxRequestBytes, pair.Key.Topic.Length)) {
                        BundleError<Tuple<TopicSubhandle, long>> bundleError =
                            BundleError.Create(
                                "The specified topic exceeds the maximum size.",
                                ErrorType.Error,
                                new[] { Tuple.Create(pair.Key, pair.Value) },
                                AppendContentItemDump,
                                GetResultIdForItem);

                        bundleErrors.Add(bundleError);
                        continue;
                    }

                    // The split check runs before the current entry is added. When it fires, the
                    // batch built so far is encoded and the entry starts the next batch.
                    if (this.RequestSplitter.ShouldSplit<ResubscriptionRequest>(maxRequestBytes, request.resubscriptionList().Count, currentBytes, pair.Key.Topic.Length)) {
                        this.EncodeAndEnqueueRequest(originalRequest, requests, request, bundleErrors);

                        // A new dictionary is created rather than clearing the old one, because
                        // the response handler made for the flushed batch keeps that dictionary to
                        // map its response.
                        originalRequest = new Dictionary<TopicSubhandle, long>();

                        // Empties the reused request so the next batch starts with no entries.
                        request.resubscriptionList().Clear();
                        currentBytes = 0;
                    }

                    string modifiedTopic = pair.Key.Topic;

                    // Kept in step with the request list, so the batch's dictionary holds exactly
                    // the keys sent in that request.
                    originalRequest.Add(
                        pair.Key,
                        pair.Value);
                    Resubscription resubscription = new Resubscription();
                    resubscription.setTopicString(modifiedTopic);
                    resubscription.setSubscriptionHandle(pair.Key.SubscriptionHandle);
                    request.resubscriptionList().Add(resubscription);

                    // Only topic lengths are counted. For example, topics of 10 and 25 characters
                    // give currentBytes 35 when the third entry is checked; handles and per-entry
                    // overhead are not added here.
                    currentBytes += modifiedTopic.Length;
                }

                // Sends the last partial batch. A group whose topics were all rejected as too long
                // sends no request at all.
                if (originalRequest.Count > 0) {
                    this.EncodeAndEnqueueRequest(originalRequest, requests, request, bundleErrors);
                }

                // Errors from the whole service group, both oversized topics and failed encodings,
                // are handed on together after all its batches.
                this.HandleBundleErrors(bundleErrors);
            }

            /// <summary>
            /// The handler captures this batch's dictionary. The decoder then calls ProcessResult
            /// with the parsed response or DeliverError with a message, passing that dictionary
            /// along.
            /// </summary>
            private IResponseHandler CreateResponseHandler(Dictionary<TopicSubhandle, long> requestElements) {
                return new DelegateResponseHandler(
                    delegate(RequestResult status, MessageProlog prolog, Infrastructure.Io.ByteBuffer payload, RequestGuid guid) {
                        this.responseContentDecoder.ProcessResponse<ResubscriptionResponse, TopicSubhandle, long>(
                            requestElements,
                            this.ProcessResult,
                            this.DeliverError,
                            status,
                            prolog,
                            payload,
                            guid);
                    });
            }

            private void DeliverError(
                RequestResult status, 
                IDictionary<TopicSubhandle, long> resultIds,
                [CanBeNull] RequestGuid guid, 
                string error) {
                // Every result id in the batch gets the same error string, so one failed response
                // fails all of its entries.
                var results = resultIds.Values.Select(value => new ResultIdAndResult<ResubscriptionResult>(value, error));
                base.RaiseOnResultEvent(status, results.ToSetWrapper(), guid);
            }

            private void ProcessResult(
                RequestResult status, 
                IDictionary<TopicSubhandle, long> topicSubhandleToResultId, 
                ResubscriptionResponse response,
                [CanBeNull] RequestGuid guid) {
                this.Logger.Verbose("ResubscriptionResponse = {0}", response);

                var results =
                    Wrapper.Set<ResultIdAndResult<ResubscriptionResult>>();
                // Each result is matched back by rebuilding the topic and subscription handle key
                // from the response. Pairs not found in the batch are logged as warnings and
                // skipped.
                foreach (ResubscriptionResult resubscriptionResult in response.resubscriptionResult()) {
                    TopicSubhandle topicSubhandle = new TopicSubhandle(
                        resubscriptionResult.topicString(), resubscriptionResult.subscriptionHandle());

                    long resultId;
                    if (!ContentManagerUtil.GetResultIdAndRemoveMapping(
                            out resultId,
                            topicSubhandle,
                            topicSubhandleToResultId)) {
                        this.Logger.Warning("Unexpected topic '{0}' in ResubscriptionResponse", 
                            resubscriptionResult.topicString());
                        continue;
                    }

                    results.Add(new ResultIdAndResult<ResubscriptionResult>(resultId, resubscriptionResult));
                }

                // All matched results of one response are raised in a single event.
                base.RaiseOnResultEvent(status, results, guid);
            }

        /// <summary>
        /// Result id selector handed to BundleError.Create; the tuple's second item is the result
        /// id stored at Include.
        /// </summary>
        private long GetResultIdForItem(Tuple<TopicSubhandle, long> pair) {
            Precondition.ParameterNotNull(pair, "pair");
            return pair.Item2;
        }

        /// <summary>
        /// Adapts the tuple item shape that BundleError.Create uses to the static dump writer.
        /// </summary>
        private void AppendContentItemDump(StringBuilder sb, Tuple<TopicSubhandle, long> pair) {
            Precondition.ParameterNotNull(sb, "sb");
            Precondition.ParameterNotNull(pair, "pair");
            AppendContentItemDump(sb, pair.Item1, pair.Item2);
        }

        private void EncodeAndEnqueueRequest(
            Dictionary<TopicSubhandle, long> originalRequest,
            ICollection<EncodedRequestWithHandler> requests,
            ResubscriptionRequest request,
            List<BundleError<Tuple<TopicSubhandle, long>>> bundleErrors) {
            try {
                EncodedRequestWithHandler encodedRequest = this.requestContentEncoder.EncodeRequest(
                    request,
                    this.CreateResponseHandler(originalRequest),
                    MessageType.RESUBSCRIPTION_REQUEST);
                requests.Add(encodedRequest);
                this.Logger.Verbose("{0}", request);
            } catch (EncodingErrorException e) {
                // On an encoding failure, the whole batch becomes one Exception bundle error and
                // no request is added. Exceptions of other types propagate out of EncodeRequests.
                List<Tuple<TopicSubhandle, long>> failedItems = Enumerate(originalRequest).ToList();
                BundleError<Tuple<TopicSubhandle, long>> bundleError =
                    BundleError.Create(
                        e.ToString(),
                        ErrorType.Exception,
                        failedItems,
                        AppendContentItemDump,
                        GetResultIdForItem);

                bundleErrors.Add(bundleError);
            }
        }
    }
}
