/*
 * Holds five fields (a topic string, a result code, a stream id, a handle and a list of alternate
 * stream ids) and exposes them to the codec through visitor and manipulator calls. Encoding goes
 * through AccessAttributes or AccessAttribute, which pass each field with its AttributeInfo to a
 * visitor. Decoding goes through ManipulateAttributes or ManipulateAttribute, which fill the
 * fields from a manipulator. Schema ids, ATTRIBUTE_INFO_ARRAY indexes and array order all run 0 to
 * 4 in the same sequence, so each switch maps an id straight to its slot. init, run by the
 * constructor and Reset, sets every field to an empty or zero value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Class representing the admin command SubscriptionResult message.
    /// </summary>
    sealed class SubscriptionResult : IEncodableSequence
    {
        /// <summary>
        /// Encodable attribute name.
        /// </summary>
        private String d_topicString;

        /// <summary>
        /// Held by reference and never reassigned by the manipulators, so decoding must change this
        /// instance in place; setResultCode replaces it outright.
        /// </summary>
        private ResultCode d_resultCode;
        private Int64 d_subscriptionStreamId;
        /// <summary>
        /// Plain 64-bit values that the manipulators overwrite with whatever they return; they stay
        /// 0 until decoded or set.
        /// </summary>
        private Int64 d_subscriptionHandle;
        /// <summary>
        /// Has no setter, so callers fill it through the list returned by
        /// alternateSubscriptionStreamIds(); the manipulators also fill it in place.
        /// </summary>
        private List<Int64> d_alternateSubscriptionStreamIds;

        // Constant signifying the number of attributes this class has in its schema.
        public const int NUM_ATTRIBUTES = 5;

        // Attribute number for TopicString
        public const int ATTRIBUTE_INDEX_TOPICSTRING = 0;

        // Attribute number for ResultCode
        public const int ATTRIBUTE_INDEX_RESULTCODE = 1;

        // Attribute number for SubscriptionStreamId
        public const int ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID = 2;

        // Attribute number for SubscriptionHandle
        public const int ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE = 3;

        // Attribute number for AlternateSubscriptionStreamIds
        public const int ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS = 4;

        // Attribute Info for the attributes of this class.
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
          new AttributeInfo( ATTRIBUTE_ID_TOPICSTRING,
                             4,
                             "topicString",
                             false ),
          new AttributeInfo( ATTRIBUTE_ID_RESULTCODE,
                             0,
                             "resultCode",
                             false ),
          new AttributeInfo( ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID,
                             1,
                             "subscriptionStreamId",
                             false ),
          new AttributeInfo( ATTRIBUTE_ID_SUBSCRIPTIONHANDLE,
                             1,
                             "subscriptionHandle",
                             false ),
          new AttributeInfo( ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS,
                             1,
                             "alternateSubscriptionStreamIds",
                             false,
                             -1L,
                             Schema.Datatype.INT64 ),
        };

        // ATTRIBUTE IDS
        public const int ATTRIBUTE_ID_TOPICSTRING = 0;
        /// <summary>
        /// Each id equals its ATTRIBUTE_INDEX counterpart, which is why ATTRIBUTE_INFO_ARRAY can be
        /// built from ids while the switches index it by index constants; changing one set without
        /// the other would misalign the lookups.
        /// </summary>
        public const int ATTRIBUTE_ID_RESULTCODE = 1;
        public const int ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID = 2;
        public const int ATTRIBUTE_ID_SUBSCRIPTIONHANDLE = 3;
        public const int ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS = 4;

        // CONSTANTS
        public const String CLASS_NAME = "SubscriptionResult";

        /// <summary>
        /// Maps a schema id to its AttributeInfo, e.g. id 2 returns ATTRIBUTE_INFO_ARRAY[2], the
        /// "subscriptionStreamId" entry.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_TOPICSTRING: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRING];
                case ATTRIBUTE_ID_RESULTCODE: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE];
                case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID];
                case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE];
                case ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS];
            }
            // Unknown ids yield null here, while AccessAttribute and ManipulateAttribute throw
            // ArgumentException, so callers of this method must check for null.
            return null;
        }

        public SubscriptionResult()
        {
            init();
        }

        public Object CreateNewInstance()
        {
            return new SubscriptionResult();
        }

        /// <summary>
        /// Replaces the result code and the list with new objects, so references taken earlier from
        /// the accessors keep their old contents and no longer track this instance.
        /// </summary>
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Visits the fields in schema order 0 to 4 and always returns 0. Scalar and string fields
        /// take the manipulator's return value, while the result code and the list are handed over
        /// for in-place filling.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_topicString = manip.manipulateAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRING]);
            // The return value is discarded; d_resultCode keeps the same object.
            manip.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
            d_subscriptionStreamId = manip.manipulateAttribute(d_subscriptionStreamId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID]);
            d_subscriptionHandle = manip.manipulateAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
            // The list is not cleared first, so entries already present stay ahead of any the
            // manipulator adds.
            manip.manipulateAttribute(d_alternateSubscriptionStreamIds, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS]);
            return 0;
        }

        /// <summary>
        /// Handles a single field by id with the same value-versus-in-place split as
        /// ManipulateAttributes; an id outside 0 to 4 throws before any field changes.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
              case ATTRIBUTE_ID_TOPICSTRING:
                {
                    d_topicString = manip.manipulateAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRING]);
                }
                break;
              case ATTRIBUTE_ID_RESULTCODE:
                {
                    // As in ManipulateAttributes, the field is not reassigned, so only changes
                    // made inside the existing ResultCode take effect.
                    manip.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
                }
                break;
              case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
                {
                    d_subscriptionStreamId = manip.manipulateAttribute(d_subscriptionStreamId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID]);
                }
                break;
              case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
                {
                    d_subscriptionHandle = manip.manipulateAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
                }
                break;
              case ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS:
                {
                    manip.manipulateAttribute(d_alternateSubscriptionStreamIds, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS]);
                }
                break;
              default:
                throw new ArgumentException("Invalid attributeid: "
                              + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Read-only counterpart of ManipulateAttribute: it passes the current value to the
        /// visitor, returns 0 for ids 0 to 4, and throws ArgumentException for any other id.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPICSTRING:
                {
                    visitor.visitAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRING]);
                }
                break;
                case ATTRIBUTE_ID_RESULTCODE:
                {
                    visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
                }
                break;
                case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
                {
                    visitor.visitAttribute(d_subscriptionStreamId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID]);
                }
                break;
                case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
                {
                    visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
                }
                break;
                case ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS:
                {
                    visitor.visitAttribute(d_alternateSubscriptionStreamIds, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS]);
                }
                break;
                default:
                    throw new ArgumentException("Invalid attributeid: "
                        + attributeId);
            }

            return 0;
        }

        /// <summary>
        /// Passes all five fields to the visitor in the same order as ATTRIBUTE_INFO_ARRAY,
        /// independent of per-id dispatch.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPICSTRING]);
            visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
            visitor.visitAttribute(d_subscriptionStreamId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID]);
            visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
            visitor.visitAttribute(d_alternateSubscriptionStreamIds, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS]);
            return 0;
        }

        public String topicString()
        {
            return d_topicString;
        }

        /// <summary>
        /// Returns the held object itself, so changes to it are visible through this instance and
        /// to later encoding.
        /// </summary>
        public ResultCode resultCode()
        {
            return d_resultCode;
        }

        public Int64 subscriptionStreamId()
        {
            return d_subscriptionStreamId;
        }

        public Int64 subscriptionHandle()
        {
            return d_subscriptionHandle;
        }

        /// <summary>
        /// Returns the live list; adding to it is the only way to set alternate ids outside
        /// decoding.
        /// </summary>
        public List<Int64> alternateSubscriptionStreamIds()
        {
            return d_alternateSubscriptionStreamIds;
        }

        /// <summary>
        /// Public, and it starts new objects for the result code and the list instead of clearing
        /// the old ones.
        /// </summary>
        public void init()
        {
            // Yields an empty string, so d_topicString starts non-null.
            d_topicString = new StringBuilder().ToString();
            d_resultCode = new ResultCode();
            d_subscriptionStreamId = 0L;
            d_subscriptionHandle = 0L;
            d_alternateSubscriptionStreamIds = new List<Int64>();
        }

        public void setTopicString(String topicString)
        {
            d_topicString = topicString;
        }

        public void setSubscriptionStreamId(Int64 subscriptionStreamId)
        {
            d_subscriptionStreamId = subscriptionStreamId;
        }

        public void setSubscriptionHandle(Int64 subscriptionHandle)
        {
            d_subscriptionHandle = subscriptionHandle;
        }

        /// <summary>
        /// Stores the given reference without copying it; a null here would reach the visitors and
        /// ToString as is.
        /// </summary>
        public void setResultCode(ResultCode resultCode)
        {
            d_resultCode = resultCode;
        }

        /// <summary>
        /// Builds a one-line description, e.g. topic "T", handle 5 and alternate ids [7, 9] give
        /// "...SubscriptionHandle= '5' AlternateSubscriptionStreamIds = { [0 = '7'] [1 = '9'] } ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("SubscriptionResult for TopicString = '" + d_topicString + "' ");
            // Formats d_resultCode through its own ToString.
            sb.Append(String.Format("ResultCode = '{0}' ", d_resultCode));
            sb.Append(String.Format("SubscriptionStreamId = '{0}' ", d_subscriptionStreamId));
            sb.Append(String.Format("SubscriptionHandle= '{0}' ", d_subscriptionHandle));
            sb.Append("AlternateSubscriptionStreamIds = { ");
            // Prints each alternate id with its zero-based position; an empty list prints just "{
            // } ".
            for (int i = 0; i < d_alternateSubscriptionStreamIds.Count; ++i)
            {
                sb.Append(String.Format("[{0} = '{1}'] ", i, d_alternateSubscriptionStreamIds[i]));
            }
            sb.Append("} ");
            return sb.ToString();
        }
    }
}
