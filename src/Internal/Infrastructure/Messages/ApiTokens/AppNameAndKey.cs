/*
 * A two-string encodable sequence made of an app name and a key, which AppInfo holds as one of its
 * alternatives. A codec reads the fields through the visitor methods and writes them through the
 * manipulator methods, always in table order with the name before the key. The setters and the
 * plain accessor methods give ordinary code the same two fields directly.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens
{
    class AppNameAndKey : IEncodableSequence
    {
        string d_appName;
        string d_key;

        public const int NUM_ATTRIBUTES = 2;

        public const int ATTRIBUTE_INDEX_APPNAME     = 0;
        public const int ATTRIBUTE_INDEX_KEY         = 1;

        public const int ATTRIBUTE_ID_APPNAME  = 0;
        public const int ATTRIBUTE_ID_KEY      = 1;

        /// <summary>
        /// Field metadata indexed by the ATTRIBUTE_INDEX constants. The switches translate ids into
        /// these positions.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_APPNAME,     Schema.Datatype.STRING, "appName", false),
            new AttributeInfo(ATTRIBUTE_ID_KEY,         Schema.Datatype.STRING, "key", false)
        };

        public const string CLASS_NAME = "AppNameAndKey";

        /// <summary>
        /// Unknown ids return null here, while AccessAttribute and ManipulateAttribute throw
        /// ArgumentException for the same ids.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id) {
                case ATTRIBUTE_ID_APPNAME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME];
                case ATTRIBUTE_ID_KEY:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY];
                default:
                    return null;
            }
        }

        public AppNameAndKey() {
            init();
        }

        // IEncodable members
        public object CreateNewInstance()
        {
            return new AppNameAndKey();
        }

        public void Reset()
        {
            init();
        }

        // IEncodableSequence members
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_appName = manip.manipulateAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
            d_key = manip.manipulateAttribute(d_key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);

            return 0;
        }

        /// <summary>
        /// Updates only the named field. Any other id throws before either field is touched.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_APPNAME:
                    d_appName = manip.manipulateAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
                    break;
                case ATTRIBUTE_ID_KEY:
                    d_key = manip.manipulateAttribute(d_key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        // MANIPULATORS
        public void setAppName(string value)
        {
            d_appName = value;
        }

        public void setKey(string value)
        {
            d_key = value;
        }

        /// <summary>
        /// Passes the current value of one field to the visitor without changing it.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_APPNAME:
                    visitor.visitAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
                    break;
                case ATTRIBUTE_ID_KEY:
                    visitor.visitAttribute(d_key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        /// <summary>
        /// Visits the name and then the key, which gives the same order as ManipulateAttributes.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_appName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_APPNAME]);
            visitor.visitAttribute(d_key, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);

            return 0;
        }

        // ACCESSORS
        public string appName()
        {
            return d_appName;
        }

        public string key()
        {
            return d_key;
        }

        /// <summary>
        /// The two defaults differ: appName() returns an empty string but key() returns null until
        /// a value is set or decoded.
        /// </summary>
        private void init()
        {
            d_appName = "";
            d_key = null;
        }
    };
}
