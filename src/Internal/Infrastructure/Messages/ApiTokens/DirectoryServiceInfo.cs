/*
 * Holds a user id string and a property name string as a two-field encodable sequence. The codec
 * walks the fields through the visitor and manipulator methods, taking metadata from the static
 * table and always handling the user id first. The setters and accessors expose the same fields to
 * ordinary code.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens
{
    internal sealed class DirectoryServiceInfo : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 2;

        public const int ATTRIBUTE_INDEX_USERID = 0;
        public const int ATTRIBUTE_INDEX_PROPERTYNAME = 1;

        public const int ATTRIBUTE_ID_USERID = 0;
        public const int ATTRIBUTE_ID_PROPERTYNAME = 1;

        /// <summary>
        /// Field metadata indexed by the ATTRIBUTE_INDEX constants. Ids and indexes happen to match
        /// here, but the switches translate between them.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_USERID, Schema.Datatype.STRING, "userId", false),
            new AttributeInfo(ATTRIBUTE_ID_PROPERTYNAME, Schema.Datatype.STRING, "propertyName", false)
        };

        public const string CLASS_NAME = "DirectoryServiceInfo";

        string d_userId;
        string d_propertyName;

        /// <summary>
        /// Unknown ids return null, while AccessAttribute and ManipulateAttribute throw
        /// ArgumentException.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_USERID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERID];
                case ATTRIBUTE_ID_PROPERTYNAME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTYNAME];
                default:
                    return null;
            }
        }

        public DirectoryServiceInfo()
        {
            init();
        }

        // IEncodable members
        public object CreateNewInstance()
        {
            return new DirectoryServiceInfo();
        }

        public void Reset()
        {
            init();
        }

        // IEncodableSequence members
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_userId = manip.manipulateAttribute(d_userId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERID]);
            d_propertyName = manip.manipulateAttribute(d_propertyName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTYNAME]);

            return 0;
        }

        /// <summary>
        /// Only the field with the given id is rewritten, and any other id throws.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_USERID:
                    d_userId = manip.manipulateAttribute(d_userId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERID]);
                    break;
                case ATTRIBUTE_ID_PROPERTYNAME:
                    d_propertyName = manip.manipulateAttribute(d_propertyName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTYNAME]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        // MANIPULATORS
        public void setUserID(string value)
        {
            d_userId = value;
        }

        public void setPropertyName(string value)
        {
            d_propertyName = value;
        }

        /// <summary>
        /// Visits one field by id and leaves it unchanged.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_USERID:
                    visitor.visitAttribute(d_userId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERID]);
                    break;
                case ATTRIBUTE_ID_PROPERTYNAME:
                    visitor.visitAttribute(d_propertyName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTYNAME]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        /// <summary>
        /// Visits both fields in table order.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_userId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERID]);
            visitor.visitAttribute(d_propertyName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTYNAME]);

            return 0;
        }

        // ACCESSORS
        public string userId()
        {
            return d_userId;
        }

        public string propertyName()
        {
            return d_propertyName;
        }

        /// <summary>
        /// Unlike AppNameAndKey, both fields start as empty strings, so neither accessor returns
        /// null on a new or reset instance.
        /// </summary>
        private void init()
        {
            d_userId = "";
            d_propertyName = "";
        }
    }

}
