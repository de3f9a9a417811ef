/*
 * Defines three event types that differ in where their messages come from: SimpleEventImpl walks
 * an in-memory list of MessageImpl, InternalEventImpl is an ADMIN event with no messages, and
 * SnapshotResponseEventImpl hands a payload buffer and offset to SnapshotResponseEventIterator.
 * All three derive from AbstractEventImpl and report IsValid as true. The first two also keep a
 * list of AccessCallback objects, which InvokeAccessCallbacks runs in the order they were
 * appended. SimpleEventImpl can pass its callback list on to a new internal event through
 * EventFactory.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class SimpleEventImpl : AbstractEventImpl
    {
        private readonly List<MessageImpl> d_messages;
        private readonly List<AccessCallback> d_accessCallbacks;

        /// <summary>
        /// The list is stored as given, not copied, so appendMessage adds to the caller's list, and
        /// later changes by the caller show up in this event.
        /// </summary>
        public SimpleEventImpl (Event.EventType eventType, List<MessageImpl> messages)
            : base(eventType)
        {
            Precondition.ParameterNotNull(messages, "messages");
            d_messages = messages;
            d_accessCallbacks = new List<AccessCallback>();
        }

        /// <summary>
        /// Starts with empty message and callback lists, so IsEmpty is true and HasCallbacks is
        /// false until something is appended.
        /// </summary>
        public SimpleEventImpl (Event.EventType eventType)
            : base(eventType)
        {
            d_messages = new List<MessageImpl>();
            d_accessCallbacks = new List<AccessCallback>();
        }

        public SimpleEventImpl (Event.EventType eventType,
                                List<MessageImpl> messages, 
                                List<AccessCallback> accessCallbacks)
            : base(eventType)
        {
            Precondition.ParameterNotNull(messages, "messages");
            Precondition.ParameterNotNull(accessCallbacks, "accessCallbacks");
            d_messages = messages;
            d_accessCallbacks = accessCallbacks;
        }

        override public bool IsValid
        {
            get
            {
                return true;
            }
        }

        internal override IMessageIterator iterator ()
        {
            // Each call builds a fresh SimpleMessageIterator from d_messages.
            return new SimpleMessageIterator(d_messages);
        }
        
        public void appendMessage (MessageImpl msg)
        {
            d_messages.Add(msg);
        }

        public void AppendAccessCallback(AccessCallback callback)
        {
            d_accessCallbacks.Add(callback);
        }

        public void AppendAccessCallbacks(IList<AccessCallback> callbacks)
        {
            // A null list is rejected before any callback is added; the elements are then appended
            // one at a time, keeping their order.
            Precondition.ParameterNotNull(callbacks, "callbacks");
            foreach (AccessCallback cb in callbacks)
            {
                AppendAccessCallback(cb);
            }
        }

        /// <summary>
        /// Runs every stored callback in append order; an exception thrown by one callback stops
        /// all the callbacks after it.
        /// </summary>
        public override void InvokeAccessCallbacks()
        {
            foreach (AccessCallback cb in d_accessCallbacks)
            {
                cb.Invoke();
            }
        }

        public bool IsEmpty
        {
            get
            {
                return d_messages.Count == 0;
            }
        }

        public bool HasCallbacks
        {
            get
            {
                return d_accessCallbacks.Count > 0;
            }
        }

        /// <summary>
        /// Passes the d_accessCallbacks list object itself to EventFactory; no copy is made here.
        /// </summary>
        public EventImpl CreateInternalEventWithCallbacks()
        {
            return EventFactory.CreateInternalEvent(d_accessCallbacks);
        }
    }

    internal sealed class InternalEventImpl : AbstractEventImpl
    {
        private List<AccessCallback> d_accessCallbacks;
        
        public InternalEventImpl() : 
            base(Event.EventType.ADMIN)
        {
            d_accessCallbacks = new List<AccessCallback>();
        }

        /// <summary>
        /// Stores the given list itself, so callbacks appended later go into the caller's list.
        /// </summary>
        public InternalEventImpl(List<AccessCallback> accessCallbacks) :
            base(Event.EventType.ADMIN)
        {
            d_accessCallbacks = accessCallbacks;
        }
                
        public void AppendAccessCallback(AccessCallback cb)
        {
            d_accessCallbacks.Add(cb);
        }

        /// <summary>
        /// No messages exist, so null is returned instead of an iterator, and callers must check
        /// for it before iterating.
        /// </summary>
        internal override IMessageIterator iterator ()
        {
            return null;
        }

        override public bool IsValid
        {
            get
            {
                return true;
            }
        }

        override public void InvokeAccessCallbacks()
        {
            foreach (AccessCallback cb in d_accessCallbacks)
            {
                cb.Invoke();
            }
        }        

        override public bool IsInternal
        {
            get
            {
                return true;
            }
        }
    }

    internal class SnapshotResponseEventImpl : AbstractEventImpl {
        readonly ByteBuffer d_payload;
        readonly long d_apiEventOffset;
        readonly CorrelationID d_requestCorrelationId;
        readonly ServiceImpl d_service;
        readonly DateTime d_timeReceived;

        public SnapshotResponseEventImpl(Event.EventType eventType, ByteBuffer payload, long apiEventOffset,
            CorrelationID requestCorrelationId,
            ServiceImpl service, DateTime timeReceived)
            : base(eventType)
        {
            d_payload = payload;
            d_apiEventOffset = apiEventOffset;
            d_requestCorrelationId = requestCorrelationId;
            d_service = service;
            d_timeReceived = timeReceived;
        }

        public override bool IsValid =>  true;

        /// <summary>
        /// Every call gets a separate iterator over a duplicate of the payload, not the stored
        /// buffer, starting at d_apiEventOffset and carrying the request's correlation ID, service
        /// and receive time.
        /// </summary>
        internal override IMessageIterator iterator() =>
            new SnapshotResponseEventIterator(d_payload.Duplicate(), d_apiEventOffset, d_requestCorrelationId, d_service, d_timeReceived);
    }
}
