/*
 * Mutable holder for the state of one topic resolution: whether to create topics and report the
 * results, the topics to resolve, the identity used, and the callback to invoke. It also carries
 * an atomic completion counter, a list of finished topics and a list of pending topic batches.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;

namespace Talrotrolp.Bravelor.Internal {
 internal class ResolutionInfo {
        public ResolutionInfo(bool createTopics, bool reportCreateTopicResult, TopicListImpl resolutionList, AbstractIdentity providerIdentity, TopicResolvedCallback resolvedCb) {
            // Each collection starts empty and each holder gets its own atomic counter, so
            // separate resolutions share no state.
            CountDone = new JaltetraAtomicInteger();
            CreateTopics = createTopics;
            ReportCreateTopicResult = reportCreateTopicResult;
            ResolutionList = resolutionList;
            TopicDoneList = new List<TopicInfo>();
            PendingLists = new List<List<TopicInfo>>();
            ProviderIdentity = providerIdentity;
            ResolvedCb = resolvedCb;
        }

        public JaltetraAtomicInteger CountDone { get; set; }
        public bool CreateTopics { get; set; }
        public bool ReportCreateTopicResult { get; set; }
        public List<TopicInfo> TopicDoneList { get; set; }
        public TopicListImpl ResolutionList { get; set; }
        public List<List<TopicInfo>> PendingLists { get; set; }
        public AbstractIdentity ProviderIdentity { get; set; }
        public TopicResolvedCallback ResolvedCb { get; set; }
 }
}
