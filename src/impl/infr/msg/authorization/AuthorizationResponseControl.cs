/*
 * Holds five response fields — error code, token type, token bytes, expiry interval and an
 * optional authorization type — and exposes them to the encodeable codec. Index and id constants
 * share the values 0 to 4, and the AttributeInfo array is laid out in that order so that each
 * constant indexes its own entry. ManipulateAttributes and AccessAttributes walk all five fields
 * in index order. The single-attribute variants dispatch on the id and throw ArgumentException for
 * any other value. Manipulators return the new value, which is stored back into the field.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.authorization
{
    class AuthorizationResponseControl:EncodeableSequence,Encodeable,ICloneable
    {
        public const int        NUM_ATTRIBUTES                = 5;
        //attribute indexes
        public const int        ATTRIBUTE_INDEX_ERRORCODE     = 0;
        public const int        ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE   = 1;
        public const int        ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN        = 2;
        public const int        ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL   = 3;
        public const int        ATTRIBUTE_INDEX_AUTHORIZATION_TYPE    = 4;
        public const int        ATTRIBUTE_ID_ERRORCODE     =  0;
        public const int        ATTRIBUTE_ID_AUTHORIZATION_TOKEN_TYPE   = 1;
        public const int        ATTRIBUTE_ID_AUTHORIZATION_TOKEN        = 2;
        public const int        ATTRIBUTE_ID_AUTHORIZATION_EXPIRY_INTERVAL   = 3;
        public const int        ATTRIBUTE_ID_AUTHORIZATION_TYPE    = 4;

        public const string CLASS_NAME                              = "AuthorizationResponseControl";

        /// <summary>
        /// The token entry has a literal size of 2 rather than a size constant, and it is the only
        /// entry with a default value (an empty byte array) and a native type (CHAR). The four
        /// numeric entries use Constants.SIZE_INT.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY ={
             new AttributeInfo(
                ATTRIBUTE_INDEX_ERRORCODE, 
                Constants.SIZE_INT,
                 "errorCode", 
                 /*isArray=*/ false),
             new AttributeInfo(
                ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE, 
                Constants.SIZE_INT,
                 "authorizationTokenType", 
                 /*isArray=*/ false),
            new AttributeInfo(
                ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN, 
                2,
                 "authorizationToken", 
                 /*isArray=*/ false,
                 /*defaultValue*/ new byte[0],
                /*nativeType=*/  Schema.Datatype.CHAR),
            new AttributeInfo(
                ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL, 
                Constants.SIZE_INT,
                 "authorizationExpiryInterval", 
                 /*isArray=*/ false),
             new AttributeInfo(
                ATTRIBUTE_INDEX_AUTHORIZATION_TYPE, 
                Constants.SIZE_INT,
                 "authorizationType", 
                 /*isArray=*/ false)
     };

        /// <summary>
        /// Maps ids 0–4 to their entries and returns null for anything else rather than throwing.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_INDEX_ERRORCODE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE];
                    }
                case ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE];
                    }
                case ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN];
                    }
                case ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL];
                    }
                case ATTRIBUTE_INDEX_AUTHORIZATION_TYPE:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TYPE];
                    }
            }

            return null;

        }

        //PRIVATE ATTRIBUTES
        private int d_errorCode;
        private int d_authorizationTokenType;
        /// <summary>
        /// Starts as null, not as the empty array named in the attribute info, until a setter or a
        /// manipulator fills it.
        /// </summary>
        private byte[] d_authorizationToken;
        private int d_authorizationExpiryInterval;
        /// <summary>
        /// Nullable, so an absent authorization type can be told apart from 0; init leaves it null.
        /// </summary>
        private System.Int32? d_authorizationType;

        //CREATORS
        public AuthorizationResponseControl() { init(); }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public object Clone()
        {
            throw new NotSupportedException();
        }

        public  void reset()
        {
            init();
        }

        // MANIPULATORS
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Runs in the same order as AccessAttributes. Each result replaces its field, so a
            // manipulator that returns a different value changes the object.
            d_errorCode = manip.manipulateAttribute(
                d_errorCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE] );
            d_authorizationTokenType = manip.manipulateAttribute(
                d_authorizationTokenType, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE] );
            // The token and authorization type are cast back from the manipulator's return value,
            // and a null return sets the field to null.
            d_authorizationToken = (byte[])manip.manipulateAttribute(
                d_authorizationToken, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN] );
            d_authorizationExpiryInterval = manip.manipulateAttribute(
                d_authorizationExpiryInterval, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL] );
            d_authorizationType = (System.Int32?)manip.manipulateAttribute(
                d_authorizationType, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TYPE] );

            return 0;
        }

        /// <summary>
        /// Handles one attribute by id, using the same casts as ManipulateAttributes. An id outside
        /// 0–4 throws before any field changes.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ERRORCODE:
                    {
                        d_errorCode = manip.manipulateAttribute(
                            d_errorCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE]);
                    }
                    break;

                case ATTRIBUTE_ID_AUTHORIZATION_TOKEN_TYPE:
                    {
                        d_authorizationTokenType = manip.manipulateAttribute(
                            d_authorizationTokenType, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE]);
                    }
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_TOKEN:
                    {
                        d_authorizationToken = (byte[])manip.manipulateAttribute(
                            d_authorizationToken, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN]);
                    }
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_EXPIRY_INTERVAL:
                    {
                        d_authorizationExpiryInterval = manip.manipulateAttribute(
                            d_authorizationExpiryInterval, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL]);
                    }
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_TYPE:
                    {
                        d_authorizationType = (System.Int32?)manip.manipulateAttribute(
                            d_authorizationType, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TYPE]);
                    }
                    break;
                default:
                    {
                        throw new System.ArgumentException("Invalid attributeid: " + attributeId + ".");
                    }
            }
            return 0;
        }

        /// <summary>
        /// Hands the current value of one field to the visitor; the token and authorization type
        /// may be null if they were never set.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ERRORCODE:
                    {
                        visitor.visitAttribute(d_errorCode, 
                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE]);
                    }
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_TOKEN_TYPE:
                    {
                        visitor.visitAttribute(
                            d_authorizationTokenType,
                             ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE]);
                    }
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_TOKEN:
                    {
                        visitor.visitAttribute(
                           d_authorizationToken,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN]);
                    }
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_EXPIRY_INTERVAL:
                    {
                        visitor.visitAttribute(
                            d_authorizationExpiryInterval,
                             ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL]);
                    }
                    break;
                case ATTRIBUTE_ID_AUTHORIZATION_TYPE:
                    {
                        visitor.visitAttribute(
                            d_authorizationType,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TYPE]);
                    }
                    break;

                default:
                    {
                        throw new System.ArgumentException("Invalid attributeid: " + attributeId + ".");
                    }
            }
            return 0;
        }

        /// <summary>
        /// Visits all five fields in index order, and the return value is always 0.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(
                d_errorCode,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ERRORCODE]);
            visitor.visitAttribute(
                d_authorizationTokenType,
                 ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN_TYPE]);
            visitor.visitAttribute(
               d_authorizationToken,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TOKEN]);
            visitor.visitAttribute(
                d_authorizationExpiryInterval,
                 ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_EXPIRY_INTERVAL]);
            visitor.visitAttribute(
                d_authorizationType,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATION_TYPE]);

            return 0;
        }

        // MUTATORS
        public void setErrorCode(int errorCode)
        {
            d_errorCode = errorCode;
        }

      
        /// <summary>
        /// Stores the caller's array reference directly, so later changes to that array show
        /// through authorizationToken().
        /// </summary>
        public void setAuthorizationToken(byte[] authorizationToken)
        {
            d_authorizationToken = authorizationToken;
        }

        public void setAuthorizationExpiryInterval(int interval)
        {
            d_authorizationExpiryInterval = interval;
        }

        public void setAuthorizationType(System.Int32? authorizationType)
        {
            d_authorizationType = authorizationType;
        }

        // ACCESSORS
        public int errorCode()
        {
            return d_errorCode;
        }

        /// <summary>
        /// There is no setter for the token type; it changes only through ManipulateAttribute(s) or
        /// reset.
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

        public System.Int32? authorizationType()
        {
            return d_authorizationType;
        }

        //PRIVATE METHODS

        private void init()
        {
            // Restores every field to its starting value: zero for the numbers and null for the
            // token and authorization type.
            d_errorCode =  0; 
            d_authorizationTokenType = 0;
            d_authorizationToken = null; 
            d_authorizationExpiryInterval = 0; 
            d_authorizationType = null; 
        }
    }
}
