using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    internal class SelfDescribingUtils
    {
        /// <summary>
        /// Provides WAPI time epoch in the internal form (for date and time conversions in the Datetime object)
        /// </summary>
        private static readonly DateTime EpochDate = new DateTime(1970, 1, 1);

        /// <summary>
        /// Converts wire form of the date (yyyymmdd in big endian int) to
        /// <see cref="Datetime"/>
        /// </summary>
        /// <param name="date">wire representation - a single integer (big endian)</param>
        /// <returns><see cref="Datetime"/></returns>
        public static Datetime ConvertToDate(int date)
        {
            // Packed as yyyymmdd in decimal. Example: 20240315 gives year 2024, month 3, day 15.
            // Digits are not range-checked here.
            var year = date / 10000;
            var month = (date / 100) % 100;
            var day = date % 100;

            return new Datetime(year, month, day);
        }

        /// <summary>
        /// Coverts wire form of the time (seconds in range 0-24h in big endian
        /// int) to <see cref="Datetime"/>
        /// </summary>
        /// <param name="time">wire representation - a single integer (big endian)</param>
        /// <returns><see cref="Datetime"/></returns>
        public static Datetime ConvertToTime(int time)
        {
            // Seconds since midnight. Example: 45296 gives 12:34:56.
            var hour = (short)(time / 3600);
            time %= 3600;

            var minute = (short)(time / 60);
            var second = (short)(time % 60);

            return new Datetime(hour, minute, second, 0);
        }

        public static Datetime DateOrTimeToDatetime(int dateOrTime)
        {
            // Values under 86400, one day in seconds, are taken as a time and larger values as a
            // packed date; the two ranges never overlap because any real yyyymmdd is far above
            // 86400.
            if (dateOrTime < 86400)
            {
                return ConvertToTime(dateOrTime);
            }

            return ConvertToDate(dateOrTime);
        }

        /// <summary>
        /// Converts pico representation of the time (signed long, picos since the midnight) to <see cref="Datetime"/>.
        /// </summary>
        /// <param name="picos">pico seconds</param>
        /// <returns><see cref="Datetime"/></returns>
        public static Datetime HpTimeToDatetime(long picos)
        {
            // 6×10^13 picoseconds per minute. Example: 3,723,000,000,000,000 is 62 minutes, so
            // 01:02, with 3 seconds and 0 picoseconds left over.
            long minutes = picos / 60000000000000L;
            int Hour = (int)(minutes / 60L);
            int Minute = (int)(minutes % 60L);
            int Second = (int)((picos / 1000000000000L) % 60L);
            long PicoSecond = picos % 1000000000000L;

            return new Datetime(Hour, Minute, Second, 0)
            {
                PicoSecond = PicoSecond
            };
        }

        /// <summary>
        /// Converts wire form of the DatetimeTz (unix epoch time seconds & millis & offset to UTC) to
        /// <see cref="Datetime"/>.
        /// 
        /// NOTE: 
        /// 1. DatetimeTz format has both date and time parts!
        /// 2. Time zone presence is optional
        /// </summary>
        /// 
        /// <param name="seconds">unix epoch time seconds</param>
        /// <param name="millis">time remaining milliseconds</param>
        /// <param name="tzOffSetInMinutes">offset to UTC in minutes</param>
        /// <returns><see cref="Datetime"/></returns>
        public static Datetime DatetimeTzToDatetime(uint seconds, ushort millis, short tzOffSetInMinutes)
        {
            // Seconds are widened to ulong before multiplying, so large epoch counts do not wrap
            // in 32 bits.
            var tSpanNonOffsettedTime = TimeSpan.FromMilliseconds(seconds * 1000ul + millis);
            var tSpanTimezoneOffsetMinutes = TimeSpan.FromMinutes(tzOffSetInMinutes);

            // The offset is added to the UTC instant to give local wall-clock fields, and it is
            // stored as well, so callers get local time with its offset. Example: 0 seconds with
            // offset +60 gives 1970-01-01 01:00 at +60.
            var offsettedDatetime = EpochDate + tSpanNonOffsettedTime + tSpanTimezoneOffsetMinutes;

            return new Datetime(
                offsettedDatetime.Year, offsettedDatetime.Month, offsettedDatetime.Day,
                offsettedDatetime.Hour, offsettedDatetime.Minute, offsettedDatetime.Second, 
                offsettedDatetime.Millisecond)
                {
                    TimezoneOffsetMinutes = tzOffSetInMinutes
                };
        }

        /// <summary>
        /// Converts a null-terminated byte array to a string using UTF8 encoding.
        /// </summary>
        /// <param name="bytes">potentionally null-terminated byte array to convert to string</param>
        /// <returns></returns>
        public static string ConvertToString(byte[] bytes)
        {
            Precondition.ParameterNotNull(bytes, nameof(bytes));

            var length = 0;
            // Stops at the first zero byte, so padding and anything after a terminator are
            // dropped; without a zero the whole array is decoded.
            for (; length < bytes.Length; ++length) // bail on first null byte to chop off anything that might've been padded (for 4-byte alignment)
            {
                if (bytes[length] == 0)
                {
                    break;
                }
            }

            return Encoding.UTF8.GetString(bytes, 0, length);
        }
    }
}
