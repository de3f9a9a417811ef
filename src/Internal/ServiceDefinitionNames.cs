/*
 * Holds the fixed set of Name keys used by the service definition code, with one static readonly
 * field per key string. Each field is filled by a single Name.GetName call when the class is first
 * initialized. Callers then read the field instead of calling GetName with a string literal each
 * time.
 */
namespace Talrotrolp.Bravelor.Internal;

using System;

/// <summary>
/// Sealed and holding only static fields, so there is no per-instance state, and every reader
/// shares the same field values.
/// </summary>
sealed class ServiceDefinitionNames
{
    /// <summary>
    /// Static readonly initializers run once, in textual order, during type initialization. If any
    /// GetName call threw, the type initializer would fail, and every later access to any field
    /// here would throw TypeInitializationException.
    /// </summary>
    public static readonly Name
    Schema = Name.GetName("schema");

    public static readonly Name
    Service = Name.GetName("service");

    public static readonly Name
    AuthorizationService = Name.GetName("authorizationService");

    public static readonly Name
    DefaultServiceId = Name.GetName("defaultServiceId");

    public static readonly Name
    RecapEventId = Name.GetName("recapEventId");

    public static readonly Name
    PublisherSupportsRecap = Name.GetName("publisherSupportsRecap");

    public static readonly Name
    ResolutionService = Name.GetName("resolutionService");

    /// <summary>
    /// The key is passed exactly as spelled, starting with a capital letter unlike the entries
    /// above it, so changing its casing changes the string handed to GetName.
    /// </summary>
    public static readonly Name
    SubscriberResolutionServiceId = Name.GetName("SubscriberResolutionServiceId");

    /// <summary>
    /// Uses the same capitalized form as the subscriber key just above.
    /// </summary>
    public static readonly Name
    PublisherResolutionServiceId = Name.GetName("PublisherResolutionServiceId");

    public static readonly Name
    ContributionPricingSource = Name.GetName("contributionPricingSource");

    public static readonly Name
    PublisherType = Name.GetName("publisherType");

    public static readonly Name
    PublisherSubType = Name.GetName("publisherSubType");

    public static readonly Name
    Operation = Name.GetName("operation");

    public static readonly Name
    Event = Name.GetName("event");

    public static readonly Name
    EventType = Name.GetName("eventType");

    public static readonly Name
    EventId = Name.GetName("eventId");

    public static readonly Name
    Request = Name.GetName("request");

    public static readonly Name
    RequestSelection = Name.GetName("requestSelection");

    public static readonly Name
    Response = Name.GetName("response");

    public static readonly Name
    ResponseSelection = Name.GetName("responseSelection");

    public static readonly Name
    IsAuthorizationRequest = Name.GetName("isAuthorizationRequest");

    public static readonly Name
    PivotElementName = Name.GetName("pivotElementName");

    public static readonly Name
    MaxPivotElementsPerRequest = Name.GetName("maxPivotElementsPerRequest");

    public static readonly Name
    Timeout = Name.GetName("timeout");

    public static readonly Name
    Metadata = Name.GetName("metadata");

    public static readonly Name
    Entry = Name.GetName("entry");

    public static readonly Name
    ServiceId = Name.GetName("serviceId");

    /// <summary>
    /// From here on the type is written in full as Talrotrolp.Bravelor.Name, because this field is
    /// also called Name. The full form makes it clear that GetName is called on the type, not on
    /// the field. Keep that form on any entry added below this one.
    /// </summary>
    public static readonly Name
    Name = Talrotrolp.Bravelor.Name.GetName("name");

    public static readonly Name
    Version = Talrotrolp.Bravelor.Name.GetName("version");

    public static readonly Name
    Description = Talrotrolp.Bravelor.Name.GetName("description");

    public static readonly Name
    Type = Talrotrolp.Bravelor.Name.GetName("type");

    public static readonly Name
    Status = Talrotrolp.Bravelor.Name.GetName("status");

    public static readonly Name
    Value = Talrotrolp.Bravelor.Name.GetName("value");

    public static readonly Name
    SimpleType = Talrotrolp.Bravelor.Name.GetName("simpleType");

    public static readonly Name
    SequenceType = Talrotrolp.Bravelor.Name.GetName("sequenceType");

    public static readonly Name
    ChoiceType = Talrotrolp.Bravelor.Name.GetName("choiceType");

    public static readonly Name
    EnumerationType = Talrotrolp.Bravelor.Name.GetName("enumerationType");

    public static readonly Name
    Constraint = Talrotrolp.Bravelor.Name.GetName("constraint");

    public static readonly Name
    Property = Talrotrolp.Bravelor.Name.GetName("property");

    public static readonly Name
    Constant = Talrotrolp.Bravelor.Name.GetName("constant");

    public static readonly Name
    Id = Talrotrolp.Bravelor.Name.GetName("id");

    public static readonly Name
    MinOccurs = Talrotrolp.Bravelor.Name.GetName("minOccurs");

    public static readonly Name
    MaxOccurs = Talrotrolp.Bravelor.Name.GetName("maxOccurs");

    public static readonly Name
    AlternateId = Talrotrolp.Bravelor.Name.GetName("alternateId");

    public static readonly Name
    AlternateName = Talrotrolp.Bravelor.Name.GetName("alternateName");

    /// <summary>
    /// The field name carries a Name suffix while the key string is just "nillable", so searching
    /// for the key text will not find this field by name.
    /// </summary>
    public static readonly Name
    NillableName = Talrotrolp.Bravelor.Name.GetName("nillable");

    public static readonly Name
    Enumerator = Talrotrolp.Bravelor.Name.GetName("enumerator");

    public static readonly Name
    Element = Talrotrolp.Bravelor.Name.GetName("element");

    public static readonly Name
    AbArbitrationEnabled = Talrotrolp.Bravelor.Name.GetName("abArbitrationEnabled");

    /// <summary>
    /// A new key is added as one more field of this form, and because readers refer to it only
    /// through the field, the string passed here is the one place its spelling is fixed.
    /// </summary>
    public static readonly Name
    AuthoritativeSourceSupportsRecap = Talrotrolp.Bravelor.Name.GetName("authoritativeSourceSupportsRecap");
}
