/*
 * Holds the error reported for one subscription field, a field name string plus an ErrorInfo
 * sequence, in the shape the encodable codec expects. A codec drives it by attribute id: the
 * access methods hand each value to a visitor, and the manipulate methods let a manipulator
 * replace the string and work on the ErrorInfo object already held. CreateNewInstance and Reset
 * both yield the default state, a null field and a new empty ErrorInfo.
 */
using System;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal sealed class SubscriptionException : IEncodableSequence
    {
        // PRIVATE DATA
        private String                  d_field;
        private ErrorInfo               d_errorInfo;

        // PUBLIC CONSTANTS
        public const int            NUM_ATTRIBUTES                       =     2;
        public const int            ATTRIBUTE_INDEX_FIELD                =     0;
        public const int            ATTRIBUTE_INDEX_ERRORINFO            =     1;
        public const int            ATTRIBUTE_ID_FIELD                   =     0;
        public const int            ATTRIBUTE_ID_ERRORINFO               =     1;
        public const string         CLASS_NAME                           =     "SubscriptionException";
        /// <summary>
        /// Entries are in id order, so ids 0 and 1 also serve as array indexes.
        /// </summary>
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
                new AttributeInfo(
                    ATTRIBUTE_ID_FIELD,
                    Schema.Datatype.STRING,
                    "field",
                    false),
                new AttributeInfo(
                    ATTRIBUTE_ID_ERRORINFO,
                    Schema.Datatype.SEQUENCE,
                    "errorInfo",
                    false)
        };

        // PUBLIC METHODS

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // An unknown id yields null here, whereas the manipulate and access methods throw
            // ArgumentException for it.
            switch (id) {
                case ATTRIBUTE_ID_FIELD:
                    return ATTRIBUTE_INFO_ARRAY[0];
                case ATTRIBUTE_ID_ERRORINFO:
                    return ATTRIBUTE_INFO_ARRAY[1];
                default:
                    return null;
            }
        }

        public SubscriptionException()
        {
            init();
        }

        /// <summary>
        /// Builds a fresh default instance rather than a copy, so none of this object's state
        /// carries over.
        /// </summary>
        public Object CreateNewInstance()
        {
            return new SubscriptionException();
        }

        public void Reset()
        {
            init();
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The string is reassigned from the manipulator's return, but the ErrorInfo call's
            // return is discarded, so decoding must fill the object already held.
            d_field = manip.manipulateAttribute(d_field, ATTRIBUTE_INFO_ARRAY[0]);
            manip.manipulateAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_FIELD:
                d_field = manip.manipulateAttribute(d_field, ATTRIBUTE_INFO_ARRAY[0]);
                break;
            case ATTRIBUTE_ID_ERRORINFO:
                manip.manipulateAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[1]);
                break;
            default:
                // The exception is thrown before any field is touched, so a bad id leaves the
                // object unchanged.
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public void setField(String field)
        {
            d_field = field;
        }

        public void setErrorInfo(ErrorInfo errorInfo)
        {
            d_errorInfo = errorInfo;
        }
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId) {
                case ATTRIBUTE_ID_FIELD:
                    visitor.visitAttribute(d_field, ATTRIBUTE_INFO_ARRAY[0]);
                    break;
                case ATTRIBUTE_ID_ERRORINFO:
                    visitor.visitAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[1]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_field, ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_errorInfo, ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }
        public String field()
        {
            return d_field;
        }

        public ErrorInfo errorInfo()
        {
            return d_errorInfo;
        }

        /// <summary>
        /// After construction or Reset, errorInfo refers to an object; only setErrorInfo can
        /// replace it.
        /// </summary>
        public void init()
        {
            d_field = null;
            d_errorInfo = new ErrorInfo();
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            // A null field concatenates as an empty string, so the output reads Field = '' in that
            // case.
            stringBuilder.Append("Field = '" + d_field + "' ");
            stringBuilder.Append(String.Format("ErrorInfo = '{0}' ", d_errorInfo));
            return stringBuilder.ToString( );
        }
    }
}
