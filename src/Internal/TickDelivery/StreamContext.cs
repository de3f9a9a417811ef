/*
 * Holds, for one stream, the TickDeliveryInfo entries it feeds and the RequestGuid of the request
 * that last registered it. SubscriptionRegistry creates one per stream id and replaces the guid
 * when that stream is registered again.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.TickDelivery
{
    // Class which maintain information related to TickDeliveryInfo.
    internal class StreamContext
    {
        public StreamContext([NotNull] RequestGuid guid)
    : this(new List<TickDeliveryInfo>(), guid)
    {
    }

        /// <summary>
        /// The list is stored by reference, not copied, so the caller and this object share the
        /// same instance.
        /// </summary>
        public StreamContext([NotNull] List<TickDeliveryInfo> deliveryInfos, [NotNull] RequestGuid guid)
        {
            Precondition.ParameterNotNull(deliveryInfos, nameof(deliveryInfos));
            Precondition.ParameterNotNull(guid, nameof(guid));

            this.TickDeliveryInfos = deliveryInfos;
            this.RequestGuid = guid;
        }

        [NotNull]
        public List<TickDeliveryInfo> TickDeliveryInfos { get; }

        [NotNull]
        public RequestGuid RequestGuid { get; set; }
    }
}
