/*
 * Holds a sequence message whose single attribute is a list of Int32 user values. The per-id
 * lookup, access and manipulate methods handle only attribute id 0. The plural forms always pass
 * the one list to the visitor or manipulator. init and reset replace the list with a new empty
 * one, so a list obtained earlier from users() is no longer the message's list.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.permsvc
{
    internal class UserListResponse : EncodeableSequence, Encodeable, System.ICloneable
    {

        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_USERS = 0;
        /// <summary>
        /// Has a single entry, reached through ATTRIBUTE_INDEX_USERS.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
                  {new AttributeInfo(0,0,"Users",false,-1,Schema.Datatype.INT32)};
        public const int ATTRIBUTE_INDEX_USERS = 0;

        public const string CLASS_NAME = "UserListResponse";
        private IList<Int32> d_users;

        public UserListResponse()
        {
            init();
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public Object Clone() 
        {
            throw new System.NotSupportedException();
        }

        public void reset()
        {
            init();
        }

        /// <summary>
        /// An unknown id returns null here, while AccessAttribute and ManipulateAttribute throw
        /// ArgumentException.
        /// </summary>
        public AttributeInfo LookupAttributeInfo( int attributeId )
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_USERS: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERS];
            }
            }
            return null;
        }

        public int AccessAttribute( AttributeVisitor visitor, int attributeId )
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_USERS: {
                visitor.visitAttribute(d_users
                      ,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERS]);
            } break;
            default:
                // For example, attributeId 1 throws with the message "Invalid attributeid: 1".
                throw new ArgumentException(
                                         "Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes( AttributeVisitor visitor )
        {
            visitor.visitAttribute(d_users
                      ,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERS]);
            return 0;
        }

        public int ManipulateAttribute( AttributeManipulator manipulator, 
                                        int attributeId )
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_USERS: {
                // The list object itself is passed and the return value is not stored, so only
                // changes made to that list remain.
                manipulator.manipulateAttribute(d_users
                      ,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERS]);
            } break;
            default:
                 throw new ArgumentException(
                                         "Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes( AttributeManipulator manipulator )
        {
            manipulator.manipulateAttribute(d_users
                      ,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERS]);
            return 0;
        }


        /// <summary>
        /// Returns the message's own list, not a copy, so callers can add users to it directly;
        /// after construction or reset it is empty, not null.
        /// </summary>
        public IList<Int32> users() 
        {
            return d_users;
        }

        private void init()
        {
            // A new list each time, so reset never empties a list a caller already holds.
            d_users = new List<Int32>();
        }

    }
}
