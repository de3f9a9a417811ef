/*
 * A permission response message with a Permission object and an int update-time field, exposed to
 * the codec through the visitor and manipulator pattern. Access methods pass both values to a
 * visitor. Manipulate methods fill the Permission object in place and store the int the
 * manipulator returns. Bulk visits always go in id order: permission, then update time. reset
 * recreates a fresh Permission and zeroes the time.
 */
using System;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.apiperm
{
    /// <summary>
    /// Generated class for schema : PermissionResponse
    /// </summary>
    internal class PermissionResponse : EncodeableSequence, Encodeable, ICloneable
    {
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_PERMISSION = 0;
        public const int ATTRIBUTE_ID_LASTPERMISSIONUPDATETIMEGMT = 1;

        public const int ATTRIBUTE_INDEX_PERMISSION = 0;
        public const int ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT = 1;
        public const string CLASS_NAME = "PermissionResponse";
        /// <summary>
        /// Both entries are built with an extra false argument, and their positions must match the
        /// INDEX constants above.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = { new AttributeInfo(ATTRIBUTE_ID_PERMISSION, 0, "Permission", false), new AttributeInfo(ATTRIBUTE_ID_LASTPERMISSIONUPDATETIMEGMT, 0, "LastPermissionUpdateTimeGmt", false) };

        private Permission d_permission;
        /// <summary>
        /// Held as an int and returned unchanged by lastPermissionUpdateTimeGmt; 0 after init or
        /// reset.
        /// </summary>
        private int d_lastPermissionUpdateTimeGmt;

        public PermissionResponse()
        {
            init();
        }

        public void reset()
        {
            init();
        }

        public object Clone()
        {
            throw new Exception("Clone not supported");
        }

        /// <summary>
        /// An unknown id returns null here; the Access and Manipulate methods throw
        /// ArgumentException for it.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            switch ((attributeId))
            {
                case ATTRIBUTE_ID_PERMISSION:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION];
                case ATTRIBUTE_ID_LASTPERMISSIONUPDATETIMEGMT:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT];
            }
            return null;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch ((attributeId))
            {
                case ATTRIBUTE_ID_PERMISSION:
                    visitor.visitAttribute( d_permission ,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION]);
                    break;
                case ATTRIBUTE_ID_LASTPERMISSIONUPDATETIMEGMT:
                    visitor.visitAttribute(d_lastPermissionUpdateTimeGmt, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute( d_permission,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION]);
            visitor.visitAttribute(d_lastPermissionUpdateTimeGmt, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch ((attributeId))
            {
                case ATTRIBUTE_ID_PERMISSION:
                    // The manipulator's return value is not kept; the Permission created in init
                    // is filled in place, so that object must exist before decoding.
                    manipulator.manipulateAttribute(d_permission, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION]);
                    break;
                case ATTRIBUTE_ID_LASTPERMISSIONUPDATETIMEGMT:
                    d_lastPermissionUpdateTimeGmt = manipulator.manipulateAttribute(d_lastPermissionUpdateTimeGmt, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_permission, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSION]);
            d_lastPermissionUpdateTimeGmt = manipulator.manipulateAttribute(d_lastPermissionUpdateTimeGmt, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LASTPERMISSIONUPDATETIMEGMT]);
            return 0;
        }

        /// <summary>
        /// Returns the live object, not a copy, so changes made through it show up in this message.
        /// </summary>
        public Permission permission()
        {
            return d_permission;
        }

        public int lastPermissionUpdateTimeGmt()
        {
            return d_lastPermissionUpdateTimeGmt;
        }

        private void init()
        {
            // A new Permission on each init, so reset never reuses an object an earlier caller may
            // still hold.
            d_permission = new Permission();

            d_lastPermissionUpdateTimeGmt = 0;
        }
    }
}
