/*
 * Receives a topic creation result during failover, with an optional sequence number.
 */
using Talrotrolp.Bravelor.Internal;

namespace Talrotrolp.Bravelor.impl
{
    interface TopicCreateInFailoverCallback
    {
        void onCreateCompletion(DetailedResult result, TopicImpl topic, int? sequenceNumber);
    }
}
