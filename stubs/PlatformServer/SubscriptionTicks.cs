using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Common.Utilities;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// Writes the ticks with the library's SubscriptionDataMsgFormatter: one schema-based (BER)
    /// event per stream, event id MarketData.EventId, source id and event time 0.
    /// </summary>
    internal partial class SubscriptionService
    {
        partial void SendTicks(ServerConnection connection, uint serviceCode, List<long> streamIds, List<MarketData> ticks)
        {
            SubscriptionDataMsgFormatter formatter = new SubscriptionDataMsgFormatter();
            for (int i = 0; i < ticks.Count; ++i)
            {
                formatter.appendEvent(0, (int)streamIds[i], 0, MarketData.EventId, null, ticks[i]);
            }
            connection.Send(new MessageProlog(MessageType.SUBSCRIPTION_DATA, serviceCode),
                            PlatformServer.ToArray(StreamUtilities.MergeBuffers(formatter.data())));
        }
    }
}
