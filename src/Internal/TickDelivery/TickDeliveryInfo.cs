/*
 * Holds the delivery data for one subscription: correlation id, topic string, an optional service,
 * permissions, and the permitted event and field id lists. The lists are exposed only as read-only
 * wrappers over the stored lists, and the service, if missing, can be filled in once later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.TickDelivery {

    internal sealed class TickDeliveryInfo {

        [NotNull]
        private readonly CorrelationID d_userCorrelationId;

        [NotNull]
        private readonly String d_topicString;

        [CanBeNull]
        private ServiceImpl d_service;

        [NotNull]
        private readonly IList<Permissions> d_permissions;

        [NotNull]
        private readonly IList<Int32> d_permittedEventIds;

        [NotNull]
        private readonly IList<Int32> d_permittedFieldIds;

        /// <summary>
        /// Lists are stored as given, not copied, so changes the caller makes to them afterwards
        /// show through the getters.
        /// </summary>
        public TickDeliveryInfo([NotNull] CorrelationID cid, [NotNull] String topicString, [CanBeNull] ServiceImpl service, [NotNull] IList<Permissions> permissions, [NotNull] IList<Int32> eventFilter, [NotNull] IList<Int32> contentTransform) {
            d_userCorrelationId = cid;
            d_topicString = topicString;
            d_service = service;
            d_permissions = permissions;
            d_permittedEventIds = eventFilter;
            d_permittedFieldIds = contentTransform;
        }

        /// <summary>
        /// The copy receives read-only wrappers over the source's lists, so both instances see the
        /// same underlying list contents.
        /// </summary>
        public TickDeliveryInfo([NotNull] TickDeliveryInfo tickDeliveryInfo)
            : this( tickDeliveryInfo.CorrelationID, tickDeliveryInfo.TopicString, tickDeliveryInfo.Service, tickDeliveryInfo.Permissions, tickDeliveryInfo.EventFilter, tickDeliveryInfo.ContentTransform ) {
        }

        [NotNull]
        public CorrelationID CorrelationID {
            get { return this.d_userCorrelationId; }
        }

        [NotNull]
        public String TopicString {
            get { return this.d_topicString; }
        }

        [CanBeNull]
        public ServiceImpl Service {
            [Pure]
            get { return this.d_service; }
            // Only the first assignment to a null service takes effect: setting A and then B
            // leaves A; setting null on a null service leaves it null.
            set {
                if (this.d_service == null) {
                    this.d_service = value;
                }
            }
        }

        [NotNull]
        public ReadOnlyCollection<Permissions> Permissions {
            // Each get returns a new wrapper; it cannot modify the list, but it reflects later
            // changes to the stored list.
            [Pure]
            get { return new ReadOnlyCollection<Permissions>( this.d_permissions ); }
        }

        [NotNull]
        public ReadOnlyCollection<Int32> EventFilter {
            [Pure]
            get { return new ReadOnlyCollection<Int32>( this.d_permittedEventIds ); }
        }

        [NotNull]
        public ReadOnlyCollection<Int32> ContentTransform {
            [Pure]
            get { return new ReadOnlyCollection<Int32>( this.d_permittedFieldIds ); }
        }
    }
}
