/*
 * Fixes tick type numbers inside the reserved range 9999 to 10256, each an offset from
 * RECAP_TICK_TYPE; for example, TOPIC_AVAILABLE is 9999 + 3 = 10002.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class TickTypes
    {
        public const int PROTOCOL_RESERVED_RANGE_BEGIN = 9999;
        public const int PROTOCOL_RESERVED_RANGE_END = 10256;

        public const int RECAP_TICK_TYPE = 9999;

        public const int FORCED_RECAP_TICK_TYPE =
            TickTypes.RECAP_TICK_TYPE + 1;

        public const int TOPIC_AVAILABLE =
            TickTypes.RECAP_TICK_TYPE + 3;

        public const int TOPIC_UNAVAILABLE =
            TickTypes.RECAP_TICK_TYPE + 4;

        public const int SUBSCRIPTION_PATH_INFO =
            TickTypes.RECAP_TICK_TYPE + 5;
    }
}
