/*
 * Holds the five values of an authorization response control and exposes them to the codec through
 * the IEncodableSequence members. The static ATTRIBUTE_INFO_ARRAY describes each value, the
 * ATTRIBUTE_INDEX constants pick its entry, and the ATTRIBUTE_ID constants are the numbers callers
 * pass in; here each id equals its index. A manipulator walks the fields through
 * ManipulateAttributes or ManipulateAttribute, and its results are written back into them. A
 * visitor only reads them, through AccessAttributes or AccessAttribute. The constructor and Reset
 * share init, so a reset object matches a freshly built one.
 */
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    internal class AuthorizationResponseControl : IEncodableSequence
    {
        private int d_errorCode;
        private int d_authorizationTokenType;
        /// <summary>
        /// The token array is held by reference: the setter stores the caller's array and the
        /// getter returns this same array, so changes made to it show up in later visits.
        /// </summary>
        private byte[] d_authorizationToken;
        private int d_authorizationExpiryInterval;
        /// <summary>
        /// Nullable, unlike the other ints, so init can leave it null rather than 0; the visitor
        /// receives it as int?, null included.
        /// </summary>
        private int? d_authorizationType;

        /// <summary>
        /// Entry order must match the ATTRIBUTE_INDEX constants, because every lookup indexes this
        /// array with them. Only the token entry passes extra arguments, an empty byte array and
        /// Schema.Datatype.CHAR.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_ERRORCODE,               1, "errorCode", false),
            new AttributeInfo(ATTRIBUTE_ID_AUTHORIZATION_TOKEN_TYPE, 1, "authorizationTokenType", false),
            new AttributeInfo(ATTRIBUTE_ID_AUTHORIZATION_TOKEN, 2, "authorizationToken", false, new byte[0], Talrotrolp.Bravelor.Schema.Datatype.CHAR),
            new AttributeInfo(ATTRIBUTE_ID_AUTHORIZATION_EXPIRY_INTERVAL, 1, "authorizationExpiryInterval", false),
            new AttributeInfo(ATTRIBUTE_ID_AUTHORIZATION_TYPE, 1, "authorizationType", false),
        };
        /// <summary>
        /// Must stay equal to the length of ATTRIBUTE_INFO_ARRAY, 5 here; indexing the array with 5
        /// or more would throw IndexOutOfRangeException.
        /// </summary>
        public const int NUM_ATTRIBUTES = 5;
        public const int ATTRIBUTE_INDEX_ERRORCODE = 0;
        public const int ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE = 1;
        public const int ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN = 2;
        public const int ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL = 3;
        public const int ATTRIBUTE_INDEX_AUTHORIZATION_TYPE = 4;
        public const int ATTRIBUTE_ID_ERRORCODE = 0;
        public const int ATTRIBUTE_ID_AUTHORIZATION_TOKEN_TYPE = 1;
        public const int ATTRIBUTE_ID_AUTHORIZATION_TOKEN = 2;
        public const int ATTRIBUTE_ID_AUTHORIZATION_EXPIRY_INTERVAL = 3;
        public const int ATTRIBUTE_ID_AUTHORIZATION_TYPE = 4;
        public const string CLASS_NAME = "AuthorizationResponseControl";

        /// <summary>
        /// Maps an id to its descriptor: for example, id 2 gives entry 2, authorizationToken. An
        /// unknown id such as 7 falls out of the switch and returns null rather than throwing,
        /// unlike ManipulateAttribute and AccessAttribute.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_ERRORCODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE];
                case ATTRIBUTE_ID_AUTHORIZATION_TOKEN_TYPE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE];
                case ATTRIBUTE_ID_AUTHORIZATION_TOKEN:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN];
                case ATTRIBUTE_ID_AUTHORIZATION_EXPIRY_INTERVAL:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL];
                case ATTRIBUTE_ID_AUTHORIZATION_TYPE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TYPE];
            }
            return null;
        }

        public AuthorizationResponseControl()
        {
            init();
        }

        /// <summary>
        /// Returns a new default instance, not a copy of this one's values.
        /// </summary>
        public object CreateNewInstance()
        {
            return new AuthorizationResponseControl();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Passes each field to the manipulator in array order and stores the returned value back.
        /// The write-back is needed because ints, int? and the array reference are passed by value,
        /// so a new value would otherwise be lost. Always returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_errorCode = manip.manipulateAttribute(d_errorCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE]);
            d_authorizationTokenType = manip.manipulateAttribute(d_authorizationTokenType, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE]);
            d_authorizationToken = manip.manipulateAttribute(d_authorizationToken, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN]);
            d_authorizationExpiryInterval = manip.manipulateAttribute(d_authorizationExpiryInterval, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL]);
            d_authorizationType = manip.manipulateAttribute(d_authorizationType, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TYPE]);
            return 0;
        }

        /// <summary>
        /// Same as ManipulateAttributes but for one field chosen by id; an id outside 0 to 4 throws
        /// ArgumentException instead of returning a code.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ERRORCODE:
                    d_errorCode = manip.manipulateAttribute(d_errorCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE]);
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_TOKEN_TYPE:
                    d_authorizationTokenType = manip.manipulateAttribute(d_authorizationTokenType, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE]);
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_TOKEN:
                    d_authorizationToken = manip.manipulateAttribute(d_authorizationToken, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN]);
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_EXPIRY_INTERVAL:
                    d_authorizationExpiryInterval = manip.manipulateAttribute(d_authorizationExpiryInterval, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL]);
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_TYPE:
                    d_authorizationType = manip.manipulateAttribute(d_authorizationType, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TYPE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId.ToString() + ".");
            }
            return 0;
        }

        /// <summary>
        /// Read-only counterpart of ManipulateAttribute: hands one field to the visitor without
        /// changing it, and throws ArgumentException for an unknown id.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ERRORCODE:
                    visitor.visitAttribute(d_errorCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE]);
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_TOKEN_TYPE:
                    visitor.visitAttribute((int)(d_authorizationTokenType), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE]);
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_TOKEN:
                    visitor.visitAttribute((byte[])(d_authorizationToken), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN]);
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_EXPIRY_INTERVAL:
                    visitor.visitAttribute((int)(d_authorizationExpiryInterval), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL]);
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_TYPE:
                    visitor.visitAttribute((int?)(d_authorizationType), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TYPE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId.ToString() + ".");
            }
            return 0;
        }

        /// <summary>
        /// Visits all five fields in array order and always returns 0; a null token or
        /// authorizationType reaches the visitor as is.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_errorCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE]);
            visitor.visitAttribute(d_authorizationTokenType, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE]);
            visitor.visitAttribute((byte[])(d_authorizationToken), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN]);
            visitor.visitAttribute((int)(d_authorizationExpiryInterval), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL]);
            visitor.visitAttribute((int?)(d_authorizationType), ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TYPE]);
            return 0;
        }

        public void setErrorCode(int errorCode)
        {
            d_errorCode = errorCode;
        }

        /// <summary>
        /// Stores the caller's array itself, so later changes the caller makes to it alter this
        /// message; null is accepted and matches the init state.
        /// </summary>
        public void setAuthorizationToken(byte[] authorizationToken)
        {
            d_authorizationToken = authorizationToken;
        }

        public void setAuthorizationExpiryInterval(int interval)
        {
            d_authorizationExpiryInterval = interval;
        }

        public void setAuthorizationType(int? authorizationType)
        {
            d_authorizationType = authorizationType;
        }

        public int errorCode()
        {
            return d_errorCode;
        }

        /// <summary>
        /// There is no matching setter, so this value changes only through the manipulator methods
        /// and returns to 0 on Reset.
        /// </summary>
        public int authorizationTokenType()
        {
            return d_authorizationTokenType;
        }

        public byte[] authorizationToken()
        {
            return d_authorizationToken;
        }

        public int authorizationExpiryInterval()
        {
            return d_authorizationExpiryInterval;
        }

        public int? authorizationType()
        {
            return d_authorizationType;
        }

        /// <summary>
        /// Shared by the constructor and Reset; sets every field to its default so a reused object
        /// keeps nothing from its previous contents.
        /// </summary>
        private void init()
        {
            d_errorCode = 0;
            d_authorizationTokenType = 0;
            d_authorizationToken = null;
            d_authorizationExpiryInterval = 0;
            d_authorizationType = null;
        }
    }
}
