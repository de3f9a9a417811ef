/*
 * Reports lost subscriptions as three repeated attributes, stream ids, result codes and stream
 * handles, each kept in its own list for the encodable codec. The codec addresses them by ids 0 to
 * 2 through the visitor and manipulator methods. These pass the lists themselves, so entries are
 * read or added in place, and the accessors return those same live lists. Unlike the sibling
 * message classes, this one is not sealed and its attribute methods are virtual, so a subclass can
 * override how attributes are visited or filled.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class SubscriptionLost : IEncodableSequence {

        // PUBLIC CONSTANTS
        public const int        NUM_ATTRIBUTES                       =     3;
        public const int        ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMID =     0;
        public const int        ATTRIBUTE_INDEX_RESULT               =     1;
        public const int        ATTRIBUTE_INDEX_SUBSCRIPTIONSTREAMHANDLE =     2;
        public const int        ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID    =     0;
        public const int        ATTRIBUTE_ID_RESULT                  =     1;
        public const int        ATTRIBUTE_ID_SUBSCRIPTIONSTREAMHANDLE =     2;
        public const string     CLASS_NAME                           =     "SubscriptionLost";
        /// <summary>
        /// Ids 0 to 2 equal the array indexes. Each entry ends with a value of the element type and
        /// a datatype, which go with the list-valued fields below.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
                new AttributeInfo(
                    ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID,
                    Schema.Datatype.INT64,
                    "subscriptionStreamId",
                    false,
                    0L,
                    Schema.Datatype.INT64),
                new AttributeInfo(
                    ATTRIBUTE_ID_RESULT,
                    Schema.Datatype.SEQUENCE,
                    "result",
                    false,
                    new ResultCode(),
                    Schema.Datatype.SEQUENCE),
                new AttributeInfo(
                    ATTRIBUTE_ID_SUBSCRIPTIONSTREAMHANDLE,
                    Schema.Datatype.INT64,
                    "subscriptionStreamHandle",
                    false,
                    0L,
                    Schema.Datatype.INT64)
        };

        // PRIVATE DATA
        private List<long>            d_subscriptionStreamId;
        private List<ResultCode>      d_result;
        private List<long>            d_subscriptionStreamHandle;

        // PUBLIC METHODS

        public AttributeInfo LookupAttributeInfo(int id) {
            // Returns null for ids outside 0 to 2; the other dispatchers throw ArgumentException
            // instead.
            switch(id) {
               case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
                    return ATTRIBUTE_INFO_ARRAY[0];
               case ATTRIBUTE_ID_RESULT:
                    return ATTRIBUTE_INFO_ARRAY[1];
               case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMHANDLE:
                    return ATTRIBUTE_INFO_ARRAY[2];
               default:
                    return null;
            }
        }

        /// <summary>
        /// Starts with three empty lists, so none of the accessors returns null.
        /// </summary>
        public SubscriptionLost()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new SubscriptionLost();
        }

        public void Reset()
        {
            init();
        }

        public virtual int ManipulateAttribute(AttributeManipulator manip,
                                       int attributeId)
        {
            switch(attributeId) {
                case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
                    // The manipulator receives the list reference and its return is not stored, so
                    // decoded entries must be added to this list.
                    manip.manipulateAttribute(d_subscriptionStreamId,
                                              ATTRIBUTE_INFO_ARRAY[0]);
                    break;
                case ATTRIBUTE_ID_RESULT:
                    manip.manipulateAttribute(d_result, ATTRIBUTE_INFO_ARRAY[1]);
                    break;
                case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMHANDLE:
                    manip.manipulateAttribute(d_subscriptionStreamHandle,
                                              ATTRIBUTE_INFO_ARRAY[2]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public virtual int ManipulateAttributes(AttributeManipulator manip)
        {
            // Handles the attributes in id order 0, 1, 2, the same order AccessAttributes visits
            // them.
            manip.manipulateAttribute(d_subscriptionStreamId,
                                      ATTRIBUTE_INFO_ARRAY[0]);
            manip.manipulateAttribute(d_result, ATTRIBUTE_INFO_ARRAY[1]);
            manip.manipulateAttribute(d_subscriptionStreamHandle,
                                      ATTRIBUTE_INFO_ARRAY[2]);
            return 0;
        }

        public virtual int AccessAttribute(AttributeVisitor visitor,
                                   int attributeId)
        {
            switch(attributeId) {
                case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMID:
                    visitor.visitAttribute(d_subscriptionStreamId,
                                           ATTRIBUTE_INFO_ARRAY[0]);
                    break;
                case ATTRIBUTE_ID_RESULT:
                    visitor.visitAttribute(d_result, ATTRIBUTE_INFO_ARRAY[1]);
                    break;
                case ATTRIBUTE_ID_SUBSCRIPTIONSTREAMHANDLE:
                    visitor.visitAttribute(d_subscriptionStreamHandle,
                                           ATTRIBUTE_INFO_ARRAY[2]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_subscriptionStreamId,
                                   ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_result, ATTRIBUTE_INFO_ARRAY[1]);
            visitor.visitAttribute(d_subscriptionStreamHandle,
                                   ATTRIBUTE_INFO_ARRAY[2]);
            return 0;
        }

        /// <summary>
        /// Returns the live list; adding to it changes what a later visit encodes.
        /// </summary>
        public List<long> subscriptionStreamId()
        {
            return d_subscriptionStreamId;
        }

        public List<ResultCode> result()
        {
            return d_result;
        }

        public List<long> subscriptionStreamHandle()
        {
            return d_subscriptionStreamHandle;
        }

        // PRIVATE METHODS
        private void init()
        {
            // Reset runs this and swaps in new empty lists, so any list handed out earlier is no
            // longer tied to this object.
            d_subscriptionStreamId = new List<long>();
            d_result = new List<ResultCode>();
            d_subscriptionStreamHandle = new List<long>();
        }

    }
}
