/*
 * Covers three parts of the subscription manager. It tears down a snapshot subscription and
 * reports it through admin events. It picks the connection a routed data set should open on. It
 * validates a subscribe or resubscribe request before further processing. Snapshot teardown
 * unregisters the context from both snapshot registries, terminates it, and reports its
 * outstanding requests as cancelled. It then publishes a template-terminated message. Route
 * resolution returns a flag and, through an out parameter, a connection that stays the null
 * connection when none is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Authorization.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Routing;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.SessionImplementation;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Utilities;
using Talrotrolp.Bravelor.Internal.TickDelivery;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal partial class SubscriptionManager : ISubscriptionManager
    {
        /// <summary>
        /// Called when a snapshot subscription ends. The optional guid is logged and attached to
        /// every event published here, and it may be null.
        /// </summary>
        private void OnSnapshotSubscriptionTerminated(SubscriptionInfo subInfo, ErrorInfo errorInfo,
            [CanBeNull] RequestGuid guid = null)
        {
            this.logger.Verbose("Snapshot subscription is terminated for status CID: {0} and subscription string: {1} " +
                                "with requestId '{2}'.", subInfo.CorrelationID, subInfo.SubscriptionString, guid);

            var snapshotContext = subInfo.SnapshotContext;
            var service = subInfo.Service;

            // The context is unregistered before Terminate runs. The per-service removal is
            // skipped when the subscription has no service or the service name has no entry.
            this.startingSnapshots.Remove(snapshotContext);
            if (service != null && this.snapshotsPerService.TryGetValue(service.Name, out var snapshotContextPerService))
            {
                snapshotContextPerService.Remove(snapshotContext);
            }

            IList<CorrelationID> terminatedSnapshotRequests = snapshotContext.Terminate();

            // The request-status event is sent only when Terminate reported at least one
            // outstanding request.
            if (terminatedSnapshotRequests.Count != 0)
            {
                // Each terminated request gets the same guid, so the guid list has the same length
                // as the correlation list. For example, three terminated requests give three
                // copies of guid.
                var guids = terminatedSnapshotRequests.Select(x => guid).ToList();
                this.adminPublisher.PublishEvent(AdminEventsUtil.CreateRequestStatusEvent(this.adminSchema,
                    RequestFailure,
                    Event.EventType.REQUEST_STATUS,
                    errorInfo.source(),
                    errorInfo.code(),
                    "CANCELLED",
                    errorInfo.message(),
                    errorInfo.subcategory(),
                    terminatedSnapshotRequests,
                    guids));
                this.logger.Verbose("Published {0} for {1} outstanding requests",
                    Names.RequestFailure,
                    terminatedSnapshotRequests.Count);
            }

            // This message is built for every ended snapshot, even when no requests were
            // outstanding.
            var message = AdminEventsUtil.CreateRequestTemplateTerminatedMessage(this.adminSchema,
                snapshotContext.StatusCid(),
                errorInfo, guid);

            // If the message can't be built, only a warning is logged and no admin event follows.
            // Any request-status event above has already been published by then.
            if (message == null)
            {
                this.logger.Warning("Failed to create {0} message for CID: {1}",
                    Names.RequestTemplateTerminated, snapshotContext.StatusCid());
                return;
            }

            this.logger.Verbose("Snapshot subscription terminated. Status CID: {0} RequestId: '{1}'",
                snapshotContext.StatusCid(), guid);
            this.logger.Verbose("{0}", message);
            this.adminPublisher.PublishEvent(EventFactory.createSimpleEvent(Event.EventType.ADMIN, message));
        }

        private static readonly Name CategoryMapping = Name.GetName("categoryMapping");

        /// <summary>
        /// Chooses the connection for a routed data set. It returns false only when there is no
        /// route and ConnectivityHasNewHosts is false. Otherwise it returns true, with
        /// routedConnectionContext holding the router's active connection, or the null connection
        /// when that router has none.
        /// </summary>
        private bool GetConnectionFromRoutedStream(
            out ConnectionContext routedConnectionContext,
            SubscriptionInfo subscriptionInfo,
            string uts,
            RouteSuccess routedResult,
            IReadOnlyList<string> connectivity,
            EndpointSelectorHandles handles,
            [CanBeNull] RequestGuid guid)
        {
            Precondition.ParameterNotNull(subscriptionInfo, nameof(subscriptionInfo));
            Precondition.ParameterNotNull(connectivity, nameof(connectivity));

            // Set before any check, so every return path leaves a defined out value.
            routedConnectionContext = ConnectionContext.NullConnection;

            string topicString = subscriptionInfo.QualifiedSubscriptionString.ToString();
            // This covers both a null routedResult and a result whose route is null.
            if (routedResult?.route() == null)
            {
                this.logger.Verbose("DataSet contains empty route." +
                                    "Topic: '{0}'" +
                                    "DataSet UTS: '{1}'" +
                                    "RequestId: '{2}'.", topicString, uts, guid);
                return ConnectivityHasNewHosts(connectivity, handles);
            }

            string routerId = routedResult.route().routerId();
            // A router missing from connectivity is only logged, and the lookup below still uses
            // it.
            if (!connectivity.Contains(routerId))
            {
                this.logger.Warning("Suggested DataSet route is not in connectivity. Suggested routedId: '{0}', " +
                                    "Topic: '{1}'" +
                                    "DataSet UTS: '{2}'" +
                                    "RequestId: '{3}'.", routerId, topicString, uts, guid);
            }

            ConnectionContext ctx = this.activePointOfPresenceCtxMap.getConnection(new PointOfPresenceId(routerId));
            if (ctx == null)
            {
                this.logger.Verbose("Suggested DataSet route is disconnected. Suggested routedId: '{0}', " +
                                    "Topic: '{1}'" +
                                    "DataSet UTS: '{2}'" +
                                    "RequestId: '{3}'.", routerId, topicString, uts, guid);
                // Returns true while routedConnectionContext is still the null connection, so the
                // caller gets success with no usable connection.
                return true;
            }

            this.logger.Verbose("DataSet will be opened on: '{0}'. Suggested routedId: '{1}', " +
                                "Topic: '{2}'" +
                                "DataSet UTS: '{3}'" +
                                "RequestId: '{4}'.", ctx, routerId, topicString, uts, guid);

            routedConnectionContext = ctx;
            return true;
        }

        /// <summary>
        /// Returns the qualified topic string paired with the existing SubscriptionInfo. On a
        /// regular subscribe the SubscriptionInfo is null, since any entry found causes an
        /// exception.
        /// </summary>
        private Tuple<TopicString.FromUser, SubscriptionInfo> ValidateSubscription(
            Subscription subscription,
            bool forResub)
        {
            Precondition.ParameterNotNull(subscription, nameof(subscription));

            // The raw string is qualified with the session's default service and topic prefix
            // before any other check.
            var qualifiedSubscriptionString =
                TopicString.Util.qualifySubscriptionString(subscription.SubscriptionString,
                    sessionOptions.DefaultSubscriptionService, sessionOptions.DefaultTopicPrefix);
            // The reserved check runs on the qualified form, so a string that is reserved only
            // after the defaults are applied is still rejected.
            if (TopicString.Util.isTopicStringReserved(qualifiedSubscriptionString))
            {
                throw new ArgumentException(string.Format("Talrotro Reserved subscription string" +
                                                           ": {0}", qualifiedSubscriptionString));
            }

            var subFoundInMap = this.subscriptionCorrelation.TryGetValue(subscription.CorrelationID, out var subInfo);

            // On resubscribe the correlation ID must already be mapped. On a regular subscribe it
            // must not be, so a second subscribe with the same ID throws.
            if (forResub) // resubscribing
            {
                if (!subFoundInMap)
                {
                    throw new NotFoundException(string.Format("CorrelationId not found: {0}",
                        subscription.CorrelationID));
                }
            }
            else // regular subscribe
            {
                if (subFoundInMap)
                {
                    throw new DuplicateCorrelationIDException(string.Format("Duplicate CorrelationId: {0}",
                        subscription.CorrelationID));
                }
            }

            return new Tuple<TopicString.FromUser, SubscriptionInfo>(qualifiedSubscriptionString, subInfo);
        }

        private static readonly UserHandleImpl NullIdentity = new UserHandleImpl(-1);
        /// <summary>
        /// Passed to CreateRequestStatusEvent when a snapshot ends with outstanding requests.
        /// </summary>
        private static readonly Name RequestFailure = Name.GetName("RequestFailure");
    }

    /// <summary>
    /// Groups a service, a connection and a subscription. All three are set once in the constructor
    /// and exposed read-only.
    /// </summary>
    internal class SubscriptionResultContext
    {
        public SubscriptionResultContext(ServiceImpl service, ConnectionContext connectionContext,
            SubscriptionInfo subscriptionInfo)
        {
            this.Service = service;
            this.ConnectionContext = connectionContext;
            this.SubscriptionInfo = subscriptionInfo;
        }

        public ServiceImpl Service { get; }
        public ConnectionContext ConnectionContext { get; }
        public SubscriptionInfo SubscriptionInfo { get; }
    }
}
