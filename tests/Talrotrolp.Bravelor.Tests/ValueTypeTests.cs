using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    public class ValueTypeTests
    {
        [Fact]
        public void NameIsInternedAndLookedUp()
        {
            Assert.False(Name.HasName("ValueTypeTests.unseen"));
            Assert.Null(Name.FindName("ValueTypeTests.unseen"));

            Name name = Name.GetName("ValueTypeTests.seen");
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
            Assert.NotEqual(first, new CorrelationID());
            Assert.Equal(new CorrelationID(first.Value), first);
            Assert.Equal(first.GetHashCode(), new CorrelationID(first.Value).GetHashCode());

            object payload = new object();
            CorrelationID byObject = new CorrelationID(payload);
            Assert.True(byObject.IsObject);
            Assert.True(byObject == new CorrelationID(payload));
            Assert.True(byObject != new CorrelationID(new object()));
            Assert.NotEqual(new CorrelationID(7L), new CorrelationID((object)7L));
        }
    }
}
