/*
 * Checks the admin schema from two sides. The first test loads the jaltetra.admin service
 * definition and confirms that it names certain events and that SessionStarted's activeEndpoints
 * is an unbounded string element. The second test builds session, service, request and
 * subscription status events through AdminEventsUtil and reads back their type, correlation ids,
 * request id and reason fields.
 */
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using Xunit;

public class AdminEventsTests
{
    [Fact]
    public void AdminServiceDefinitionListsItsEvents()
    {
        ServiceDefinition definition =
            ServiceDefinitionResourceLoader.parseSvcDefinitionFromResource("jaltetra.admin", true);
        // The version is the one the definition gives for the original name of //jaltetra/admin,
        // the same name the service is created with.
        Service admin = new ServiceImpl("//jaltetra/admin", definition,
            definition.Version(definition.originalServiceName("//jaltetra/admin")));

        // Event definitions are read by index from 0 to NumEventDefinitions - 1 and turned into
        // strings, so Assert.Contains compares plain names.
        var events = Enumerable.Range(0, admin.NumEventDefinitions)
            .Select(i => admin.GetEventDefinition(i).Name.ToString()).ToList();
        Assert.Contains("SessionStartupFailure", events);
        Assert.Contains("ServiceOpenFailure", events);
        Assert.Contains("SubscriptionStreamsActivated", events);

        // activeEndpoints must be a string element that can repeat without limit, matching the
        // list of endpoints the second test passes to CreateSessionStartedEvent.
        SchemaTypeDefinition started = admin.GetEventDefinition("SessionStarted").TypeDefinition;
        SchemaElementDefinition endpoints = started.GetElementDefinition("activeEndpoints");
        Assert.Equal(Schema.Datatype.STRING, endpoints.TypeDefinition.Datatype);
        Assert.Equal(SchemaElementDefinition.UNBOUNDED, endpoints.MaxValues);
    }

    [Fact]
    public void SessionBuildsItsOwnStatusEvents()
    {
        SchemaImpl schema = AdminSchemaLoader.GetAdminSchema();
        // One guid and one correlation id are shared by several events below, so every check that
        // they come back compares against the same values.
        var guid = RequestGuid.NewRequestGuid();
        var cid = new CorrelationID(7);

        // One endpoint in the list gives one value, at index 0 of activeEndpoints; Single() also
        // fails the test unless the event holds exactly one message.
        Event started = AdminEventsUtil.CreateSessionStartedEvent(schema, new List<string> { "127.0.0.1:8194" });
        Assert.Equal(Event.EventType.SESSION_STATUS, started.Type);
        Assert.Equal("127.0.0.1:8194", started.Single().GetElement("activeEndpoints").GetValueAsString(0));

        Message startupFailure = AdminEventsUtil.CreateSessionStatusEvent(schema,
            Name.GetName("SessionStartupFailure"), "Session", 1001, "UNCLASSIFIED", "Connection refused", null, guid).Single();
        // The message's request id is the string form of the guid handed in, hence the comparison
        // with guid.ToString().
        Assert.Equal(guid.ToString(), startupFailure.RequestId);
        Assert.Equal(1001, startupFailure.GetElement("reason").GetElementAsInt32("errorCode"));
        Assert.Equal("Connection refused", startupFailure.GetElement("reason").GetElementAsString("description"));

        // The correlation id and service name passed here must come back on the single message,
        // and the category string must land in reason/category.
        Event openFailure = AdminEventsUtil.CreateServiceStatusEvent(schema, Name.GetName("ServiceOpenFailure"),
            "ServiceManager", 1009, "NOT_FOUND", "Service not found", "", cid, "//x/y", guid);
        Assert.Equal(Event.EventType.SERVICE_STATUS, openFailure.Type);
        Message openFailureMessage = openFailure.Single();
        Assert.Equal(cid, openFailureMessage.CorrelationID);
        Assert.Equal("//x/y", openFailureMessage.GetElementAsString("serviceName"));
        Assert.Equal("NOT_FOUND", openFailureMessage.GetElement("reason").GetElementAsString("category"));

        var other = new CorrelationID(8);
        // Two correlation ids with a guid each must give two messages in list order, since
        // Assert.Equal compares the sequences element by element, and each must carry the
        // CANCELLED category.
        Event requestFailure = AdminEventsUtil.CreateRequestStatusEvent(schema, Name.GetName("RequestFailure"),
            Event.EventType.REQUEST_STATUS, "", 0, "CANCELLED", "Request cancelled", "",
            new List<CorrelationID> { cid, other }, new List<RequestGuid> { guid, guid });
        Assert.Equal(new[] { cid, other }, requestFailure.Select(m => m.CorrelationID));
        Assert.All(requestFailure, m => Assert.Equal("CANCELLED", m.GetElement("reason").GetElementAsString("category")));

        // A field-level exception for LAST_PRICE with error code 2 must come back as the first
        // failureDetails entry, with both fieldId and reason/errorCode readable.
        var fieldError = new SubscriptionException();
        fieldError.setField("LAST_PRICE");
        fieldError.setErrorInfo(AdminEventsUtil.CreateIoErrorInfo("Field not available", 2));
        Message subscriptionFailure = AdminEventsUtil.CreateSubscriptionFailureMsg(schema, "SubscriptionManager", 0,
            "IO_ERROR", "Subscription failed", "", new List<SubscriptionException> { fieldError }, cid, "//x/y/IBM", null, guid);
        Assert.Equal("SubscriptionFailure", subscriptionFailure.MessageType.ToString());
        Assert.Equal("//x/y/IBM", subscriptionFailure.TopicName);
        Element detail = subscriptionFailure.GetElement("failureDetails").GetValueAsElement(0);
        Assert.Equal("LAST_PRICE", detail.GetElementAsString("fieldId"));
        Assert.Equal(2, detail.GetElement("reason").GetElementAsInt32("errorCode"));
    }
}
