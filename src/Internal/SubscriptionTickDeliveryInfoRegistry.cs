/*
 * Defines the per-subscription delivery data and the stream-ID lookup built on it.
 * TickDeliveryInfo holds a correlation ID, a topic string, a service and the permission and filter
 * lists. The registry maps each stream ID to the delivery infos that receive its data.
 * FindTickDeliveryInfos brackets its lookup with LockRead and UnlockRead, which do nothing here
 * and are overridden by the locking subclass. The same lookup therefore serves both the live
 * registry and its lock-free snapshot copies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System.Collections.ObjectModel;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class TickDeliveryInfo
    {
        public CorrelationID CorrelationID { get { return d_userCorrelationId; }}
        public string TopicString {get { return d_topicString; }}
        /// <summary>
        /// The setter takes effect only while no service is set; once the service is non-null,
        /// later assignments are ignored.
        /// </summary>
        public ServiceImpl Service {get {return d_service;} set { if(d_service==null) d_service = value; }}

        /// <summary>
        /// Each read wraps the stored list in a new read-only view, which shows later changes to
        /// that list rather than a copy of it.
        /// </summary>
        public ReadOnlyCollection<Permissions> Permissions {
            get {
                return new ReadOnlyCollection<Permissions>(d_permissions);
            }
        }
        public ReadOnlyCollection<int> EventFilter { get {
            return new ReadOnlyCollection<int>(d_permittedEventIds);
        } }
        public ReadOnlyCollection<int> ContentTransform { get {
            return new ReadOnlyCollection<int>(d_permittedFieldIds);
        } }

        private readonly CorrelationID d_userCorrelationId;
        private readonly string d_topicString;
        private ServiceImpl d_service;
        private readonly IList<Permissions> d_permissions;
        private readonly IList<int> d_permittedEventIds;
        private readonly IList<int> d_permittedFieldIds;

        public TickDeliveryInfo(CorrelationID cid, string topicString, ServiceImpl service, 
            IList<Permissions> permissions,
            IList<int> eventFilter,
            IList<int> contentTransform)
        {
            d_userCorrelationId = cid;
            d_topicString = topicString;
            d_service = service;
            d_permissions = permissions;
            d_permittedEventIds = eventFilter;
            d_permittedFieldIds = contentTransform;
        }

        /// <summary>
        /// Passes the read-only views on, so the copy's lists are views over the original's lists
        /// rather than independent copies.
        /// </summary>
        public TickDeliveryInfo(TickDeliveryInfo tickDeliveryInfo) : 
            this(tickDeliveryInfo.CorrelationID,
            tickDeliveryInfo.TopicString,
            tickDeliveryInfo.Service,
            tickDeliveryInfo.Permissions,
                tickDeliveryInfo.EventFilter,
                tickDeliveryInfo.ContentTransform)
        {}
    }

    internal class SubscriptionTickDeliveryInfoRegistry
    {
        protected Dictionary<SubscriptionStreamId, List<TickDeliveryInfo>> d_activeStreamsMap;

        public SubscriptionTickDeliveryInfoRegistry()
        {
            d_activeStreamsMap =
                new Dictionary<SubscriptionStreamId, List<TickDeliveryInfo>>();
        }

        /// <summary>
        /// Copies the map and each per-stream list but shares the delivery info objects. It reads
        /// the origin without locking; SubscriptionRegistry calls it while holding its writer lock.
        /// </summary>
        public SubscriptionTickDeliveryInfoRegistry(SubscriptionTickDeliveryInfoRegistry origin)
        {
            d_activeStreamsMap = new Dictionary<SubscriptionStreamId, List<TickDeliveryInfo>>(origin.d_activeStreamsMap.Count);
            foreach (KeyValuePair<SubscriptionStreamId,List<TickDeliveryInfo>> keyValuePair in origin.d_activeStreamsMap)
            {
                d_activeStreamsMap.Add(keyValuePair.Key, new List<TickDeliveryInfo>(keyValuePair.Value));
            }
        }


        internal virtual void LockRead()
        {
            /* Base read-only data structure does not perform locking */
        }

        internal virtual  void UnlockRead()
        {
            /* Base read-only data structure does not perform locking */
        }

        /// <summary>
        /// Appends matches to the caller's list, adding to whatever it already holds, and adds
        /// nothing for an unknown stream; the finally block releases the read lock even if the
        /// lookup throws.
        /// </summary>
        public virtual void FindTickDeliveryInfos(List<TickDeliveryInfo> dataContexts,
          SubscriptionStreamId streamId)
        {
            LockRead();
            try
            {
                List<TickDeliveryInfo> existingData = null;
                if (d_activeStreamsMap.TryGetValue(streamId, out existingData))
                {
                    // Lookup the active data contexts.
                    dataContexts.AddRange(existingData);
                }
            }
            finally
            {
                UnlockRead();
            }
        }
        public delegate SubscriptionTickDeliveryInfoRegistry SnapshotFunc();

    }
}
