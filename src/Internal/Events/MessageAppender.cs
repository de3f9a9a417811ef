/*
 * Thin front end over a WritableEvent. Each method checks its arguments, asks the event to add a
 * message, a recap message or a response, and wraps the result in a new MessageFormatter through
 * which the caller fills in fields.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Test;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Events
{
    internal class MessageAppender
    {
        public MessageAppender([NotNull] WritableEvent writableEvent)
        {
            Precondition.ParameterNotNull(writableEvent, nameof(writableEvent));

            this.writableEvent = writableEvent;
        }

        [NotNull]
        public MessageFormatter AppendMessage([NotNull] Name name, [NotNull] TopicImpl topic, int? sequenceNumber)
        {
            Precondition.ParameterNotNull(name, nameof(name));
            Precondition.ParameterNotNull(topic, nameof(topic));

            return new MessageFormatter(writableEvent.AppendMessage(topic, name, sequenceNumber));
        }

        [NotNull]
        public MessageFormatter AppendRecapMessage([NotNull] TopicImpl topic, int? sequenceNumber, [CanBeNull] CorrelationID correlationId)
        {
            Precondition.ParameterNotNull(topic, nameof(topic));

            // A plain recap is the fragmented path with Fragment.NONE and no name.
            return AppendFragmentedRecapMessage(topic, correlationId, Message.Fragment.NONE, null, sequenceNumber);
        }

        [NotNull]
        public MessageFormatter AppendResponse([NotNull] Name name)
        {
            Precondition.ParameterNotNull(name, nameof(name));

            // A response is set on the event rather than appended.
            return new MessageFormatter(writableEvent.SetResponseMessage(name));
        }

        [NotNull]
        private MessageFormatter AppendFragmentedRecapMessage([NotNull] TopicImpl topic,
            [CanBeNull] CorrelationID correlationId, Message.Fragment fragmentType,
            [CanBeNull] Name name, int? sequenceNumber)
        {
            Precondition.ParameterNotNull(topic, nameof(topic));

            return new MessageFormatter(writableEvent.AppendRecapMessage(topic, correlationId,
                (RecapSubType)fragmentType, name, sequenceNumber));
        }

        private readonly WritableEvent writableEvent;
    }
}
