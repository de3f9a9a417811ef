/*
 * Wraps a list of 32-bit user ids as an encodable sequence with a single attribute. The list is
 * created in init, which both the constructor and Reset call, so users() returns a non-null list.
 * Reset swaps in a new list rather than clearing the old one, so a list obtained earlier keeps its
 * contents.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PermissionService
{
    /// <summary>
    /// <c>UserListResponse</c> Sequence.
    /// </summary>
    internal class UserListResponse : IEncodableSequence
    {
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            {
                new AttributeInfo( ATTRIBUTE_ID_USERS, 0, "Users", false, -1, Datatype.INT32 ),
            };

        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_USERS = 0;

        public const int ATTRIBUTE_INDEX_USERS = 0;

        public const String CLASS_NAME = "UserListResponse";

        /// <summary>
        /// Changed in place both by manipulators and by callers holding the list from users().
        /// </summary>
        private IList<Int32> d_users;

        public UserListResponse()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new UserListResponse();
        }

        public void Reset()
        {
            init();
        }

        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_USERS)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERS];
            }
            return null;
        }

        /// <summary>
        /// Only id 0 is accepted; any other id throws ArgumentException rather than returning null
        /// as LookupAttributeInfo does.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_USERS)
            {
                visitor.visitAttribute(d_users, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERS] );
            }else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_users, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERS]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_USERS)
            {
                // The manipulator's return value is not stored, so it has to fill or change
                // d_users in place.
                manipulator.manipulateAttribute(d_users, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERS] );
            }else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_users, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERS]);
            return 0;
        }
        /// <summary>
        /// Returns the live list, not a copy, so additions show up in later visits.
        /// </summary>
        public IList<Int32> users()
        {
            return d_users;
        }

        private void init()
        {
            d_users = new List<Int32>();
        }
    }
}
