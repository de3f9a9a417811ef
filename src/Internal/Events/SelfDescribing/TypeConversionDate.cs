/*
 * Reduces a Datetime, or an ISO 8601 string, to its date part.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class TypeConversionDate : TypeConversionUtils
    {
        /// <summary>
        /// A date part is required. A value with only a date is returned as is; otherwise the year,
        /// month and day go into a new Datetime, which keeps the offset when present and drops the
        /// time.
        /// </summary>
        public static Datetime FromDatetime(Datetime datetime, WireDataType wireType)
        {
            Precondition.ParameterNotNull(datetime, nameof(datetime));
            if (!datetime.HasParts(Datetime.Parts.DATE_PART))
            {
                throw CreateInvalidConversion(Schema.Datatype.DATE, wireType, datetime);
            }
            if (!datetime.HasParts(Datetime.Parts.TIME_PART))
            {
                return datetime;
            }
            var date = new Datetime(datetime.Year, datetime.Month, datetime.DayOfMonth);
            if (datetime.HasParts(Datetime.Parts.OFFSET_PART))
            {
                date.TimezoneOffsetMinutes = datetime.TimezoneOffsetMinutes;
            }

            return date;
        }

        public static Datetime FromString(string str)
        {
            Precondition.ParameterNotNull(str, nameof(str));
            var result = new Datetime();

            // A plain date is tried first; failing that, a full datetime is parsed and cut down to
            // its date through FromDatetime.
            if (DatetimeIso8601Util.parseDateTz(str, result))
            {
                return result;
            }

            // The second attempt starts from its own new Datetime.
            var datetime = new Datetime();
            if (DatetimeIso8601Util.parseDatetimeTz(str, datetime))
            {
                return FromDatetime(datetime, WireDataType.String);
            }

            throw CreateInvalidConversionFromString(Schema.Datatype.DATE, str);
        }
    }
}
