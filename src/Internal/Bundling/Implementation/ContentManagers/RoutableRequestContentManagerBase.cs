/*
 * Collects request content into batches that are encoded into outgoing requests, with subclasses
 * supplying the message template, the per-part encoding and the too-large message. It has two
 * independent modes. In the grouped mode, Include files each item under a normalized connectivity
 * key while holding the lock, and EncodeRequests hands each group to EncodeRequestGroup and then
 * empties the table. In the incremental mode, Add appends items to one running batch and returns
 * an encoded request whenever the splitter says the next item would not fit, and EncodeAndClear
 * flushes what remains. Items that are too large or fail to encode are reported asynchronously as
 * send failures rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers
{
    internal abstract class RoutableRequestContentManagerBase<TContent, TResult, TRequest>
        : ContentManagerBase<TContent, TResult>, IRoutableContentManager<TContent, TResult>
        where TContent : IRequestPartContent
        where TResult : class
        where TRequest : IEncodableSequence
    {
        /// <summary>
        /// Shared with subclasses so they can size request templates and encode the finished
        /// messages.
        /// </summary>
        protected IRequestContentEncoder RequestContentEncoder { get; }

        protected RoutableRequestContentManagerBase(
            IRequestContentEncoder requestContentEncoder,
            IRequestSplitter requestSplitter,
            IAsyncDispatcher asyncDispatcher,
            LoggerCreator loggerCreator)
            : base(requestSplitter, asyncDispatcher, loggerCreator)
        {
            RequestContentEncoder = requestContentEncoder ?? throw new ArgumentNullException(nameof(requestContentEncoder));
        }

        /// <summary>
        /// Thread-safe, because every access to includedRequests happens inside the same lock,
        /// including the drain in EncodeRequests.
        /// </summary>
        public override void Include(TContent content, long resultId)
        {
            lock (@lock)
            {
                // Items whose connectivity lists normalize to the same key share one group, and so
                // end up in the same encoded requests.
                var uniqueConnectivity = ContentManagerUtil.NormalizedConnectivity(content.Connectivity);
                if (!includedRequests.TryGetValue(uniqueConnectivity, out RequestGroup contentAndTopicsList))
                {
                    // The group keeps the connectivity of the first item that created it, not the
                    // normalized key, and later items with an equal key are added to that group.
                    contentAndTopicsList = new RequestGroup(null, content.Connectivity);
                    includedRequests.Add(uniqueConnectivity, contentAndTopicsList);
                }
                contentAndTopicsList.Topics.Add(new TopicAndResultId(content.Value, resultId));
            }
        }

        /// <summary>
        /// Returns an empty collection when nothing was included, and one group can yield several
        /// requests or none, depending on how the subclass splits and reports errors.
        /// </summary>
        public override IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests()
        {
            lock (@lock)
            {
                var requests = new List<EncodedRequestWithHandler>();
                foreach (var kvp in includedRequests)
                {
                    var group = kvp.Value;
                    EncodeRequestGroup(requests, @group);
                }

                // Clearing inside the lock means each included item is encoded by exactly one
                // call, and later Include calls start new groups.
                includedRequests.Clear();
                return requests;
            }
        }

        protected abstract string SingleItemTooLargeMessage { get; }

        protected abstract void EncodeRequestGroup(ICollection<EncodedRequestWithHandler> requests, RequestGroup group);

        protected abstract TRequest CreateRequestTemplate(IReadOnlyList<string> connectivity);

        protected abstract EncodedRequestWithHandler EncodeRequestPart(TRequest request, RequestPart<TResult, TopicAndResultId> requestPart);

        /// <summary>
        /// Incremental batching, which takes no lock, returns null unless adding this item first
        /// forced the current batch to be sealed.
        /// </summary>
        public EncodedRequestWithHandler Add(TContent content, long resultId)
        {
            // Only the first call after construction or after EncodeAndClear fixes the
            // connectivity and the template overhead, and later items reuse them whatever
            // connectivity they carry.
            if (incrementalConnectivity == null)
            {
                incrementalConnectivity = content.Connectivity;
                incrementalRequestOverhead = RequestContentEncoder.CalculatePayloadBytes(CreateRequestTemplate(incrementalConnectivity));
            }

            var value = content.Value;
            int newTopicLength = value.Length;

            // An item that could never fit even in an empty request is failed on its own, and the
            // running batch is left untouched.
            if (!RequestSplitter.IsEntryValidLength<TRequest>(incrementalRequestOverhead, newTopicLength))
            {
                string message = SingleItemTooLargeMessage;
                Logger.Warning("{0}", message);
                DispatchErrors(new[] { new TopicAndResultId(value, resultId) }, message);
                return null;
            }

            EncodedRequestWithHandler encodedRequest = null;
            // Sealing happens before the new item is added, so the returned request holds the
            // earlier items and the new item opens the next batch.
            if (RequestSplitter.ShouldSplit<TRequest>(incrementalRequestOverhead, incrementalTopics.Count, incrementalUtsLength, newTopicLength))
            {
                encodedRequest = SealIncremental();
            }

            incrementalTopics.Add(new TopicAndResultId(value, resultId));
            incrementalUtsLength += newTopicLength;

            return encodedRequest;
        }

        /// <summary>
        /// Flushes the final partial batch, which yields null if it is empty, and drops the
        /// connectivity so the next Add captures a fresh one.
        /// </summary>
        public EncodedRequestWithHandler EncodeAndClear()
        {
            var encodedRequest = SealIncremental();
            incrementalConnectivity = null;
            return encodedRequest;
        }

        protected static long GetResultIdForItem(Tuple<string, TopicAndResultId> pair)
        {
            return pair.Item2.ResultId;
        }

        /// <summary>
        /// The connectivity is dumped once per part and then paired with every item, which is the
        /// tuple shape BundleError expects.
        /// </summary>
        protected static IEnumerable<Tuple<string, TopicAndResultId>> Enumerate(RequestPart<TResult, TopicAndResultId> multi)
        {
            string connectivity = ContentManagerErrorHelper.DumpConnectivity(multi.Group.Connectivity);

            return multi.ResultItems.Select(x => Tuple.Create(connectivity, x));
        }

        protected static void AppendContentItemDump(StringBuilder sb, Tuple<string, TopicAndResultId> pair)
        {
            AppendContentItemDump(sb, pair.Item1, pair.Item2);
        }

        /// <summary>
        /// Writes one JSON-style object per item, with the resultId, the topic and the pre-dumped
        /// connectivity lines nested under content.
        /// </summary>
        private static void AppendContentItemDump(StringBuilder sb, string connectivity, TopicAndResultId topicAndResultId)
        {
            Precondition.ParameterNotNull(sb, nameof(sb));
            long resultId = topicAndResultId.ResultId;
            string uts = topicAndResultId.Topic;
            sb.Append("    {" + Environment.NewLine +
                      string.Format("        \"resultId\": {0},{1}", resultId, Environment.NewLine) +
                      "        \"content\": {" + Environment.NewLine +
                      "            \"topic\": \"" + uts + "\"," + Environment.NewLine +
                      "            \"connectivity\": [" + Environment.NewLine +
                              connectivity + Environment.NewLine +
                      "            ]" + Environment.NewLine +
                      "        }" + Environment.NewLine +
                      "    }" + Environment.NewLine);
        }

        /// <summary>
        /// An empty batch only resets the length counter and produces no request.
        /// </summary>
        private EncodedRequestWithHandler SealIncremental()
        {
            if (incrementalTopics.Count < 1)
            {
                incrementalUtsLength = 0;
                return null;
            }

            // The list is swapped out before encoding, so the part owns the old list and later Add
            // calls fill a new one.
            var incrementalTopicsToEncode = incrementalTopics;
            incrementalTopics = new List<TopicAndResultId>();
            incrementalUtsLength = 0;
            var request = CreateRequestTemplate(incrementalConnectivity);
            var multi = new RequestPart<TResult, TopicAndResultId>(
                new RequestGroup(null, incrementalConnectivity),
                incrementalTopicsToEncode,
                new PartResultHandler<TResult>(RaiseOnResultEvent));

            try
            {
                return EncodeRequestPart(request, multi);
            }
            catch (EncodingErrorException ex)
            {
                Logger.Warning("{0}", ex);
                DispatchErrors(incrementalTopicsToEncode, ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Each item gets an error result carrying the message, and the whole set is raised later
        /// as one SEND_FAILURE event on the dispatcher, not on the calling thread.
        /// </summary>
        private void DispatchErrors(IEnumerable<TopicAndResultId> topics, string error)
        {
            SetWrapper<ResultIdAndResult<TResult>> results = Wrapper.Set<ResultIdAndResult<TResult>>();
            foreach (TopicAndResultId taqid in topics)
            {
                results.Add(new ResultIdAndResult<TResult>(taqid.ResultId, error));
            }

            AsyncDispatcher.Dispatch(() => RaiseOnResultEvent(PlatformProxy.RequestResult.SEND_FAILURE, results, null));
        }

        #region Fields

        private readonly object @lock = new object();
        private readonly Dictionary<string, RequestGroup> includedRequests = new Dictionary<string, RequestGroup>();

        /// <summary>
        /// Sum of the lengths of the topics in the running batch, which ShouldSplit uses along with
        /// the item count and the overhead.
        /// </summary>
        private int incrementalUtsLength;
        private List<TopicAndResultId> incrementalTopics = new List<TopicAndResultId>();
        private IReadOnlyList<string> incrementalConnectivity;
        /// <summary>
        /// Payload size of an empty template for incrementalConnectivity, computed once per
        /// connectivity.
        /// </summary>
        private int incrementalRequestOverhead;

        #endregion
    }
}
