/*
 * Pairs an int event id with a nested AuthorizationUpdateInfo and exposes both to the codec as an
 * IEncodableSequence. The event id is passed by value and reassigned from the manipulator's
 * result. The nested object is handed over as IEncodable and the field is never reassigned, so
 * whatever the manipulator does happens to the object held here. init always allocates the nested
 * object, so authorizationUpdateInfo() never returns null.
 */
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    internal class AuthorizationUpdate : IEncodableSequence
    {
        private int d_eventId;
        private AuthorizationUpdateInfo d_authUpdateInfo;

        /// <summary>
        /// The nested entry uses the three-argument AttributeInfo constructor with 0 as its second
        /// argument, unlike the eventId entry.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_EVENTID,       1, "eventId", false),
            new AttributeInfo(ATTRIBUTE_ID_AUTH_UPDATE_INFO,  0, "authUpdateInfo"),
        };

        public const int NUM_ATTRIBUTES                   = 2;
        public const int ATTRIBUTE_INDEX_EVENTID            = 0;
        public const int ATTRIBUTE_INDEX_AUTH_UPDATE_INFO       = 1;
        public const int ATTRIBUTE_ID_EVENTID             = 0;
        public const int ATTRIBUTE_ID_AUTH_UPDATE_INFO        = 1;
        public const string CLASS_NAME = "AuthorizationUpdate";

        /// <summary>
        /// Ids 0 and 1 map to their entries; any other id returns null instead of throwing.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id) {
            case ATTRIBUTE_ID_EVENTID:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTID];
            case ATTRIBUTE_ID_AUTH_UPDATE_INFO:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTH_UPDATE_INFO];
            }
            return null;
        }

        public AuthorizationUpdate()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new AuthorizationUpdate();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Only eventId is written back; the nested object keeps its reference, so changes made
        /// through the IEncodable reach this instance. Always returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_eventId = manip.manipulateAttribute(d_eventId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTID]);
            manip.manipulateAttribute((IEncodable)d_authUpdateInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTH_UPDATE_INFO]);
            return 0;
        }

        /// <summary>
        /// An id other than 0 or 1 throws ArgumentException.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_EVENTID:
                    d_eventId = manip.manipulateAttribute(d_eventId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTID]);
                    break;
                case ATTRIBUTE_ID_AUTH_UPDATE_INFO:
                    manip.manipulateAttribute((IEncodable)d_authUpdateInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTH_UPDATE_INFO]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId.ToString() + ".");
            }
            return 0;
        }

        /// <summary>
        /// Read-only: passes the event id or the nested object to the visitor; unknown ids throw
        /// ArgumentException.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_EVENTID:
                    visitor.visitAttribute(d_eventId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTID]);
                    break;
                case ATTRIBUTE_ID_AUTH_UPDATE_INFO:
                    visitor.visitAttribute((IEncodable)d_authUpdateInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTH_UPDATE_INFO]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId.ToString() + ".");
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_eventId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTID]);
            visitor.visitAttribute((IEncodable)d_authUpdateInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTH_UPDATE_INFO]);
            return 0;
        }

        public int eventId()
        {
            return d_eventId;
        }

        public void setEventId(int eventId)
        {
            d_eventId = eventId;
        }

        /// <summary>
        /// Returns the held instance, not a copy. Reset replaces it, so a reference kept across
        /// Reset no longer belongs to this object.
        /// </summary>
        public AuthorizationUpdateInfo authorizationUpdateInfo()
        {
            return d_authUpdateInfo;
        }

        /// <summary>
        /// Allocates a new AuthorizationUpdateInfo instead of resetting the old one, and zeroes the
        /// event id.
        /// </summary>
        private void init()
        {
            d_eventId = 0;
            d_authUpdateInfo = new AuthorizationUpdateInfo();
        }
    }
}
