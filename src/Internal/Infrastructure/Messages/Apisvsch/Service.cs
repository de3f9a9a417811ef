/*
 * Holds one service description as 24 optional values and lets a generic codec read and write them
 * by numeric attribute id. Each property has a constant id, and AttributeInfoArray keeps the
 * metadata for that id at the same index, so every switch case and every bulk walk reads the array
 * directly by id. A visitor reads values through AccessAttribute or AccessAttributes, and a
 * manipulator writes them through ManipulateAttribute or ManipulateAttributes; both bulk methods
 * go in ascending id order from 0 to 23. The constructor and Reset both run Init, so a new
 * instance and a reset one start from the same defaults. The codec XML attributes on the
 * properties give the names the XML codec uses: name, version and authorizationService are XML
 * attributes and the rest are child elements.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{

using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;

// Service object
    internal class Service : IEncodableSequence
    {
        /// <summary>
        /// Equals the number of id constants (0x0 through 0x17, that is 0 to 23) and the length of
        /// AttributeInfoArray. When an attribute is added, the constant, the array, every switch,
        /// both bulk methods, Init and ToString must all change together.
        /// </summary>
        public const int NumAttributes = 24;

        /// <summary>
        /// Ids run from 0 with no gaps and double as indexes into AttributeInfoArray. Each id must
        /// equal the position of its entry in that array; a gap or a reordering would make lookups
        /// return another attribute's metadata.
        /// </summary>
        private const int AttributeIdName = 0x0;
        private const int AttributeIdVersion = 0x1;
        private const int AttributeIdAuthorizationService = 0x2;
        private const int AttributeIdDescription = 0x3;
        private const int AttributeIdOperation = 0x4;
        private const int AttributeIdEvent = 0x5;
        private const int AttributeIdProperty = 0x6;
        private const int AttributeIdDefaultServiceId = 0x7;
        private const int AttributeIdResolutionService = 0x8;
        private const int AttributeIdInitialValueSupported = 0x9;
        /// <summary>
        /// 0xa is 10, so the hexadecimal ids continue the decimal sequence without a gap.
        /// </summary>
        private const int AttributeIdSubscriptionDataCachingScheme = 0xa;
        private const int AttributeIdRecapEventId = 0xb;
        private const int AttributeIdWildCardSubscriptionSupport = 0xc;
        private const int AttributeIdServiceVisibility = 0xd;
        private const int AttributeIdPublisherType = 0xe;
        private const int AttributeIdContributionPricingSource = 0xf;
        /// <summary>
        /// 0x10 is 16, the id right after 0xf (15), so the publisherSupportsRecap entry has to sit
        /// at index 16 of the array.
        /// </summary>
        private const int AttributeIdPublisherSupportsRecap = 0x10;
        private const int AttributeIdAuthoritativeSourceSupportsRecap = 0x11;
        private const int AttributeIdSubscriberResolutionServiceId = 0x12;
        private const int AttributeIdPublisherSubType = 0x13;
        private const int AttributeIdPublisherResolutionServiceId = 0x14;
        private const int AttributeIdIsInfrastructureService = 0x15;
        private const int AttributeIdIsMetered = 0x16;
        /// <summary>
        /// 0x17 is 23, the highest valid id and the last index of the 24-entry array.
        /// </summary>
        private const int AttributeIdAppendMtrId = 0x17;

        /// <summary>
        /// Entries are listed in id order so that AttributeInfoArray[id] is the entry for that id.
        /// The three list-valued attributes also pass a new Operation, Event or Property instance
        /// and the SEQUENCE datatype. Because the field is static, those instances are built once
        /// when the type initializes, and every Service shares them.
        /// </summary>
        public static readonly AttributeInfo[] AttributeInfoArray = new AttributeInfo[] {
              new AttributeInfo(AttributeIdName, 4, "name"),
              new AttributeInfo(AttributeIdVersion, 4, "version"),
              new AttributeInfo(AttributeIdAuthorizationService, 4, "authorizationService"),
              new AttributeInfo(AttributeIdDescription, 4, "description"),
              new AttributeInfo(AttributeIdOperation, 0, "operation", new Operation(), Talrotrolp.Bravelor.Schema.Datatype.SEQUENCE),
              new AttributeInfo(AttributeIdEvent, 0, "event", new Event(), Talrotrolp.Bravelor.Schema.Datatype.SEQUENCE),
              new AttributeInfo(AttributeIdProperty, 0, "property", new Property(), Talrotrolp.Bravelor.Schema.Datatype.SEQUENCE),
              new AttributeInfo(AttributeIdDefaultServiceId, 1, "defaultServiceId"),
              new AttributeInfo(AttributeIdResolutionService, 4, "resolutionService"),
              new AttributeInfo(AttributeIdInitialValueSupported, 1, "initialValueSupported"),
              new AttributeInfo(AttributeIdSubscriptionDataCachingScheme, 4, "subscriptionDataCachingScheme"),
              new AttributeInfo(AttributeIdRecapEventId, 1, "recapEventId"),
              new AttributeInfo(AttributeIdWildCardSubscriptionSupport, 4, "wildCardSubscriptionSupport"),
              new AttributeInfo(AttributeIdServiceVisibility, 4, "serviceVisibility"),
              new AttributeInfo(AttributeIdPublisherType, 4, "publisherType"),
              new AttributeInfo(AttributeIdContributionPricingSource, 4, "contributionPricingSource"),
              new AttributeInfo(AttributeIdPublisherSupportsRecap, 1, "publisherSupportsRecap"),
              new AttributeInfo(AttributeIdAuthoritativeSourceSupportsRecap, 1, "authoritativeSourceSupportsRecap"),
              new AttributeInfo(AttributeIdSubscriberResolutionServiceId, 1, "subscriberResolutionServiceId"),
              new AttributeInfo(AttributeIdPublisherSubType, 4, "publisherSubType"),
              new AttributeInfo(AttributeIdPublisherResolutionServiceId, 1, "publisherResolutionServiceId"),
              new AttributeInfo(AttributeIdIsInfrastructureService, 1, "isInfrastructureService"),
              new AttributeInfo(AttributeIdIsMetered, 1, "isMetered"),
              new AttributeInfo(AttributeIdAppendMtrId, 1, "appendMtrId")
            };

        /// <summary>
        /// Runs the same defaults as Reset, so the three lists are non-null on every new instance
        /// before any codec touches it.
        /// </summary>
        public Service()
        {
          // Without this call the lists would stay null, and the manipulate methods, which never
          // reassign the lists, would pass null to the manipulator.
          this.Init();
        }

        /// <summary>
        /// Name, Version and AuthorizationService are mapped with CodecXmlAttribute, so they become
        /// XML attributes. Every later property uses CodecXmlElement and maps to a child element.
        /// </summary>
        [CodecXmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        [CodecXmlAttribute("version")]
        public string Version
        {
            get;
            set;
        }

        [CodecXmlAttribute("authorizationService")]
        public string AuthorizationService
        {
            get;
            set;
        }

        /// <summary>
        /// From here on, each property is written as a child element named by the attribute
        /// argument.
        /// </summary>
        [CodecXmlElement("description")]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Init replaces this with an empty list. The manipulate methods change this list object in
        /// place and never assign a new one, so it has to exist before decoding.
        /// </summary>
        [CodecXmlElement("operation")]
        public List<Operation> Operation
        {
            get;
            set;
        }

        /// <summary>
        /// Handled like Operation: it starts as a new empty list and is filled in place, never
        /// reassigned, by the manipulate methods.
        /// </summary>
        [CodecXmlElement("event")]
        public List<Event> Event
        {
            get;
            set;
        }

        [CodecXmlElement("property")]
        public List<Property> Property
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so null stays distinct from 0. Init leaves it null, and ToString prints null
        /// as blank.
        /// </summary>
        [CodecXmlElement("defaultServiceId")]
        public int? DefaultServiceId
        {
            get;
            set;
        }

        [CodecXmlElement("resolutionService")]
        public string ResolutionService
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the other nullable booleans, Init leaves this one null rather than false.
        /// </summary>
        [CodecXmlElement("initialValueSupported")]
        public bool? InitialValueSupported
        {
            get;
            set;
        }

        [CodecXmlElement("subscriptionDataCachingScheme")]
        public string SubscriptionDataCachingScheme
        {
            get;
            set;
        }

        [CodecXmlElement("recapEventId")]
        public int? RecapEventId
        {
            get;
            set;
        }

        [CodecXmlElement("wildCardSubscriptionSupport")]
        public string WildCardSubscriptionSupport
        {
            get;
            set;
        }

        [CodecXmlElement("serviceVisibility")]
        public string ServiceVisibility
        {
            get;
            set;
        }

        [CodecXmlElement("publisherType")]
        public string PublisherType
        {
            get;
            set;
        }

        [CodecXmlElement("contributionPricingSource")]
        public string ContributionPricingSource
        {
            get;
            set;
        }

        /// <summary>
        /// Init sets this to false, so a new or reset instance shows False here instead of a blank
        /// value.
        /// </summary>
        [CodecXmlElement("publisherSupportsRecap")]
        public bool? PublisherSupportsRecap
        {
            get;
            set;
        }

        [CodecXmlElement("authoritativeSourceSupportsRecap")]
        public bool? AuthoritativeSourceSupportsRecap
        {
            get;
            set;
        }

        [CodecXmlElement("SubscriberResolutionServiceId")]
        public int? SubscriberResolutionServiceId
        {
            get;
            set;
        }

        [CodecXmlElement("publisherSubType")]
        public string PublisherSubType
        {
            get;
            set;
        }

        [CodecXmlElement("PublisherResolutionServiceId")]
        public int? PublisherResolutionServiceId
        {
            get;
            set;
        }

        [CodecXmlElement("isInfrastructureService")]
        public bool? IsInfrastructureService
        {
            get;
            set;
        }

        [CodecXmlElement("isMetered")]
        public bool? IsMetered
        {
            get;
            set;
        }

        [CodecXmlElement("appendMtrId")]
        public bool? AppendMtrId
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a new instance in the default state set by the constructor. It copies nothing
        /// from this object.
        /// </summary>
        object IEncodable.CreateNewInstance()
        {
            return new Service();
        }

        /// <summary>
        /// Restores the constructor's defaults, including new empty lists, so a reused instance
        /// keeps no values or list items from its earlier contents.
        /// </summary>
        void IEncodable.Reset()
        {
            this.Init();
        }

        /// <summary>
        /// Maps an id to its metadata through an explicit switch. Each case reads the array slot
        /// whose index equals the id. For example, 0x10 returns the publisherSupportsRecap entry,
        /// while 24 or -1 fall to the default branch.
        /// </summary>
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Stays null only until a case assigns it. The default branch throws, so this method
            // never returns null.
            AttributeInfo info = null;

            switch (attributeId)
            {
                // Every case has the same shape; a new attribute needs a matching case here and in
                // the other two switches.
                case AttributeIdName:
                    info = AttributeInfoArray[AttributeIdName];
                    break;

                case AttributeIdVersion:
                    info = AttributeInfoArray[AttributeIdVersion];
                    break;

                case AttributeIdAuthorizationService:
                    info = AttributeInfoArray[AttributeIdAuthorizationService];
                    break;

                case AttributeIdDescription:
                    info = AttributeInfoArray[AttributeIdDescription];
                    break;

                case AttributeIdOperation:
                    info = AttributeInfoArray[AttributeIdOperation];
                    break;

                case AttributeIdEvent:
                    info = AttributeInfoArray[AttributeIdEvent];
                    break;

                case AttributeIdProperty:
                    info = AttributeInfoArray[AttributeIdProperty];
                    break;

                case AttributeIdDefaultServiceId:
                    info = AttributeInfoArray[AttributeIdDefaultServiceId];
                    break;

                case AttributeIdResolutionService:
                    info = AttributeInfoArray[AttributeIdResolutionService];
                    break;

                case AttributeIdInitialValueSupported:
                    info = AttributeInfoArray[AttributeIdInitialValueSupported];
                    break;

                case AttributeIdSubscriptionDataCachingScheme:
                    info = AttributeInfoArray[AttributeIdSubscriptionDataCachingScheme];
                    break;

                case AttributeIdRecapEventId:
                    info = AttributeInfoArray[AttributeIdRecapEventId];
                    break;

                case AttributeIdWildCardSubscriptionSupport:
                    info = AttributeInfoArray[AttributeIdWildCardSubscriptionSupport];
                    break;

                case AttributeIdServiceVisibility:
                    info = AttributeInfoArray[AttributeIdServiceVisibility];
                    break;

                case AttributeIdPublisherType:
                    info = AttributeInfoArray[AttributeIdPublisherType];
                    break;

                case AttributeIdContributionPricingSource:
                    info = AttributeInfoArray[AttributeIdContributionPricingSource];
                    break;

                case AttributeIdPublisherSupportsRecap:
                    info = AttributeInfoArray[AttributeIdPublisherSupportsRecap];
                    break;

                case AttributeIdAuthoritativeSourceSupportsRecap:
                    info = AttributeInfoArray[AttributeIdAuthoritativeSourceSupportsRecap];
                    break;

                case AttributeIdSubscriberResolutionServiceId:
                    info = AttributeInfoArray[AttributeIdSubscriberResolutionServiceId];
                    break;

                case AttributeIdPublisherSubType:
                    info = AttributeInfoArray[AttributeIdPublisherSubType];
                    break;

                case AttributeIdPublisherResolutionServiceId:
                    info = AttributeInfoArray[AttributeIdPublisherResolutionServiceId];
                    break;

                case AttributeIdIsInfrastructureService:
                    info = AttributeInfoArray[AttributeIdIsInfrastructureService];
                    break;

                case AttributeIdIsMetered:
                    info = AttributeInfoArray[AttributeIdIsMetered];
                    break;

                case AttributeIdAppendMtrId:
                    info = AttributeInfoArray[AttributeIdAppendMtrId];
                    break;

                // Unknown ids raise ArgumentOutOfRangeException here. Indexing the array with 24
                // would raise IndexOutOfRangeException instead.
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }
            // Reached only from a matched case, so info always holds an entry from the array.
            return info;
        }

        /// <summary>
        /// Passes one property's current value, together with its metadata, to the visitor. This
        /// method only reads; the object keeps its state unless the visitor changes a list it
        /// receives.
        /// </summary>
        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                // The value is passed as it is, null included; no check is done before the visitor
                // call.
                case AttributeIdName:
                    visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;

                case AttributeIdVersion:
                    visitor.visitAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
                    break;

                case AttributeIdAuthorizationService:
                    visitor.visitAttribute(AuthorizationService, AttributeInfoArray[AttributeIdAuthorizationService]);
                    break;

                case AttributeIdDescription:
                    visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;

                // The list object itself is passed, so any change the visitor makes to it shows up
                // in this Service.
                case AttributeIdOperation:
                    visitor.visitAttribute(Operation, AttributeInfoArray[AttributeIdOperation]);
                    break;

                case AttributeIdEvent:
                    visitor.visitAttribute(Event, AttributeInfoArray[AttributeIdEvent]);
                    break;

                case AttributeIdProperty:
                    visitor.visitAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
                    break;

                case AttributeIdDefaultServiceId:
                    visitor.visitAttribute(DefaultServiceId, AttributeInfoArray[AttributeIdDefaultServiceId]);
                    break;

                case AttributeIdResolutionService:
                    visitor.visitAttribute(ResolutionService, AttributeInfoArray[AttributeIdResolutionService]);
                    break;

                case AttributeIdInitialValueSupported:
                    visitor.visitAttribute(InitialValueSupported, AttributeInfoArray[AttributeIdInitialValueSupported]);
                    break;

                case AttributeIdSubscriptionDataCachingScheme:
                    visitor.visitAttribute(SubscriptionDataCachingScheme, AttributeInfoArray[AttributeIdSubscriptionDataCachingScheme]);
                    break;

                case AttributeIdRecapEventId:
                    visitor.visitAttribute(RecapEventId, AttributeInfoArray[AttributeIdRecapEventId]);
                    break;

                case AttributeIdWildCardSubscriptionSupport:
                    visitor.visitAttribute(WildCardSubscriptionSupport, AttributeInfoArray[AttributeIdWildCardSubscriptionSupport]);
                    break;

                case AttributeIdServiceVisibility:
                    visitor.visitAttribute(ServiceVisibility, AttributeInfoArray[AttributeIdServiceVisibility]);
                    break;

                case AttributeIdPublisherType:
                    visitor.visitAttribute(PublisherType, AttributeInfoArray[AttributeIdPublisherType]);
                    break;

                case AttributeIdContributionPricingSource:
                    visitor.visitAttribute(ContributionPricingSource, AttributeInfoArray[AttributeIdContributionPricingSource]);
                    break;

                case AttributeIdPublisherSupportsRecap:
                    visitor.visitAttribute(PublisherSupportsRecap, AttributeInfoArray[AttributeIdPublisherSupportsRecap]);
                    break;

                case AttributeIdAuthoritativeSourceSupportsRecap:
                    visitor.visitAttribute(AuthoritativeSourceSupportsRecap, AttributeInfoArray[AttributeIdAuthoritativeSourceSupportsRecap]);
                    break;

                case AttributeIdSubscriberResolutionServiceId:
                    visitor.visitAttribute(SubscriberResolutionServiceId, AttributeInfoArray[AttributeIdSubscriberResolutionServiceId]);
                    break;

                case AttributeIdPublisherSubType:
                    visitor.visitAttribute(PublisherSubType, AttributeInfoArray[AttributeIdPublisherSubType]);
                    break;

                case AttributeIdPublisherResolutionServiceId:
                    visitor.visitAttribute(PublisherResolutionServiceId, AttributeInfoArray[AttributeIdPublisherResolutionServiceId]);
                    break;

                case AttributeIdIsInfrastructureService:
                    visitor.visitAttribute(IsInfrastructureService, AttributeInfoArray[AttributeIdIsInfrastructureService]);
                    break;

                case AttributeIdIsMetered:
                    visitor.visitAttribute(IsMetered, AttributeInfoArray[AttributeIdIsMetered]);
                    break;

                case AttributeIdAppendMtrId:
                    visitor.visitAttribute(AppendMtrId, AttributeInfoArray[AttributeIdAppendMtrId]);
                    break;

                // Same id rule as LookupAttributeInfo: only 0 to 23 are accepted.
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }

            // The result is 0 whenever the method returns normally.
            return 0;
        }

        /// <summary>
        /// Visits all 24 attributes in id order 0 to 23 with no null checks, so null values go to
        /// the visitor unchanged. The order here matches the id constants, and a new attribute must
        /// be placed at its id's position.
        /// </summary>
        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            // Each call pairs a property with the array entry at its own id. Pairing a property
            // with a different index would label its value with the wrong metadata.
            visitor.visitAttribute(Name, AttributeInfoArray[AttributeIdName]);
            visitor.visitAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
            visitor.visitAttribute(AuthorizationService, AttributeInfoArray[AttributeIdAuthorizationService]);
            visitor.visitAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
            visitor.visitAttribute(Operation, AttributeInfoArray[AttributeIdOperation]);
            visitor.visitAttribute(Event, AttributeInfoArray[AttributeIdEvent]);
            visitor.visitAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
            visitor.visitAttribute(DefaultServiceId, AttributeInfoArray[AttributeIdDefaultServiceId]);
            visitor.visitAttribute(ResolutionService, AttributeInfoArray[AttributeIdResolutionService]);
            visitor.visitAttribute(InitialValueSupported, AttributeInfoArray[AttributeIdInitialValueSupported]);
            visitor.visitAttribute(SubscriptionDataCachingScheme, AttributeInfoArray[AttributeIdSubscriptionDataCachingScheme]);
            visitor.visitAttribute(RecapEventId, AttributeInfoArray[AttributeIdRecapEventId]);
            visitor.visitAttribute(WildCardSubscriptionSupport, AttributeInfoArray[AttributeIdWildCardSubscriptionSupport]);
            visitor.visitAttribute(ServiceVisibility, AttributeInfoArray[AttributeIdServiceVisibility]);
            visitor.visitAttribute(PublisherType, AttributeInfoArray[AttributeIdPublisherType]);
            visitor.visitAttribute(ContributionPricingSource, AttributeInfoArray[AttributeIdContributionPricingSource]);
            visitor.visitAttribute(PublisherSupportsRecap, AttributeInfoArray[AttributeIdPublisherSupportsRecap]);
            visitor.visitAttribute(AuthoritativeSourceSupportsRecap, AttributeInfoArray[AttributeIdAuthoritativeSourceSupportsRecap]);
            visitor.visitAttribute(SubscriberResolutionServiceId, AttributeInfoArray[AttributeIdSubscriberResolutionServiceId]);
            visitor.visitAttribute(PublisherSubType, AttributeInfoArray[AttributeIdPublisherSubType]);
            visitor.visitAttribute(PublisherResolutionServiceId, AttributeInfoArray[AttributeIdPublisherResolutionServiceId]);
            visitor.visitAttribute(IsInfrastructureService, AttributeInfoArray[AttributeIdIsInfrastructureService]);
            visitor.visitAttribute(IsMetered, AttributeInfoArray[AttributeIdIsMetered]);
            visitor.visitAttribute(AppendMtrId, AttributeInfoArray[AttributeIdAppendMtrId]);
            // Returns 0 after the last call. An exception from the visitor stops the walk partway
            // through.
            return 0;
        }

        /// <summary>
        /// Each scalar case stores the manipulator's return value back into the property, because a
        /// string or nullable value cannot be changed in place. The list cases work differently
        /// (see below).
        /// </summary>
        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                // For example, if the manipulator returns "svc" for the current empty Name, Name
                // becomes "svc". If it returns its input, the property is unchanged.
                case AttributeIdName:
                    Name = manipulator.manipulateAttribute(Name, AttributeInfoArray[AttributeIdName]);
                    break;

                case AttributeIdVersion:
                    Version = manipulator.manipulateAttribute(Version, AttributeInfoArray[AttributeIdVersion]);
                    break;

                case AttributeIdAuthorizationService:
                    AuthorizationService = manipulator.manipulateAttribute(AuthorizationService, AttributeInfoArray[AttributeIdAuthorizationService]);
                    break;

                case AttributeIdDescription:
                    Description = manipulator.manipulateAttribute(Description, AttributeInfoArray[AttributeIdDescription]);
                    break;

                // No assignment is made, so this list object is kept. Only changes the manipulator
                // makes inside this list remain; any replacement list it returns is dropped.
                case AttributeIdOperation:
                    manipulator.manipulateAttribute(Operation, AttributeInfoArray[AttributeIdOperation]);
                    break;

                case AttributeIdEvent:
                    manipulator.manipulateAttribute(Event, AttributeInfoArray[AttributeIdEvent]);
                    break;

                case AttributeIdProperty:
                    manipulator.manipulateAttribute(Property, AttributeInfoArray[AttributeIdProperty]);
                    break;

                case AttributeIdDefaultServiceId:
                    DefaultServiceId = manipulator.manipulateAttribute(DefaultServiceId, AttributeInfoArray[AttributeIdDefaultServiceId]);
                    break;

                case AttributeIdResolutionService:
                    ResolutionService = manipulator.manipulateAttribute(ResolutionService, AttributeInfoArray[AttributeIdResolutionService]);
                    break;

                case AttributeIdInitialValueSupported:
                    InitialValueSupported = manipulator.manipulateAttribute(InitialValueSupported, AttributeInfoArray[AttributeIdInitialValueSupported]);
                    break;

                case AttributeIdSubscriptionDataCachingScheme:
                    SubscriptionDataCachingScheme = manipulator.manipulateAttribute(SubscriptionDataCachingScheme, AttributeInfoArray[AttributeIdSubscriptionDataCachingScheme]);
                    break;

                case AttributeIdRecapEventId:
                    RecapEventId = manipulator.manipulateAttribute(RecapEventId, AttributeInfoArray[AttributeIdRecapEventId]);
                    break;

                case AttributeIdWildCardSubscriptionSupport:
                    WildCardSubscriptionSupport = manipulator.manipulateAttribute(WildCardSubscriptionSupport, AttributeInfoArray[AttributeIdWildCardSubscriptionSupport]);
                    break;

                case AttributeIdServiceVisibility:
                    ServiceVisibility = manipulator.manipulateAttribute(ServiceVisibility, AttributeInfoArray[AttributeIdServiceVisibility]);
                    break;

                case AttributeIdPublisherType:
                    PublisherType = manipulator.manipulateAttribute(PublisherType, AttributeInfoArray[AttributeIdPublisherType]);
                    break;

                case AttributeIdContributionPricingSource:
                    ContributionPricingSource = manipulator.manipulateAttribute(ContributionPricingSource, AttributeInfoArray[AttributeIdContributionPricingSource]);
                    break;

                case AttributeIdPublisherSupportsRecap:
                    PublisherSupportsRecap = manipulator.manipulateAttribute(PublisherSupportsRecap, AttributeInfoArray[AttributeIdPublisherSupportsRecap]);
                    break;

                case AttributeIdAuthoritativeSourceSupportsRecap:
                    AuthoritativeSourceSupportsRecap = manipulator.manipulateAttribute(AuthoritativeSourceSupportsRecap, AttributeInfoArray[AttributeIdAuthoritativeSourceSupportsRecap]);
                    break;

                case AttributeIdSubscriberResolutionServiceId:
                    SubscriberResolutionServiceId = manipulator.manipulateAttribute(SubscriberResolutionServiceId, AttributeInfoArray[AttributeIdSubscriberResolutionServiceId]);
                    break;

                case AttributeIdPublisherSubType:
                    PublisherSubType = manipulator.manipulateAttribute(PublisherSubType, AttributeInfoArray[AttributeIdPublisherSubType]);
                    break;

                case AttributeIdPublisherResolutionServiceId:
                    PublisherResolutionServiceId = manipulator.manipulateAttribute(PublisherResolutionServiceId, AttributeInfoArray[AttributeIdPublisherResolutionServiceId]);
                    break;

                case AttributeIdIsInfrastructureService:
                    IsInfrastructureService = manipulator.manipulateAttribute(IsInfrastructureService, AttributeInfoArray[AttributeIdIsInfrastructureService]);
                    break;

                case AttributeIdIsMetered:
                    IsMetered = manipulator.manipulateAttribute(IsMetered, AttributeInfoArray[AttributeIdIsMetered]);
                    break;

                case AttributeIdAppendMtrId:
                    AppendMtrId = manipulator.manipulateAttribute(AppendMtrId, AttributeInfoArray[AttributeIdAppendMtrId]);
                    break;

                // Unknown ids throw before any property is touched.
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown attributeId:{0}", attributeId));
            }

            // The result is 0 whenever the method returns normally.
            return 0;
        }

        /// <summary>
        /// Applies the manipulator to every attribute in id order. Each scalar is reassigned as
        /// soon as its call returns, so if an exception stops the walk, the attributes before it
        /// already hold their new values.
        /// </summary>
        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Each call is split over two lines, with the metadata for the same id on the second
            // line.
            Name = manipulator.manipulateAttribute(Name,
                    AttributeInfoArray[AttributeIdName]);
            Version = manipulator.manipulateAttribute(Version,
                    AttributeInfoArray[AttributeIdVersion]);
            AuthorizationService = manipulator.manipulateAttribute(AuthorizationService,
                    AttributeInfoArray[AttributeIdAuthorizationService]);
            Description = manipulator.manipulateAttribute(Description,
                    AttributeInfoArray[AttributeIdDescription]);
            // The three lists are passed without assignment, as in ManipulateAttribute, so
            // decoding relies on the lists Init created.
            manipulator.manipulateAttribute(Operation,
                    AttributeInfoArray[AttributeIdOperation]);
            manipulator.manipulateAttribute(Event,
                    AttributeInfoArray[AttributeIdEvent]);
            manipulator.manipulateAttribute(Property,
                    AttributeInfoArray[AttributeIdProperty]);
            DefaultServiceId = manipulator.manipulateAttribute(DefaultServiceId,
                    AttributeInfoArray[AttributeIdDefaultServiceId]);
            ResolutionService = manipulator.manipulateAttribute(ResolutionService,
                    AttributeInfoArray[AttributeIdResolutionService]);
            InitialValueSupported = manipulator.manipulateAttribute(InitialValueSupported,
                    AttributeInfoArray[AttributeIdInitialValueSupported]);
            SubscriptionDataCachingScheme = manipulator.manipulateAttribute(SubscriptionDataCachingScheme,
                    AttributeInfoArray[AttributeIdSubscriptionDataCachingScheme]);
            RecapEventId = manipulator.manipulateAttribute(RecapEventId,
                    AttributeInfoArray[AttributeIdRecapEventId]);
            WildCardSubscriptionSupport = manipulator.manipulateAttribute(WildCardSubscriptionSupport,
                    AttributeInfoArray[AttributeIdWildCardSubscriptionSupport]);
            ServiceVisibility = manipulator.manipulateAttribute(ServiceVisibility,
                    AttributeInfoArray[AttributeIdServiceVisibility]);
            PublisherType = manipulator.manipulateAttribute(PublisherType,
                    AttributeInfoArray[AttributeIdPublisherType]);
            ContributionPricingSource = manipulator.manipulateAttribute(ContributionPricingSource,
                    AttributeInfoArray[AttributeIdContributionPricingSource]);
            PublisherSupportsRecap = manipulator.manipulateAttribute(PublisherSupportsRecap,
                    AttributeInfoArray[AttributeIdPublisherSupportsRecap]);
            AuthoritativeSourceSupportsRecap = manipulator.manipulateAttribute(AuthoritativeSourceSupportsRecap,
                    AttributeInfoArray[AttributeIdAuthoritativeSourceSupportsRecap]);
            SubscriberResolutionServiceId = manipulator.manipulateAttribute(SubscriberResolutionServiceId,
                    AttributeInfoArray[AttributeIdSubscriberResolutionServiceId]);
            PublisherSubType = manipulator.manipulateAttribute(PublisherSubType,
                    AttributeInfoArray[AttributeIdPublisherSubType]);
            PublisherResolutionServiceId = manipulator.manipulateAttribute(PublisherResolutionServiceId,
                    AttributeInfoArray[AttributeIdPublisherResolutionServiceId]);
            IsInfrastructureService = manipulator.manipulateAttribute(IsInfrastructureService,
                    AttributeInfoArray[AttributeIdIsInfrastructureService]);
            IsMetered = manipulator.manipulateAttribute(IsMetered,
                    AttributeInfoArray[AttributeIdIsMetered]);
            AppendMtrId = manipulator.manipulateAttribute(AppendMtrId,
                    AttributeInfoArray[AttributeIdAppendMtrId]);
            // The result is 0 whenever all 24 calls complete.
            return 0;
        }

        /// <summary>
        /// Builds a one-line text form listing every attribute as label and value, in the same
        /// order as the ids.
        /// </summary>
        public override string ToString()
        {
            // A null list becomes an empty string and prints as "operation: []". Otherwise the
            // elements are joined with ", " using each element's ToString, so two operations print
            // as "[a, b]".
            string operations = this.Operation != null ? string.Join(", ", this.Operation) : string.Empty;
            string events = this.Event != null ? string.Join(", ", this.Event) : string.Empty;
            string properties = this.Property != null ? string.Join(", ", this.Property) : string.Empty;

            // A StringBuilder gathers the 26 appends before one final ToString.
            StringBuilder serviceStr = new StringBuilder();
            serviceStr.Append("Service = {");
            // String concatenation treats null as empty, so a null Version prints as "version: ,
            // ".
            serviceStr.Append("name: " + this.Name + ", ");
            serviceStr.Append("version: " + this.Version + ", ");
            serviceStr.Append("authorizationService: " + this.AuthorizationService + ", ");
            serviceStr.Append("description: " + this.Description + ", ");
            serviceStr.Append("operation: [" + operations + "], ");
            serviceStr.Append("event: [" + events + "], ");
            serviceStr.Append("property: [" + properties + "], ");
            // string.Format prints a null nullable as empty text. A value of 5 gives
            // "defaultServiceId: 5, ".
            serviceStr.Append(string.Format("defaultServiceId: {0}, ", this.DefaultServiceId));
            serviceStr.Append("resolutionService: " + this.ResolutionService + ", ");
            // A nullable bool prints as True or False when set, and as blank when null, as
            // InitialValueSupported is after Init.
            serviceStr.Append(string.Format("initialValueSupported: {0}, ", this.InitialValueSupported));
            serviceStr.Append("subscriptionDataCachingScheme: " + this.SubscriptionDataCachingScheme + ", ");
            serviceStr.Append(string.Format("recapEventId: {0}, ", this.RecapEventId));
            serviceStr.Append("wildCardSubscriptionSupport: " + this.WildCardSubscriptionSupport + ", ");
            serviceStr.Append("serviceVisibility: " + this.ServiceVisibility + ", ");
            serviceStr.Append("publisherType: " + this.PublisherType + ", ");
            serviceStr.Append("contributionPricingSource: " + this.ContributionPricingSource + ", ");
            serviceStr.Append(string.Format("publisherSupportsRecap: {0}, ", this.PublisherSupportsRecap));
            serviceStr.Append(string.Format("authoritativeSourceSupportsRecap: {0}, ", this.AuthoritativeSourceSupportsRecap));
            serviceStr.Append(string.Format("SubscriberResolutionServiceId: {0}, ", this.SubscriberResolutionServiceId));
            serviceStr.Append("publisherSubType: " + this.PublisherSubType + ", ");
            serviceStr.Append(string.Format("PublisherResolutionServiceId: {0}, ", this.PublisherResolutionServiceId));
            serviceStr.Append(string.Format("isInfrastructureService: {0}, ", this.IsInfrastructureService));
            serviceStr.Append(string.Format("isMetered: {0}, ", this.IsMetered));
            // The last attribute has no trailing separator, so the text ends "appendMtrId: False}"
            // after Init.
            serviceStr.Append(string.Format("appendMtrId: {0}", this.AppendMtrId));
            serviceStr.Append("}");

            // Only the formatted text is returned; no state changes.
            return serviceStr.ToString();
        }

        /// <summary>
        /// Shared by the constructor and Reset, so both paths produce identical starting values.
        /// </summary>
        private void Init()
        {
            // Name starts as an empty string, not null, unlike the other string properties.
            Name = string.Empty;
            Version = null;
            AuthorizationService = null;
            Description = null;
            // New lists are made on every call, so a reset instance never shares a list with its
            // previous state or with another instance.
            Operation = new List<Operation>();
            Event = new List<Event>();
            Property = new List<Property>();
            // The nullable ids start null, so nothing is assumed about them until they are decoded
            // or set.
            DefaultServiceId = null;
            ResolutionService = null;
            InitialValueSupported = null;
            SubscriptionDataCachingScheme = null;
            RecapEventId = null;
            WildCardSubscriptionSupport = null;
            ServiceVisibility = null;
            PublisherType = null;
            ContributionPricingSource = null;
            // These two recap flags start false, while InitialValueSupported above stays null.
            PublisherSupportsRecap = false;
            AuthoritativeSourceSupportsRecap = false;
            SubscriberResolutionServiceId = null;
            PublisherSubType = null;
            PublisherResolutionServiceId = null;
            // The last three booleans also start false, so all five of these flags print False
            // until set.
            IsInfrastructureService = false;
            IsMetered = false;
            AppendMtrId = false;
        }

    }
}
