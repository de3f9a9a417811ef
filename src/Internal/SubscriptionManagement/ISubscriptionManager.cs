/*
 * Declares subscription management: subscribe and resubscribe calls, handling of incoming
 * subscription data, lost-subscription, stream-update and admin messages, and reactions to
 * connection, service and failover changes. Subscribe and Resubscribe return a list of
 * preprocessing errors and pass back the services they opened through an out parameter, while
 * StartSnapshotSubscription returns such services directly. Each incoming-message method has the
 * same shape, taking a MessageProlog, a ByteBuffer payload and the ConnectionContext it arrived
 * on.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface ISubscriptionManager
    {
        IList<SubscriptionPreprocessError> Subscribe( IList<Subscription> subscriptionList,
            AbstractIdentity identity, string userOptions, ConnectionContext ctx, SubscriptionPreprocessMode mode,
            out IEnumerable<ServiceImpl> openedServices );

        /// <summary>
        /// Unlike Subscribe, this takes no identity or connection context, and resubId is nullable,
        /// so a resubscription can be issued without an id.
        /// </summary>
        IList<SubscriptionPreprocessError> Resubscribe( IList<Subscription> subscriptionList, int? resubId,
            string userOptions, SubscriptionPreprocessMode mode, out IEnumerable<ServiceImpl> openedServices );

        void ProcessSubscriptionDataMessage( MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx );

        void HandleSubscriptionLost( MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx );

        void ProcessUpdateStreams( MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx );

        /// <summary>
        /// Connection events take only the context, while ServiceUp and ServiceDown below also take
        /// a service code.
        /// </summary>
        void ConnectionDown( ConnectionContext ctx );

        void ConnectionUp( ConnectionContext ctx );

        void RequestRecap( CorrelationID correlationId );

        CorrelationCanceler CorrelationCanceler();

        IEnumerable<ServiceImpl> StartSnapshotSubscription( string subscriptionString, CorrelationID statusCid,
            AbstractIdentity identity, ISnapshotContext snapshotContext );

        /// <summary>
        ///     Returns the subscription info associated with a CorrelationId, or null being
        ///     no subscription can be associated with the Correlation Id
        /// </summary>
        /// <param name="cid">Correlation Id</param>
        /// <returns>Subscription Info</returns>
        SubscriptionInfo FindSubscription( CorrelationID cid );

        void CancelSubscriptionsByIdentity( UserHandleImpl identity );

        /// <summary>
        /// Has the same prolog, payload and context shape as the other incoming-message handlers.
        /// </summary>
        void HandleAdminData( MessageProlog prolog, ByteBuffer payload, ConnectionContext ctx );

        /// <summary>
        /// Scopes subscription list by user
        /// </summary>
        /// <param name="handles">list of <see cref="SubscriptionInfo"/> handles</param>
        void GetAllSubscriptions( List<SubscriptionInfo> handles );

        void Stop( );

        /// <summary>
        ///     Service has become available.
        /// </summary>
        void ServiceUp( ConnectionContext connectionContext, uint serviceCode );

        /// <summary>
        ///     Service is no longer available.
        /// </summary>
        void ServiceDown( ConnectionContext connectionContext, uint serviceCode );

        /// <summary>
        /// Failover takes only a service code with no connection context, unlike ServiceUp and
        /// ServiceDown.
        /// </summary>
        void Failover( uint serviceCode );
    }
}
