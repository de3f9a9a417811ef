/*
 * Receives one topic creation result by list index, with the creation message, topic and an
 * optional sequence number.
 */
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.Internal;

namespace Talrotrolp.Bravelor.impl
{
    interface TopicCreateCompletionCallback
    {
        void onCreateCompletion(int index, DetailedResult result, MessageImpl creationMessage,
                TopicImpl topic, int? sequenceNumber);
    }
}
