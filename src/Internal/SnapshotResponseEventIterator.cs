/*
 * Builds at most one message from a snapshot response payload. The constructor parses the tick
 * header at the given offset, looks up the event definition for the tick id, builds the
 * subscription data element from it and wraps the result with the request's correlation ID and
 * time received. Any failure along the way leaves no message, so IsValid is false. Next discards
 * the message and returns false, so iteration yields a single message at most.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal class SnapshotResponseEventIterator : Talrotrolp.Bravelor.Internal.Interfaces.IMessageIterator
    {
        private static readonly Talrotrolp.Bravelor.Internal.Logging.Logger Logger = LoggerCreator.CreateUnscoped("SnapshotResponseEventIterator");
        private MessageImpl d_currMessageImpl;

        public SnapshotResponseEventIterator(ByteBuffer payload, long apiEventOffset, CorrelationID requestCorrelationId, 
                                            ServiceImpl service,
                                            DateTime timeReceived)
        {
            // A null message marks the iterator invalid; each early return below leaves it that
            // way.
            this.d_currMessageImpl = null;

            var dataMsgIter = new Infrastructure.Messages.SubscriptionDataMsgIterator(
                                            new ByteBufferInputStream(payload),
                                             false, // skipHeaderTickElements
                                             apiEventOffset);
            if (!dataMsgIter.isValid())
            {
                Logger.Warning("Failed to parse tick header");
                return;
            }

            var tickHeader = dataMsgIter.tickHeader();
            Logger.Verbose("Processing tick (id: {0}; format: {1}) and creating snapshot response for correlation id: {2}",
                tickHeader.tickId(), tickHeader.formatCode(), requestCorrelationId);
            // A null result means the service has no definition for this tick id, so no message is
            // produced.
            var eventDef = service.EventDef(tickHeader.tickId());
            if (eventDef == null)
            {
                Logger.Verbose("Failed to find event definition for tick id: {0}", tickHeader.tickId());
                return;
            }
            // This can return null as well, and then the iterator stays invalid.
            var subscriptionDataOperation = TickParsingTools.CreateSubscriptionDataElement(eventDef, dataMsgIter, payload);
            if (subscriptionDataOperation != null)
            {
                var messageImpl = new MessageImpl(subscriptionDataOperation, requestCorrelationId, timeReceived);
                this.d_currMessageImpl = messageImpl;
            }
        }

        public bool IsValid
        {
            get => d_currMessageImpl != null;
        }

        /// <summary>
        /// The current message is dropped, so IsValid turns false and Value returns null
        /// afterwards.
        /// </summary>
        public bool Next()
        {
            this.d_currMessageImpl= null;
            return false;
        }

        public MessageImpl Value()
        {
            return d_currMessageImpl;
        }
    }
}
