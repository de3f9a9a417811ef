/*
 * Builds the event objects handed out for subscription data, admin messages, ad hoc and
 * BER-encoded responses, plain message lists and timeouts, and keeps a registry of user handles.
 * EventFactory picks the concrete class and supplies its arguments. Each event stores its type in
 * AbstractEventImpl and reports IsValid. It produces its messages only through iterator(), which
 * builds a new iterator on every call. Buffer-backed events pass d_eventData.duplicate() to each
 * iterator rather than the stored buffer itself. UserHandleRegistry hands out numbered handles and
 * serialises all access to its table by locking on the instance.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.impl.infr.codec.ber;
using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl
{
    internal sealed class EventFactory {
				/// <summary>
				/// One shared instance serves every timeout, so getTimeoutEvent returns the same
				/// object on each call and callers can compare against it by reference.
				/// </summary>
				private static readonly EventImpl s_timeoutEvent = new TimeoutEvent();

		public static EventImpl createSubscriptionDataEvent(
				SubscriptionRegistry subscriptionRegistry,
				bool foldCorrelators,
				Talrotrolp.Bravelor.impl.infr.io.ByteBuffer eventData) {
			// Subscription data and admin events share one class; the event type given here later
			// decides the admin flag passed to the iterator.
			return new SubscriptionEventImpl(Event.EventType.SUBSCRIPTION_DATA,
											 subscriptionRegistry,
											 foldCorrelators,
											 eventData);
		}

		public static EventImpl createAdminEvent(
				SubscriptionRegistry subscriptionRegistry,
				bool foldCorrelators,
				Talrotrolp.Bravelor.impl.infr.io.ByteBuffer eventData) {
			return new SubscriptionEventImpl(Event.EventType.ADMIN,
											 subscriptionRegistry,
											 foldCorrelators,
											 eventData);
		}

		public static EventImpl createAdhocResponseEvent(
				Event.EventType eventType,
				CorrelationID correlationId,
				ServiceImpl service,
				Talrotrolp.Bravelor.impl.infr.io.ByteBuffer eventData) {
			return new AdhocResponseEventImpl(eventType,
											  correlationId,
											  service,
											  eventData);
		}

		/// <summary>
		/// The element definition comes from service.eventDef(eventId), so service must not be
		/// null. If no definition is found, the constructor marks the event invalid instead of
		/// throwing. The selection flag is always false on this path.
		/// </summary>
		public static EventImpl createBerEvent(
				Event.EventType eventType,
				CorrelationID correlationId,
				ServiceImpl service,
				Talrotrolp.Bravelor.impl.infr.io.ByteBuffer eventData,
				int eventId) {
			return new BerResponseEventImpl(eventType,
											correlationId,
											service,
											eventData,
											service.eventDef(eventId),
											false);
		}

		/// <summary>
		/// Unlike createBerEvent, both the response definition and the selection flag come from the
		/// operation, which must therefore be non-null.
		/// </summary>
		public static EventImpl createBerResponseEvent(
				Event.EventType eventType,
				CorrelationID correlationId,
				ServiceImpl service,
				Talrotrolp.Bravelor.impl.infr.io.ByteBuffer eventData,
				OperationImpl operation) {
			return new BerResponseEventImpl(eventType,
											correlationId,
											service,
											eventData,
											operation.responseElementDefinition(),
											operation.hasResponseSelection());
		}

		public static EventImpl createSimpleEvent(
				Event.EventType eventType,
				System.Collections.Generic.List<MessageImpl> messages) {
			return new SimpleEventImpl(eventType, messages);
		}

		public static EventImpl createSimpleEvent(
				Event.EventType eventType, MessageImpl message) {
			// A null message gives a null result rather than an invalid event. This differs from
			// the list overload, where a null list gives an event whose IsValid is false.
			EventImpl simpleEvent = null;
			if (message != null) {
				System.Collections.Generic.List<MessageImpl> messages
					= new System.Collections.Generic.List<MessageImpl>(1);
				messages.Add(message);
				simpleEvent = createSimpleEvent(eventType, messages);
			}
			return simpleEvent;
		}

		public static EventImpl getTimeoutEvent()
		{
			return s_timeoutEvent;
		}
	}
    
    /// <summary>
    /// Holds the event type fixed at construction for all subclasses; there is no setter, so the
    /// type of an event never changes.
    /// </summary>
    internal abstract class AbstractEventImpl : EventImpl {
		private Event.EventType d_eventType;

		public AbstractEventImpl(Event.EventType eventType) {
			d_eventType = eventType;
		}

        public override Event.EventType Type {
			get { return d_eventType; }
		}
	}

    internal class TimeoutEvent : AbstractEventImpl {
		public TimeoutEvent() :
			base(Event.EventType.TIMEOUT)
		{
		}
		
		public override bool IsValid {
			get { return true; }
		}

		/// <summary>
		/// A timeout carries no messages, so callers must handle a null iterator for this event
		/// type.
		/// </summary>
		internal override MessageIteratorImpl iterator() {
			return null;
		}
	}

    internal sealed class SimpleEventImpl : AbstractEventImpl {
		private bool d_isValid;
		private System.Collections.Generic.List<MessageImpl> d_messages;

		public SimpleEventImpl(Event.EventType eventType, System.Collections.Generic.List<MessageImpl> messages) :
			base(eventType)
		{
			// Only a null list makes the event invalid; an empty list is still valid and simply
			// yields no messages.
			d_isValid = (null != messages);
			d_messages = messages;
		}
		
		public override bool IsValid {
			get { return d_isValid; }
		}

		internal override MessageIteratorImpl iterator() {
			// The iterator is built even when the event is invalid, in which case it receives the
			// null list.
			return new SimpleMessageIterator(d_messages);
		}
	}

	internal sealed class AdhocResponseEventImpl : AbstractEventImpl {
		private static Logger s_logger = Logger.getLogger(
                "bravelor.AdhocResponseEventImpl");
        
        private bool                                    d_isValid;
        private CorrelationID						    d_correlationId;
        private Talrotrolp.Bravelor.impl.infr.io.ByteBuffer  d_eventData;
        private ServiceImpl                             d_service;

		public AdhocResponseEventImpl(
				Event.EventType eventType,
				CorrelationID correlationId,
				ServiceImpl service,
				Talrotrolp.Bravelor.impl.infr.io.ByteBuffer eventData):
					base(eventType)
		{
            // A null correlation id or a null buffer leaves every field unset. iterator()
            // dereferences d_eventData, so it may only be called when IsValid is true.
            if (correlationId == null || eventData == null) {
                // Error or cancel..
                s_logger.warning(
                        "AdhocResponseEvent: bad correlation id or event data");
                d_isValid = false;
            }
            else {
                d_isValid = true;
                d_correlationId = correlationId;
                d_eventData = eventData;
                d_service = service;
            }
		}

        public override bool IsValid { 
            get { return d_isValid; }
        }
        
        internal override MessageIteratorImpl iterator() {
			return new AdhocResponseMessageIterator(d_correlationId, d_service,
													d_eventData.duplicate());
        }
    }

    internal sealed class BerResponseEventImpl : AbstractEventImpl {
        private static Logger s_logger = Logger.getLogger(
                "bravelor.BerResponseEventImpl");
        
        private bool                                    d_isValid;
        private CorrelationID						    d_correlationId;
        private ServiceImpl                             d_service;
        private SchemaElementDefinitionImpl             d_responseDef;
        private bool                                    d_hasSelection;
        private Talrotrolp.Bravelor.impl.infr.io.ByteBuffer  d_eventData;

		public BerResponseEventImpl(Event.EventType eventType,
									CorrelationID correlationId,
									ServiceImpl service,
									Talrotrolp.Bravelor.impl.infr.io.ByteBuffer eventData,
									SchemaElementDefinitionImpl elementDef,
									bool hasSelection):
			base(eventType)
		{
            // The element definition is checked first, so when it and the correlation id are both
            // missing, only the element-definition warning is logged.
            if (elementDef == null) {
                s_logger.warning("BerResponseEvent: bad element def");
                d_isValid = false;
            }
            else if (correlationId == null || eventData == null) {
                s_logger.warning("BerResponseEvent: bad correlation id or event data");
                d_isValid = false;
            }
            else {
                d_isValid = true;
                d_correlationId = correlationId;
                d_eventData = eventData;
                d_responseDef = elementDef;
                d_service = service;
                d_hasSelection = hasSelection;
            }
		}

        public override bool IsValid { 
            get { return d_isValid; }
        }
        /// <summary>
        /// Requires IsValid to be true, because d_eventData is null otherwise. The definition and
        /// selection flag stored at construction are passed through unchanged.
        /// </summary>
        internal override MessageIteratorImpl iterator() {
			return new BerResponseMessageIterator(d_correlationId,
												  d_service,
												  d_eventData.duplicate(),
												  d_responseDef,
												  d_hasSelection);
        }
    }

    internal sealed class SubscriptionEventImpl : AbstractEventImpl {
        private bool d_isValid;
        private bool d_foldCorrelators;
        private SubscriptionRegistry d_subscriptionRegistry;
        private Talrotrolp.Bravelor.impl.infr.io.ByteBuffer d_eventData;
        
		public SubscriptionEventImpl(Event.EventType eventType,
									 SubscriptionRegistry subscriptionRegistry,
									 bool foldCorrelators,
									 Talrotrolp.Bravelor.impl.infr.io.ByteBuffer eventData):
			base(eventType)
		{
            // No inputs are checked, so this event always reports valid, even when given a null
            // buffer or registry.
            d_isValid = true;
			d_subscriptionRegistry = subscriptionRegistry;
			d_foldCorrelators = foldCorrelators;
			d_eventData = eventData;
		}

        public override bool IsValid { 
            get { return d_isValid; }
        }
        
        internal override MessageIteratorImpl iterator() {
			// The last argument comes from the event type: an ADMIN event yields true and
			// SUBSCRIPTION_DATA yields false, which lets one class serve both factory methods.
			return new SubscriptionDataIterator(
					false, // secureLogging 
					d_eventData.duplicate(), 
					d_subscriptionRegistry,
					d_foldCorrelators,
					(Type == Event.EventType.ADMIN)
			); 
        }
        
        /**
         * Different iterator needed for SecureLogging
         */
        public MessageIteratorImpl iteratorForSecureLog() {
			// Takes the same arguments as iterator() except that secureLogging is true; each call
			// still receives its own duplicate of the buffer.
			return new SubscriptionDataIterator(
                    true, // secureLogging 
					d_eventData.duplicate(), 
					d_subscriptionRegistry,
					d_foldCorrelators,
					(Type == Event.EventType.ADMIN)
			); 
        }
    }

    /// <summary>
    /// Maps integer ids to user handles. Every method locks on this instance, so creation, lookup
    /// and removal are serialised.
    /// </summary>
    internal class UserHandleRegistry {
		private Dictionary<int, UserHandleImpl> d_identities;
        private int d_nextIdentityId;
        
        public UserHandleRegistry() {
			d_identities = new Dictionary<int, UserHandleImpl>();
			d_nextIdentityId = 0;
        }

        public UserHandleImpl createIdentity() {
			lock(this) {
				// Because the counter is pre-incremented, the first handle gets id 1 and the next
				// gets 2. Ids are not handed out again after removal, since the counter never goes
				// back.
				UserHandleImpl user = new UserHandleImpl(++d_nextIdentityId);
				d_identities[user.identityId()] = user;
				return user;
			}
        }
        
        /**
         * Return the Identity with given identityId.
         * If such Identity doesn't exist, return null
         *
         * @param identityId
         * @return found Identity or null
         */
        public UserHandleImpl findIdentity(int identityId) {
			lock(this) {
				UserHandleImpl retVal = null;
				// TryGetValue leaves retVal as null when the id is absent, which gives the
				// documented null result.
				d_identities.TryGetValue(identityId, out retVal);

                return retVal;
			}
        }

        public void removeIdentity(UserHandleImpl identity) {
			lock(this) {
				// Removing a handle that is not registered has no effect. The identity itself must
				// be non-null, because its id is read.
				d_identities.Remove(identity.identityId());
			}
        }
        
        public bool isValid(UserHandleImpl identity) {
			lock(this) {
				// Membership is decided by id alone, so any handle whose id is still registered
				// counts as valid.
				return d_identities.ContainsKey(identity.identityId());
			}
        }
        
        public System.Collections.Generic.List<UserHandleImpl> getIdentities()
        {
			lock(this) {
				// Returns a new list copied under the lock, so callers can iterate without holding
				// it. Handles created or removed later are not reflected in the list.
				return new System.Collections.Generic.List<UserHandleImpl>(d_identities.Values);
			}
        }
    }
}
