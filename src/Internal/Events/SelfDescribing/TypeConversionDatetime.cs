/*
 * Passes Datetime values through unchanged, and parses strings as an ISO 8601 datetime, then a
 * date, then a time.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class TypeConversionDatetime : TypeConversionUtils
    {
        public static Datetime FromDatetime(Datetime datetime)
        {
            Precondition.ParameterNotNull(datetime, nameof(datetime));
            return datetime;
        }

        public static Datetime FromString(string str)
        {
            Precondition.ParameterNotNull(str, nameof(str));

            // The most complete form is tried first, and each attempt gets its own Datetime
            // instance.
            var datetime = new Datetime();
            if (DatetimeIso8601Util.parseDatetimeTz(str, datetime))
            {
                return datetime;
            }

            var date = new Datetime();
            if (DatetimeIso8601Util.parseDateTz(str, date))
            {
                return date;
            }

            var time = new Datetime();
            if (DatetimeIso8601Util.parseTimeTz(str, time))
            {
                return time;
            }

            // Strings that match none of the three forms throw.
            throw CreateInvalidConversionFromString(Schema.Datatype.DATETIME, str);
        }
    }
}
