/*
 * Holds an IP address string plus UserInfo and AppInfo objects as a three-attribute encodeable
 * sequence, filled through the setters and read by codecs via visitor and manipulator calls. Each
 * attribute ID selects the ATTRIBUTE_INFO_ARRAY entry at the same-numbered index. After
 * construction or reset the address is an empty string and both info fields are null.
 * AccessAttributes then visits only the address, while ManipulateAttributes passes all three,
 * nulls included.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.apitkns
{
    sealed class GenerateTokenRequest : EncodeableSequence
    {
        /// <summary>
        /// Must match the three array entries and the three cases in each switch.
        /// </summary>
        public const int NUM_ATTRIBUTES = 3;

        public const int ATTRIBUTE_INDEX_IP_ADDRESS = 0;

        public const int ATTRIBUTE_INDEX_USER_INFO = 1;

        public const int ATTRIBUTE_INDEX_APP_INFO = 2;

        /// <summary>
        /// The entries use ID constants declared further down; this compiles because const fields
        /// are compile-time values, so their declaration order does not matter.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
        new AttributeInfo(ATTRIBUTE_ID_IP_ADDRESS, 4, "ipAddres", false),
        new AttributeInfo(ATTRIBUTE_ID_USER_INFO, 0, "userInfo", false),
        new AttributeInfo(ATTRIBUTE_ID_APP_INFO, 0, "appInfo", false)};

        public const int ATTRIBUTE_ID_IP_ADDRESS = 0;

        public const int ATTRIBUTE_ID_USER_INFO = 1;

        public const int ATTRIBUTE_ID_APP_INFO = 2;

        public const string CLASS_NAME = "GenerateTokenRequest";

        private string d_ipAddres;
        
        private UserInfo d_userInfo;

        private AppInfo d_appInfo;

        /// <summary>
        /// Returns null for an ID outside 0 to 2, while the single-attribute Access and Manipulate
        /// methods throw ArgumentException instead.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_IP_ADDRESS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IP_ADDRESS];
                case ATTRIBUTE_ID_USER_INFO:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_INFO];
                case ATTRIBUTE_ID_APP_INFO:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APP_INFO];
                default:
                    return null;
            }
        }

        public GenerateTokenRequest()
        {
            init();
        }

        /// <summary>
        /// Always throws NotSupportedException, so this request cannot be copied through
        /// ICloneable.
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
            // Only the address is reassigned from the manipulator's return; the UserInfo and
            // AppInfo call results are not stored, so any change must be made to the objects
            // passed.
            d_ipAddres = manip.manipulateAttribute(d_ipAddres, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IP_ADDRESS]);
            manip.manipulateAttribute(d_userInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_INFO]);
            manip.manipulateAttribute(d_appInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APP_INFO]);
            return 0;
        }

        public int ManipulateAttribute(
            AttributeManipulator manip,
            int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_IP_ADDRESS:
                    d_ipAddres = manip.manipulateAttribute(d_ipAddres, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IP_ADDRESS]);
                    break;
                case ATTRIBUTE_ID_USER_INFO:
                    manip.manipulateAttribute(d_userInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_INFO]);
                    break;
                case ATTRIBUTE_ID_APP_INFO:
                    manip.manipulateAttribute(d_appInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APP_INFO]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// The three setters store the value as given without checks; a null info makes
        /// AccessAttributes skip that attribute.
        /// </summary>
        public void setIPAddress(string value)
        {
            d_ipAddres = value;
        }

        public void setUserInfo(UserInfo value)
        {
            d_userInfo = value;
        }

        public void setAppInfo(AppInfo value)
        {
            d_appInfo = value;
        }

        /// <summary>
        /// Unlike AccessAttributes, this visits the requested field even when it is null.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_IP_ADDRESS:
                    visitor.visitAttribute(d_ipAddres, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IP_ADDRESS]);
                    break;
                case ATTRIBUTE_ID_USER_INFO:
                    visitor.visitAttribute(d_userInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_INFO]);
                    break;
                case ATTRIBUTE_ID_APP_INFO:
                    visitor.visitAttribute(d_appInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APP_INFO]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // The address is visited in every case, and each info field only when set; for
            // example, after only setUserInfo, the visitor sees the address and userInfo, and
            // appInfo is skipped.
            visitor.visitAttribute(d_ipAddres, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IP_ADDRESS]);
            if (d_userInfo != null)
            {
                visitor.visitAttribute(d_userInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USER_INFO]);
            }
            if (d_appInfo != null)
            {
                visitor.visitAttribute(d_appInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APP_INFO]);
            }
            // Visitor results are ignored, and 0 is returned in every case.
            return 0;
        }

        public string ipAddres()
        {
            return d_ipAddres;
        }

        public UserInfo userInfo()
        {
            return d_userInfo;
        }

        public AppInfo appInfo()
        {
            return d_appInfo;
        }

        /// <summary>
        /// Private, so only the constructor and reset restore these starting values.
        /// </summary>
        private void init()
        {
            d_ipAddres = "";
            d_userInfo = null;
            d_appInfo = null;
        }
    }

}
