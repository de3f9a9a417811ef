/*
 * Produces time-of-day Datetime values, keeping a value that carries no date or fraction parts as
 * is and otherwise rebuilding it from its time fields; strings are tried first as a time and then
 * as a full datetime.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class TypeConversionTime : TypeConversionUtils
    {
        public static Datetime FromDatetime(Datetime datetime, WireDataType wireType)
        {
            Precondition.ParameterNotNull(datetime, "datetime");

            if (!datetime.HasParts(Datetime.Parts.TIME_PART))
            {
                throw CreateInvalidConversion(Schema.Datatype.TIME, wireType, datetime);
            }

            if (!datetime.HasParts(Datetime.Parts.DATE_OR_FRACSECONDS_PART))
            {
                return datetime;
            }

            // Builds a new value so the date is dropped; offset and picoseconds are copied below
            // only when the source reports them.
            Datetime t = new Datetime(datetime.Hour, datetime.Minute, datetime.Second, datetime.MilliSecond);

            if (datetime.HasParts(Datetime.Parts.OFFSET_PART))
            {
                t.TimezoneOffsetMinutes = datetime.TimezoneOffsetMinutes;
            }

            if (datetime.HasParts(
                        Datetime.Parts.FRACSECONDS_PART
                        | Datetime.Parts.FRACSECONDS_STATUS))
            {
                t.PicoSecond = datetime.PicoSecond;
            }

            return t;
        }

        public static Datetime FromString(string str)
        {
            Precondition.ParameterNotNull(str, "str");

            Datetime dt = new Datetime();

            if (DatetimeIso8601Util.parseTimeTz(str, dt))
            {
                return dt;
            }

            Datetime dt2 = new Datetime();
            // A full datetime string is accepted and reduced to its time through FromDatetime,
            // reported as a String wire type if it lacks a time part.
            if (DatetimeIso8601Util.parseDatetimeTz(str, dt2))
            {
                return FromDatetime(dt2, WireDataType.String);
            }

            throw CreateInvalidConversionFromString(Schema.Datatype.TIME, str);
        }
    }
}
