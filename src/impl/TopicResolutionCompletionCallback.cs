/*
 * Receives the TopicInfo produced by topic resolution.
 */
using Talrotrolp.Bravelor.Internal;

namespace Talrotrolp.Bravelor.impl
{
    interface TopicResolutionCompletionCallback
    {
        void onResolutionCompletion(TopicInfo topicInfo);
    }
}
