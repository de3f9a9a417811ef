/*
 * Carries the list of 64-bit subscription handles sent when unsubscribing, as one codec attribute
 * with id 0 at index 0 of ATTRIBUTE_INFO_ARRAY. Visitors read the list through AccessAttribute(s),
 * and manipulators fill it in place through ManipulateAttribute(s). The constructor and Reset both
 * call init, which installs an empty list. ToString prints the handles for logging or debugging.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class UnsubscriptionRequest : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;

        public const int ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE = 0;
        public const int ATTRIBUTE_ID_SUBSCRIPTIONHANDLE = 0;

        public const string CLASS_NAME = "UnsubscriptionRequest";

        /// <summary>
        /// The 0L prototype and INT64 datatype describe each list item as a 64-bit integer, unlike
        /// the message classes whose items are nested sequences.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(UnsubscriptionRequest.ATTRIBUTE_ID_SUBSCRIPTIONHANDLE,
                              0,
                              "subscriptionResult",
                              false, 0L,
                              Schema.Datatype.INT64),
        };

        /// <summary>
        /// Has no access modifier, so it is private by default.
        /// </summary>
        List<long> d_subscriptionHandle;

        /// <summary>
        /// Returns null for any id but 0, while the Access and Manipulate methods throw
        /// ArgumentException.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            if (id == ATTRIBUTE_ID_SUBSCRIPTIONHANDLE)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE];
            }
            return null;
        }

        public UnsubscriptionRequest()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new UnsubscriptionRequest();
        }

        /// <summary>
        /// Replaces the list rather than clearing it, so a list obtained earlier from
        /// subscriptionHandle() keeps its values but is detached.
        /// </summary>
        public void Reset()
        {
            init();
        }

        public virtual int ManipulateAttribute(
                                       AttributeManipulator manip,
                                       int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_SUBSCRIPTIONHANDLE)
            {
                // The manipulator's return value is ignored and the list is not cleared, so
                // decoded handles must be appended to d_list in place.
                manip.manipulateAttribute(d_subscriptionHandle,
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " +
                                            attributeId);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public virtual int ManipulateAttributes(AttributeManipulator manip)
        {
            {
                manip.manipulateAttribute(d_subscriptionHandle,
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public virtual int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_SUBSCRIPTIONHANDLE)
            {
                visitor.visitAttribute(
                    d_subscriptionHandle,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " +
                                            attributeId);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(
                d_subscriptionHandle,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
            return EncodingConstants.ENCODING_SUCCESS;
        }

        /// <summary>
        /// Returns the live list, not a copy; the class has no setter, so handles are added through
        /// this reference.
        /// </summary>
        public List<long> subscriptionHandle()
        {
            return d_subscriptionHandle;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // With handles 5 and 7 this gives "UnsubscriptionRequest = { Handles: 5, 7 } ". With
            // no handles it gives "UnsubscriptionRequest = { Handles:  } ".
            builder.Append("UnsubscriptionRequest = { " + "Handles: " + string.Join(", ", d_subscriptionHandle) + " } ");
            return builder.ToString();
        }

        private void init()
        {
            d_subscriptionHandle = new List<long>();
        }

    }
}
