/*
 * Gives applications one session surface that forwards starting, stopping, event polling, service
 * opening, authorization, token and identity calls to the ISessionImpl returned by the abstract
 * sessionImpl(), and routes events to per-event-type handlers. Subclasses call Init, which picks a
 * handler (a dispatcher back into this object for async sessions, null otherwise) and hands it,
 * with the options and dispatcher, to the abstract InitImpl. The handler table has one slot per
 * Event.EventType value. SetEventHandler fills it under a lock, while DispatchEvent reads it
 * without locking, so each slot is a volatile field. Several request methods create a
 * CorrelationID when none is given and return it, so callers can match replies or cancel requests.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.SessionImplementation;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor
{
    public abstract class AbstractSession : IAbstractSession, IDisposable
    {
        /// <summary>
        /// Passed unchanged to ISessionImpl.Stop; the parameterless Stop, and so Dispose, use SYNC.
        /// </summary>
        public enum StopOption
        {
            SYNC = 0, ASYNC = 1
        }

        /// <summary>
        /// C# does not allow array elements to be volatile, so each table slot is a small object
        /// with a volatile field. This lets DispatchEvent see handler writes made under the lock by
        /// other threads without taking the lock itself.
        /// </summary>
        class VolatileHandler
        {
            public volatile ISessionEventHandler d_handler;
        }

        /// <summary>
        /// Indexed by Event.getOrderOfEventType; the array object itself is also the lock taken for
        /// writes.
        /// </summary>
        private VolatileHandler[] d_eventHandlers;

        protected AbstractSession()
        {
            // Sized to the number of EventType enum values, so every index from
            // getOrderOfEventType must fall below that count. Every slot starts with a null
            // handler, meaning events of that type are dropped by DispatchEvent.
            d_eventHandlers = new VolatileHandler[(int)System.Enum.GetValues(typeof(Event.EventType)).Length];
            for ( int idx = 0; idx < d_eventHandlers.Length; ++idx ) {
                d_eventHandlers[idx] = new VolatileHandler();
            }
        }

        /// <summary>
        /// Every public operation below goes through this, so it must return a usable
        /// implementation before any of them is called.
        /// </summary>
        abstract internal ISessionImpl sessionImpl();

        public string SessionName
        {
            get
            {
                return this.sessionImpl().SessionName;
            }
        }

        public bool Start()
        {
            return this.sessionImpl().Start();
        }

        public void StartAsync()
        {
            this.sessionImpl().StartAsync();
        }

        public void Stop()
        {
            this.Stop(StopOption.SYNC);
        }

        public void Stop(StopOption stopOption)
        {
            this.sessionImpl().Stop(stopOption);
        }

        public Event NextEvent()
        {
            return this.sessionImpl().NextEvent();
        }

        public Event NextEvent(long timeoutMillis)
        {
            return this.sessionImpl().NextEvent(timeoutMillis);
        }

        public Event TryNextEvent()
        {
            return this.sessionImpl().TryNextEvent();
        }

        public CorrelationID OpenServiceAsync(string serviceName)
        {
            // The freshly created id is returned so the caller can match the events that later
            // arrive for this service.
            CorrelationID correlationId = new CorrelationID();
            this.sessionImpl().OpenServiceAsync(serviceName, correlationId);
            return correlationId;
        }

        public void OpenServiceAsync(string serviceName, CorrelationID correlationId)
        {
            this.sessionImpl().OpenServiceAsync(serviceName, correlationId);
        }


        public bool OpenService(string serviceName)
        {
            // This id is never returned; success is only whether the implementation gave back a
            // non-null result.
            CorrelationID correlationId = new CorrelationID();
            return this.sessionImpl().OpenService(serviceName, correlationId) != null;
        }

        public Service GetService(string serviceName)
        {
            return this.sessionImpl().GetService(serviceName);
        }
        
        public CorrelationID SendAuthorizationRequest(Request authorizationRequest, Identity identity, CorrelationID correlationId)
        {
            // Passes a null event queue and a null label to the five-argument overload, which
            // replaces a null correlation id.
            return SendAuthorizationRequest(authorizationRequest, identity, null, correlationId, null);
        }

        [Obsolete("Deprecated since 3.3.0.0. Use SendAuthorizationRequest(Request,Identity,CorrelationID) instead.")]
        public CorrelationID SendAuthorizationRequest(Request authorizationRequest, UserHandle userHandle, CorrelationID correlationId)
        {
            // The cast to Identity makes overload resolution pick the Identity version; without it
            // this call would select itself and recurse without end.
            return SendAuthorizationRequest(authorizationRequest, (Identity)userHandle, correlationId);
        }

        public CorrelationID SendAuthorizationRequest(Request authorizationRequest, Identity identity, CorrelationID correlationId,
            string requestLabel)
        {
            return this.SendAuthorizationRequest(authorizationRequest, identity, null, correlationId, requestLabel);
        }

        [Obsolete("Deprecated since 3.3.0.0. Use SendAuthorizationRequest(Request,Identity,CorrelationID,string) instead.")]
        public CorrelationID SendAuthorizationRequest(Request authorizationRequest, UserHandle userHandle, CorrelationID correlationId,
            string requestLabel)
        {
            return this.SendAuthorizationRequest(authorizationRequest, (Identity)userHandle, correlationId, requestLabel);
        }

        public CorrelationID SendAuthorizationRequest(Request request, Identity identity, IEventQueue eventQueue,
            CorrelationID correlationId)
        {
            return this.SendAuthorizationRequest(request, identity, eventQueue, correlationId, null);
        }

        [Obsolete("Deprecated since 3.3.0.0. Use SendAuthorizationRequest(Request,Identity,IEventQueue,CorrelationID) instead.")]
        public CorrelationID SendAuthorizationRequest(Request request, UserHandle userHandle, IEventQueue eventQueue,
            CorrelationID correlationId)
        {
            return this.SendAuthorizationRequest(request, (Identity)userHandle, eventQueue, correlationId);
        }

        public CorrelationID SendAuthorizationRequest(Request request, Identity identity, IEventQueue eventQueue,
            CorrelationID correlationId, string requestLabel)
        {
            
            // A null id is replaced so the caller always gets back an id usable with Cancel.
            if (correlationId == null) {
                correlationId = new CorrelationID();
            }
            // A null queue stays null here; see GetEventQueueImpl.
            EventQueueImpl queueImpl = GetEventQueueImpl(eventQueue);
            // The casts require the request and identity to be this library's RequestImpl and
            // UserHandleImpl types.
            this.sessionImpl().SendAuthorizationRequest((RequestImpl)request, (UserHandleImpl)identity, queueImpl, correlationId, requestLabel);
            return correlationId;
        }

        [Obsolete("Deprecated since 3.3.0.0. Use SendAuthorizationRequest(Request,UserHandle,EventQueue,CorrelationID,string) instead.")]
        public CorrelationID SendAuthorizationRequest(Request request, UserHandle userHandle, IEventQueue eventQueue,
            CorrelationID correlationId, string requestLabel)
        {
            return this.SendAuthorizationRequest(request, (Identity)userHandle, eventQueue, correlationId, requestLabel);
        }

        public void Cancel(CorrelationID correlationId)
        {
            // A null label is passed, as in the list overload below.
            this.sessionImpl().Cancel(correlationId, null);
        }

        public void Cancel(CorrelationID correlationId, string requestLabel)
        {
            this.sessionImpl().Cancel(correlationId, requestLabel);
        }

        public void Cancel(IList<CorrelationID> correlators)
        {
            this.sessionImpl().Cancel(correlators, null);
        }

        public void Cancel(IList<CorrelationID> correlators, string requestLabel)
        {
            this.sessionImpl().Cancel(correlators, requestLabel);
        }

        internal void SetEventHandler(ISessionEventHandler handler, Event.EventType eventType)
        {
            // Only this per-type overload rejects a null handler; the all-types overload below
            // accepts null and so clears every slot.
            if( handler == null) {
                throw new System.ArgumentException("Event handler cannnot be null.");
            }

            lock(d_eventHandlers) {
                int idx = Event.getOrderOfEventType(eventType);
                // A per-type handler may only replace an existing one. A slot stays null until the
                // all-types overload has stored a non-null handler, so on a session where that
                // never happened this throws.
                if(d_eventHandlers[idx].d_handler == null) {
                    throw new System.ArgumentException("Event handler can't be set on a synchronous session");
                }
                d_eventHandlers[idx].d_handler = handler;
            }
        }

        internal void SetEventHandler(ISessionEventHandler handler)
        {
            lock(d_eventHandlers) {
                for( int i = 0; i < d_eventHandlers.Length; ++i ) {
                     // Overwrites every slot, including types that earlier got their own handler
                     // through the per-type overload.
                     d_eventHandlers[i].d_handler = handler;
                }
            }
        }

        protected void DispatchEvent(Event eventObj)
        {
            Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.Guard.ParameterNotNull(eventObj, "eventObj");

            int idx = Event.getOrderOfEventType(eventObj.Type);
            // Read without the lock; the volatile field makes the latest handler stored under the
            // lock visible here.
            ISessionEventHandler handler = d_eventHandlers[idx].d_handler;
            // With no handler for this event type the event is silently discarded.
            if(handler != null) {
                handler.ProcessEvent(eventObj);
            }
        }

        protected void Init(SessionOptions sessionOptions, EventDispatcher eventDispatcher,
            bool isAsyncSession)
        {
            if (sessionOptions == null)
            {
                // A null options object is replaced by default SessionOptions.
                sessionOptions = new SessionOptions();
            }

            ISessionEventHandler sessionEventHandler;
            if( isAsyncSession) {
                // The dispatcher routes each event back through DispatchEvent, so the per-type
                // table decides the handler at delivery time.
                sessionEventHandler = new SessionEventHandlerDispatcher(this);
            } else {
                sessionEventHandler = null;
            }

            EventDispatcherImpl eventDispatcherImpl = null;
            // The dispatcher is optional; without one the implementation receives null.
            if (eventDispatcher != null)
            {
                eventDispatcherImpl = eventDispatcher.dispatcherImpl();
            }

            this.InitImpl(
                sessionOptions.impl(), sessionEventHandler, eventDispatcherImpl);
        }

        public CorrelationID GenerateToken(string userId, string ipAddress, CorrelationID correlationId,
            IEventQueue eventQueue)
        {
            if (correlationId == null)
            {
                correlationId = new CorrelationID();
            }
            var eventQueueImpl = GetEventQueueImpl(eventQueue);
            sessionImpl().GenerateToken(userId, ipAddress, correlationId, eventQueueImpl);
            return correlationId;
        }

        public CorrelationID GenerateToken(CorrelationID correlationId, IEventQueue eventQueue)
        {
            if (correlationId == null)
            {
                correlationId = new CorrelationID();
            }
            var eventQueueImpl = GetEventQueueImpl(eventQueue);
            // This overload sends a null user id and IP address, unlike the four-argument one.
            sessionImpl().GenerateToken(null, null, correlationId, eventQueueImpl);
            return correlationId;
        }

        public CorrelationID GenerateToken(CorrelationID correlationId)
        {
            return GenerateToken(correlationId, null);
        }

        public CorrelationID GenerateToken()
        {
            // A new id is made here, so the null check in the two-argument overload never fires on
            // this path.
            return GenerateToken(new CorrelationID(), null);
        }

        public CorrelationID GenerateAuthorizedIdentity(AuthOptions authOptions, CorrelationID cid = null)
        {
            if (authOptions == null)
            {
                throw new ArgumentNullException(nameof(authOptions));
            }
            // Returned so it can later be passed to GetAuthorizedIdentity, which looks up the
            // identity by correlation id.
            CorrelationID requestCid = cid ?? new CorrelationID();
            sessionImpl().GenerateAuthorizedIdentity(authOptions, requestCid);
            return requestCid;
        }

        public Identity GetAuthorizedIdentity(CorrelationID cid = null)
        {
            var identity = sessionImpl().GetIdentity(cid);
            // Both failures throw InvalidOperationException rather than returning null, so any
            // non-null result is an authorized identity.
            if (identity == null)
            {
                throw new InvalidOperationException("Identity not found.");
            }
            if (!identity.IsAuthorized())
            {
                throw new InvalidOperationException("Identity is not authorized.");
            }
            return identity;
        }

        public Identity CreateIdentity()
        {
            return this.sessionImpl().CreateIdentity();
        }

        [Obsolete("Deprecated since 3.3.0.0. Use CreateIdentity() instead.")]
        public UserHandle CreateUserHandle()
        {
            return CreateIdentity();
        }

        internal static EventQueueImpl GetEventQueueImpl([CanBeNull] IEventQueue iQueue)
        {
            EventQueueImpl queueImpl = null;
            // A null queue yields null. Any other queue is passed to Guard.CastToInternal as an
            // EventQueue, with a message naming its runtime type, and that queue's impl() is
            // returned.
            if (iQueue != null)
            {
                queueImpl = Talrotrolp.Bravelor.Internal.Infrastructure.Utilities.Guard.CastToInternal<EventQueue>(
                    iQueue,
                    $"Unexpected {nameof(IEventQueue)} type: '{iQueue.GetType()}'.").impl();
            }
            return queueImpl;
        }

        /// <summary>
        /// Receives the options implementation, the handler chosen by Init (null for sync sessions)
        /// and the optional dispatcher implementation.
        /// </summary>
        abstract internal void InitImpl(SessionOptionsImpl sessionOptions,
            ISessionEventHandler handler, EventDispatcherImpl dispatcher);
            
        #region SessionEventHandlerDispatcher

        /// <summary>
        /// Lets the implementation hold a single handler while the choice of the real handler stays
        /// in this session's table, so per-type handlers set after Init still take effect.
        /// </summary>
        class SessionEventHandlerDispatcher : ISessionEventHandler
        {
            public SessionEventHandlerDispatcher(AbstractSession enclosingInstance)
            {
                d_enclosingInstance = enclosingInstance;
                return;
            }

            public void ProcessEvent(Event eventObj)
            {
                d_enclosingInstance.DispatchEvent(eventObj);
            }

            AbstractSession d_enclosingInstance;
        };

        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Uses the synchronous stop option through the parameterless Stop.
            this.Stop();
            System.GC.SuppressFinalize(this);
        }

        #endregion
    }
}
