/*
 * Encodeable record for a subscription result with five attributes: topic string, result code,
 * stream id, handle and a list of alternate stream ids. A static metadata table describes each
 * attribute, and lookup, manipulation and visiting all fetch their entry from it by id.
 * ManipulateAttributes and AccessAttributes handle all five in id order, while the
 * single-attribute variants pick one by id and throw ArgumentException for an unknown id. init
 * sets empty defaults and runs from both the constructor and reset.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    internal sealed class SubscriptionResult : EncodeableSequence
    {
        public const int NUM_ATTRIBUTES = 5;
        /// <summary>
        /// Slots in ATTRIBUTE_INFO_ARRAY; they hold the same values as the ids below, and the
        /// switches map each id to its slot.
        /// </summary>
        public const int ATTRIBUTE_INDEX_TOPICSTRING = 0;
        public const int ATTRIBUTE_INDEX_RESULTCODE = 1;
        public const int ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID = 2;
        public const int ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE = 3;
        public const int ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS = 4;

        public const int ATTRIBUTE_ID_TOPICSTRING = 0;
        public const int ATTRIBUTE_ID_RESULTCODE = 1;
        public const int ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID = 2;
        public const int ATTRIBUTE_ID_SUBSCRIPTIONHANDLE = 3;
        public const int ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS = 4;

        public const String CLASS_NAME = "SubscriptionResult";

        /// <summary>
        /// Entries are ordered to match the index constants; only the list attribute's entry takes
        /// the extra -1L and INT64 arguments.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_TOPICSTRING,
                      4,
                      "topicString",
                      false),
            new AttributeInfo(ATTRIBUTE_ID_RESULTCODE,
                      0,
                      "resultCode",
                      false),
            new AttributeInfo(ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID,
                      1,
                      "subscriptionStreamId",
                      false),
            new AttributeInfo(ATTRIBUTE_ID_SUBSCRIPTIONHANDLE,
                      1,
                      "subscriptionHandle",
                      false),
            new AttributeInfo(ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS,
                      1,
                      "alternateSubscriptionStreamIds",
                      false,
                      -1L,
                      Schema.Datatype.INT64)
        };

        private String d_topicString;
        private ResultCode d_resultCode;
        private long d_subscriptionStreamId;
        private long d_subscriptionHandle;
        private List<long> d_alternateSubscriptionStreamIds;

        /// <summary>
        /// Returns null for an unknown id, whereas ManipulateAttribute and AccessAttribute throw.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_TOPICSTRING:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRING];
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

        public SubscriptionResult()
        {
            init();
        }

        public object Clone()
        {
            throw new Exception();
        }

        public void reset()
        {
            init();
        }

        [System.CLSCompliant(false)]
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The string and the two longs are reassigned from the manipulator's return value, so
            // it can replace them; the result code and list are not reassigned, so only the
            // objects passed in can carry changes.
            d_topicString =
                manip.manipulateAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[0]);
            manip.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[1]);
            d_subscriptionStreamId =
                manip.manipulateAttribute(d_subscriptionStreamId,
                          ATTRIBUTE_INFO_ARRAY[2]);
            d_subscriptionHandle =
                manip.manipulateAttribute(d_subscriptionHandle,
                          ATTRIBUTE_INFO_ARRAY[3]);
            manip.manipulateAttribute<long>(d_alternateSubscriptionStreamIds,
                          ATTRIBUTE_INFO_ARRAY[4]);
            // Returns 0 in every case; any failure surfaces only as an exception from the
            // manipulator.
            return 0;
        }

        [System.CLSCompliant(false)]
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPICSTRING:
                    d_topicString =
                        manip.manipulateAttribute(d_topicString,
                                  ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRING]);
                    break;
                case ATTRIBUTE_ID_RESULTCODE:
                    manip.manipulateAttribute(d_resultCode,
                                  ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
                    break;
                case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
                    d_subscriptionStreamId =
                        manip.manipulateAttribute(d_subscriptionStreamId,
                                  ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID]);
                    break;
                case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
                    d_subscriptionHandle =
                        manip.manipulateAttribute(d_subscriptionHandle,
                                  ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
                    break;
                case ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS:
                    manip.manipulateAttribute<long>(d_alternateSubscriptionStreamIds,
                                  ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS]);
                    break;
                default:
                    // Only the five ATTRIBUTE_ID values are accepted; anything else throws before
                    // any attribute is touched.
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPICSTRING:
                    visitor.visitAttribute(d_topicString,
                                 ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRING]);
                    break;
                case ATTRIBUTE_ID_RESULTCODE:
                    visitor.visitAttribute(d_resultCode,
                                 ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
                    break;
                case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
                    visitor.visitAttribute(d_subscriptionStreamId,
                                 ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID]);
                    break;
                case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
                    visitor.visitAttribute(d_subscriptionHandle,
                                 ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
                    break;
                case ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS:
                    visitor.visitAttribute<long>(d_alternateSubscriptionStreamIds,
                                 ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits all five attributes in the fixed id order 0 to 4, each with its metadata
            // entry.
            visitor.visitAttribute(d_topicString,
                         ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRING]);
            visitor.visitAttribute(d_resultCode,
                         ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
            visitor.visitAttribute(d_subscriptionStreamId,
                         ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID]);
            visitor.visitAttribute(d_subscriptionHandle,
                         ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
            visitor.visitAttribute<long>(d_alternateSubscriptionStreamIds,
                         ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS]);
            return 0;
        }

        public String topicString()
        {
            return d_topicString;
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
            // Returns the stored list itself, so a caller's changes alter this record until the
            // next init replaces the list.
            return d_alternateSubscriptionStreamIds;
        }

        public void init()
        {
            // An empty string, so a fresh record never has a null topic.
            d_topicString = new StringBuilder().ToString();

            d_resultCode = new ResultCode();
            d_subscriptionStreamId = 0;
            d_subscriptionHandle = 0;

            // A new empty list each time, so a list obtained before reset is no longer attached to
            // this record.
            d_alternateSubscriptionStreamIds = new List<long>();
        }

        /// <summary>
        /// Setters exist only for topic, stream id and handle; the result code and list change
        /// through manipulation or the returned list.
        /// </summary>
        public void setTopicString(String topicString)
        {
            d_topicString = topicString;
        }

        public void setSubscriptionStreamId(long subscriptionStreamId)
        {
            d_subscriptionStreamId = subscriptionStreamId;
        }

        public void setSubscriptionHandle(long subscriptionHandle)
        {
            d_subscriptionHandle = subscriptionHandle;
        }
    }
}
