/*
 * Tracks the state of a single subscription across its life. An active SubscriptionRequestInfo
 * supplies the topic and subscription strings, service, label and resub id, while further requests
 * wait in a first-in first-out queue: AddResubscription enqueues one, FrontResubscription or
 * RemoveFrontResubscription takes it from the front, and ConvertToSubscription makes it the active
 * request. Alongside that it keeps the data set list, a status held in an atomic integer that
 * starts at Subscribing, the protocol and connection, and per-connection lists of data sets to
 * close. Instances come only from the two static factories, which differ in whether a snapshot
 * context is set.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Authorization;
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.SessionImplementation;
using Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Components;
using static Talrotrolp.Bravelor.Internal.TopicString;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class SubscriptionInfo
    {
        /// <summary>
        /// Determines the subscription protocol
        /// </summary>
        public enum Protocol
        {
            /// <summary>
            /// Every new instance starts with this value until SubscriptionProtocol is assigned.
            /// </summary>
            Unknown = 0,
            Legacy = 1,
            SubscriptionManagement = 2
        };

        /// <summary>
        /// Snapshot subscriptions are built unresolved, with no request label and with
        /// TerminateOnFailover false; a non-null snapshotContext here is what makes
        /// IsSnapshotSubscription return true.
        /// </summary>
        public static SubscriptionInfo CreateSnapshotSubscriptionInfo(string topicString,
                                                                      string subscriptionString,
                                                                      FromUser qualifiedSubString,
                                                                      CorrelationID correlationId,
                                                                      AbstractIdentity userHandle,
                                                                      ISnapshotContext snapshotContext)
        {
            return new SubscriptionInfo(topicString,
                                        subscriptionString,
                                        qualifiedSubString,
                                        false,
                                        correlationId,
                                        userHandle,
                                        null,
                                        snapshotContext,
                                        false);
        }

        /// <summary>
        /// Passes a null snapshot context, so subscriptions made here report IsSnapshotSubscription
        /// as false.
        /// </summary>
        public static SubscriptionInfo CreateSubscriptionInfo(string topicString,
                                                              string subscriptionString,
                                                              FromUser qualifiedSubString,
                                                              bool isResolved,
                                                              CorrelationID correlationId,
                                                              AbstractIdentity userHandle,
                                                              string requestLabel,
                                                              bool terminateOnFailover)
        {
            return new SubscriptionInfo(topicString,
                                        subscriptionString,
                                        qualifiedSubString,
                                        isResolved,
                                        correlationId,
                                        userHandle,
                                        requestLabel,
                                        null,
                                        terminateOnFailover);
        }

        /// <summary>
        /// False for every new instance, because the constructor sets the protocol to Unknown; it
        /// becomes true only after SubscriptionProtocol is set to SubscriptionManagement.
        /// </summary>
        public bool IsSubscriptionManagementSubscription =>
            SubscriptionProtocol == Protocol.SubscriptionManagement;

        public bool TerminateOnFailover { get; }

        /// <summary>
        /// The constructor of the SubscriptionInfo class.
        /// </summary>
        private SubscriptionInfo(
            string topicString,
            string subscriptionString,
            FromUser qualifiedSubString,
            bool isResolved,
            CorrelationID correlationId,
            AbstractIdentity identity,
            string requestLabel,
            ISnapshotContext snapshotContext,
            bool terminateOnFailover)
        {
            // The initial request has no service and a resub id of -1; the Service setter can fill
            // in the service later, but only while it is still null.
            activeSubscriptionInfo = new SubscriptionRequestInfo(
                topicString,
                subscriptionString,
                qualifiedSubString,
                null,
                isResolved,
                requestLabel,
                -1);
            this.dataSetList = new List<DataSetInfo>();
            // Every subscription starts as Subscribing. The status is held as an int inside an atomic
            // integer so that reads and getAndSet act on a single value.
            this.subscriptionStatus = new JaltetraAtomicInteger(
                (int)SubscriptionManagement.Implementation.Components.SubscriptionStatus.Subscribing);
            this.correlationId = correlationId;
            this.identity = identity;
            // Requests added by AddResubscription wait here in arrival order until taken from the
            // front.
            pendingResubscriptions = new Queue<SubscriptionRequestInfo>();
            Connection = null;
            SubscriptionProtocol = Protocol.Unknown;
            this.snapshotContext = snapshotContext;
            // Keyed by connection; each list accumulates data sets through AddToCloseOnRecapList
            // until ClearCloseOnRecapList takes it out.
            closeOnInitialPaint = new Dictionary<ConnectionContext, List<DataSetInfo>>();
            TerminateOnFailover = terminateOnFailover;
        }

        /// <summary>
        /// The new request is only queued; the active request and every property read through it
        /// stay unchanged until the caller passes this same object to ConvertToSubscription.
        /// </summary>
        public SubscriptionRequestInfo AddResubscription(
            ServiceImpl service,
            string topicString,
            string subscriptionString,
            FromUser qualifiedSubscriptionString,
            bool isResolved,
            string requestLabel,
            int? resubId)
        {
            SubscriptionRequestInfo retval = new SubscriptionRequestInfo(
                topicString,
                subscriptionString,
                qualifiedSubscriptionString,
                service,
                isResolved,
                requestLabel,
                resubId);

            pendingResubscriptions.Enqueue(retval);
            return retval;
        }

        /// <summary>
        /// Returns null on an empty queue, whereas FrontResubscription throws in that case.
        /// </summary>
        public SubscriptionRequestInfo RemoveFrontResubscription()
        {
            if (pendingResubscriptions.Count > 0)
            {
                return pendingResubscriptions.Dequeue();
            }

            return null;
        }

        /// <summary>
        /// Makes the specified <i>subInfo</i> the active subscription request.
        /// </summary>
        public void ConvertToSubscription(SubscriptionRequestInfo subInfo)
        {
            // The previous request is dropped, so TopicString, Service, RequestLabel, ResubId and
            // GetHashCode all read from subInfo from now on.
            activeSubscriptionInfo = subInfo;
        }

        public DataSetInfo AddDataSetInfo(ServiceImpl service,
                                          string topicString,
                                          string uts,
                                          List<Permissions> permissions,
                                          List<int> eventFilter,
                                          List<int> contentTransform,
                                          ConnectionContext ctx,
                                          long streamHandle,
                                          long streamId)
        {
            // The data set takes this subscription's correlation id, so every data set created
            // here shares it.
            var dataSet = new DataSetInfo(
                correlationId,
                service,
                topicString,
                permissions,
                eventFilter,
                contentTransform,
                uts,
                ctx,
                streamHandle,
                streamId,
                false);

            // Appended without a duplicate check, as in the other add methods; a data set added
            // twice is listed twice.
            dataSetList.Add(dataSet);
            return dataSet;
        }

        public void AddDataSetInfo(DataSetInfo dataSet)
        {
            dataSetList.Add(dataSet);
        }

        public void AddDataSetInfos(IList<DataSetInfo> dataSets)
        {
            dataSetList.AddRange(dataSets);
        }

        public void RemoveDataSetInfo(DataSetInfo dataSet)
        {
            // List.Remove drops only the first equal element and does nothing if the data set is
            // absent.
            dataSetList.Remove(dataSet);
        }

        public void RemoveDataSetInfos(IList<DataSetInfo> dataSets)
        {
            foreach (var dataSetInfo in dataSets)
            {
                RemoveDataSetInfo(dataSetInfo);
            }
        }

        public void ClearDataSetInfos()
        {
            dataSetList.Clear();
        }

        public void MergeDataSets(IList<DataSetInfo> dataSetsToRemove, IList<DataSetInfo> dataSetsToAdd)
        {
            // Removal runs before addition, so a data set in both lists ends up present: for
            // dataSetsToRemove {A} and dataSetsToAdd {A}, A is removed and then appended again.
            RemoveDataSetInfos(dataSetsToRemove);
            AddDataSetInfos(dataSetsToAdd);
        }

        public ServiceImpl Service
        {
            get => activeSubscriptionInfo.Service;
            // Goes to the active request, which ignores the value if that request already has a
            // service.
            set => activeSubscriptionInfo.Service = value;
        }

        public CorrelationID CorrelationID => correlationId;

        public string TopicString => activeSubscriptionInfo.TopicString;

        public string SubscriptionString => activeSubscriptionInfo.SubscriptionString;

        public FromUser QualifiedSubscriptionString =>
                        activeSubscriptionInfo.QualifiedSubscriptionString;

        public bool IsResolved => activeSubscriptionInfo.IsResolved;

        public string RequestLabel => activeSubscriptionInfo.RequestLabel;

        public bool IsSubscriptionCancelled =>
            SubscriptionStatus() == SubscriptionManagement.Implementation.Components.SubscriptionStatus.Cancelled;

        public int? ResubId => activeSubscriptionInfo.ResubId;

        public bool IsSubscribed =>
            SubscriptionStatus() == SubscriptionManagement.Implementation.Components.SubscriptionStatus.Subscribed;

        /// <summary>
        /// The status is stored as an int, so it is cast back to the enum on each read.
        /// </summary>
        public SubscriptionStatus SubscriptionStatus() => (SubscriptionStatus)subscriptionStatus.get();

        public AbstractIdentity Identity => identity;

        /// <summary>
        /// Queue.Peek throws InvalidOperationException when nothing is pending, so check
        /// HasResubscriptions first.
        /// </summary>
        public SubscriptionRequestInfo FrontResubscription => pendingResubscriptions.Peek();

        public bool HasResubscriptions()
        {
            return pendingResubscriptions.Count != 0;
        }

        public bool HasDataSetInfo(DataSetInfo dataSet)
        {
            return dataSetList.Contains(dataSet);
        }

        public IList<DataSetInfo> GetDataSetInfos()
        {
            // The read-only wrapper still views the live list, so later add and remove calls show
            // through it.
            return dataSetList.AsReadOnly();
        }

        public SubscriptionStatus SetSubscriptionStatus(SubscriptionStatus status)
        {
            // The status is swapped in a single getAndSet call, and that call's result is cast
            // back to SubscriptionStatus for the caller.
            return (SubscriptionStatus)subscriptionStatus.getAndSet((int)status);
        }

        public ConnectionContext Connection { get; set; }

        public Protocol SubscriptionProtocol { get; set; }

        /// <summary>
        /// True only when the constructor received a non-null snapshot context, which only
        /// CreateSnapshotSubscriptionInfo can pass.
        /// </summary>
        public bool IsSnapshotSubscription()
        {
            return snapshotContext != null;
        }

        public ISnapshotContext SnapshotContext => snapshotContext;

        public override int GetHashCode()
        {
            // The hash comes from the active request, so after ConvertToSubscription to a request
            // with a different qualified string the hash code differs.
            return activeSubscriptionInfo.QualifiedSubscriptionString.GetHashCode();
        }

        public void AddToCloseOnRecapList(ConnectionContext ctx, IList<DataSetInfo> dataSets)
        {
            Precondition.ParameterNotNull(ctx, nameof(ctx));
            Precondition.ParameterNotNull(dataSets, nameof(dataSets));

            // The first call for a connection creates its list, and later calls append to that
            // same list, keeping duplicates.
            if (!closeOnInitialPaint.TryGetValue(ctx, out var dataSetList))
            {
                dataSetList = new List<DataSetInfo>();
                closeOnInitialPaint.Add(ctx, dataSetList);
            }

            dataSetList.AddRange(dataSets);
        }

        public List<DataSetInfo> ClearCloseOnRecapList(ConnectionContext ctx)
        {
            Precondition.ParameterNotNull(ctx, nameof(ctx));

            // The whole list for ctx is handed back and its entry removed; if ctx has no entry,
            // TryGetValue leaves dataSetList null and null is returned.
            if (closeOnInitialPaint.TryGetValue(ctx, out var dataSetList))
            {
                closeOnInitialPaint.Remove(ctx);
            }

            return dataSetList;
        }

        public override string ToString()
        {
            var output = new System.Text.StringBuilder();

            output.Append($"CorrelationID = '{CorrelationID}' ");
            // The qualified subscription string of the active request is printed under the Topic
            // label.
            output.Append($"with Topic = '{QualifiedSubscriptionString}'.");
            return output.ToString();
        }

        private readonly List<DataSetInfo> dataSetList;

        private readonly JaltetraAtomicInteger subscriptionStatus; // Current subscription state

        private readonly CorrelationID correlationId;

        private readonly AbstractIdentity identity;

        private readonly Queue<SubscriptionRequestInfo> pendingResubscriptions;

        private readonly ISnapshotContext snapshotContext;

        /// <summary>
        /// Per-connection lists of data sets, filled and emptied only through the two CloseOnRecap
        /// methods.
        /// </summary>
        private readonly Dictionary<ConnectionContext, List<DataSetInfo>> closeOnInitialPaint;

        /// <summary>
        /// The only mutable field among these, replaced by ConvertToSubscription.
        /// </summary>
        private SubscriptionRequestInfo activeSubscriptionInfo;
    }
}
