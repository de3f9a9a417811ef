/*
 * Tests value types: interning and lookup of Name, the equality rules of CorrelationID, and
 * parsing and generating ISO 8601 text with DatetimeIso8601Util.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    public class ValueTypeTests
    {
        [Fact]
        public void NameIsInternedAndLookedUp()
        {
            // HasName and FindName only look up, so an unseen string stays unregistered.
            Assert.False(Name.HasName("ValueTypeTests.unseen"));
            Assert.Null(Name.FindName("ValueTypeTests.unseen"));

            Name name = Name.GetName("ValueTypeTests.seen");
            // GetName returns the one interned instance for a string; the lookup is
            // case-sensitive.
            Assert.Same(name, Name.GetName("ValueTypeTests.seen"));
            Assert.Same(name, Name.FindName("ValueTypeTests.seen"));
            Assert.True(name == new Name("ValueTypeTests.seen"));
            Assert.NotEqual(name, Name.GetName("valuetypetests.seen"));
            Assert.Equal("ValueTypeTests.seen", name.ToString());
        }

        [Fact]
        public void CorrelationIdEqualityFollowsItsForm()
        {
            CorrelationID first = new CorrelationID();
            // Each default-constructed id differs, while one rebuilt from its Value is equal and
            // hashes the same.
            Assert.NotEqual(first, new CorrelationID());
            Assert.Equal(new CorrelationID(first.Value), first);
            Assert.Equal(first.GetHashCode(), new CorrelationID(first.Value).GetHashCode());

            object payload = new object();
            CorrelationID byObject = new CorrelationID(payload);
            Assert.True(byObject.IsObject);
            // Ids holding an object compare by the payload's reference.
            Assert.True(byObject == new CorrelationID(payload));
            Assert.True(byObject != new CorrelationID(new object()));
            // The integer 7 and the boxed 7 give different forms, so the form is part of equality.
            Assert.NotEqual(new CorrelationID(7L), new CorrelationID((object)7L));
        }
            [Fact]
        public void DatetimeRoundTripsThroughIso8601()
        {
            Datetime parsed = new Datetime();
            // The +01:30 offset becomes 90 minutes, and generating gives back the same text,
            // milliseconds included.
            Assert.True(DatetimeIso8601Util.parseDatetimeTz("2026-12-13T22:05:09.250+01:30", parsed));
            Assert.Equal(2026, parsed.Year);
            Assert.Equal(250, parsed.MilliSecond);
            Assert.Equal(90, parsed.TimezoneOffsetMinutes);
            Assert.True(parsed.HasParts(Datetime.Parts.OFFSET_PART));
            Assert.Equal("2026-12-13T22:05:09.250+01:30", DatetimeIso8601Util.generateDatetimeTz(parsed));

            Datetime date = new Datetime();
            // A date-only string sets no time part and generates as a date alone.
            Assert.True(DatetimeIso8601Util.parseDateTz("2026-02-28", date));
            Assert.False(date.HasParts(Datetime.Parts.TIME_PART));
            Assert.Equal("2026-02-28", DatetimeIso8601Util.generateDateTz(date));

            Datetime invalid = new Datetime();
            // Month 13 is rejected, as are hour 24 and minute 61 below, leaving invalid still not
            // valid.
            Assert.False(DatetimeIso8601Util.parseDatetimeTz("2026-13-01T10:00:00", invalid));
            Assert.False(DatetimeIso8601Util.parseTimeTz("24:61:00", invalid));
            Assert.False(invalid.IsValid());
        }
    }
}
