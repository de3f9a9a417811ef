/*
 * Holds one resubscription result: a topic string, a result code, a stream id, a handle and a list
 * of alternate stream ids. The generic codec reads and writes these through visitor and
 * manipulator callbacks. ATTRIBUTE_INFO_ARRAY describes the five attributes, and each attribute's
 * id equals its index in that array, so every switch maps an id straight to its descriptor and
 * field. AccessAttributes and ManipulateAttributes walk all five in id order 0 to 4; the
 * single-attribute forms handle one id and throw ArgumentException for any other. init sets the
 * defaults and is run by both the constructor and reset.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    sealed class ResubscriptionResult
                : EncodeableSequence, Encodeable, ICloneable
    {
        /// <summary>
        /// The first argument of each entry is 0 to 4, matching that attribute's ATTRIBUTE_ID
        /// constant and its position here. Entries must stay in this order because every access
        /// indexes the array with the ATTRIBUTE_INDEX constants. Only the last entry passes two
        /// more arguments, a long of -1 and Schema.Datatype.INT64.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY
            = new AttributeInfo[] {
                new AttributeInfo(0, 4, "topicstring",
                                  false),
                new AttributeInfo(1, 0, "resultCode",
                                  false),
                new AttributeInfo(2, 1,
                                  "subscriptionStreamId", false),
                new AttributeInfo(3, 1,
                                  "subscriptionHandle", false),
                new AttributeInfo(4, 1, 
                                  "alternateSubscriptionStreamIds" , false, (long) -1, Schema.Datatype.INT64)
    };
    /// Number of attributes of this class.
        /// 
    public const int NUM_ATTRIBUTES = 5;
        /// Attribute Index: topicstring string
        /// 
    public const int ATTRIBUTE_INDEX_TOPICstring = 0;
        /// Attribute Index: resultCode ResultCode
        /// 
    public const int ATTRIBUTE_INDEX_RESULTCODE = 1;
        /// Attribute Index: subscriptionStreamId long
        /// 
    public const int ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID = 2;
        /// Attribute Index: subscriptionHandle long
        /// 
    public const int ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE = 3;
        /// Attribute Index: alternateSubscriptionStreamIds List<long>
        /// 
    public const int ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS = 4;
        /// Attribute Name: topicstring
        /// 
    public const int ATTRIBUTE_ID_TOPICstring = 0;
        /// Attribute Name: resultCode
        /// 
    public const int ATTRIBUTE_ID_RESULTCODE = 1;
        /// Attribute Name: subscriptionStreamId
        /// 
    public const int ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID = 2;
        /// Attribute Name: subscriptionHandle
        /// 
    public const int ATTRIBUTE_ID_SUBSCRIPTIONHANDLE = 3;
        /// Attribute Name: alternateSubscriptionStreamIds
        /// 
    public const int ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS = 4;
    public const string CLASS_NAME = "ResubscriptionResult";
        private string d_topicstring;
        /// <summary>
        /// No setter or manipulator call assigns this field; it is only ever set by init.
        /// </summary>
        private ResultCode d_resultCode;
        private long d_subscriptionStreamId;
        private long d_subscriptionHandle;
        /// <summary>
        /// Like d_resultCode, only init assigns this list. Callers and manipulators work on that
        /// same instance, which alternateSubscriptionStreamIds() hands out.
        /// </summary>
        private List<long> d_alternateSubscriptionStreamIds;
    /*
     * Methods
     */
        /// Create an object of type ResubscriptionResult
        /// 
    public ResubscriptionResult()
    {
        // Without init the string and list fields would start as null.
        this.init();
    }
        /// <summary>
        /// Unlike the other id-based methods, an unknown id here returns null instead of throwing.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id) {
                    case ATTRIBUTE_ID_TOPICstring:
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICstring];
                    case ATTRIBUTE_ID_RESULTCODE:
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE];
                    case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID];
                    case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE];
                    case ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS:
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS];
            }
        return null;
        }
        public object Clone()
        {
            // Always throws NotSupportedException, even though the class declares ICloneable.
            throw new NotSupportedException();
        }
        /// Reset this object to default state.
        /// 
    public void reset()
    {
        // reset builds a new ResultCode and a new list instead of clearing the old ones.
        // References taken earlier through resultCode() or alternateSubscriptionStreamIds()
        // therefore keep their previous contents.
        this.init();
    }
    //--------------------------
    //-- ENCODEABLE INTERFACE --
    //--------------------------
        /// Manipulate each attribute of this object in turn by invoking
        /// the specified 'manip' with the value of the attribute and
        /// its corresponding attribute information.
        /// 
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The topic string and the two longs are assigned back from the manipulator's return
            // value, so whatever it returns becomes the new value.
            d_topicstring
                = manip.manipulateAttribute(d_topicstring,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICstring]);
            // Nothing is assigned back here, so after this call d_resultCode still holds the value
            // that init created.
            manip.manipulateAttribute(d_resultCode,
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
            d_subscriptionStreamId
                = manip.manipulateAttribute(d_subscriptionStreamId,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID]);
            d_subscriptionHandle
                = manip.manipulateAttribute(d_subscriptionHandle,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
            // Nothing is assigned back here either: the manipulator receives the list held in
            // d_alternateSubscriptionStreamIds, and this call never replaces it.
            manip.manipulateAttribute(d_alternateSubscriptionStreamIds,
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS]);

            // The return value is 0 whatever the manipulator does.
            return 0;
        }
        /// Manipulate the attribute of this object identified by the
        /// specified 'attributeId' by invoking the specified 'manip'
        /// with the value of the attribute and its corresponding
        /// attribute information. Throw an ArgumentException if
        /// 'attributeId' does not identify an attribute of this class.
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            // Applies the same per-attribute handling as ManipulateAttributes, but only to the one
            // id asked for. Fields are written back in the same cases and are not written back for
            // the result code or the list.
            switch (attributeId) {
                case ATTRIBUTE_ID_TOPICstring:
                {
                    d_topicstring
                        = manip.manipulateAttribute(d_topicstring,
                                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICstring]);
                } break;
                case ATTRIBUTE_ID_RESULTCODE:
                {
                    manip.manipulateAttribute(d_resultCode,
                                              ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
                } break;
                case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
                {
                    d_subscriptionStreamId
                        = manip.manipulateAttribute(d_subscriptionStreamId,
                                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID]);
                } break;
                case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
                {
                    d_subscriptionHandle
                        = manip.manipulateAttribute(d_subscriptionHandle,
                                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
                } break;
                case ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS:
                {
                    manip.manipulateAttribute(d_alternateSubscriptionStreamIds,
                                              ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS]);
                } break;
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                            attributeId);
            }
            return 0;
        }
        /// Set the value of this object's 'topicstring' attribute to the
        /// specified 'topicstring'.
        /// 
    public void setTopicString(string topicstring)
    {
        d_topicstring = topicstring;
    }
        /// Set the value of this object's 'subscriptionStreamId' attribute to
        /// the specified 'subscriptionStreamId'.
        /// 
    public void setSubscriptionStreamId(long subscriptionStreamId)
    {
        d_subscriptionStreamId = subscriptionStreamId;
    }
        /// Set the value of this object's 'subscriptionHandle' attribute to the
        /// specified 'subscriptionHandle'.
        /// 
    public void setSubscriptionHandle(long subscriptionHandle)
    {
        d_subscriptionHandle = subscriptionHandle;
    }
        /// <summary>
        /// Read-only counterpart of ManipulateAttribute: the visitor is given the value, and
        /// nothing is written back to any field.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId) {
                case ATTRIBUTE_ID_TOPICstring:
                {
                    visitor.visitAttribute(d_topicstring,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICstring]);
                } break;
                case ATTRIBUTE_ID_RESULTCODE:
                {
                    visitor.visitAttribute(d_resultCode,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
                } break;
                case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
                {
                    visitor.visitAttribute(d_subscriptionStreamId,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID]);
                } break;
                case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
                {
                    visitor.visitAttribute(d_subscriptionHandle,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
                } break;
                case ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS:
                {
                    visitor.visitAttribute(d_alternateSubscriptionStreamIds,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS]);
                } break;
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                            attributeId);
            }
            return 0;
        }
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits the attributes in the same order, 0 to 4, as ManipulateAttributes walks them.
            visitor.visitAttribute(d_topicstring,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICstring]);
            visitor.visitAttribute(d_resultCode,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
            visitor.visitAttribute(d_subscriptionStreamId,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID]);
            visitor.visitAttribute(d_subscriptionHandle,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
            visitor.visitAttribute(d_alternateSubscriptionStreamIds,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS]);
            // Always returns 0.
            return 0;
        }
        public string topicString()
        {
            return d_topicstring;
        }
        public ResultCode resultCode()
        {
            return d_resultCode;
        }
        public long subscriptionStreamId()
        {
            return d_subscriptionStreamId;
        }
        public long subscriptionHandle()
        {
            return d_subscriptionHandle;
        }
        public List<long> alternateSubscriptionStreamIds()
        {
            // Returns the stored list, not a copy, so changes made through the result go straight
            // into this object; there is no setter for it.
            return d_alternateSubscriptionStreamIds;
        }
        /// <summary>
        /// init is public, so it can be called apart from the constructor and reset, and it
        /// replaces every field.
        /// </summary>
        public void init() 
        {
            // The topic starts as an empty string, not null.
            d_topicstring = "";
            // Each call creates a new ResultCode, so objects never share one after init.
            d_resultCode = new ResultCode();
            d_subscriptionStreamId = (long) 0;
            d_subscriptionHandle = (long) 0;
            // Each call creates a new empty list, so two objects never share one list after init.
            d_alternateSubscriptionStreamIds = new List<long>();
    }
    }
}
