using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.SessionImplementation
{
    /// <summary>
    /// Core session contract behind the public session; it also takes out-of-band messages.
    /// </summary>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface ISessionImpl : IOutOfBandMessageHandler
    {
        string SessionName { get; }

        /// <summary>
        /// Blocking start; StartAsync reports progress through events.
        /// </summary>
        bool Start();

        void StartAsync();

        /// <summary>
        /// SYNC is the default, so Stop waits unless asked otherwise.
        /// </summary>
        void Stop( AbstractSession.StopOption stopOption = AbstractSession.StopOption.SYNC );

        Event NextEvent();

        /// <summary>
        /// Bounded wait; TryNextEvent does not wait.
        /// </summary>
        Event NextEvent( long timeoutMillis );

        Event TryNextEvent();

        void OpenServiceAsync( string serviceName, CorrelationID correlationId );

        /// <summary>
        /// The event queue, if given, receives the token result instead of the session queue.
        /// </summary>
        CorrelationID GenerateToken( string username, string ipAddress, CorrelationID correlationId,
            EventQueueImpl eventQueue );

        /// <summary>
        /// Blocking form of OpenServiceAsync.
        /// </summary>
        ServiceImpl OpenService( string serviceName, CorrelationID correlationId );

        ServiceImpl GetService( string serviceName );

        void SendRequestTemplate( RequestTemplateImpl requestTemplateImpl, CorrelationID correlationId );

        /// <summary>
        /// statusCid correlates the status events of the template.
        /// </summary>
        RequestTemplateImpl CreateSnapshotRequestTemplate( string subscriptionString, CorrelationID statusCid,
            UserHandleImpl identity );

        /// <summary>
        /// Returns the subscriptions that failed preprocessing; mode decides how such errors are
        /// handled.
        /// </summary>
        IList<SubscriptionPreprocessError> Subscribe( IList<Subscription> subscriptionList,
            UserHandleImpl identity, string userOptions, SubscriptionPreprocessMode mode );

        /// <summary>
        /// resubId is optional and tags the resubscription when present.
        /// </summary>
        IList<SubscriptionPreprocessError> Resubscribe( IList<Subscription> subscriptionList, int? resubId,
            string userOptions, SubscriptionPreprocessMode mode );

        int SubscriptionStatus( CorrelationID correlationId );

        string SubscriptionString( CorrelationID correlationId );

        UserHandleImpl CreateIdentity();

        /// <summary>
        /// eventQueue, when given, receives the responses instead of the session queue.
        /// </summary>
        void SendRequest( RequestImpl request, AbstractIdentity identity, EventQueueImpl eventQueue,
            CorrelationID correlationId, string userOptions );

        void SendAuthorizationRequest( RequestImpl request, UserHandleImpl identity, EventQueueImpl eventQueue,
            CorrelationID correlationId, string userOptions );

        void Cancel( CorrelationID correlationId, string userOptions );

        void Cancel( IList<CorrelationID> correlators, string userOptions );

        /// <summary>
        /// Scopes subscription list by user
        /// </summary>
        /// <param name="subInfos">list of <see cref="SubscriptionInfo"/> subinfos</param>
        void GetAllSubscriptions( List<SubscriptionInfo> subInfos );

        /// <summary>
        /// Custom message with an explicit timeout in milliseconds.
        /// </summary>
        void SendForceRequest( IResponseHandler responseHandler, MessageProlog prolog, ByteBufferOutputStream payload,
            CorrelationID cid, long timeoutInMilliseconds );

        /// <summary>
        /// cid defaults to null, so it may be omitted.
        /// </summary>
        UserHandleImpl GetIdentity( CorrelationID cid = null );

        void GenerateAuthorizedIdentity( AuthOptions authOptions, CorrelationID cid );
    }

    /// <summary>
    /// The status used internally by the session
    /// </summary>
    internal enum SessionStatus
    {
        /// <summary>
        /// Session is not established yet
        /// </summary>
        SessionClosed,

        /// <summary>
        /// A session start initiated the connection to API/BPIPE
        /// </summary>
        SessionInProgress,

        /// <summary>
        /// Is Establish
        /// </summary>
        SessionEstablished,

        /// <summary>
        /// A session start terminated by the user and the session has no connection
        /// </summary>
        SessionCanceled,

        /// <summary>
        /// Session is being stopped but not all the internal thread are complete
        /// </summary>
        SessionStopping,

        /// <summary>
        /// Session is stopped and all thread are finished in background
        /// </summary>
        SessionStopped
    }
}
