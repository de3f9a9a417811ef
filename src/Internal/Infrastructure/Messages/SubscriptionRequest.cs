/*
 * Carries a subscription request for the encodable codec: lists of available data dictionary names
 * and topic strings, two flags, and a list of source id and sequence number pairs. The codec
 * reaches the five attributes by ids 0 to 4 through the visitor and manipulator methods. The flags
 * are value types and are reassigned from the manipulator's return, while the lists are passed by
 * reference and filled in place. Callers set the flags with the setters and add list entries
 * through the accessors, which return the live lists.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal sealed class SubscriptionRequest : IEncodableSequence
    {
        // PRIVATE DATA
        private List<String>          d_availableDataDictionaryList;
        private bool                  d_downloadDataDictionary;
        private bool                  d_resolveRequired;
        private List<String>          d_topicStringList;
        private List<SourceIdAndSequenceNumber> d_contextList;

        // PUBLIC CONSTANTS
        public const int        NUM_ATTRIBUTES                       =     5;
        public const int        ATTRIBUTE_INDEX_AVAILABLEDATADICTIONARYLIST =     0;
        public const int        ATTRIBUTE_INDEX_DOWNLOADDATADICTIONARY =     1;
        public const int        ATTRIBUTE_INDEX_RESOLVEREQUIRED       =     2;
        public const int        ATTRIBUTE_INDEX_TOPICSTRINGLIST      =     3;
        public const int        ATTRIBUTE_INDEX_CONTEXT_LIST         =     4;
        public const int        ATTRIBUTE_ID_AVAILABLEDATADICTIONARYLIST =     0;
        public const int        ATTRIBUTE_ID_DOWNLOADDATADICTIONARY  =     1;
        public const int        ATTRIBUTE_ID_RESOLVEREQUIRED         =     2;
        public const int        ATTRIBUTE_ID_TOPICSTRINGLIST         =     3;
        public const int        ATTRIBUTE_ID_CONTEXT_LIST            =     4;
        public const string     CLASS_NAME                           =     "SubscriptionRequest";
        /// <summary>
        /// Ordered by id, so each id is also its array index. The list-valued entries end with a
        /// value of the element type and its datatype; the flag entries do not.
        /// </summary>
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
                new AttributeInfo(
                    ATTRIBUTE_ID_AVAILABLEDATADICTIONARYLIST,
                    Schema.Datatype.STRING,
                    "availableDataDictionaryList",
                    false,
                    new StringBuilder().ToString(),
                    Schema.Datatype.STRING),
                new AttributeInfo(
                    ATTRIBUTE_ID_DOWNLOADDATADICTIONARY,
                    Schema.Datatype.BOOL,
                    "downloadDataDictionary",
                    false),
                new AttributeInfo(
                    ATTRIBUTE_ID_RESOLVEREQUIRED,
                    Schema.Datatype.BOOL,
                    "resolveRequired",
                    false),
                new AttributeInfo(
                    ATTRIBUTE_ID_TOPICSTRINGLIST,
                    Schema.Datatype.STRING,
                    "topicStringList",
                    false,
                    new StringBuilder().ToString(),
                    Schema.Datatype.STRING),
                new AttributeInfo(
                    ATTRIBUTE_ID_CONTEXT_LIST,
                    Schema.Datatype.SEQUENCE,
                    "contextList",
                    false,
                    new SourceIdAndSequenceNumber(),
                    Schema.Datatype.SEQUENCE)
        };

        // PUBLIC METHODS

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Returns null for an unknown id, whereas ManipulateAttribute and AccessAttribute
            // throw ArgumentException.
            switch (id){
                case ATTRIBUTE_ID_AVAILABLEDATADICTIONARYLIST:
                    return ATTRIBUTE_INFO_ARRAY[0];
                case ATTRIBUTE_ID_DOWNLOADDATADICTIONARY:
                    return ATTRIBUTE_INFO_ARRAY[1];
                case ATTRIBUTE_ID_RESOLVEREQUIRED:
                    return ATTRIBUTE_INFO_ARRAY[2];
                case ATTRIBUTE_ID_TOPICSTRINGLIST:
                    return ATTRIBUTE_INFO_ARRAY[3];
                case ATTRIBUTE_ID_CONTEXT_LIST:
                    return ATTRIBUTE_INFO_ARRAY[4];
                default:
                    return null;
            }
        }

        public SubscriptionRequest()
        {
            init();
        }

        public Object CreateNewInstance()
        {
            return new SubscriptionRequest();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Works through the attributes in id order 0 to 4. A bool is passed by value, so without
        /// the reassignment a decoded flag would be lost; the lists need none because the
        /// manipulator works on the same instance.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute(d_availableDataDictionaryList, ATTRIBUTE_INFO_ARRAY[0]);
            d_downloadDataDictionary = manip.manipulateAttribute(d_downloadDataDictionary, ATTRIBUTE_INFO_ARRAY[1]);
            d_resolveRequired = manip.manipulateAttribute(d_resolveRequired, ATTRIBUTE_INFO_ARRAY[2]);
            manip.manipulateAttribute(d_topicStringList, ATTRIBUTE_INFO_ARRAY[3]);
            manip.manipulateAttribute(d_contextList, ATTRIBUTE_INFO_ARRAY[4]);
            return 0;
        }

        /// <summary>
        /// Same handling as ManipulateAttributes for a single id. Any id outside 0 to 4 throws
        /// ArgumentException before anything changes.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId) {
                case ATTRIBUTE_ID_AVAILABLEDATADICTIONARYLIST:
                    manip.manipulateAttribute(d_availableDataDictionaryList, ATTRIBUTE_INFO_ARRAY[0]);
                    break;
                case ATTRIBUTE_ID_DOWNLOADDATADICTIONARY:
                    d_downloadDataDictionary = manip.manipulateAttribute(d_downloadDataDictionary, ATTRIBUTE_INFO_ARRAY[1]);
                    break;
                case ATTRIBUTE_ID_RESOLVEREQUIRED:
                    d_resolveRequired = manip.manipulateAttribute(d_resolveRequired, ATTRIBUTE_INFO_ARRAY[2]);
                    break;
                case ATTRIBUTE_ID_TOPICSTRINGLIST:
                    manip.manipulateAttribute(d_topicStringList, ATTRIBUTE_INFO_ARRAY[3]);
                    break;
                case ATTRIBUTE_ID_CONTEXT_LIST:
                    manip.manipulateAttribute(d_contextList, ATTRIBUTE_INFO_ARRAY[4]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public void setDownloadDataDictionary(bool value)
        {
            d_downloadDataDictionary = value;
        }

        public void setResolveRequired(bool value)
        {
            d_resolveRequired = value;
        }

        /// <summary>
        /// Builds a one-line summary, joining each list with a comma and a space. Example: with
        /// empty lists and both flags false the text is SubscriptionRequest = {
        /// availableDataDictionaryList: '{  }' downloadDataDictionary: 'False' resolveRequired:
        /// 'False' Topics: '{  }' contextList: '{  }' }.
        /// </summary>
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SubscriptionRequest = { ");
            stringBuilder.Append("availableDataDictionaryList: " + "'{ ");
            stringBuilder.Append(string.Join(", ", d_availableDataDictionaryList));
            stringBuilder.Append(" }' ");
            stringBuilder.Append(string.Format("downloadDataDictionary: '{0}' ", d_downloadDataDictionary));
            stringBuilder.Append(string.Format("resolveRequired: '{0}' ", d_resolveRequired));
            stringBuilder.Append("Topics: " + "'{ " );
            // The topic list is labelled Topics rather than by its attribute name; a list holding
            // a and b prints as '{ a, b }'.
            stringBuilder.Append(string.Join(", ", d_topicStringList));
            stringBuilder.Append(" }' ");
            stringBuilder.Append("contextList: " + "'{ " );
            // Each context entry prints through its own ToString.
            stringBuilder.Append(string.Join(", ", d_contextList));
            stringBuilder.Append(" }' ");
            stringBuilder.Append("}");
            return stringBuilder.ToString( );
        }

        /// <summary>
        /// Hands the current value to the visitor without changing it; an id outside 0 to 4 throws
        /// ArgumentException.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_AVAILABLEDATADICTIONARYLIST:
                visitor.visitAttribute(d_availableDataDictionaryList, ATTRIBUTE_INFO_ARRAY[0]);
                break;
            case ATTRIBUTE_ID_DOWNLOADDATADICTIONARY:
                visitor.visitAttribute(d_downloadDataDictionary, ATTRIBUTE_INFO_ARRAY[1]);
                break;
            case ATTRIBUTE_ID_RESOLVEREQUIRED:
                visitor.visitAttribute(d_resolveRequired, ATTRIBUTE_INFO_ARRAY[2]);
                break;
            case ATTRIBUTE_ID_TOPICSTRINGLIST:
                visitor.visitAttribute(d_topicStringList, ATTRIBUTE_INFO_ARRAY[3]);
                break;
            case ATTRIBUTE_ID_CONTEXT_LIST:
                visitor.visitAttribute(d_contextList, ATTRIBUTE_INFO_ARRAY[4]);
                break;
            default:
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;

        }

        /// <summary>
        /// Visits all five attributes in the same id order that ManipulateAttributes uses.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_availableDataDictionaryList, ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_downloadDataDictionary, ATTRIBUTE_INFO_ARRAY[1]);
            visitor.visitAttribute(d_resolveRequired, ATTRIBUTE_INFO_ARRAY[2]);
            visitor.visitAttribute(d_topicStringList, ATTRIBUTE_INFO_ARRAY[3]);
            visitor.visitAttribute(d_contextList, ATTRIBUTE_INFO_ARRAY[4]);
            return 0;
        }

        /// <summary>
        /// Returns the live list; names added here are what the visitor methods later encode.
        /// </summary>
        public List<String> availableDataDictionaryList()
        {
            return d_availableDataDictionaryList;
        }

        public bool downloadDataDictionary()
        {
            return d_downloadDataDictionary;
        }

        public bool resolveRequired()
        {
            return d_resolveRequired;
        }
        public List<String> topicStringList()
        {
            return d_topicStringList;
        }

        /// <summary>
        /// Returns the live context list; pairs added here are sent with the request.
        /// </summary>
        public List<SourceIdAndSequenceNumber> contextList()
        {
            return d_contextList;
        }

        // PRIVATE METHODS

        private void init()
        {
            // Defaults are both flags false and three new empty lists. Reset runs this as well, so
            // list references taken earlier no longer belong to this object.
            d_availableDataDictionaryList = new List<String>();
            d_downloadDataDictionary = false;
            d_resolveRequired = false;
            d_topicStringList = new List<String>();
            d_contextList = new List<SourceIdAndSequenceNumber>();
        }
    }
}
