/*
 * Carries a subscription error as an encodeable sequence of two attributes, a string field and an
 * ErrorInfo, and exposes them to the codec by attribute id. Ids equal indices into
 * ATTRIBUTE_INFO_ARRAY, so LookupAttributeInfo, the visitor methods and the manipulator methods
 * all map an id to the same metadata entry. Visitors only read the values, while manipulators may
 * replace the field string and are handed the ErrorInfo object, which stays in place. init, run by
 * the constructor and by reset, sets the field back to null and creates a fresh ErrorInfo.
 */
using System;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    sealed class SubscriptionException : EncodeableSequence, ICloneable
    {
        /// <summary>
        /// These constants hide the base class members through new; each id equals its index, which
        /// lets the switch statements index the array directly.
        /// </summary>
        new public const int NUM_ATTRIBUTES = 2;
        new public const int ATTRIBUTE_INDEX_FIELD = 0;
        new public const int ATTRIBUTE_INDEX_ERRORINFO = 1;
        new public const int ATTRIBUTE_ID_FIELD =    ATTRIBUTE_INDEX_FIELD;
        new public const int ATTRIBUTE_ID_ERRORINFO = ATTRIBUTE_INDEX_ERRORINFO;
        new public const String CLASS_NAME = "SubscriptionException";

        ///////////////////////////
        // Begin Attribute Class //
        ///////////////////////////

        new public AttributeInfo LookupAttributeInfo(int id)
        {
            // An unknown id gives null here, while AccessAttribute and ManipulateAttribute throw
            // ArgumentException for it.
            switch (id)
            {
            case ATTRIBUTE_ID_FIELD:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FIELD];
            case ATTRIBUTE_ID_ERRORINFO:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORINFO];
            default:
                return null;
            }
        }

        /////////////////////////
        // End Attribute Class //
        /////////////////////////

        public SubscriptionException()
        {
            init();
        }

        public Object Clone ()
        {
            throw new Exception();
        }

        public void reset()
        {
            init();
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The field takes whatever string the manipulator returns; for errorInfo the return
            // value is dropped, so only changes made on the existing instance remain.
            d_field = (String)manip.manipulateAttribute(d_field, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FIELD]);
            manip.manipulateAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORINFO]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip,
                                       int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_FIELD:
                d_field = (String)manip.manipulateAttribute(d_field, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FIELD]);
                break;
            case ATTRIBUTE_ID_ERRORINFO:
                manip.manipulateAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORINFO]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public void setField(String field)
        {
            d_field = field;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_FIELD:
                visitor.visitAttribute(d_field, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FIELD]);
                break;
            case ATTRIBUTE_ID_ERRORINFO:
                visitor.visitAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORINFO]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits both attributes in index order, field first, then errorInfo.
            visitor.visitAttribute(d_field, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FIELD]);
            visitor.visitAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORINFO]);
            return 0;
        }

        // Attribute accessors
        public string field()
        {
            return d_field;
        }

        public ErrorInfo errorInfo()
        {
            return d_errorInfo;
        }
        public void init()
        {
            // After init, errorInfo() returns a non-null object, because d_errorInfo is assigned
            // only here.
            d_field     = null;
            d_errorInfo = new ErrorInfo();
        }

        private string d_field;
        private ErrorInfo d_errorInfo;

        /// <summary>
        /// Entries must stay in index order, field at 0 and errorInfo at 1, because every lookup
        /// indexes this array by attribute id.
        /// </summary>
        new static public AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(
                ATTRIBUTE_ID_FIELD,
                0x04, // DataType.STRING
                "field",
                false
                ),
            new AttributeInfo(
                ATTRIBUTE_ID_ERRORINFO,
                0x00,
                "errorInfo",
                false
                )
        };
    };
}
