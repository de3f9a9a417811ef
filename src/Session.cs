/*
 * Exposes the client session's public API as a thin layer over an internal session implementation,
 * which a shared static factory builds during construction. Each public overload fills in defaults
 * (a null identity, event queue or label, a fresh correlation ID, or fail-on-first-error mode) and
 * passes the call on to one full overload. That overload casts the public types to internal ones
 * and calls the object returned by sessionImpl(). An optional user event handler is wrapped so the
 * implementation sees an ISessionEventHandler and the handler gets the owning Session with each
 * event. Subscription status integers from the implementation are cast straight to the nested
 * SubscriptionStatus enum.
 */
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.SessionImplementation;
using System;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor
{
    public class Session : AbstractSession, ISession
    {
        /// <summary>
        /// GetSubscriptionStatus and GetSubscriptions cast the implementation's integers directly
        /// to this enum, so each number here must match that source. An integer outside 0 to 4
        /// still casts and yields an unnamed enum value.
        /// </summary>
        public enum SubscriptionStatus
        {
            SUBSCRIBING = 0,
            WAITING_FOR_MESSAGES = 1,
            RECEIVING_MESSAGES = 2,
            UNSUBSCRIBED = 3,
            RESUBSCRIBING = 4
        }
     
        #region PUBLIC FUNCTIONS

        /// <summary>
        /// Passes null options and a null dispatcher to the inherited Init with the handler flag
        /// off, and registers no event handler.
        /// </summary>
        public Session ( )
        {
            Init( null, null, false );
        }

        public Session ( SessionOptions sessionOptions )
        {
            Init( sessionOptions, null, false );
        }

        public Session ( SessionOptions sessionOptions, EventHandler handler )
            : this( sessionOptions, handler, null )
        {
        }

        /// <summary>
        /// Init runs first, with a flag saying whether a handler was given. Only afterwards is the
        /// handler wrapped and registered, and only when it is not null, so a null handler leaves
        /// the session without one.
        /// </summary>
        public Session ( SessionOptions sessionOptions, EventHandler handler, EventDispatcher dispatcher )
        {
            bool hasEventHandler = ( handler != null );
            Init( sessionOptions, dispatcher, hasEventHandler );

            if ( hasEventHandler )
            {
                var wrapper = new EventHandlerWrapper( this, handler );
                SetEventHandler( wrapper );
            }
        }

        /// <summary>
        /// Receives the internal options, handler and dispatcher and stores whatever the static
        /// factory builds in d_sessionImpl, which every other operation in this class reaches
        /// through sessionImpl().
        /// </summary>
        internal override void InitImpl ( SessionOptionsImpl sessionOptions, ISessionEventHandler handler, EventDispatcherImpl dispatcher )
        {
            d_sessionImpl = d_implFactory.Create( sessionOptions, handler, dispatcher );
        }

        /// <summary>
        /// A null correlationId is replaced by a new one before the template is cast to
        /// RequestTemplateImpl and sent. The ID actually used is returned so the caller can match
        /// replies, and an ID the caller supplies is passed through and returned unchanged.
        /// </summary>
        public CorrelationID SendRequest(RequestTemplate requestTemplate, CorrelationID correlationId )
        {
            if ( correlationId == null )
            {
                correlationId = new CorrelationID();
            }
            sessionImpl().SendRequestTemplate( (RequestTemplateImpl)requestTemplate, correlationId );
            return correlationId;
        }

        public CorrelationID SendRequest( RequestTemplate requestTemplate )
        {
            return SendRequest( requestTemplate, null );
        }

        /// <summary>
        /// Delegates template creation to the implementation and casts the identity to
        /// UserHandleImpl; the two-argument overload below passes null for the identity.
        /// </summary>
        public RequestTemplate createSnapshotRequestTemplate( String subscriptionString, CorrelationID statusCid, Identity identity )
        {
            return sessionImpl().CreateSnapshotRequestTemplate( subscriptionString, statusCid, (UserHandleImpl)identity );
        }

        public RequestTemplate createSnapshotRequestTemplate( String subscriptionString, CorrelationID statusCid )
        {
            return createSnapshotRequestTemplate( subscriptionString, statusCid, null );
        }

        internal override ISessionImpl sessionImpl()
        {
            return d_sessionImpl;
        }

        public void Subscribe ( IList<Subscription> subscriptionList )
        {
            Subscribe( subscriptionList, null, null );
        }

        public void Subscribe ( IList<Subscription> subscriptionList, String requestLabel )
        {
            Subscribe( subscriptionList, null, requestLabel );
        }

        public void Subscribe ( IList<Subscription> subscriptionList, Identity identity )
        {
            Subscribe( subscriptionList, identity, null );
        }

        /// <summary>
        /// Obsolete overload for UserHandle callers; the handle is cast to Identity and then
        /// follows the same path as the Identity overload.
        /// </summary>
        [Obsolete( "Deprecated since 3.3.0.0. Use Subscribe(IList<Subscription>,Identity) instead." )]
        public void Subscribe ( IList<Subscription> subscriptionList, UserHandle userHandle )
        {
            Subscribe( subscriptionList, (Identity)userHandle );
        }

        /// <summary>
        /// Uses FailOnFirstError and drops the returned preprocessing-error list. The void
        /// overloads above route here, so callers who want the errors must pass a mode explicitly.
        /// </summary>
        public void Subscribe (IList<Subscription> subscriptionList, Identity identity, String requestLabel)
        {
            Subscribe(subscriptionList, identity, requestLabel, SubscriptionPreprocessMode.FailOnFirstError);
        }

        [Obsolete( "Deprecated since 3.3.0.0. Use Subscribe(IList<Subscription>,Identity,string) instead." )]
        public void Subscribe ( IList<Subscription> subscriptionList, UserHandle userHandle, String requestLabel )
        {
            Subscribe( subscriptionList, (Identity)userHandle, requestLabel );
        }
        
        public IList<SubscriptionPreprocessError> Subscribe(IList<Subscription> subscriptionList, SubscriptionPreprocessMode mode)
        {
            return Subscribe(subscriptionList, null, null, mode);
        }

        public IList<SubscriptionPreprocessError> Subscribe(IList<Subscription> subscriptionList, string requestLabel, SubscriptionPreprocessMode mode)
        {
            return Subscribe(subscriptionList, null, requestLabel, mode);
        }

        public IList<SubscriptionPreprocessError> Subscribe(IList<Subscription> subscriptionList, Identity identity, SubscriptionPreprocessMode mode)
        {
            return Subscribe(subscriptionList, identity, null, mode);
        }

        /// <summary>
        /// Every Subscribe overload ends here. The identity is cast to UserHandleImpl, and the
        /// implementation's error list, shaped by the chosen mode, is returned as is.
        /// </summary>
        public IList<SubscriptionPreprocessError> Subscribe(IList<Subscription> subscriptionList, Identity identity, String requestLabel, SubscriptionPreprocessMode mode)
        {
            return sessionImpl().Subscribe(subscriptionList, (UserHandleImpl)identity, requestLabel, mode);
        }

        /// <summary>
        /// Overloads without a resubId pass null for it to the implementation, and those with one
        /// pass the integer. The void forms use FailOnFirstError and discard the error list.
        /// </summary>
        public void Resubscribe(IList<Subscription> subscriptionList)
        {
            Resubscribe(subscriptionList, null);
        }

        public void Resubscribe(IList<Subscription> subscriptionList, string requestLabel)
        {
            Resubscribe(subscriptionList, requestLabel, SubscriptionPreprocessMode.FailOnFirstError);
        }

        public void Resubscribe(IList<Subscription> subscriptionList, int resubId)
        {
            Resubscribe(subscriptionList, resubId, null);
        }

        public void Resubscribe(IList<Subscription> subscriptionList, int resubId, string requestLabel)
        {
            Resubscribe(subscriptionList, resubId, requestLabel, SubscriptionPreprocessMode.FailOnFirstError);
        }

        public IList<SubscriptionPreprocessError> Resubscribe(IList<Subscription> subscriptionList, SubscriptionPreprocessMode mode)
        {
            return Resubscribe(subscriptionList, null, mode);
        }

        /// <summary>
        /// No resubscription ID is given here, so null goes to the implementation in that argument.
        /// </summary>
        public IList<SubscriptionPreprocessError> Resubscribe(IList<Subscription> subscriptionList, string requestLabel, SubscriptionPreprocessMode mode)
        {
            return sessionImpl().Resubscribe(subscriptionList, null, requestLabel, mode);
        }

        public IList<SubscriptionPreprocessError> Resubscribe(IList<Subscription> subscriptionList, int resubId, SubscriptionPreprocessMode mode)
        {
            return Resubscribe(subscriptionList, resubId, null, mode);
        }

        public IList<SubscriptionPreprocessError> Resubscribe(IList<Subscription> subscriptionList, int resubId, string requestLabel, SubscriptionPreprocessMode mode)
        {
            return sessionImpl().Resubscribe(subscriptionList, resubId, requestLabel, mode);
        }

        [Obsolete("Deprecated as of 3.2.2 and use Cancel(CorrelationID) instead")]
        public void Unsubscribe ( CorrelationID correlationId )
        {
            Cancel( correlationId );
        }

        public void Unsubscribe ( IList<Subscription> subscriptionList )
        {
            Unsubscribe( subscriptionList, null );
        }

        /// <summary>
        /// Collects the correlation IDs of the subscriptions in list order and cancels them in a
        /// single call that carries the request label; an empty list yields an empty cancel list.
        /// The Guard check runs before Count is read.
        /// </summary>
        public void Unsubscribe ( IList<Subscription> subscriptionList, String requestLabel )
        {
            Guard.ParameterNotNull( subscriptionList, nameof(subscriptionList) );
            int count = subscriptionList.Count;
            List<CorrelationID> correlationList = new List<CorrelationID>( subscriptionList.Count );

            for ( int i = 0; i < count; ++i )
            {
                correlationList.Add( subscriptionList[ i ].CorrelationID );
            }            
            
            Cancel( correlationList, requestLabel );
        }      

        /// <summary>
        /// Casts the implementation's integer status for this ID to the nested enum with no range
        /// check.
        /// </summary>
        public SubscriptionStatus GetSubscriptionStatus(CorrelationID correlationId )
        {
            return (SubscriptionStatus)sessionImpl().SubscriptionStatus( correlationId );
        }

        public String GetSubscriptionString(CorrelationID correlationId )
        {
            return sessionImpl().SubscriptionString( correlationId );
        }

        public CorrelationID SendRequest(Request request, CorrelationID correlationId )
        {
            return SendRequest( request, null, null, correlationId, null );
        }

        public CorrelationID SendRequest(Request request, CorrelationID correlationId, String requestLabel )
        {
            return SendRequest( request, null, null, correlationId, requestLabel );
        }

        public CorrelationID SendRequest(Request request, Identity identity, CorrelationID correlationId )
        {
            return SendRequest( request, identity, null, correlationId, null );
        }

        [Obsolete( "Deprecated since 3.3.0.0. Use SendRequest(Request,Identity,CorrelationID) instead." )]
        public CorrelationID SendRequest ( Request request, UserHandle userHandle, CorrelationID correlationId )
        {
            return SendRequest( request, (Identity)userHandle, correlationId );
        }

        public CorrelationID SendRequest (Request request, Identity identity, CorrelationID correlationId, String requestLabel)
        {
            return SendRequest( request, identity, null, correlationId, requestLabel );
        }

        [Obsolete( "Deprecated since 3.3.0.0. Use SendRequest(Request,Identity,CorrelationID,string) instead." )]
        public CorrelationID SendRequest ( Request request, UserHandle userHandle, CorrelationID correlationId, String requestLabel )
        {
            return SendRequest( request, (Identity)userHandle, correlationId, requestLabel );
        }

        public CorrelationID SendRequest ( Request request, IEventQueue eventQueue, CorrelationID correlationId )
        {
            return SendRequest( request, null, eventQueue, correlationId, null );
        }

        public CorrelationID SendRequest ( Request request, IEventQueue eventQueue, CorrelationID correlationId, String requestLabel )
        {
            return SendRequest( request, null, eventQueue, correlationId, requestLabel );
        }

        public CorrelationID SendRequest(Request request, Identity identity, IEventQueue eventQueue, CorrelationID correlationId )
        {
            return SendRequest( request, identity, eventQueue, correlationId, null );
        }

        [Obsolete( "Deprecated since 3.3.0.0. Use SendRequest(Request,Identity,EventQueue,CorrelationID) instead." )]
        public CorrelationID SendRequest ( Request request, UserHandle userHandle, IEventQueue eventQueue, CorrelationID correlationId )
        {
            return SendRequest( request, (Identity)userHandle, eventQueue, correlationId );
        }

        /// <summary>
        /// Every SendRequest overload on Request ends here. A null correlationId gets a fresh one,
        /// and the inherited GetEventQueueImpl converts the public queue. The request and identity
        /// are cast to internal types, and the ID used is returned so callers who passed null can
        /// still correlate responses.
        /// </summary>
        public CorrelationID SendRequest(Request request, Identity identity, IEventQueue eventQueue, CorrelationID correlationId, String requestLabel )
        {
            if ( correlationId == null )
            {
                correlationId = new CorrelationID();
            }

            EventQueueImpl queue = GetEventQueueImpl( eventQueue );
            sessionImpl().SendRequest( (RequestImpl)request, (UserHandleImpl)identity, queue, correlationId, requestLabel );
            return correlationId;
        }

        [Obsolete( "Deprecated since 3.3.0.0. Use SendRequest(Request,Identity,EventQueue,CorrelationID,string) instead." )]
        public CorrelationID SendRequest ( Request request, UserHandle userHandle, IEventQueue eventQueue, CorrelationID correlationId, String requestLabel )
        {
            return SendRequest( request, (Identity)userHandle, eventQueue, correlationId, requestLabel );
        }

        /// <summary>
        /// Each call wraps the handler in a new EventHandlerWrapper bound to this session before
        /// registering it for the given event type.
        /// </summary>
        public void SetEventHandler ( EventHandler eventHandler, Event.EventType eventType )
        {
            var wrapper = new EventHandlerWrapper( this, eventHandler );
            SetEventHandler( wrapper, eventType );
        }

        /// <summary>
        /// Iterates the implementation's subscriptions lazily: nothing is read until enumeration
        /// starts, and each enumeration opens a new iterator. Each step yields a new Subscription
        /// built from the current string, ID and cast status, then advances.
        /// </summary>
        public IEnumerable<Subscription> GetSubscriptions ( )
        {
            SubscriptionsIteratorImpl it = new SubscriptionsIteratorImpl( sessionImpl() );
            while ( it.isValid() )
            {
                yield return new Subscription( it.subscriptionString(),
                                               it.correlationID(),
                                               (SubscriptionStatus)it.subscriptionStatus() );
                it.next();
            }
        }
        #endregion

        #region EventHandlerWrapper_Class

        /// <summary>
        /// Adapts a public EventHandler delegate to ISessionEventHandler so the implementation can
        /// call it; the delegate receives each event together with the owning Session.
        /// </summary>
        private class EventHandlerWrapper : ISessionEventHandler
        {

            public EventHandlerWrapper(Session enclosingInstance, EventHandler eventhandler)
            {
                d_enclosingInstance = enclosingInstance;
                d_enclosingEventHandler = eventhandler;
            }

            public Session Enclosing_Instance
            {
                get
                {
                    return d_enclosingInstance;
                }
            }

            #region ISessionEventHandler Members

            /// <summary>
            /// A null delegate makes this a no-op, so events are dropped rather than dereferencing
            /// null.
            /// </summary>
            public void ProcessEvent ( Event eventObj )
            {
                if ( d_enclosingEventHandler != null )
                {
                    d_enclosingEventHandler( eventObj, this.Enclosing_Instance );
                }
            }

            #endregion

            #region Private_Members

            private Session d_enclosingInstance;
            private EventHandler d_enclosingEventHandler;

            #endregion
        }

        #endregion

        #region Private_Members
        /// <summary>
        /// Static and shared by all sessions. InitImpl reads it during construction, so changing it
        /// affects only sessions built afterwards.
        /// </summary>
        internal static ISessionFactory d_implFactory = new SessionImplFactory();

        #endregion

        /// <summary>
        /// Set by InitImpl and returned by sessionImpl() for every operation.
        /// </summary>
        internal ISessionImpl d_sessionImpl;
    }
}
