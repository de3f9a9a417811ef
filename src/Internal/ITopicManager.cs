/*
 * Resolves topic lists, optionally auto-registering services and creating topics, and calls a
 * TopicResolvedCallback with an entry index. It also removes a service's topics, deletes given
 * topics and looks topics up by numeric id.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal interface ITopicManager
    {
        void Resolve(
            TopicListImpl resolutionList,
            bool autoRegisterServices,
            bool createTopics,
            bool isCompat33X,
            AbstractIdentity identity,
            TopicResolvedCallback topicResolvedCb);

        void RemoveTopics(ServiceImpl service);
        void DeleteTopics(IEnumerable<TopicImpl> topics);
        TopicImpl GetTopic(long topicId);
    }
}
