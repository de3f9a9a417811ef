/*
 * Moves each topic between SUBSCRIBED, MAY_BE_SUBSCRIBED and NOT_SUBSCRIBED, and builds the
 * TopicSubscribed or TopicUnsubscribed admin message a transition calls for. Each handler changes
 * the state in one getAndSetState or compareAndSet call, then returns a message or null. Failover
 * marks a subscribed topic uncertain. A later subscribe confirms it silently, while timer expiry
 * or a failover error settles it to NOT_SUBSCRIBED with an unsubscribed message.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.io;
using System.Diagnostics;

namespace Talrotrolp.Bravelor.impl
{
    class TopicStateManager
    {
        private static readonly Name TOPIC_SUBSCRIBED =
               Name.GetName("TopicSubscribed");
        private static readonly Name TOPIC_UNSUBSCRIBED =
                Name.GetName("TopicUnsubscribed");


        public static MessageImpl onSubscribe(TopicImpl topic,
                                              String uts,
                                              SchemaImpl adminSchema)
        {
            // The state becomes SUBSCRIBED whatever it was before. Only a topic coming from
            // NOT_SUBSCRIBED yields a message, because MAY_BE_SUBSCRIBED is reached here only from
            // SUBSCRIBED through onFailover.
            switch (topic.getAndSetState(TopicImpl.TopicState.SUBSCRIBED))
            { 
                case TopicImpl.TopicState.SUBSCRIBED:
                case TopicImpl.TopicState.MAY_BE_SUBSCRIBED:
                    return null;
                case TopicImpl.TopicState.NOT_SUBSCRIBED:
                    return generateSubscibedMessage(topic, uts, adminSchema);
                default:
                    Trace.Fail("Invalid topic state");
                    return null;
            }
        }

        public static MessageImpl onUnsubscribe(TopicImpl topic,
                                                SchemaImpl adminSchema)
        {
            // Unsubscribing a topic that is already NOT_SUBSCRIBED reports through Trace.Fail and
            // returns null; the state is NOT_SUBSCRIBED either way.
            switch (topic.getAndSetState(TopicImpl.TopicState.NOT_SUBSCRIBED))
            {
                case TopicImpl.TopicState.SUBSCRIBED:
                case TopicImpl.TopicState.MAY_BE_SUBSCRIBED:
                    return generateUnsubscibedMessage(topic, adminSchema);
                case TopicImpl.TopicState.NOT_SUBSCRIBED:
                default:
                    Trace.Fail("Invalid topic state");
                    return null;
            }
        }

        public static void onFailover(TopicImpl topic)
        {
            // Only a SUBSCRIBED topic is marked uncertain; a topic in any other state is left as
            // it is, and no message is produced.
            topic.compareAndSet(TopicImpl.TopicState.SUBSCRIBED,
                TopicImpl.TopicState.MAY_BE_SUBSCRIBED);
        }

        public static MessageImpl onTimerExpired(TopicImpl topic,
                SchemaImpl adminSchema)
        {
            // Succeeds only if nothing has moved the topic out of MAY_BE_SUBSCRIBED since
            // onFailover. An expiring timer therefore never unsubscribes a topic that onSubscribe
            // has since confirmed.
            if (topic.compareAndSet(TopicImpl.TopicState.MAY_BE_SUBSCRIBED,
                                    TopicImpl.TopicState.NOT_SUBSCRIBED))
            {
                return generateUnsubscibedMessage(topic, adminSchema);
            }

            return null;
        }

        public static MessageImpl onFailoverError(TopicImpl topic,
                                              SchemaImpl adminSchema)
        {
            // Unlike onUnsubscribe, an already unsubscribed topic is accepted here and simply
            // returns null.
            switch (topic.getAndSetState(TopicImpl.TopicState.NOT_SUBSCRIBED))
            {
                case TopicImpl.TopicState.SUBSCRIBED:
                case TopicImpl.TopicState.MAY_BE_SUBSCRIBED:
                    return generateUnsubscibedMessage(topic, adminSchema);
                default:
                    return null;
            }
        }

        private static MessageImpl generateSubscibedMessage(TopicImpl topic,
                                                           String uts,
                                                           SchemaImpl adminSchema)
        {
            return AdminEventsUtil.createTopicStatusMessage(
                adminSchema,
                TOPIC_SUBSCRIBED,
                new CorrelationID(),
                // if topic is not allocated topicId is null
                topic.isAllocated() ? topic.topicId() : (long?)null,
                uts);
        }

        private static MessageImpl generateUnsubscibedMessage(TopicImpl topic,
                SchemaImpl adminSchema) {
		    return AdminEventsUtil.createTopicStatusMessage(
                adminSchema,
		        TOPIC_UNSUBSCRIBED,
		        new CorrelationID(),
		        topic.isAllocated() ? topic.topicId() : (long?)null,
                topic.uts());
	}
    }
}
