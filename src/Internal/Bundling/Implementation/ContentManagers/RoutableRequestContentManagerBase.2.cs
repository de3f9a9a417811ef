/*
 * Shared base for content managers that batch topics by connectivity. Include groups each topic
 * and result id under a normalized connectivity key. EncodeRequests hands each group to the
 * subclass's EncodeRequestGroup, then clears every group. Both run under one lock. Static helpers
 * turn request parts into tuple items with result ids and JSON-like dumps for bundle errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Bundling.Content;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using static Talrotrolp.Bravelor.Internal.Platform.Interfaces.PlatformProxy;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.ContentManagers {
    internal abstract class RoutableRequestContentManagerBase<TContent, TResult>
        : ContentManagerBase<TContent, TResult>
        where TContent : IRequestPartContent
        where TResult : class
    {
        /// <summary>
        /// Keyed by normalized connectivity. Each group keeps the raw connectivity of the first
        /// content that created it.
        /// </summary>
        private readonly Dictionary<String, RequestGroup> includedRequests = new Dictionary<String, RequestGroup>();
        private readonly object @lock = new object(); 

        protected RoutableRequestContentManagerBase(
            IRequestSplitter requestSplitter, 
            IAsyncDispatcher asyncDispatcher, 
            LoggerCreator loggerCreator)
            : base(requestSplitter, asyncDispatcher, loggerCreator)
        {
        }

        public override void Include(TContent content, long resultId) {
            lock (@lock) {
                // Contents whose connectivity values normalize to the same string share one group,
                // even if the raw values differ.
                string connectivity = ContentManagerUtil.NormalizedConnectivity(content.Connectivity);
                RequestGroup group;
                if (!includedRequests.TryGetValue(connectivity, out group)) {
                    group = new RequestGroup(null, content.Connectivity);
                    includedRequests.Add(connectivity, group);
                }

                // Every call appends an entry; duplicate topics or result ids are not checked
                // here.
                group.Topics.Add(new TopicAndResultId(content.Value, resultId));
            }
        }

        public override IReadOnlyCollection<EncodedRequestWithHandler> EncodeRequests() {
            lock (@lock) {
                List<EncodedRequestWithHandler> requests = new List<EncodedRequestWithHandler>();
                foreach (KeyValuePair<string, RequestGroup> serviceRequestGroup in includedRequests) {
                    RequestGroup requestGroup = serviceRequestGroup.Value;
                    this.EncodeRequestGroup(requests, requestGroup);
                }

                // Groups are dropped after encoding, so the next call starts empty whatever
                // EncodeRequestGroup did with them.
                includedRequests.Clear();
                return requests;
            }
        }

        /// <summary>
        /// Called once per group while the lock is held. Implementations add their encoded requests
        /// to the list that EncodeRequests returns.
        /// </summary>
        protected abstract void EncodeRequestGroup(
            ICollection<EncodedRequestWithHandler> requests,
            RequestGroup group);

        protected static long GetResultIdForItem(Tuple<string, TopicAndResultId> pair) {
            return pair.Item2.ResultId;
        }

        /// <summary>
        /// The connectivity dump is built once per request part and paired with each of its result
        /// items.
        /// </summary>
        protected static IEnumerable<Tuple<string, TopicAndResultId>> Enumerate(RequestPart<TResult, TopicAndResultId> multi) {
            string connectivity = ContentManagerErrorHelper.DumpConnectivity(multi.Group.Connectivity);
            return multi.ResultItems.Select(x => Tuple.Create(connectivity, x));
        }

        protected static void AppendContentItemDump(StringBuilder sb, Tuple<string, TopicAndResultId> pair) {
            AppendContentItemDump(sb, pair.Item1, pair.Item2);
        }

        private static void AppendContentItemDump(
            StringBuilder sb,
            string connectivity,
            TopicAndResultId topicAndResultId)
        {
            Precondition.ParameterNotNull(sb, "sb");

            long resultId = topicAndResultId.ResultId;
            string topic = topicAndResultId.Topic;
            // The connectivity text is placed as is between the brackets, so DumpConnectivity's
            // output sets how that array looks in the dump.
            sb.Append(
                "    {" + Environment.NewLine +
                    string.Format("        \"resultId\": {0},{1}", resultId, Environment.NewLine) +
                    "        \"content\": {" + Environment.NewLine +
                        "            \"topic\": \"" + topic + "\"," + Environment.NewLine +
                        "            \"connectivity\": [" + Environment.NewLine +
                        connectivity + Environment.NewLine +
                        "            ]" + Environment.NewLine +
                    "        }" + Environment.NewLine +
                "    }" + Environment.NewLine);
        }
    }
}
