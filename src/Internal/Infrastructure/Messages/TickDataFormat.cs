namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// The tick header format codes under the names of the tick parsers that read them.
    /// </summary>
    internal static class TickDataFormat
    {
        public const byte SIMPLE_FIELDS = SubscriptionDataTickHeader.CLASSIC;
        public const byte CLASSIC_HYBRID_FIELDS = SubscriptionDataTickHeader.CLASSIC_HYBRID;
        public const byte SCHEMA_BASED_TICK = SubscriptionDataTickHeader.SCHEMA_BASED;
    }
}
