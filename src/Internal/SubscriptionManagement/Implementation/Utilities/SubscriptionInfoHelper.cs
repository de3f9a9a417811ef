/*
 * Builds DataSetInfo objects and attaches them to a SubscriptionInfo. The core overload creates
 * the data set with unknown stream handle and stream id and with the subscription's snapshot flag,
 * then adds it to the subscription. One overload takes its arguments from an existing data set's
 * tick delivery info, keeps that data set's id and can take a connection. Another takes them from
 * the subscription itself and flattens event and field filter objects into integer lists.
 */
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Talrotrolp.Bravelor.Internal.SessionImplementation;
using Talrotrolp.Bravelor.Internal.TickDelivery;

namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation.Utilities
{
    internal static class SubscriptionInfoHelper
    {
        /// <summary>
        /// Re-adds newDataSet with stolen id from oldDataSet. TickDelivery id is taken from dataSet param.
        /// </summary>
        /// <param name="subInfo">Stream where newDataSet.Id is not present.</param>
        /// <param name="dataSet">DataSet which provides new/updated TickDelivery info</param>
        /// <param name="ctx">Stream where newDataSet will be added</param>
        /// <returns>New data set that was added to the subscription.</returns>
        public static DataSetInfo AddDataSetToSubscriptionWithOldId(SubscriptionInfo subInfo, DataSetInfo dataSet,
            ConnectionContext ctx)
        {
            TickDeliveryInfo tickDeliveryInfo = dataSet.TickDeliveryInfo;
            DataSetInfo newDataSet = AddDataSetToSubscription(subInfo, tickDeliveryInfo.CorrelationID,
                tickDeliveryInfo.Service,
                tickDeliveryInfo.TopicString, tickDeliveryInfo.Permissions, tickDeliveryInfo.EventFilter,
                tickDeliveryInfo.ContentTransform,
                dataSet.Uts, ctx);
            // The old id is assigned only after AddDataSetInfo has stored the new data set, so
            // subInfo receives the object before it carries that id.
            newDataSet.Id = dataSet.Id;
            return newDataSet;
        }

        public static DataSetInfo AddDataSetToSubscriptionWithOldId(SubscriptionInfo subInfo, DataSetInfo dataSet)
        {
            // Same as the overload above, but with no connection context.
            return AddDataSetToSubscriptionWithOldId(subInfo, dataSet, null);
        }

        public static DataSetInfo AddDataSetToSubscription(SubscriptionInfo subInfo, CorrelationID cid,
            ServiceImpl service,
            string topicString, IList<Permissions> permissions, IList<int> eventFilter, IList<int> fieldFilter,
            string uts, ConnectionContext ctx)
        {
            // The snapshot flag is copied from subInfo, so every added data set matches its
            // subscription.
            DataSetInfo dataSet = new DataSetInfo(cid, service, topicString, permissions, eventFilter, fieldFilter,
                uts, ctx, DataSetInfo.UnknownStreamHandle, DataSetInfo.UnknownStreamId, subInfo.IsSnapshotSubscription());
            subInfo.AddDataSetInfo(dataSet);
            return dataSet;
        }

        public static DataSetInfo AddDataSetToSubscription(SubscriptionInfo subInfo, List<Permissions> permissions,
            EventFilter eventFilter, ContentTransform fieldFilter, string uts)
        {
            // A null event filter, or a content transform without allowed field ids, leaves the
            // matching list empty rather than null.
            List<int> eventFilterList = new List<int>();
            List<int> fieldFilterList = new List<int>();

            if (eventFilter != null)
            {
                eventFilterList = eventFilter.permittedEventIds();
            }

            if (fieldFilter != null && fieldFilter.allowedFieldIds() != null)
            {
                fieldFilterList = fieldFilter.allowedFieldIds().permittedFieldIds();
            }

            // Correlation ID, service and topic all come from subInfo, and no connection context
            // is attached.
            return AddDataSetToSubscription(
                subInfo,
                subInfo.CorrelationID,
                subInfo.Service,
                subInfo.TopicString,
                permissions,
                eventFilterList,
                fieldFilterList,
                uts,
                null);
        }
    }
}
