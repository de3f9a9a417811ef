/*
 * Tracks the state of one subscribed data set on a connection. This covers its delivery details in
 * a TickDeliveryInfo, its Uts string, stream handle and id, update state, lost flag, last stream
 * status, and an optional ongoing update with its operation and related data sets. The factory
 * methods build instances from a SubscriptionInfo together with an existing DataSetInfo, explicit
 * filters and permissions, or a DataSet. Each factory leaves the stream handle and id at -1. Every
 * instance gets a process-wide numeric Id string when it is created, and the copying factory
 * overwrites it with the Id of the source.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.TickDelivery;

using CorrelationID = Talrotrolp.Bravelor.CorrelationID;
using OperationType = Talrotrolp.Bravelor.Internal.OperationType;

namespace Talrotrolp.Bravelor.Internal
{
    sealed internal class DataSetInfo
    {
        /// <summary>
        /// Calls GenerateId for each new instance; the object initializer in the copying factory
        /// replaces this value afterwards.
        /// </summary>
        public string Id { get; set; } = GenerateId();
        private DataSetInfoUts uts;
        private OngoingUpdate ongoingUpdate;

        public DataSetInfo(CorrelationID cid,
                           ServiceImpl service,
                           string topicString,
                           IList<Permissions> permissions,
                           IList<int> eventFilter,
                           IList<int> contentTransform,
                           string uts,
                           ConnectionContext ctx,
                           long streamHandle,
                           long streamId,
                           bool isSnapshot)
        {
            TickDeliveryInfo = new TickDeliveryInfo(cid, topicString, service,
                                                    permissions, eventFilter, contentTransform);
            this.uts         = new DataSetInfoUts(uts);
            Connection       = ctx;
            StreamHandle     = streamHandle;
            StreamId         = streamId;
            UpdateState = UpdateStateType.None;
            SubscriptionLost = false;
            // A snapshot subscription starts as Snapshot; any other starts as Activated.
            LastStreamStatus = isSnapshot ? StreamStatus.Snapshot : StreamStatus.Activated;
            ongoingUpdate = null;

        }


        /// <summary>
        /// Builds a new TickDeliveryInfo through its copy constructor rather than storing the given
        /// reference, and otherwise sets the same defaults as the other constructor.
        /// </summary>
        public DataSetInfo(TickDeliveryInfo tickDeliveryInfo,
                           string uts,
                           ConnectionContext ctx,
                           long streamHandle,
                           long streamId,
                           bool isSnapshot)
        {
            TickDeliveryInfo = new TickDeliveryInfo(tickDeliveryInfo);
            this.uts   = new DataSetInfoUts(uts);
            Connection = ctx;
            StreamHandle = streamHandle;
            StreamId = streamId;
            UpdateState = UpdateStateType.None;
            SubscriptionLost = false;
            LastStreamStatus = isSnapshot ? StreamStatus.Snapshot : StreamStatus.Activated;
            ongoingUpdate = null;
        }


        /// <summary>
        /// Setting Uts replaces the whole DataSetInfoUts wrapper, whose value cannot change in
        /// place.
        /// </summary>
        public string Uts
        {
            get => uts.Uts;
            set => uts = new DataSetInfoUts(value);
        }

        public ConnectionContext Connection { get; set; }

        public long StreamHandle { get; set; }

        public long StreamId { get; set; }

        public TickDeliveryInfo TickDeliveryInfo { get; set; }

        public UpdateStateType UpdateState { get; set; }

        public bool SubscriptionLost { get; set; }

        public StreamStatus LastStreamStatus { get; set; }

        public ServiceImpl Service => TickDeliveryInfo.Service;

        /// <summary>
        /// Returns None when no ongoing update is set.
        /// </summary>
        public OperationType OngoingUpdateOperation => ongoingUpdate?.Operation ?? OperationType.None;

        /// <summary>
        /// Placeholders held until a real stream is assigned; every CreateDataSetInfo overload
        /// starts with them.
        /// </summary>
        public const long UnknownStreamId = -1;
        public const long UnknownStreamHandle = -1;


        /// <summary>
        /// Builds a fresh instance for connectionContext from an existing one, reusing its
        /// correlation id, service, topic, permissions, filters and Uts and keeping its Id. The
        /// stream status comes from subscriptionInfo, not from the source. Stream handle and id
        /// restart at -1, and the update state, lost flag and ongoing update are not carried over.
        /// </summary>
        public static DataSetInfo CreateDataSetInfo(SubscriptionInfo subscriptionInfo,
                                                    DataSetInfo      dataSetInfo,
                                                    ConnectionContext connectionContext)
        {
            Precondition.ParameterNotNull(dataSetInfo, "dataSetInfo");
            Precondition.ParameterNotNull(subscriptionInfo, "subscriptionInfo");

            var tickInfo = dataSetInfo.TickDeliveryInfo;
            return new DataSetInfo(tickInfo.CorrelationID,
                                   tickInfo.Service,
                                   tickInfo.TopicString,
                                   tickInfo.Permissions,
                                   tickInfo.EventFilter,
                                   tickInfo.ContentTransform,
                                   dataSetInfo.Uts,
                                   connectionContext,
                                   UnknownStreamHandle,
                                   UnknownStreamId,
                                   subscriptionInfo.IsSnapshotSubscription())
                            { Id = dataSetInfo.Id };
        }

        /// <summary>
        /// A null eventFilter becomes an empty list, and so does a null contentTransform or one
        /// whose allowedFieldIds() is null, so the TickDeliveryInfo never receives null for these
        /// two. Only subscriptionInfo is checked for null here.
        /// </summary>
        public static DataSetInfo CreateDataSetInfo(SubscriptionInfo subscriptionInfo,
                                                    ServiceImpl service,
                                                    IList<Permissions> permissions,
                                                    EventFilter eventFilter,
                                                    ContentTransform contentTransform,
                                                    string uts,
                                                    ConnectionContext connectionContext)
        {
            Precondition.ParameterNotNull(subscriptionInfo, "subscriptionInfo");

            IList<int> eventFilterList = eventFilter != null ? eventFilter.permittedEventIds() : new List<int>();
            IList<int> contentTransformList = contentTransform?.allowedFieldIds() != null ? contentTransform.allowedFieldIds().permittedFieldIds() : new List<int>();

            return new DataSetInfo(subscriptionInfo.CorrelationID,
                                   service,
                                   subscriptionInfo.SubscriptionString,
                                   permissions,
                                   eventFilterList,
                                   contentTransformList,
                                   uts,
                                   connectionContext,
                                   UnknownStreamHandle,
                                   UnknownStreamId,
                                   subscriptionInfo.IsSnapshotSubscription());
        }

        public static DataSetInfo CreateDataSetInfo(SubscriptionInfo subscriptionInfo,
                                                    ServiceImpl service,
                                                    DataSet dataSet)
        {
            Precondition.ParameterNotNull(dataSet, "dataSet");
            Precondition.ParameterNotNull(subscriptionInfo, "subscriptionInfo");


            return CreateDataSetInfo(subscriptionInfo,
                                          service,
                                          dataSet.permissionsList(),
                                          dataSet.eventFilter(),
                                          dataSet.contentTransform(),
                                          dataSet.uts(),
                                          ConnectionContext.NullConnection);
        }

        /// <summary>
        /// Hashes only the Uts string, so instances with equal Uts share a hash code; Equals is not
        /// overridden here, so equality stays by reference.
        /// </summary>
        public override int GetHashCode() => (int)HashCode<DataSetInfo>.Hash(Uts);

        /// <summary>
        /// Replaces any existing ongoing update with one for this single data set.
        /// </summary>
        public void SetOngoingUpdate(OperationType operation, DataSetInfo dataSet)
        {
            var dataSetInfos = new List<DataSetInfo>() { dataSet };
            ongoingUpdate = new OngoingUpdate(operation, dataSetInfos);
        }

        public void SetOngoingUpdate(OperationType operation, IList<DataSetInfo> dataSets)
        {
            ongoingUpdate = new OngoingUpdate(operation, dataSets);
        }

        public void ResetOngoing() => ongoingUpdate = null;

        public void RemoveFromOngoingUpdate(DataSetInfo dataSet) => ongoingUpdate?.RemoveDataSet(dataSet);

        /// <summary>
        /// With no ongoing update, a new empty list is returned on each call, so adding to it
        /// changes nothing here.
        /// </summary>
        public IList<DataSetInfo> DataSetsFromOngoingUpdate()
        {
            if(ongoingUpdate != null)
            {
                return ongoingUpdate.DataSets;
            }
            return new List<DataSetInfo>();
        }

        public bool OngoingUpdateContainsDataSet(DataSetInfo dataSet) => ongoingUpdate?.HasDataSets(dataSet) ?? false;

        /// <summary>
        /// Interlocked.Increment keeps ids unique under concurrent construction. Ids run "1", "2"
        /// and onward, formatted with the invariant culture.
        /// </summary>
        private static string GenerateId() => Interlocked.Increment(ref internalId).ToString(CultureInfo.InvariantCulture);
        private static long internalId = 0;
    } // DataSetInfo
}
