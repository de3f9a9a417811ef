/*
 * Exercises the element model against the schema in Data/testservice.xml, which every test but the
 * last reads afresh through ReadService. The tests cover schema shape, filling and printing a
 * request, building a subscription event with formatters, and the queue and dispatcher lifecycle.
 * Expected counts, such as six Quote elements and one operation, come from that XML file, so
 * editing the file means editing these asserts.
 */
using System.IO;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Test;
using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    public class ElementModelTests
    {
        /// <summary>
        /// The path is relative to the working directory, so the Data folder must sit in the test
        /// output. The using block closes the file once DeserializeService returns.
        /// </summary>
        private static Service ReadService()
        {
            using (Stream xml = File.OpenRead(System.IO.Path.Combine("Data", "testservice.xml")))
            {
                return TestUtil.DeserializeService(xml);
            }
        }

        [Fact]
        public void ServiceSchemaIsReadFromXml()
        {
            Service service = ReadService();
            Assert.Equal("//test/quotes", service.Name);

            Assert.Equal(1, service.NumOperations);
            Operation operation = service.GetOperation("QuoteRequest");
            Assert.Equal(Name.GetName("QuoteRequest"), operation.RequestDefinition.Name);
            Assert.Equal(1, operation.NumResponseDefinition);

            Assert.Equal(1, service.NumEventDefinitions);
            SchemaTypeDefinition quote = service.GetEventDefinition("Quote").TypeDefinition;
            Assert.Equal(Schema.Datatype.SEQUENCE, quote.Datatype);
            Assert.Equal(6, quote.NumElementDefinitions);
            Assert.Equal(SchemaElementDefinition.UNBOUNDED, quote.GetElementDefinition("level").MaxValues);

            SchemaTypeDefinition side = quote.GetElementDefinition("side").TypeDefinition;
            Assert.True(side.IsEnumerationType);
            // Enumeration values are sorted before the comparison, so the test does not depend on
            // the order in which the schema keeps them.
            Assert.Equal(new[] { "ASK", "BID" }, side.Enumeration.Values.Select(c => c.GetValueAsString()).OrderBy(s => s));

            // Single() demands that ticker carry exactly one constraint and that this constraint
            // hold exactly one value, here a length of 32.
            Constraint length = quote.GetElementDefinition("ticker").TypeDefinition.Constraints.Values.Single();
            Assert.Equal(Name.GetName("Length"), length.ConstraintType);
            Assert.Equal(32, length.Values.Values.Single().GetValueAsInt32());
        }

        [Fact]
        public void RequestIsFilledReadBackAndPrinted()
        {
            Request request = ReadService().CreateRequest("QuoteRequest");
            request.Set(Name.GetName("ticker"), "ABC");
            // depth is set from an int and read back as Int32, and asOf is set from a Datetime
            // whose minute, 30, is read back.
            request.Set(Name.GetName("depth"), 5);
            request.Set(Name.GetName("asOf"), new Datetime(2024, 3, 1, 12, 30, 0, 0));
            // Two Append calls build a two-valued fields array in append order, so index 1 is ASK.
            request.Append(Name.GetName("fields"), "BID");
            request.Append(Name.GetName("fields"), "ASK");

            Assert.Equal("ABC", request.AsElement.GetElementAsString(Name.GetName("ticker")));
            Assert.Equal(5, request[Name.GetName("depth")].GetValueAsInt32());
            Assert.Equal(30, request.GetElement(Name.GetName("asOf")).GetValueAsDatetime().Minute);
            Assert.Equal(2, request.GetElement(Name.GetName("fields")).NumValues);
            Assert.Equal("ASK", request.GetElement(Name.GetName("fields")).GetValueAsString(1));

            var text = new StringWriter();
            request.Print(text);
            Assert.Contains("ABC", text.ToString());

            // Setting a name that QuoteRequest's schema does not define throws NotFoundException
            // instead of adding an element.
            Assert.Throws<NotFoundException>(() => request.Set(Name.GetName("volume"), 1));
        }

        [Fact]
        public void EventIsBuiltWithFormatterAndReadBack()
        {
            Service service = ReadService();
            SchemaElementDefinition quote = service.GetEventDefinition("Quote");
            // TestUtil gives an empty event of the requested type, and messages are appended to it
            // one at a time.
            Event evt = TestUtil.CreateEvent(Event.EventType.SUBSCRIPTION_DATA);

            IMessageFormatter first = TestUtil.AppendMessage(evt, quote);
            first.SetElement(Name.GetName("ticker"), "ABC");
            first.SetElement(Name.GetName("side"), "BID");
            first.SetElement(Name.GetName("price"), 10.5);
            // PushElement enters the level array, AppendElement adds its first entry, and each
            // PopElement leaves one level, so the two pops return to the message root. The price
            // and size set in between belong to level[0], not to the top-level price.
            first.PushElement(Name.GetName("level"));
            first.AppendElement();
            first.SetElement(Name.GetName("price"), 10.25);
            first.SetElement(Name.GetName("size"), 300L);
            first.PopElement();
            first.PopElement();

            IMessageFormatter second = TestUtil.AppendMessage(evt, quote);
            // The second message is filled from XML instead of element calls and must read back
            // the same way.
            second.FormatMessageXml("<Quote><ticker>XYZ</ticker><side>ASK</side><price>7.5</price></Quote>");

            // The event enumerates its messages in append order, so index 0 is the formatter-built
            // message and index 1 the XML one.
            Message[] messages = evt.ToArray();
            Assert.Equal(Event.EventType.SUBSCRIPTION_DATA, evt.Type);
            Assert.Equal(2, messages.Length);
            Assert.Equal(Name.GetName("Quote"), messages[0].MessageType);
            Assert.Equal(300L, messages[0].GetElement(Name.GetName("level")).GetValueAsElement(0)
                .GetElementAsInt64(Name.GetName("size")));
            Assert.Equal("XYZ", messages[1].GetElementAsString(Name.GetName("ticker")));
            Assert.Equal(7.5, messages[1].GetElementAsFloat64(Name.GetName("price")));

            // Printed to a stream, a message gives the text its Print(TextWriter) gives.
            MemoryStream stream = new MemoryStream();
            StringWriter text = new StringWriter();
            messages[0].Print(stream);
            messages[0].Print(text);
            // The stream bytes are decoded as UTF-8 before the comparison, so the two Print
            // overloads must agree character for character.
            Assert.Equal(text.ToString(), Encoding.UTF8.GetString(stream.ToArray()));
        }

        [Fact]
        public void DispatcherStartsAndStopsAndQueueTimesOut()
        {
            var queue = new EventQueue();
            // A new queue is empty, so TryNextEvent gives null at once and NextEvent with a
            // timeout of 10 returns an event of type TIMEOUT.
            Assert.Null(queue.TryNextEvent());
            Assert.Equal(Event.EventType.TIMEOUT, queue.NextEvent(10).Type);

            var dispatcher = new EventDispatcher(2);
            // Start must return true on a fresh dispatcher and again after Stop.
            Assert.True(dispatcher.Start());
            dispatcher.Stop();
            // Stop waits for the threads, so the dispatcher can start again at once.
            Assert.True(dispatcher.Start());
            dispatcher.Stop();
        }
    }
}
