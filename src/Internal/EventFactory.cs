/*
 * Static factory methods build the event objects for each kind of incoming data: snapshot replies,
 * subscription data and admin notices, ad hoc and BER replies, plain message lists and internal
 * callback events. Each method picks the event type and passes its arguments to the matching
 * EventImpl subclass. BER events take their element definition either from the service by event id
 * or from an operation. Timeouts reuse one shared TimeoutEvent instead of building a new object.
 * AbstractEventImpl holds the type fixed at construction, and TimeoutEvent builds on it.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.TickDelivery;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class EventFactory
    {
        public static EventImpl createSnapshotResponseEvent(bool isFinal,
			ByteBuffer payload, long apiEventOffset, CorrelationID requestCorrelationId,
			ServiceImpl service, DateTime timeReceived)
        {
		// The flag only chooses the type: isFinal true gives RESPONSE and false gives
		// PARTIAL_RESPONSE. All other arguments pass through unchanged.
		return new SnapshotResponseEventImpl(
				isFinal ?
					Event.EventType.RESPONSE
					:
					Event.EventType.PARTIAL_RESPONSE,
				payload, apiEventOffset, requestCorrelationId,
				service, timeReceived);
        }

        public static EventImpl createSubscriptionDataEvent(SubscriptionTickDeliveryInfoRegistry dataContextRegistry,
			SubscriptionTickDeliveryInfoRegistry.SnapshotFunc snapshotFunc,
			bool foldCorrelators,
			ByteBuffer eventData, DateTime timeReceived, ConnectionContext ctx)
        {
           // The caller supplies the receive time, so the event carries the moment the data
           // arrived rather than the moment it was built.
           return new SubscriptionEventImpl(Event.EventType.SUBSCRIPTION_DATA,
					dataContextRegistry, snapshotFunc,
					foldCorrelators, eventData, timeReceived, ctx);
        }

        public static EventImpl createAdminEvent(SubscriptionTickDeliveryInfoRegistry dataContextRegistry,
			SubscriptionTickDeliveryInfoRegistry.SnapshotFunc snapshotFunc,
			bool foldCorrelators,
			ByteBuffer eventData, ConnectionContext ctx)
        {
           // Admin events take no receive time and are stamped with DateTime.UtcNow when this
           // runs. Unlike data events, the time marks when the event was built, not when the bytes
           // arrived.
           return new SubscriptionEventImpl(Event.EventType.ADMIN,
					dataContextRegistry, snapshotFunc,
					foldCorrelators, eventData, DateTime.UtcNow, ctx);
        }

        public static EventImpl createAdhocResponseEvent(Event.EventType eventType,
			CorrelationID correlationId,
			ServiceImpl service, ByteBuffer eventData, RequestGuid requestGuid)
        {
            return new AdhocResponseEventImpl(eventType, correlationId, service, eventData, requestGuid);
        }

        public static EventImpl createBerEvent(Event.EventType eventType,
			CorrelationID correlationId,
			ServiceImpl service, ByteBuffer eventData, int eventId, RequestGuid requestGuid)
        {
            // The element definition is looked up on the service by eventId, and response
            // selection is always passed as false here.
            return new BerResponseEventImpl(eventType, correlationId, service, eventData,
                service.EventDef(eventId), false, requestGuid);
        }

        public static EventImpl createBerResponseEvent(Event.EventType eventType,
			CorrelationID correlationId,
			ServiceImpl service, ByteBuffer eventData, OperationImpl operation, RequestGuid requestGuid)
        {
            // Both the element definition and the response-selection flag come from the operation,
            // not from the service.
            return new BerResponseEventImpl(eventType, correlationId, service, eventData,
                operation.ResponseElementDefinition(), operation.HasResponseSelection(), requestGuid);
        }

        public static EventImpl createSimpleEvent(Event.EventType eventType,
					List<MessageImpl> messages, List<AccessCallback> accessCallbacks)
        {
            return new SimpleEventImpl(eventType, messages, accessCallbacks);
        }

        public static EventImpl createSimpleEvent(Event.EventType eventType,
			List<MessageImpl> messages)
        {
            return new SimpleEventImpl(eventType, messages);
        }

        public static EventImpl createSimpleEvent(Event.EventType eventType,
            MessageImpl message)
        {
            // A null message yields a null event rather than an empty one, so callers must check
            // the result before use.
            EventImpl event_ = null;
            if (message != null) {
                // The capacity is 1 because the list only ever wraps the single given message.
                List<MessageImpl> messages = new List<MessageImpl>(1);
                messages.Add(message);
                event_ = createSimpleEvent(eventType, messages);
            }

            return event_;
        }

        /// <summary>
        /// One instance is created once and returned by every call to getTimeoutEvent. Because all
        /// callers share it, it must not hold per-call state.
        /// </summary>
        private static readonly EventImpl s_timeoutEvent = new TimeoutEvent();
        public static EventImpl getTimeoutEvent()
        {
            return s_timeoutEvent;
        }

		public static EventImpl CreateInternalEvent(System.Collections.Generic.List<AccessCallback> accessCallbacks)
		{
			// The callback list is handed to InternalEventImpl as given; this method adds no
			// messages and sets no type.
			return new InternalEventImpl(accessCallbacks);
		}
    }

    abstract class AbstractEventImpl : EventImpl
    {
		/// <summary>
		/// Set once in the constructor and read by Type; nothing in this class changes it
		/// afterwards.
		/// </summary>
		Event.EventType d_eventType;

		public AbstractEventImpl(Event.EventType eventType)
		{
			d_eventType = eventType;
		}

		public override Event.EventType Type
		{
			get
			{
				return d_eventType;
			}
		}
    };

    /// This class defines an implementation class for the
    /// 'timeout' event.
    class TimeoutEvent : AbstractEventImpl
    {
        public TimeoutEvent()
            : base(Event.EventType.TIMEOUT)
        {
        }

        /// 'TIMEOUT' events do not contain any message, so this
        /// always returns null.
        internal override IMessageIterator iterator()
        {
            return null;
        }

        /// This override supports the ability under .Net to test the
        /// 'truthiness' of an Event object and treat it as being in
        /// either a 'true' or a 'false' state.  Specifically in this
        /// object this will always return true.
        ///
        /// return Always returns true.
        public override bool IsValid {
            get {
                return true;
            }
        }
	};
} // END namespace Talrotrolp.Bravelor.Internal
