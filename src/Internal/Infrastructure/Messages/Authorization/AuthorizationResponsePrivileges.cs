/*
 * Carries the privilege lists and optional identifiers of an authorization response and exposes
 * them to the codec as an IEncodableSequence. The four lists hold int or uint entries and are
 * created by init; nothing else assigns them, so they are never null. The three nullable scalars
 * start as null. ManipulateAttributes and ManipulateAttribute hand the lists to the manipulator as
 * the objects held here, while the scalars are passed by value and reassigned from the result.
 * AccessAttributes and AccessAttribute only read, and ToString renders the object through the
 * plain-text encoder.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    internal class AuthorizationResponsePrivileges : IEncodableSequence
    {
        /// <summary>
        /// A caller holding one of these lists shares it with the codec calls until Reset replaces
        /// it with a new empty list.
        /// </summary>
        private List<int> d_consumerEids;
        private List<int> d_producerEids;
        private List<uint> d_consumerServices;
        private List<uint> d_producerServices;
        /// <summary>
        /// Nullable scalars: init sets all three to null, and only bpuid has a setter.
        /// </summary>
        private long? d_bpuid;
        private int? d_useCached;
        private int? d_source;

        /// <summary>
        /// Order must follow the ATTRIBUTE_INDEX constants. The list entries pass an element
        /// default and Schema.Datatype.INT32: -1 for the int lists and new uint(), which is 0, for
        /// the uint lists. bpuid is the only entry whose fourth argument is true.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_CONSUMER_EIDS,        1, "consumerEids",   false, -1,    Talrotrolp.Bravelor.Schema.Datatype.INT32),
            new AttributeInfo(ATTRIBUTE_ID_PRODUCER_EIDS,        1, "producerEids",   false, -1,    Talrotrolp.Bravelor.Schema.Datatype.INT32),
            new AttributeInfo(ATTRIBUTE_ID_CONSUMER_SERVICES,    1, "consumerServices", false, new uint(), Talrotrolp.Bravelor.Schema.Datatype.INT32),
            new AttributeInfo(ATTRIBUTE_ID_PRODUCER_SERVICES,    1, "producerServices", false, new uint(), Talrotrolp.Bravelor.Schema.Datatype.INT32),
            new AttributeInfo(ATTRIBUTE_ID_BPUID,                1, "bpuid",          true),
            new AttributeInfo(ATTRIBUTE_ID_USE_CACHED,           1, "useCached",     false),
            new AttributeInfo(ATTRIBUTE_ID_SOURCE,               1, "source",        false),
        };

        /// <summary>
        /// Must equal the array length, 7. Ids and indexes coincide, so ids 0 to 6 are valid.
        /// </summary>
        public const int NUM_ATTRIBUTES                     = 7;
        public const int ATTRIBUTE_INDEX_CONSUMER_EIDS        = 0;
        public const int ATTRIBUTE_INDEX_PRODUCER_EIDS        = 1;
        public const int ATTRIBUTE_INDEX_CONSUMER_SERVICES    = 2;
        public const int ATTRIBUTE_INDEX_PRODUCER_SERVICES    = 3;
        public const int ATTRIBUTE_INDEX_BPUID                = 4;
        public const int ATTRIBUTE_INDEX_USE_CACHED           = 5;
        public const int ATTRIBUTE_INDEX_SOURCE               = 6;

        public const int ATTRIBUTE_ID_CONSUMER_EIDS     = 0;
        public const int ATTRIBUTE_ID_PRODUCER_EIDS     = 1;
        public const int ATTRIBUTE_ID_CONSUMER_SERVICES = 2;
        public const int ATTRIBUTE_ID_PRODUCER_SERVICES = 3;
        public const int ATTRIBUTE_ID_BPUID             = 4;
        public const int ATTRIBUTE_ID_USE_CACHED        = 5;
        public const int ATTRIBUTE_ID_SOURCE            = 6;

        public const string CLASS_NAME = "AuthorizationResponsePrivileges";

        /// <summary>
        /// Returns the descriptor for an id; for example, 4 gives the bpuid entry. Any id outside 0
        /// to 6 yields null instead of the ArgumentException that the manipulate and access methods
        /// throw.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_CONSUMER_EIDS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMER_EIDS];
                case ATTRIBUTE_ID_PRODUCER_EIDS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCER_EIDS];
                case ATTRIBUTE_ID_CONSUMER_SERVICES:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMER_SERVICES];
                case ATTRIBUTE_ID_PRODUCER_SERVICES:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCER_SERVICES];
                case ATTRIBUTE_ID_BPUID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID];
                case ATTRIBUTE_ID_USE_CACHED:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USE_CACHED];
                case ATTRIBUTE_ID_SOURCE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE];
            }
            return null;
        }

        public AuthorizationResponsePrivileges()
        {
            init();
        }

        /// <summary>
        /// Returns a new default instance with empty lists, not a copy of this one.
        /// </summary>
        public object CreateNewInstance()
        {
            return new AuthorizationResponsePrivileges();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// The lists are passed without assignment because List is a reference type, so the
        /// manipulator works on the object this instance holds. The nullable scalars are values and
        /// must be written back from the return. The explicit &lt;int&gt; and &lt;uint&gt; type
        /// arguments match each list's element type. Always returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute<int>(d_consumerEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMER_EIDS]);
            manip.manipulateAttribute<int>(d_producerEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCER_EIDS]);
            manip.manipulateAttribute<uint>(d_consumerServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMER_SERVICES]);
            manip.manipulateAttribute<uint>(d_producerServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCER_SERVICES]);
            d_bpuid = manip.manipulateAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            d_useCached = manip.manipulateAttribute(d_useCached, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USE_CACHED]);
            d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            return 0;
        }

        /// <summary>
        /// Single-field form of ManipulateAttributes, with the same write-back rules; an unknown id
        /// throws ArgumentException.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CONSUMER_EIDS:
                    manip.manipulateAttribute<int>(d_consumerEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMER_EIDS]);
                    break;
                case ATTRIBUTE_ID_PRODUCER_EIDS:
                    manip.manipulateAttribute<int>(d_producerEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCER_EIDS]);
                    break;
                case ATTRIBUTE_ID_CONSUMER_SERVICES:
                    manip.manipulateAttribute<uint>(d_consumerServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMER_SERVICES]);
                    break;
                case ATTRIBUTE_ID_PRODUCER_SERVICES:
                    manip.manipulateAttribute<uint>(d_producerServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCER_SERVICES]);
                    break;
                case ATTRIBUTE_ID_BPUID:
                    d_bpuid = manip.manipulateAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
                    break;
                case ATTRIBUTE_ID_USE_CACHED:
                    d_useCached = manip.manipulateAttribute(d_useCached, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USE_CACHED]);
                    break;
                case ATTRIBUTE_ID_SOURCE:
                    d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId.ToString() + ".");
            }
            return 0;
        }

        /// <summary>
        /// Hands one field to the visitor without changing it. Lists go as the live objects and
        /// nullable scalars as their current value, null included.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_CONSUMER_EIDS:
                    visitor.visitAttribute<int>(d_consumerEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMER_EIDS]);
                    break;
                case ATTRIBUTE_ID_PRODUCER_EIDS:
                    visitor.visitAttribute<int>(d_producerEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCER_EIDS]);
                    break;
                case ATTRIBUTE_ID_CONSUMER_SERVICES:
                    visitor.visitAttribute<uint>(d_consumerServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMER_SERVICES]);
                    break;
                case ATTRIBUTE_ID_PRODUCER_SERVICES:
                    visitor.visitAttribute<uint>(d_producerServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCER_SERVICES]);
                    break;
                case ATTRIBUTE_ID_BPUID:
                    visitor.visitAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
                    break;
                case ATTRIBUTE_ID_USE_CACHED:
                    visitor.visitAttribute(d_useCached, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USE_CACHED]);
                    break;
                case ATTRIBUTE_ID_SOURCE:
                    visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId.ToString() + ".");
            }
            return 0;
        }

        /// <summary>
        /// Visits all seven fields in array order. An empty list is passed as an empty list, never
        /// as null.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<int>(d_consumerEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMER_EIDS]);
            visitor.visitAttribute<int>(d_producerEids, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCER_EIDS]);
            visitor.visitAttribute<uint>(d_consumerServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONSUMER_SERVICES]);
            visitor.visitAttribute<uint>(d_producerServices, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRODUCER_SERVICES]);
            visitor.visitAttribute(d_bpuid, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
            visitor.visitAttribute(d_useCached, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USE_CACHED]);
            visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            return 0;
        }

        /// <summary>
        /// Returns the held list itself, not a copy, so adding to it changes what later visits and
        /// manipulations see.
        /// </summary>
        public List<int> consumerEids()
        {
            return d_consumerEids;
        }

        public List<uint> consumerServices()
        {
            return d_consumerServices;
        }

        public List<int> producerEids()
        {
            return d_producerEids;
        }

        public List<uint> producerServices()
        {
            return d_producerServices;
        }

        public long? bpuid()
        {
            return d_bpuid;
        }

        public int? useCached()
        {
            return d_useCached;
        }

        public int? source()
        {
            return d_source;
        }

        /// <summary>
        /// The only setter. The lists and the other two scalars change only through the manipulator
        /// or init.
        /// </summary>
        public void setBpuid(long? bpuid)
        {
            d_bpuid = bpuid;
        }

        /// <summary>
        /// Creates new empty lists instead of clearing the old ones, so lists returned to callers
        /// earlier keep their contents and are no longer tied to this object.
        /// </summary>
        private void init()
        {
            d_consumerEids = new List<int>();
            d_consumerServices = new List<uint>();
            d_producerEids = new List<int>();
            d_producerServices = new List<uint>();
            d_bpuid     = null;
            d_useCached = null;
            d_source = null;
        }

        /// <summary>
        /// Delegates to PlainTextEncoderUtil.encodeToString, so the text follows whatever that
        /// encoder makes of this object's attributes.
        /// </summary>
        public override string ToString()
        {
            return PlainTextEncoderUtil.encodeToString(this);
        }
    }
}
