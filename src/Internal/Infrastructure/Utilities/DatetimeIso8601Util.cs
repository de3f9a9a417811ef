/*
 * Parses and writes ISO 8601 text with small helpers that share a position index, pos. Each helper
 * advances pos only past text it accepted. A parse also builds a parts bitmask of the fields it
 * actually found and passes it with the values to Datetime.TrySet. The generators do the reverse:
 * they ask the Datetime through HasParts whether to write a fraction and an offset.
 */
using System.Globalization;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    /// <summary>
    /// Reads and writes <see cref="Datetime"/> values in ISO 8601 text: dates as "yyyy-MM-dd",
    /// times as "HH:mm:ss" with an optional fraction ".f..." of up to 12 digits, a date and time
    /// joined by 'T', each followed by an optional offset "Z" or "±hh:mm".
    /// A parse fills the given Datetime only when the whole string matches and every field is
    /// in range; otherwise it returns false and leaves the Datetime unchanged.
    /// </summary>
    internal static class DatetimeIso8601Util
    {
        /// <summary>
        /// Twelve fraction digits are picoseconds, the unit of the pico value.
        /// </summary>
        private const int FractionDigits = 12;

        public static bool parseDatetimeTz(string str, Datetime datetime)
        {
            int pos = 0;
            int year, month, day, hour, minute, second, offset;
            long pico;
            // Starts with the date bit, since the date is required. parseTime and parseOffset OR
            // in their own bits.
            int parts = Datetime.Parts.DATE_PART;
            // The || chain stops at the first failure. The final length check rejects trailing
            // text, so "12:30:45Zx" fails even though every part before the x parsed.
            if (str == null
                || !parseDate(str, ref pos, out year, out month, out day)
                || !expect(str, ref pos, 'T')
                || !parseTime(str, ref pos, ref parts, out hour, out minute, out second, out pico)
                || !parseOffset(str, ref pos, ref parts, out offset)
                || pos != str.Length)
            {
                return false;
            }
            // This is the only place the Datetime is touched, and TrySet's answer becomes the
            // result.
            return datetime.TrySet(parts, year, month, day, hour, minute, second, pico, offset);
        }

        public static bool parseDateTz(string str, Datetime datetime)
        {
            int pos = 0;
            int year, month, day, offset;
            int parts = Datetime.Parts.DATE_PART;
            if (str == null
                || !parseDate(str, ref pos, out year, out month, out day)
                || !parseOffset(str, ref pos, ref parts, out offset)
                || pos != str.Length)
            {
                return false;
            }
            // Time fields are passed as zero, and parts carries no time bits, so they are not
            // marked as set.
            return datetime.TrySet(parts, year, month, day, 0, 0, 0, 0, offset);
        }

        public static bool parseTimeTz(string str, Datetime datetime)
        {
            int pos = 0;
            int hour, minute, second, offset;
            long pico;
            // No date bit, since a time-only string carries no date.
            int parts = 0;
            if (str == null
                || !parseTime(str, ref pos, ref parts, out hour, out minute, out second, out pico)
                || !parseOffset(str, ref pos, ref parts, out offset)
                || pos != str.Length)
            {
                return false;
            }
            // Year, month and day are passed as zero, and no date bit is set.
            return datetime.TrySet(parts, 0, 0, 0, hour, minute, second, pico, offset);
        }

        public static string generateDatetimeTz(Datetime datetime)
        {
            StringBuilder sb = new StringBuilder(35);
            appendDate(sb, datetime);
            sb.Append('T');
            appendTime(sb, datetime);
            appendOffset(sb, datetime);
            return sb.ToString();
        }

        public static string generateDateTz(Datetime datetime)
        {
            StringBuilder sb = new StringBuilder(16);
            appendDate(sb, datetime);
            appendOffset(sb, datetime);
            return sb.ToString();
        }

        public static string generateTimeTz(Datetime datetime)
        {
            StringBuilder sb = new StringBuilder(25);
            appendTime(sb, datetime);
            appendOffset(sb, datetime);
            return sb.ToString();
        }

        // "yyyy-MM-dd"
        private static bool parseDate(string str, ref int pos,
                                      out int year, out int month, out int day)
        {
            // The out values must be assigned on every path; if an earlier step fails, && stops
            // and these stay 0.
            month = 0;
            day = 0;
            // The year must be exactly four digits, so a sign or a wider year fails.
            return parseDigits(str, ref pos, 4, out year)
                && expect(str, ref pos, '-')
                && parseDigits(str, ref pos, 2, out month)
                && expect(str, ref pos, '-')
                && parseDigits(str, ref pos, 2, out day);
        }

        // "HH:mm:ss" and an optional ".f..."; the fraction is kept to picoseconds and any
        // further digits are dropped.
        private static bool parseTime(string str, ref int pos, ref int parts,
                                      out int hour, out int minute, out int second,
                                      out long pico)
        {
            minute = 0;
            second = 0;
            pico = 0;
            if (!(parseDigits(str, ref pos, 2, out hour)
                  && expect(str, ref pos, ':')
                  && parseDigits(str, ref pos, 2, out minute)
                  && expect(str, ref pos, ':')
                  && parseDigits(str, ref pos, 2, out second)))
            {
                return false;
            }
            // The three time bits are set only once all three fields have parsed.
            parts |= Datetime.Parts.HOURS | Datetime.Parts.MINUTES | Datetime.Parts.SECONDS;
            if (pos < str.Length && str[pos] == '.')
            {
                ++pos;
                int digits = 0;
                while (pos < str.Length && isDigit(str[pos]))
                {
                    if (digits < FractionDigits)
                    {
                        // Digits after the twelfth are still consumed but ignored, so extra
                        // precision is truncated, not rounded.
                        pico = pico * 10 + (str[pos] - '0');
                    }
                    ++digits;
                    ++pos;
                }
                // A '.' with no digits after it fails the whole parse.
                if (digits == 0)
                {
                    return false;
                }
                // Scales up to twelve digits. For ".5": digits is 1 and pico is 5, and eleven
                // multiplications give 500000000000, half a second.
                for (int i = digits; i < FractionDigits; ++i)
                {
                    pico *= 10;
                }
                parts |= Datetime.Parts.FRACSECONDS_PART;
                // More than three digits marks picosecond precision, which appendTime reads back.
                // ".123" leaves it clear, so the value is written back as milliseconds.
                if (digits > 3)
                {
                    parts |= Datetime.Parts.FRACSECONDS_STATUS;
                }
            }
            return true;
        }

        // Nothing, "Z", or "+hh:mm" / "-hh:mm".
        private static bool parseOffset(string str, ref int pos, ref int parts, out int offset)
        {
            offset = 0;
            // No offset is valid: offset stays 0 and the offset bit stays clear.
            if (pos == str.Length)
            {
                return true;
            }
            // "Z" sets the offset bit with offset 0, unlike an absent offset. appendOffset writes
            // it back as "+00:00".
            if (str[pos] == 'Z')
            {
                ++pos;
                parts |= Datetime.Parts.OFFSET_PART;
                return true;
            }
            if (str[pos] != '+' && str[pos] != '-')
            {
                return false;
            }
            bool negative = str[pos] == '-';
            ++pos;
            int hours;
            int minutes = 0;
            // Hours above 23 or minutes above 59 fail the parse.
            if (!(parseDigits(str, ref pos, 2, out hours)
                  && expect(str, ref pos, ':')
                  && parseDigits(str, ref pos, 2, out minutes))
                || hours > 23 || minutes > 59)
            {
                return false;
            }
            // In minutes: "-05:30" gives 5*60+30 = 330, negated to -330.
            offset = hours * 60 + minutes;
            if (negative)
            {
                offset = -offset;
            }
            parts |= Datetime.Parts.OFFSET_PART;
            return true;
        }

        private static bool parseDigits(string str, ref int pos, int count, out int value)
        {
            value = 0;
            // Checks the length first, so a short string fails instead of reading past its end.
            if (pos + count > str.Length)
            {
                return false;
            }
            for (int i = 0; i < count; ++i)
            {
                char c = str[pos + i];
                if (!isDigit(c))
                {
                    return false;
                }
                value = value * 10 + (c - '0');
            }
            // pos moves only after all count characters were digits.
            pos += count;
            return true;
        }

        private static bool expect(string str, ref int pos, char c)
        {
            if (pos < str.Length && str[pos] == c)
            {
                ++pos;
                return true;
            }
            return false;
        }

        private static bool isDigit(char c)
        {
            // Accepts ASCII digits only; char.IsDigit would also accept other Unicode decimal
            // digits.
            return c >= '0' && c <= '9';
        }

        private static void appendDate(StringBuilder sb, Datetime datetime)
        {
            // appendNumber pads with zeros but never truncates, so a value wider than width is
            // written in full.
            appendNumber(sb, datetime.Year, 4);
            sb.Append('-');
            appendNumber(sb, datetime.Month, 2);
            sb.Append('-');
            appendNumber(sb, datetime.DayOfMonth, 2);
        }

        // The fraction is written only when set: three digits, or, at picosecond precision, as
        // many groups of three as the value needs.
        private static void appendTime(StringBuilder sb, Datetime datetime)
        {
            appendNumber(sb, datetime.Hour, 2);
            sb.Append(':');
            appendNumber(sb, datetime.Minute, 2);
            sb.Append(':');
            appendNumber(sb, datetime.Second, 2);
            if (!datetime.HasParts(Datetime.Parts.FRACSECONDS_PART))
            {
                return;
            }
            sb.Append('.');
            if (!datetime.HasParts(Datetime.Parts.FRACSECONDS_STATUS))
            {
                // Without the precision bit, only milliseconds are written, always as three
                // digits.
                appendNumber(sb, datetime.MilliSecond, 3);
                return;
            }
            // Pads to twelve digits, then drops trailing "000" groups but keeps at least three.
            // 500000000000 gives "500", and 1230000 gives "000001230000", cut to "000001230".
            string fraction = datetime.PicoSecond.ToString(CultureInfo.InvariantCulture)
                .PadLeft(FractionDigits, '0');
            int length = FractionDigits;
            while (length > 3 && fraction.Substring(length - 3, 3) == "000")
            {
                length -= 3;
            }
            sb.Append(fraction, 0, length);
        }

        private static void appendOffset(StringBuilder sb, Datetime datetime)
        {
            if (!datetime.HasParts(Datetime.Parts.OFFSET_PART))
            {
                return;
            }
            // In minutes; -330 is written as "-05:30" through division and remainder by 60.
            int offset = datetime.TimezoneOffsetMinutes;
            if (offset < 0)
            {
                sb.Append('-');
                offset = -offset;
            }
            else
            {
                sb.Append('+');
            }
            appendNumber(sb, offset / 60, 2);
            sb.Append(':');
            appendNumber(sb, offset % 60, 2);
        }

        private static void appendNumber(StringBuilder sb, int value, int width)
        {
            // The invariant culture keeps the output in ASCII digits whatever the current culture
            // is.
            sb.Append(value.ToString(CultureInfo.InvariantCulture).PadLeft(width, '0'));
        }
    }
}
