/*
 * Checks that an event is the library's writable kind and hands it to a MessageAppender. Each
 * Append method then forwards to that appender and returns the IMessageFormatter it gives; topics
 * are first checked to be the library's own TopicImpl.
 */
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Test;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// Adds messages to an event that Service.CreatePublishEvent or Service.CreateResponseEvent
    /// returned, and returns the formatter that fills each.
    /// </summary>
    public class EventFormatter
    {
        private readonly MessageAppender d_appender;

        public EventFormatter(Event @event)
        {
            // The text passed here describes the case of an event that was built some other way.
            WritableEvent writableEvent = Guard.CastToInternal<WritableEvent>(
                @event, "The event was not created by Service.CreatePublishEvent or Service.CreateResponseEvent.");
            d_appender = new MessageAppender(writableEvent);
        }

        public IMessageFormatter AppendMessage(Name name, Topic topic, int? sequenceNumber)
        {
            return d_appender.AppendMessage(name, CastTopic(topic), sequenceNumber);
        }

        public IMessageFormatter AppendRecapMessage(Topic topic, int? sequenceNumber, CorrelationID correlationId)
        {
            return d_appender.AppendRecapMessage(CastTopic(topic), sequenceNumber, correlationId);
        }

        public IMessageFormatter AppendResponse(Name name)
        {
            return d_appender.AppendResponse(name);
        }

        /// <summary>
        /// Used by both Append methods that take a topic; AppendResponse takes none and skips it.
        /// </summary>
        private static TopicImpl CastTopic(Topic topic)
        {
            return Guard.CastToInternal<TopicImpl>(topic, "The topic was not created by this library.");
        }
    }
}
