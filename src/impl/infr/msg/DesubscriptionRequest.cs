/*
 * Wraps one ArrayList of subscription handles as the single encodeable attribute, with id 0.
 * LookupAttributeInfo maps an id to its AttributeInfo. The Access and Manipulate methods hand the
 * list, together with that AttributeInfo, to an AttributeVisitor or an AttributeManipulator,
 * either for one id or for every attribute.
 */
using System;
using System.Collections;
using Talrotrolp.Bravelor.impl.infr;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class DesubscriptionRequest : EncodeableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE = 0;

        public const int ATTRIBUTE_ID_SUBSCRIPTIONHANDLE = 0;

        public const String CLASS_NAME = "DesubscriptionRequest";

        /// <summary>
        /// The switch statements below map attribute ids to indices into this array; with one
        /// attribute, both are 0.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_SUBSCRIPTIONHANDLE,
                0, "subscriptionResult", false, 0)
        };
        ArrayList d_subscriptionHandle;

        public DesubscriptionRequest()
        {
            init();
        }

        /// <summary>
        /// Returns null for an unknown id, whereas the single-attribute accessors below throw
        /// ArgumentException.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE];
                default:
                    return null;
            }
        }

        public virtual Object Clone()
        {
            return null;
        }

        public void reset()
        {
            init();
        }

        /// <summary>
        /// Returns 0 on success. An id other than ATTRIBUTE_ID_SUBSCRIPTIONHANDLE throws
        /// ArgumentException with the id in the message.
        /// </summary>
        public virtual int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
                    manip.manipulateAttribute(d_subscriptionHandle,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
                    break;
                default:
                    throw new System.ArgumentException(
                        "Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Covers every attribute, which here is only the handle list, so it matches
        /// ManipulateAttribute with id 0.
        /// </summary>
        public virtual int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute(d_subscriptionHandle,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
            return 0;
        }

        public virtual int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE:
                    visitor.visitAttribute(d_subscriptionHandle,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
                    break;
                default:
                    throw new System.ArgumentException(
                        "Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_subscriptionHandle,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
            return 0;
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers can change it directly. After reset, a
        /// list returned earlier is no longer the one the message holds.
        /// </summary>
        public ArrayList subscriptionHandle()
        {
            return d_subscriptionHandle;
        }

        /// <summary>
        /// Both the constructor and reset call this, so the handle list is never null and reset
        /// leaves it empty.
        /// </summary>
        void init()
        {
            this.d_subscriptionHandle = new System.Collections.ArrayList();
        }
    }
}
