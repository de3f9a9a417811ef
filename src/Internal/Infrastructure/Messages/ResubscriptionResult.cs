/*
 * Holds the outcome of resubscribing one topic: a topic string, a nested ResultCode, a stream id,
 * a handle and a list of alternate stream ids, exposed as an encodable sequence with attribute ids
 * 0 to 4. For the string and the two longs, ManipulateAttribute(s) stores back whatever the
 * manipulator returns. The ResultCode and the list are handed over by reference and filled in
 * place. AccessAttribute(s) feeds the same values, in id order, to a visitor. init runs from the
 * constructor and from Reset and gives every field a default before any codec pass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Attribute metadata sits in ATTRIBUTE_INFO_ARRAY in id order. Only the alternate-stream-ids
    /// entry uses the six-argument AttributeInfo form, with -1L and Schema.Datatype.INT64.
    /// </summary>
    internal sealed class ResubscriptionResult : IEncodableSequence
    {
        // CONSTANTS
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[]
            {
                new AttributeInfo(
                        ATTRIBUTE_ID_TOPICstring,
                        4,
                        "topicstring",
                        false),
                new AttributeInfo(
                        ATTRIBUTE_ID_RESULTCODE,
                        0,
                        "resultCode",
                        false),
                new AttributeInfo(
                        ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID,
                        1,
                        "subscriptionStreamId",
                        false),
                new AttributeInfo(
                        ATTRIBUTE_ID_SUBSCRIPTIONHANDLE,
                        1,
                        "subscriptionHandle",
                        false),
                new AttributeInfo(
                        ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS,
                        1,
                        "alternateSubscriptionStreamIds",
                        false,
                        -1L,
                        Schema.Datatype.INT64)
            };

        /// <summary>
        /// NUM_ATTRIBUTES matches the five array entries. Each ATTRIBUTE_INDEX_* equals its
        /// ATTRIBUTE_ID_*, so the switches index the array with the id itself; for example,
        /// ATTRIBUTE_ID_SUBSCRIPTIONHANDLE 3 reads ATTRIBUTE_INFO_ARRAY[3]. Reordering the array
        /// means renumbering both sets and every switch.
        /// </summary>
        public const int NUM_ATTRIBUTES = 5;
        public const int ATTRIBUTE_INDEX_TOPICstring = 0;
        public const int ATTRIBUTE_INDEX_RESULTCODE = 1;
        public const int ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID = 2;
        public const int ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE = 3;
        public const int ATTRIBUTE_INDEX_ALTERNATESUBSCRIPTIONSTREAMIDS = 4;
        public const int ATTRIBUTE_ID_TOPICstring = 0;
        public const int ATTRIBUTE_ID_RESULTCODE = 1;
        public const int ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID = 2;
        public const int ATTRIBUTE_ID_SUBSCRIPTIONHANDLE = 3;
        public const int ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS = 4;
        public const string CLASS_NAME = "ResubscriptionResult";

        // DATA
        private string d_topicstring;
        /// <summary>
        /// Codec passes cast this to IEncodable and never reassign it. Decoding therefore fills
        /// whichever instance init created or setResultCode stored.
        /// </summary>
        private ResultCode d_resultCode;
        private long d_subscriptionStreamId;
        private long d_subscriptionHandle;
        /// <summary>
        /// Filled in place by codec passes, like d_resultCode, rather than replaced.
        /// </summary>
        private List<long> d_alternateSubscriptionStreamIds;

        // IEncodable INTERFACE
        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Ids outside 0 to 4 yield null instead of throwing.
            switch (id)
            {
                case ATTRIBUTE_ID_TOPICstring:
                    return ATTRIBUTE_INFO_ARRAY[0];
                case ATTRIBUTE_ID_RESULTCODE:
                    return ATTRIBUTE_INFO_ARRAY[1];
                case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
                    return ATTRIBUTE_INFO_ARRAY[2];
                case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
                    return ATTRIBUTE_INFO_ARRAY[3];
                case ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS:
                    return ATTRIBUTE_INFO_ARRAY[4];
                default: return null;
            }
        }

        // CREATORS
        public ResubscriptionResult() {
             init();
        }

        // IEncodable interface
        public object CreateNewInstance() {
            // Returns a new instance with init defaults, not a copy of this one.
            return new ResubscriptionResult();
        }

        public void Reset() {
            init();
        }

        // IEncodableSequence interface
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The string and the longs are passed by value. Only the returned value reaches the
            // field, so each assignment is what stores decoded data.
            d_topicstring = manip.manipulateAttribute(
                    d_topicstring,
                    ATTRIBUTE_INFO_ARRAY[0]);
            // The return value is ignored here. The ResultCode object itself is the target.
            manip.manipulateAttribute(
                    (IEncodable)d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[1]);
            d_subscriptionStreamId = manip.manipulateAttribute(
                    d_subscriptionStreamId,
                    ATTRIBUTE_INFO_ARRAY[2]);
            d_subscriptionHandle = manip.manipulateAttribute(
                    d_subscriptionHandle,
                    ATTRIBUTE_INFO_ARRAY[3]);
            // Same in-place rule for the list of alternate stream ids.
            manip.manipulateAttribute(d_alternateSubscriptionStreamIds,
                    ATTRIBUTE_INFO_ARRAY[4]);
            // Returns 0 on every path that does not throw.
            return 0;
        }

        // MANIPULATORS
        public int ManipulateAttribute(
                AttributeManipulator manip,
                int attributeId)
        {
            // Each case repeats one statement of ManipulateAttributes for a single id. Any other
            // id throws ArgumentException.
            switch (attributeId)
            {
            case ATTRIBUTE_ID_TOPICstring:
            {
                d_topicstring = manip.manipulateAttribute(
                        d_topicstring,
                        ATTRIBUTE_INFO_ARRAY[0]);
                break;
            }
            case ATTRIBUTE_ID_RESULTCODE:
            {
                manip.manipulateAttribute(
                        (IEncodable)d_resultCode,
                        ATTRIBUTE_INFO_ARRAY[1]);
                break;
            }
            case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
            {
                d_subscriptionStreamId = manip.manipulateAttribute(
                        d_subscriptionStreamId,
                        ATTRIBUTE_INFO_ARRAY[2]);
                break;
            }
            case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
            {
                d_subscriptionHandle = manip.manipulateAttribute(
                        d_subscriptionHandle,
                        ATTRIBUTE_INFO_ARRAY[3]);
                break;
            }
            case ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS:
            {
                manip.manipulateAttribute(d_alternateSubscriptionStreamIds,
                        ATTRIBUTE_INFO_ARRAY[4]);
                break;
            }
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Sets the TopicString attribute to the specified value.
        /// </summary>
        /// <param name="topicstring">Value to set TopicString to</param>
        public void setTopicString(string topicstring)
        {
            // Accepts null as well. ToString would then print nothing between the quotes.
            d_topicstring = topicstring;
        }

        /// <summary>
        /// Sets the SubscriptionStreamId attribute to the specified value.
        /// </summary>
        /// <param name="subscriptionStreamId">Value to set SubscriptionStreamId to</param>
        public void setSubscriptionStreamId(long subscriptionStreamId)
        {
            d_subscriptionStreamId = subscriptionStreamId;
        }

        /// <summary>
        /// Sets the SubscriptionHandle attribute to the specified value.
        /// </summary>
        /// <param name="subscriptionHandle">Value to set SubscriptionHandle to</param>
        public void setSubscriptionHandle(long subscriptionHandle)
        {
            d_subscriptionHandle = subscriptionHandle;
        }

        /// <summary>
        /// Sets the ResultCode attribute to the specified value.
        /// </summary>
        /// <param name="resultCode">Value to set ResultCode to</param>
        public void setResultCode(ResultCode resultCode)
        {
            // Stores the caller's reference, so later codec passes fill that caller-held object.
            d_resultCode = resultCode;
        }

        // ACCESSORS

        public int AccessAttribute(
                AttributeVisitor visitor,
                int attributeId) {
            // Read-only counterpart of ManipulateAttribute with the same id-to-array mapping and
            // the same ArgumentException for unknown ids.
            switch (attributeId)
            {
            case ATTRIBUTE_ID_TOPICstring :
            {
                visitor.visitAttribute(
                        d_topicstring,
                        ATTRIBUTE_INFO_ARRAY[0]);
                break;
            }
            case ATTRIBUTE_ID_RESULTCODE :
            {
                visitor.visitAttribute(
                        (IEncodable)d_resultCode,
                        ATTRIBUTE_INFO_ARRAY[1]);
                break;
            }
            case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID :
            {
                visitor.visitAttribute(
                        d_subscriptionStreamId,
                        ATTRIBUTE_INFO_ARRAY[2]);
                break;
            }
            case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE :
            {
                visitor.visitAttribute(
                        d_subscriptionHandle,
                        ATTRIBUTE_INFO_ARRAY[3]);
                break;
            }
            case ATTRIBUTE_ID_ALTERNATESUBSCRIPTIONSTREAMIDS :
            {
                visitor.visitAttribute(d_alternateSubscriptionStreamIds,
                        ATTRIBUTE_INFO_ARRAY[4]);
                break;
            }
            default:
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor) {
            // Visits all five attributes in id order, 0 through 4. The ResultCode is passed as
            // IEncodable, as in the manipulate methods.
            visitor.visitAttribute(d_topicstring,
                    ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute((IEncodable)d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[1]);
            visitor.visitAttribute(d_subscriptionStreamId,
                    ATTRIBUTE_INFO_ARRAY[2]);
            visitor.visitAttribute(d_subscriptionHandle,
                    ATTRIBUTE_INFO_ARRAY[3]);
            visitor.visitAttribute(d_alternateSubscriptionStreamIds,
                    ATTRIBUTE_INFO_ARRAY[4]);
            return 0;
        }

        /// <summary>
        /// Gets the value of the TopicString attribute.
        /// </summary>
        /// <returns>Value of TopicString attribute</returns>
        public  String topicString() {
            return d_topicstring;
        }

        /// <summary>
        /// Gets the value of the ResultCode attribute.
        /// </summary>
        /// <returns>Value of ResultCode attribute</returns>
        public ResultCode resultCode() {
            return d_resultCode;
        }

        /// <summary>
        /// Gets the value of the SubscriptionStreamId attribute.
        /// </summary>
        /// <returns>Value of SubscriptionStreamId attribute</returns>
        public long subscriptionStreamId() {
            return d_subscriptionStreamId;
        }

        /// <summary>
        /// Gets the value of the SubscriptionHandle attribute.
        /// </summary>
        /// <returns>Value of SubscriptionHandle attribute</returns>
        public long subscriptionHandle() {
            return d_subscriptionHandle;
        }

        /// <summary>
        /// Gets the value of the AlternateSubscriptionStreamIds attribute.
        /// </summary>
        /// <returns>Value of AlternateSubscriptionStreamIds attribute</returns>
        public List<long> alternateSubscriptionStreamIds() {
            // Returns the live list, not a copy.
            return d_alternateSubscriptionStreamIds;
        }

        /// <summary>
        /// Defaults: an empty topic, a ResultCode whose own init sets Result.UNKNOWN_ERROR, zero
        /// for both longs, and an empty list. Public, so calling it directly resets the object like
        /// Reset does.
        /// </summary>
        public void init() {
            d_topicstring = "";
            d_resultCode = new ResultCode();
            d_subscriptionStreamId = 0;
            d_subscriptionHandle = 0;
            d_alternateSubscriptionStreamIds = new List<long>();
       }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Only the topic and the result code are printed. With defaults the output starts
            // "ResubscriptionResult for TopicString = '' ResultCode = 'Result = 'UNKNOWN_ERROR'
            // ...".
            builder.Append("ResubscriptionResult for TopicString = '" + topicString() + "'");
            // {0} takes the text from ResultCode.ToString.
            builder.Append(String.Format(" ResultCode = '{0}'.", resultCode()));
            return builder.ToString();
        }
    }
}
