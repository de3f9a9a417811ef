/*
 * Resolves topic lists and creates topics for a provider identity. createTopics and createTopicsV3
 * share one signature and callback type. Topics are found or added by ID and UTS string, or looked
 * up by ID alone.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
    interface TopicManager
    {
        void resolve(TopicListImpl resolutionList, bool autoRegisterServices,
                UserHandleImpl identity, TopicResolutionCompletionCallback callback);

        void createTopics(IList<TopicInfo> topicList,
                UserHandleImpl providerIdentity, TopicCreateCompletionCallback callback);

        void createTopicsV3(IList<TopicInfo> topicList,
                UserHandleImpl providerIdentity, TopicCreateCompletionCallback callback);

        TopicImpl findOrAddTopic(long topicId, string uts);
        TopicImpl getTopic(long topicId);

        /// <summary>
        /// failover takes two callbacks: one for topic creation results and one for completion of
        /// the whole failover.
        /// </summary>
        void failover(TopicCreateInFailoverCallback topicCreatedCallback,
                     CompletionCallback failOverCompletionCallback);
    }
}
