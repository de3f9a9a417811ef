/*
 * Defines message classes whose fields are exposed to a generic codec through IEncodableSequence.
 * Each class numbers its attributes, describes them in a static AttributeInfo array, and lets a
 * visitor read them or a manipulator write them, either by id or all at once. Reading goes through
 * AccessAttribute and AccessAttributes, which hand each field value and its descriptor to an
 * AttributeVisitor. Writing goes through ManipulateAttribute and ManipulateAttributes: scalars and
 * strings are replaced by what the AttributeManipulator returns, while nested objects and lists
 * are handed over to be filled in place. CreateNewInstance and Reset give fresh or reused
 * instances with the same defaults set by init, and ProductType is a separate fixed set of named
 * integer constants.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    //
    // ObjectIDResolveResult class
    //
    internal class ObjectIdResolveResult : IEncodableSequence
    {
        /// <summary>
        /// NUM_ATTRIBUTES matches the four entries in ATTRIBUTE_INFO_ARRAY. Each ATTRIBUTE_ID has
        /// the same value as its ATTRIBUTE_INDEX, but the switch statements below still map id to
        /// index explicitly, so both sets of constants must be changed together if an attribute is
        /// added or renumbered.
        /// </summary>
        public const Int32 NUM_ATTRIBUTES = 4;
        public const Int32 ATTRIBUTE_ID_TOPIC_STRING = 0;
        public const Int32 ATTRIBUTE_ID_RESOLVE_ERROR = 1;
        public const Int32 ATTRIBUTE_ID_RESOLVED_TOPIC_STRING = 2;
        public const Int32 ATTRIBUTE_ID_CORRELATION_ID = 3;

        /// <summary>
        /// Index constants are positions in ATTRIBUTE_INFO_ARRAY, whose entries are declared in the
        /// order 0 to 3. Reordering that initializer without changing these values would make every
        /// lookup, visit and manipulation use the wrong descriptor.
        /// </summary>
        public const Int32 ATTRIBUTE_INDEX_TOPIC_STRING = 0;
        public const Int32 ATTRIBUTE_INDEX_RESOLVE_ERROR = 1;
        public const Int32 ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING = 2;
        public const Int32 ATTRIBUTE_INDEX_CORRELATION_ID = 3;
        public const String CLASS_NAME = "ObjectIdResolveResult";

        /// <summary>
        /// Both topic strings are set to "" rather than null by init, so a visitor called right
        /// after construction or Reset sees empty strings.
        /// </summary>
        private String d_topicString;
        private String d_resolvedTopicString;
        /// <summary>
        /// d_errorInfo is null after construction or Reset. It and d_correlationId are internal, so
        /// other code in the assembly can read or replace them directly as well as through the
        /// accessors.
        /// </summary>
        internal ErrorInfo d_errorInfo;
        internal Int32 d_correlationId;

        /// <summary>
        /// The constructor and Reset both delegate to init, so a new object and a reset one hold
        /// identical defaults.
        /// </summary>
        public ObjectIdResolveResult()
        {
            init();
        }
        public void Reset()
        {
            init();
        }
        /// <summary>
        /// init sets the correlation id to 0, the error info to null and both strings to "". Reset
        /// reuses it, so an ErrorInfo stored earlier is dropped, not cleared in place.
        /// </summary>
        void init()
        {
            d_correlationId = 0;
            d_errorInfo = null;
            d_topicString = "";
            d_resolvedTopicString = "";
        }
        public Int32 correlationId()
        {
            return d_correlationId;
        }
        public String resolvedTopicString()
        {
            return d_resolvedTopicString;
        }
        public String topicString()
        {
            return d_topicString;
        }
        public ErrorInfo errorInfo()
        {
            return d_errorInfo;
        }

        /// <summary>
        /// Setters store their argument without any check. Passing null to setTopicString or
        /// setResolvedTopicString leaves null where init would have put "".
        /// </summary>
        public void setCorrelationId(Int32 id)
        {
            d_correlationId = id;
        }
        public void setResolvedTopicString(String source)
        {
            d_resolvedTopicString = source;
        }
        public void setTopicString(String topic)
        {
            d_topicString = topic;
        }
        public void setErrorInfo(ErrorInfo info)
        {
            d_errorInfo = info;
        }

        /// <summary>
        /// Returns a new object with init defaults, not a copy; none of this instance's field
        /// values carry over.
        /// </summary>
        public object CreateNewInstance()
        {
            return new ObjectIdResolveResult();
        }

        /// <summary>
        /// Pairs each attribute id with a formatting mode and a name: TEXT for the two strings, DEC
        /// for the correlation id and DEFAULT for the error info. The name strings, including the
        /// lowercase "correlationid", travel with every value handed to visitors and manipulators,
        /// so renaming one changes what they see.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_STRING, 
                              FormattingMode.TEXT, 
                              "topicString"),
            new AttributeInfo(ATTRIBUTE_ID_RESOLVE_ERROR, 
                              FormattingMode.DEFAULT, 
                              "resolveError"),
            new AttributeInfo(ATTRIBUTE_ID_RESOLVED_TOPIC_STRING, 
                              FormattingMode.TEXT, 
                              "resolvedTopicString"),
            new AttributeInfo(ATTRIBUTE_ID_CORRELATION_ID, 
                              FormattingMode.DEC, 
                              "correlationid"),
        };

        /// <summary>
        /// Maps an id to its descriptor. An id outside 0 to 3 returns null instead of throwing,
        /// unlike AccessAttribute and ManipulateAttribute, so callers must check the result. For
        /// example, id 3 returns ATTRIBUTE_INFO_ARRAY[3], the "correlationid" descriptor.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(Int32 id)
        {
            switch (id)
            {
                case (ATTRIBUTE_ID_CORRELATION_ID):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID];
                    }
                case (ATTRIBUTE_ID_RESOLVE_ERROR):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_ERROR];
                    }
                case (ATTRIBUTE_ID_TOPIC_STRING):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING];
                    }
                case (ATTRIBUTE_ID_RESOLVED_TOPIC_STRING):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING];
                    }
            }
            return null;
        }

        /// <summary>
        /// Hands one field and its descriptor to the visitor, selected by id; the field is only
        /// read. A known id returns 0, and any other id, such as 4 or -1, throws ArgumentException
        /// naming that id.
        /// </summary>
        public Int32 AccessAttribute(AttributeVisitor visitor, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_CORRELATION_ID):
                    {
                        visitor.visitAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
                    }
                    break;
                case (ATTRIBUTE_ID_RESOLVE_ERROR):
                    {
                        visitor.visitAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_ERROR]);
                    }
                    break;
                case (ATTRIBUTE_ID_TOPIC_STRING):
                    {
                        visitor.visitAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
                    }
                    break;
                case (ATTRIBUTE_ID_RESOLVED_TOPIC_STRING):
                    {
                        visitor.visitAttribute(d_resolvedTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        /// <summary>
        /// Visits all four fields in descending id order, correlation id first and topic string
        /// last, rather than in array order. A visitor that depends on position sees that sequence.
        /// d_errorInfo is passed even when it is null.
        /// </summary>
        public Int32 AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
            visitor.visitAttribute(d_resolvedTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING]);
            visitor.visitAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_ERROR]);
            visitor.visitAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
            return 0;
        }

        /// <summary>
        /// Writes one field by id. For the correlation id and the two strings, the manipulator's
        /// return value replaces the field. For the error info, a fresh ErrorInfo is created and
        /// filled by the manipulator, and the return value is discarded.
        /// </summary>
        public Int32 ManipulateAttribute(AttributeManipulator manipulator, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_CORRELATION_ID):
                    {
                        d_correlationId = manipulator.manipulateAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
                    }
                    break;
                case (ATTRIBUTE_ID_RESOLVE_ERROR):
                    {
                        // Allocating here gives the manipulator a non-null target even though init
                        // leaves d_errorInfo null. Any ErrorInfo held before is replaced, not
                        // updated.
                        d_errorInfo = new ErrorInfo();
                        manipulator.manipulateAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_ERROR]);
                    }
                    break;
                case (ATTRIBUTE_ID_TOPIC_STRING):
                    {
                        d_topicString = manipulator.manipulateAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
                    }
                    break;
                case (ATTRIBUTE_ID_RESOLVED_TOPIC_STRING):
                    {
                        d_resolvedTopicString = manipulator.manipulateAttribute(d_resolvedTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }
        /// <summary>
        /// Writes all fields in the same descending order as AccessAttributes. This path does not
        /// allocate an ErrorInfo first: the manipulator receives whatever d_errorInfo holds, which
        /// is null after construction or Reset unless setErrorInfo or ManipulateAttribute ran
        /// earlier.
        /// </summary>
        public Int32 ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_correlationId = manipulator.manipulateAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
            d_resolvedTopicString = manipulator.manipulateAttribute(d_resolvedTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVED_TOPIC_STRING]);
            manipulator.manipulateAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_ERROR]);
            d_topicString = manipulator.manipulateAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
            return 0;
        }
    } /* ObjectIDResolveResult */

    //
    // ObjectIdTopic class
    //
    internal class ObjectIdTopic : IEncodableSequence
    {
        /// <summary>
        /// Three attributes whose ids equal their indexes 0 to 2, matching the order of
        /// ATTRIBUTE_INFO_ARRAY below.
        /// </summary>
        public const Int32 NUM_ATTRIBUTES = 3;
        public const Int32 ATTRIBUTE_ID_TOPIC_STRING = 0;
        public const Int32 ATTRIBUTE_ID_PRICING_SOURCE = 1;
        public const Int32 ATTRIBUTE_ID_CORRELATION_ID = 2;

        public const Int32 ATTRIBUTE_INDEX_TOPIC_STRING = 0;
        public const Int32 ATTRIBUTE_INDEX_PRICING_SOURCE = 1;
        public const Int32 ATTRIBUTE_INDEX_CORRELATION_ID = 2;
        /// <summary>
        /// CLASS_NAME holds "Topic", which differs from the class's own name; no member of this
        /// class reads it.
        /// </summary>
        public const String CLASS_NAME = "Topic";

	/// <summary>
	/// The two string fields have no modifier and so are private. d_correlationId is internal and
	/// can be set directly by other code in the assembly.
	/// </summary>
	String d_topicString;
	String d_pricingSource;
	internal Int32 d_correlationId;

         public ObjectIdTopic()
        {
            init();
        }
         public void Reset()
        	{
            	init();
        	}

         /// <summary>
         /// Sets the correlation id to 0 and both strings to "". A visitor never sees a null string
         /// after construction or Reset unless a setter later stored one.
         /// </summary>
         void init()
        	{
            d_correlationId = 0;
            d_topicString = "";
            d_pricingSource = "";

        	}
        public Int32 correlationId()
        {
            return d_correlationId;
        }
        public String pricingSource()
        {
            return d_pricingSource;
        }
        public String topicString()
        {
            return d_topicString;
        }

        public void setCorrelationId(Int32 id)
        {
            d_correlationId = id;
        }
        /// <summary>
        /// Stores the argument as given, null included, with no validation.
        /// </summary>
        public void setPricingSource(String source)
        {
            d_pricingSource = source;
        }
        public void setTopicString(String topic)
        {
            d_topicString = topic;
        }

        /// <summary>
        /// Returns a new, defaulted ObjectIdTopic rather than a copy of this one.
        /// </summary>
        public object CreateNewInstance()
        {
            return new ObjectIdTopic();
        }

        /// <summary>
        /// Both strings use TEXT and the correlation id uses DEC. The declaration order must stay
        /// aligned with the ATTRIBUTE_INDEX constants.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_STRING, 
                              FormattingMode.TEXT, 
                              "topicString"),
            new AttributeInfo(ATTRIBUTE_ID_PRICING_SOURCE, 
                              FormattingMode.TEXT, 
                              "pricingSource"),
            new AttributeInfo(ATTRIBUTE_ID_CORRELATION_ID, 
                              FormattingMode.DEC, 
                              "correlationid"),
        };

        /// <summary>
        /// Only ids 0 to 2 are known; anything else returns null. For example, id 3, which is valid
        /// in ObjectIdResolveResult, returns null here.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(Int32 id)
        {
            switch (id)
            {
                case (ATTRIBUTE_ID_CORRELATION_ID):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID];
                    }
                case (ATTRIBUTE_ID_PRICING_SOURCE):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRICING_SOURCE];
                    }
                case (ATTRIBUTE_ID_TOPIC_STRING):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING];
                    }
            }
            return null;
        }

        /// <summary>
        /// Reads one field by id and returns 0. An unknown id throws ArgumentException instead of
        /// returning a code.
        /// </summary>
        public Int32 AccessAttribute(AttributeVisitor visitor, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_CORRELATION_ID):
                    {
                        visitor.visitAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
                    }
                    break;
                case (ATTRIBUTE_ID_PRICING_SOURCE):
                    {
                        visitor.visitAttribute(d_pricingSource, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRICING_SOURCE]);
                    }
                    break;
                case (ATTRIBUTE_ID_TOPIC_STRING):
                    {
                        visitor.visitAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        /// <summary>
        /// Visits in descending id order: correlation id, then pricing source, then topic string.
        /// </summary>
        public Int32 AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
            visitor.visitAttribute(d_pricingSource, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRICING_SOURCE]);
            visitor.visitAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
            return 0;
        }

        /// <summary>
        /// Every case stores the manipulator's return value. The three attributes are an integer
        /// and two strings, which cannot be changed in place, so dropping the assignment would lose
        /// the decoded value.
        /// </summary>
        public Int32 ManipulateAttribute(AttributeManipulator manipulator, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_CORRELATION_ID):
                    {
                        d_correlationId = manipulator.manipulateAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
                    }
                    break;
                case (ATTRIBUTE_ID_PRICING_SOURCE):
                    {
                        d_pricingSource = manipulator.manipulateAttribute(d_pricingSource, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRICING_SOURCE]);
                    }
                    break;
                case (ATTRIBUTE_ID_TOPIC_STRING):
                    {
                        d_topicString = manipulator.manipulateAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }
        /// <summary>
        /// Writes in the same order that AccessAttributes reads, storing each returned value.
        /// </summary>
        public Int32 ManipulateAttributes(AttributeManipulator manipulator)
        {
            d_correlationId = manipulator.manipulateAttribute(d_correlationId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CORRELATION_ID]);
            d_pricingSource = manipulator.manipulateAttribute(d_pricingSource, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRICING_SOURCE]);
            d_topicString = manipulator.manipulateAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
            return 0;
        }

    } /* ObjectIdTopic */

    /// <summary>
    /// Each instance pairs an integer with a name. Both constructors are private and only the
    /// twelve static fields call one, so these twelve objects, with values 0 through 11, are the
    /// only instances. Comparing references therefore agrees with comparing value().
    /// </summary>
    internal sealed class ProductType
	{
    		/// <summary>
    		/// Values follow declaration order from 0 to 11, and each name repeats its field name.
    		/// Nothing checks for duplicate numbers, so a new member needs the next unused value by
    		/// hand.
    		/// </summary>
    		public static readonly ProductType DESKTOP = new ProductType(0, "DESKTOP");
    		public static readonly ProductType THINPIPE = new ProductType(1, "THINPIPE");
    		public static readonly ProductType SERVER_API_INSTALLER = new ProductType(2, "SERVER_API_INSTALLER");
    		public static readonly ProductType CONFIGURATION = new ProductType(3, "CONFIGURATION");
    		public static readonly ProductType AFN = new ProductType(4, "AFN");
    		public static readonly ProductType AUTHPROXY =new ProductType(5, "AUTHPROXY");
    		public static readonly ProductType STAT = new ProductType(6, "STAT");
    		public static readonly ProductType RTLS = new ProductType(7, "RTLS");
    		public static readonly ProductType CFN = new ProductType(8, "CFN");
    		public static readonly ProductType PUBLISHER = new ProductType(9, "PUBLISHER");
    		public static readonly ProductType BLPAPIAUTHPROXY = new ProductType(10, "BLPAPIAUTHPROXY");
    		public static readonly ProductType CONSUMER = new ProductType(11, "CONSUMER");

            /*
             * Private constructor prevents any other
             * class from instantiating.
             */
        private ProductType()
        {	
        }

        private ProductType(int value, String name)
        {
            d_value = value;
            d_name = name;
        }
        /// <summary>
        /// This lowercase toString does not override Object.ToString. Calling ToString() or using a
        /// ProductType in string formatting yields the default type name, not d_name.
        /// </summary>
        public string toString()
        {
            return d_name;
        }
        /// <summary>
        /// Returns the integer fixed at construction; it cannot change afterwards because d_value
        /// is readonly.
        /// </summary>
        public int value()
        {
            return d_value;
        }
        private readonly int d_value;
    	private readonly String d_name;
    } // class ProductType

    //
    // RecapRequest class
    //
    internal class RecapRequest : IEncodableSequence
    {
        /// <summary>
        /// A single list attribute, with id and index both 0.
        /// </summary>
        public const Int32 NUM_ATTRIBUTES = 1;
        public const Int32 ATTRIBUTE_ID_LIST = 0;

        public const Int32 ATTRIBUTE_INDEX_LIST = 0;
        public const String CLASS_NAME = "RecapRequest";

        /// <summary>
        /// Created empty by init. The RecapList setter can replace it with any list, including
        /// null, and visitors and manipulators then receive that object.
        /// </summary>
        private List<RecapRequestEntry> d_recapList;

        /// <summary>
        /// Exposes the live list, so callers add entries to the message directly rather than to a
        /// copy.
        /// </summary>
        internal List<RecapRequestEntry> RecapList
        {
            get
            {
                return this.d_recapList;
            }
            set
            {
                this.d_recapList = value;
            }
        }

        public RecapRequest()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Builds a new empty list instead of clearing the old one. Code still holding the previous
        /// list keeps its entries, and those entries are no longer part of this request.
        /// </summary>
        void init()
        {
            this.d_recapList = new List<RecapRequestEntry>();
        }

        public object CreateNewInstance()
        {
            return new RecapRequest();
        }

        /// <summary>
        /// The list descriptor carries a false flag, a RecapRequestEntry instance and
        /// Schema.Datatype.SEQUENCE, in addition to the id, mode and name. That entry instance is
        /// built once when the static array is initialized and is shared by every RecapRequest.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] { 
            new AttributeInfo(ATTRIBUTE_ID_LIST, 
                              FormattingMode.DEFAULT, 
                              "recapList", 
                              false, 
                              new RecapRequestEntry(),
                              Schema.Datatype.SEQUENCE)
        };

        /// <summary>
        /// Only id 0 is known; any other id returns null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(Int32 id)
        {
            switch (id)
            {
                case (ATTRIBUTE_ID_LIST):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
                    }
            }
            return null;
        }

        /// <summary>
        /// The visitor receives the list object itself, not a copy. An unknown id throws
        /// ArgumentException.
        /// </summary>
        public Int32 AccessAttribute(AttributeVisitor visitor, Int32 attributeId)
        {
            switch (attributeId)
			{
				case (ATTRIBUTE_ID_LIST):
				{
					visitor.visitAttribute(this.d_recapList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
					break;
				}
				default:
				{
					throw new ArgumentException("Invalid attributeid: " + attributeId);
				}
			}
			return 0;
        }

        public Int32 AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(this.d_recapList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        /// <summary>
        /// The manipulator receives the list itself and its return value is ignored, so decoded
        /// entries must be added to d_recapList in place. Replacing the list inside the manipulator
        /// would not reach this field.
        /// </summary>
        public Int32 ManipulateAttribute(AttributeManipulator manipulator, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_LIST):
                    {
                        manipulator.manipulateAttribute(this.d_recapList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        /// <summary>
        /// The same in-place rule applies when all attributes are manipulated at once.
        /// </summary>
        public Int32 ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(this.d_recapList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }
    } // RecapRequest

    //
    // RecapRequestEntry class
    //
    internal class RecapRequestEntry : IEncodableSequence
    {
        /// <summary>
        /// Two attributes, topicId and resumeFrom, whose ids equal their indexes.
        /// </summary>
        public const Int32 NUM_ATTRIBUTES = 2;
        public const Int32 ATTRIBUTE_ID_TOPIC_ID = 0;
        public const Int32 ATTRIBUTE_ID_RESUME_FROM = 1;

        public const Int32 ATTRIBUTE_INDEX_TOPIC_ID = 0;
        public const Int32 ATTRIBUTE_INDEX_RESUME_FROM = 1;
        public const String CLASS_NAME = "RecapRequestEntry";

        /// <summary>
        /// d_topicId is a 64-bit long. d_resumeFrom is a nested object that init always allocates.
        /// </summary>
        private long d_topicId;
        private SourceIdAndSequenceNumber d_resumeFrom;

        internal long TopicId 
        { 
            get
            {
                return this.d_topicId;
            }
            set
            {
                this.d_topicId = value;
            }
        }
        /// <summary>
        /// The setter accepts any value, null included, and visitors and manipulators then receive
        /// that value.
        /// </summary>
        internal SourceIdAndSequenceNumber ResumeFrom 
        {
            get
            {
                return this.d_resumeFrom;
            }
            set
            {
                this.d_resumeFrom = value;
            }
        }

        public RecapRequestEntry()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Allocates a new SourceIdAndSequenceNumber on every call. After Reset the entry never
        /// shares its resume point with the object it held before.
        /// </summary>
        void init()
        {
            this.d_topicId = 0;
            this.d_resumeFrom = new SourceIdAndSequenceNumber();
        }

        /// <summary>
        /// Returns a new entry with topicId 0 and its own fresh resume point.
        /// </summary>
        public object CreateNewInstance()
        {
            return new RecapRequestEntry();
        }

        /// <summary>
        /// topicId is formatted as DEC and resumeFrom as DEFAULT, in index order 0 then 1.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_ID, 
                              FormattingMode.DEC, 
                              "topicId"),
            new AttributeInfo(ATTRIBUTE_ID_RESUME_FROM, 
                              FormattingMode.DEFAULT, 
                              "resumeFrom")
        };

        /// <summary>
        /// Only ids 0 and 1 are known; any other id returns null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(Int32 id)
        {
            switch (id)
            {
                case (ATTRIBUTE_ID_TOPIC_ID):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID];
                    }
                case (ATTRIBUTE_ID_RESUME_FROM):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUME_FROM];
                    }
            }
            return null;
        }

        /// <summary>
        /// Reads one field by id and returns 0; an unknown id throws ArgumentException.
        /// </summary>
        public Int32 AccessAttribute(AttributeVisitor visitor, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_TOPIC_ID):
                    {
                        visitor.visitAttribute(this.d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    }
                    break;
                case (ATTRIBUTE_ID_RESUME_FROM):
                    {
                        visitor.visitAttribute(this.d_resumeFrom, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUME_FROM]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        /// <summary>
        /// Visits in ascending id order, topicId then resumeFrom, unlike the descending order used
        /// by the two ObjectId classes.
        /// </summary>
        public Int32 AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(this.d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            visitor.visitAttribute(this.d_resumeFrom, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUME_FROM]);
            return 0;
        }
        /// <summary>
        /// topicId is replaced by the manipulator's return value. resumeFrom is passed as the
        /// existing object with the return value ignored, so the manipulator must write into that
        /// object. If ResumeFrom was set to null, the manipulator receives null.
        /// </summary>
        public Int32 ManipulateAttribute(AttributeManipulator manipulator, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_TOPIC_ID):
                    {
                        this.d_topicId = manipulator.manipulateAttribute(this.d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
                    }
                    break;
                case (ATTRIBUTE_ID_RESUME_FROM):
                    {
                        manipulator.manipulateAttribute(this.d_resumeFrom, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUME_FROM]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }
        /// <summary>
        /// Follows the same rules as ManipulateAttribute, in the same order as AccessAttributes.
        /// </summary>
        public Int32 ManipulateAttributes(AttributeManipulator manipulator)
        {
            this.d_topicId = manipulator.manipulateAttribute(this.d_topicId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_ID]);
            manipulator.manipulateAttribute(this.d_resumeFrom, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUME_FROM]);
            return 0;
        }
    } // RecapRequestEntry

    //
    // RegisterPreSubscriptionServiceRequest class
    //
    internal class RegisterPreSubscriptionServiceRequest : IEncodableSequence
    {
        /// <summary>
        /// A single service code attribute, with id and index both 0.
        /// </summary>
        public const Int32 NUM_ATTRIBUTES = 1;
        public const Int32 ATTRIBUTE_ID_SERVICE_CODE = 0;

        public const Int32 ATTRIBUTE_INDEX_SERVICE_CODE = 0;
        public const String CLASS_NAME = "RegisterPreSubscriptionServiceRequest";

        /// <summary>
        /// Held as a signed int here, while RegisterRequestServiceRequestEntry holds its service
        /// code as uint. The two classes therefore pass different types to the visitor and
        /// manipulator.
        /// </summary>
        private int d_serviceCode;
        
        public RegisterPreSubscriptionServiceRequest()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        void init()
        {
            this.d_serviceCode = 0;
        }
        public int serviceCode()
        {
            return this.d_serviceCode;
        }
        /// <summary>
        /// Stores any int, negatives included, without checking.
        /// </summary>
        public void setServiceCode(int serviceCode)
        {
            this.d_serviceCode = serviceCode;
        }
        public object CreateNewInstance()
        {
            return new RegisterPreSubscriptionServiceRequest();
        }

        /// <summary>
        /// One descriptor that formats the service code as DEC.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_SERVICE_CODE, 
                              FormattingMode.DEC, 
                              "serviceCode")
        };

        /// <summary>
        /// Only id 0 is known; any other id returns null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(Int32 id)
        {
            switch (id)
            {
                case (ATTRIBUTE_ID_SERVICE_CODE):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE];
                    }
            }
            return null;
        }

        /// <summary>
        /// Reads the service code for id 0 and returns 0; any other id throws ArgumentException.
        /// </summary>
        public Int32 AccessAttribute(AttributeVisitor visitor, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_SERVICE_CODE):
                    {
                        visitor.visitAttribute(this.d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        public Int32 AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(this.d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            return 0;
        }

        /// <summary>
        /// Stores the manipulator's return value, because an int cannot be filled in place.
        /// </summary>
        public Int32 ManipulateAttribute(AttributeManipulator manipulator, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_SERVICE_CODE):
                    {
                        this.d_serviceCode = manipulator.manipulateAttribute(this.d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }
        /// <summary>
        /// This is the only ManipulateAttributes in the file declared virtual. A subclass can
        /// override whole-message writing, while ManipulateAttribute by id stays fixed.
        /// </summary>
        public virtual Int32 ManipulateAttributes(AttributeManipulator manipulator)
        {
            this.d_serviceCode = manipulator.manipulateAttribute(this.d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            return 0;
        }
    } // RegisterPreSubscriptionServiceRequest
 
    //
    // RegisterRequestServiceRequestEntry class
    //
    internal class RegisterRequestServiceRequestEntry : IEncodableSequence
    {
        /// <summary>
        /// A single service code attribute, with id and index both 0.
        /// </summary>
        public const Int32 NUM_ATTRIBUTES = 1;
        public const Int32 ATTRIBUTE_ID_SERVICE_CODE = 0;

        public const Int32 ATTRIBUTE_INDEX_SERVICE_CODE = 0;
        public const String CLASS_NAME = "RegisterRequestServiceRequestEntry";

        /// <summary>
        /// Unsigned, so it ranges from 0 to UInt32.MaxValue and starts at 0 after init.
        /// </summary>
        private uint d_serviceCode;
        
        public RegisterRequestServiceRequestEntry()
        {
            init();
        }

        public void Reset()
        {
            init();
        }

        void init()
        {
            this.d_serviceCode = 0;
        }
        public uint serviceCode()
        {
            return this.d_serviceCode;
        }
        /// <summary>
        /// Stores any uint as given.
        /// </summary>
        public void setServiceCode(uint serviceCode)
        {
            this.d_serviceCode = serviceCode;
        }
        public object CreateNewInstance()
        {
            return new RegisterRequestServiceRequestEntry();
        }

        /// <summary>
        /// One descriptor that formats the service code as DEC.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_SERVICE_CODE, 
                              FormattingMode.DEC, 
                              "serviceCode")
        };

        /// <summary>
        /// Only id 0 is known; any other id returns null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(Int32 id)
        {
            switch (id)
            {
                case (ATTRIBUTE_ID_SERVICE_CODE):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE];
                    }
            }
            return null;
        }

        /// <summary>
        /// Reads the service code for id 0; any other id throws ArgumentException.
        /// </summary>
        public Int32 AccessAttribute(AttributeVisitor visitor, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_SERVICE_CODE):
                    {
                        visitor.visitAttribute(this.d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        public Int32 AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(this.d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            return 0;
        }

        /// <summary>
        /// Stores the manipulator's return value into the uint field.
        /// </summary>
        public Int32 ManipulateAttribute(AttributeManipulator manipulator, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_SERVICE_CODE):
                    {
                        this.d_serviceCode = manipulator.manipulateAttribute(this.d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }
        /// <summary>
        /// Whole-message writing assigns the returned uint in the same way.
        /// </summary>
        public Int32 ManipulateAttributes(AttributeManipulator manipulator)
        {
            this.d_serviceCode = manipulator.manipulateAttribute(this.d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            return 0;
        }
    } // RegisterRequestServiceRequestEntry
 
    //
    // RegisterRequestServiceResponse class
    //
    internal class RegisterRequestServiceResponse : IEncodableSequence
    {
        /// <summary>
        /// A single list attribute, with id and index both 0.
        /// </summary>
        public const Int32 NUM_ATTRIBUTES = 1;
        public const Int32 ATTRIBUTE_ID_LIST = 0;

        public const Int32 ATTRIBUTE_INDEX_LIST = 0;
        public const String CLASS_NAME = "RegisterRequestServiceResponse";

        /// <summary>
        /// d_list is only ever assigned in init, so Reset is the one way to swap it for a new list.
        /// </summary>
        private List<RegisterRequestServiceResponseEntry> d_list;
        
        public RegisterRequestServiceResponse()
        {
            init();
        }
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Creates a new empty list instead of clearing the old one. A list obtained earlier
        /// through list() keeps its contents but is detached from this message.
        /// </summary>
        void init()
        {
            d_list = new List<RegisterRequestServiceResponseEntry>();
        }
        /// <summary>
        /// Returns the live list, so entries added by the caller become part of the response.
        /// </summary>
        public List<RegisterRequestServiceResponseEntry> list()
        {
            return this.d_list;
        }
        
        public object CreateNewInstance()
        {
            return new RegisterRequestServiceResponse();
        }
        
        /// <summary>
        /// Like RecapRequest's list, the descriptor carries a false flag, a shared
        /// RegisterRequestServiceResponseEntry instance built once with the static array, and
        /// Schema.Datatype.SEQUENCE.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_LIST, 
                              FormattingMode.DEFAULT, 
                              "list", 
                              false, 
                              new RegisterRequestServiceResponseEntry(),
                              Schema.Datatype.SEQUENCE)
        };

        /// <summary>
        /// Only id 0 is known; any other id returns null.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(Int32 id)
        {
            switch (id)
            {
                case (ATTRIBUTE_ID_LIST):
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
                    }
            }
            return null;
        }

        /// <summary>
        /// The visitor receives the list object itself; an unknown id throws ArgumentException.
        /// </summary>
        public Int32 AccessAttribute(AttributeVisitor visitor, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_LIST):
                    {
                        visitor.visitAttribute(this.d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        public Int32 AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(this.d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        /// <summary>
        /// The manipulator's return value is ignored, so entries must be added to d_list in place.
        /// </summary>
        public Int32 ManipulateAttribute(AttributeManipulator manipulator, Int32 attributeId)
        {
            switch (attributeId)
            {
                case (ATTRIBUTE_ID_LIST):
                    {
                        manipulator.manipulateAttribute(this.d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }
        /// <summary>
        /// Whole-message writing follows the same in-place rule as ManipulateAttribute.
        /// </summary>
        public Int32 ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(this.d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }
    } // RegisterRequestServiceResponse
} // namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
