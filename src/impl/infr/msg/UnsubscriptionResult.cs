/*
 * Holds a ResultCode object and a long subscription handle as a two-attribute encodeable sequence.
 * Codecs reach both fields through visitor and manipulator calls, each paired with the matching
 * ATTRIBUTE_INFO_ARRAY entry. IDs and indexes are both 0 and 1 here, so each ID selects the
 * same-numbered entry. The constructor and reset both run init, leaving a handle of 0 and a new
 * ResultCode.
 */
using System;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class UnsubscriptionResult : EncodeableSequence
    {
        /// <summary>
        /// Must match the two array entries; adding an attribute also means new ID and index
        /// constants and a case in every switch below.
        /// </summary>
        public const int NUM_ATTRIBUTES = 2;

        public const int ATTRIBUTE_ID_RESULTCODE = 0;

        public const int ATTRIBUTE_ID_SUBSCRIPTION_HANDLE = 1;

        public const int ATTRIBUTE_INDEX_RESULTCODE = 0;

        public const int ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE = 1;

        /// <summary>
        /// Accessors read this array by the INDEX constants, so reordering its entries pairs fields
        /// with the wrong info.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
        {
            new AttributeInfo(ATTRIBUTE_ID_RESULTCODE, 0, "resultCode", false),

            new AttributeInfo(ATTRIBUTE_ID_SUBSCRIPTION_HANDLE, 1, "subscriptionHandle", false)
        };

        public const string CLASS_NAME = "UnsubscriptionResult";

        private ResultCode d_resultCode;
        private long d_subscriptionHandle;

        /// <summary>
        /// Returns null for an unknown ID rather than throwing, unlike AccessAttribute and
        /// ManipulateAttribute.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch(id)
            {
            case ATTRIBUTE_ID_RESULTCODE:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE];

            case ATTRIBUTE_ID_SUBSCRIPTION_HANDLE:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE];

            default:
                return null;
            }
        }

        public UnsubscriptionResult()
        {
            init();
        }

        /// <summary>
        /// Always throws, so callers using the ICloneable contract get an exception instead of a
        /// copy.
        /// </summary>
        public Object Clone()
        {
            throw new NotSupportedException();
        }

        public void reset()
        {
            init();
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The ResultCode call's return is not stored, so any change must be made to the object
            // passed in; the handle, a long, is replaced by what the manipulator returns.
            manip.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
            d_subscriptionHandle = manip.manipulateAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]);
            // Manipulator results are not checked, and 0 is returned in every case.
            return 0;
        }

        public int ManipulateAttribute(
            AttributeManipulator manip,
            int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_RESULTCODE:
                manip.manipulateAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
                break;

            case ATTRIBUTE_ID_SUBSCRIPTION_HANDLE:
                d_subscriptionHandle = manip.manipulateAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]);
                break;

            default:
                // Any ID other than 0 or 1 throws here.
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public void setSubscriptionHandle(long subscriptionHandle)
        {
            d_subscriptionHandle = subscriptionHandle;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch(attributeId)
            {
            case ATTRIBUTE_ID_RESULTCODE:
                visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
                break;

            case ATTRIBUTE_ID_SUBSCRIPTION_HANDLE:
                visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]);
                break;

            default:
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits both fields in ID order; the visitor's return values are discarded.
            visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
            visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]);
            return 0;
        }

        public long subscriptionHandle()
        {
            return d_subscriptionHandle;
        }

        public ResultCode resultCode()
        {
            return d_resultCode;
        }

        /// <summary>
        /// Public, so callers can reinitialize directly; a new ResultCode replaces the old object
        /// rather than clearing it.
        /// </summary>
        public void init()
        {
            d_subscriptionHandle = 0;
            d_resultCode = new ResultCode();
        }
    }
}
