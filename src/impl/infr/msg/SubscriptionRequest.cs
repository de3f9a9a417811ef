/*
 * Holds a subscription request's five attributes, two flags and three lists, and exposes them to
 * the codec layer through attribute metadata, visitors and manipulators. A static table of
 * AttributeInfo entries, indexed by position, describes each attribute. LookupAttributeInfo,
 * ManipulateAttribute(s) and AccessAttribute(s) map an attribute id to its table entry and hand
 * the field, together with that entry, to the manipulator or visitor. The bulk methods walk the
 * attributes in a fixed order: available dictionary list, download flag, resolve flag, topic list,
 * context list. init() sets the empty starting state and is shared by the constructor and reset().
 */
using System;
using System.Collections;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using System.Text;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    internal sealed class SubscriptionRequest : EncodeableSequence, Encodeable, System.ICloneable
    {
        // PUBLIC CONSTANTS
        public const int NUM_ATTRIBUTES = 5;
        /// <summary>
        /// Indices are positions in ATTRIBUTE_INFO_ARRAY, while the ids below are the keys callers
        /// pass. Their values currently match, but each switch translates id to index explicitly,
        /// so the two sets can diverge without breaking lookups.
        /// </summary>
        public const int
            ATTRIBUTE_INDEX_AVAILABLEDATADICTIONARYLIST       = 0;
       public const int
            ATTRIBUTE_INDEX_DOWNLOADDATADICTIONARY       = 1;
        public const int
            ATTRIBUTE_INDEX_RESOLVEREQUIRED       = 2;
       public const int
            ATTRIBUTE_INDEX_TOPICSTRINGLIST       = 3;
        public const int
            ATTRIBUTE_INDEX_CONTEXT_LIST = 4;
        public const int
            ATTRIBUTE_ID_AVAILABLEDATADICTIONARYLIST       = 0;
       public const int
            ATTRIBUTE_ID_DOWNLOADDATADICTIONARY       = 1;
        public const int
            ATTRIBUTE_ID_RESOLVEREQUIRED       = 2;
       public const int
            ATTRIBUTE_ID_TOPICSTRINGLIST       = 3;
        public const int
            ATTRIBUTE_ID_CONTEXT_LIST = 4;
        public const string CLASS_NAME = "SubscriptionRequest";
        /// <summary>
        /// Built once by the static constructor and shared by every instance.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY;

        static SubscriptionRequest()
        {
            // Each entry's first argument is its own index, so the entries must stay in index
            // order. The list attributes also pass an element prototype and datatype: empty
            // strings for the two string lists and a SourceIdAndSequenceNumber for the context
            // list. The two flags pass only index, a numeric argument, name and false.
            ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
                    new AttributeInfo(ATTRIBUTE_INDEX_AVAILABLEDATADICTIONARYLIST,
                                  4,
                                  "availableDataDictionaryList", false,
                                  new StringBuilder().ToString(), Schema.Datatype.STRING),
                       new AttributeInfo(ATTRIBUTE_INDEX_DOWNLOADDATADICTIONARY,
                                  1,
                                  "downloadDataDictionary", false),
                       new AttributeInfo(ATTRIBUTE_INDEX_RESOLVEREQUIRED,
                                  1,
                                  "resolveRequired", false),
                       new AttributeInfo(ATTRIBUTE_INDEX_TOPICSTRINGLIST,
                                  4,
                                  "topicStringList", false,
                                  new StringBuilder().ToString(), Schema.Datatype.STRING)
                       , new AttributeInfo(ATTRIBUTE_INDEX_CONTEXT_LIST,
                                      0, "contextList", false,
                                      new SourceIdAndSequenceNumber(),
                                      Schema.Datatype.SEQUENCE)        
                };
        }

        // INHERITED INTERFACE
        public AttributeInfo LookupAttributeInfo(int id) 
        {
            // Unknown ids return null here, whereas ManipulateAttribute and AccessAttribute throw
            // ArgumentException for them.
            switch (id) {
              case ATTRIBUTE_ID_AVAILABLEDATADICTIONARYLIST:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AVAILABLEDATADICTIONARYLIST];
              case ATTRIBUTE_ID_DOWNLOADDATADICTIONARY:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOWNLOADDATADICTIONARY];
              case ATTRIBUTE_ID_RESOLVEREQUIRED:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEREQUIRED];
              case ATTRIBUTE_ID_TOPICSTRINGLIST:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRINGLIST];
              case ATTRIBUTE_ID_CONTEXT_LIST:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONTEXT_LIST];
            }
            return null;
        }
        public object Clone()
        {
            // Cloning is refused outright: any call through ICloneable gets NotSupportedException.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Starts with empty lists and both flags false, the same state that reset() restores.
        /// </summary>
        public SubscriptionRequest()
        {
            init();
        }

        // MANIPULATORS
        public void reset() 
        {
            // Replaces the lists with new empty ArrayLists instead of clearing them, so lists
            // obtained earlier from the accessors keep their old contents and are detached from
            // this request.
            init();
        }

        /// <summary>
        /// The two bool fields are reassigned from the manipulator's return value, because a value
        /// type cannot be changed through the call. The ArrayList fields are passed by reference
        /// and their returns are discarded, so only in-place changes to those lists are kept.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip) 
        {
            manip.manipulateAttribute(this.d_availableDataDictionaryList,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AVAILABLEDATADICTIONARYLIST]);
            this.d_downloadDataDictionary
                 = manip.manipulateAttribute(this.d_downloadDataDictionary,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOWNLOADDATADICTIONARY]);
            this.d_resolveRequired
                 = manip.manipulateAttribute(this.d_resolveRequired,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEREQUIRED]);
            manip.manipulateAttribute(this.d_topicStringList,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRINGLIST]);
            manip.manipulateAttribute(this.d_contextList,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONTEXT_LIST]);
            // Returns 0 no matter what the manipulator did.
            return 0;
        }

        /// <summary>
        /// Same per-attribute handling as ManipulateAttributes, but for one id. For example, id 1
        /// reassigns d_downloadDataDictionary from the manipulator's result, while id 3 keeps
        /// d_topicStringList as the same list object.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId) {
              case ATTRIBUTE_ID_AVAILABLEDATADICTIONARYLIST:
                {
                    manip.manipulateAttribute(this.d_availableDataDictionaryList,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AVAILABLEDATADICTIONARYLIST]);
                }
                break;
              case ATTRIBUTE_ID_DOWNLOADDATADICTIONARY:
                {
                    this.d_downloadDataDictionary
                         = manip.manipulateAttribute(this.d_downloadDataDictionary,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOWNLOADDATADICTIONARY]);
                }
                break;
              case ATTRIBUTE_ID_RESOLVEREQUIRED:
                {
                    this.d_resolveRequired
                         = manip.manipulateAttribute(this.d_resolveRequired,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEREQUIRED]);
                }
                break;
              case ATTRIBUTE_ID_TOPICSTRINGLIST:
                {
                    manip.manipulateAttribute(this.d_topicStringList,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRINGLIST]);
                }
                break;
                case ATTRIBUTE_ID_CONTEXT_LIST:
                    {
                        manip.manipulateAttribute(this.d_contextList,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONTEXT_LIST]);
                    }
                    break;
              default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }
        /// <summary>
        /// Setters exist only for the flags; lists are changed through the ArrayLists returned by
        /// the accessors or through a manipulator.
        /// </summary>
        public void setDownloadDataDictionary(bool value)
        {
            d_downloadDataDictionary = value;

        }

        public void setResolveRequired(bool value)
        {
            d_resolveRequired = value;
        }
        // ACCESSORS
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // Visitors receive the live field values, including the ArrayList objects themselves,
            // so a visitor that alters a list alters this request.
            switch (attributeId) {
              case ATTRIBUTE_ID_AVAILABLEDATADICTIONARYLIST:
                {
                    visitor.visitAttribute(this.d_availableDataDictionaryList,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AVAILABLEDATADICTIONARYLIST]);
                }
                break;
              case ATTRIBUTE_ID_DOWNLOADDATADICTIONARY:
                {
                    visitor.visitAttribute(this.d_downloadDataDictionary,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOWNLOADDATADICTIONARY]);
                }
                break;
              case ATTRIBUTE_ID_RESOLVEREQUIRED:
                {
                    visitor.visitAttribute(this.d_resolveRequired,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEREQUIRED]);
                }
                break;
              case ATTRIBUTE_ID_TOPICSTRINGLIST:
                {
                    visitor.visitAttribute(this.d_topicStringList,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRINGLIST]);
                }
                break;
                case ATTRIBUTE_ID_CONTEXT_LIST:
                    {
                        visitor.visitAttribute(this.d_contextList,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONTEXT_LIST]);
                    }
                    break;
              default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }
        public int AccessAttributes(AttributeVisitor visitor) 
        {
            // Visits attributes in the same order that ManipulateAttributes walks them.
            visitor.visitAttribute(this.d_availableDataDictionaryList,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AVAILABLEDATADICTIONARYLIST]);
            visitor.visitAttribute(this.d_downloadDataDictionary,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DOWNLOADDATADICTIONARY]);
            visitor.visitAttribute(this.d_resolveRequired,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEREQUIRED]);
            visitor.visitAttribute(this.d_topicStringList,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRINGLIST]);
            visitor.visitAttribute(this.d_contextList,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONTEXT_LIST]);
            return 0;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so callers that add items change the
        /// request.
        /// </summary>
        public ArrayList availableDataDictionaryList()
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

        public ArrayList topicStringList()
        {
            return d_topicStringList;
        }

        public ArrayList contextList()
        {
            return d_contextList;
        }
        // PRIVATE MANIPULATORS
        private void init() 
        {
            this.d_availableDataDictionaryList = new ArrayList();
            this.d_downloadDataDictionary = false;
            this.d_resolveRequired = false;
            this.d_topicStringList = new ArrayList();
            this.d_contextList = new ArrayList();
        }

        // DATA
        private ArrayList d_availableDataDictionaryList;
        private bool d_downloadDataDictionary;
        private bool d_resolveRequired;
        private ArrayList d_topicStringList;
        private ArrayList d_contextList;

    }
}
