/*
 * Reports topic creation per topic, by index with ID, active state and optional last tick
 * sequence, and for the request as a whole.
 */
using Talrotrolp.Bravelor.Internal;

namespace Talrotrolp.Bravelor.impl.intf
{
    interface CreateTopicRequestCallbacks
    {
        void onCreateTopicsComplete(DetailedResult result);

        void onCreateTopicResult(int index, DetailedResult result, long topicId,
                bool isActive, int? lastTickSequence);
    }
}
