/*
 * Holds an event id and an authorization-update info object as a two-attribute encodeable
 * sequence. It exposes them to visitors and manipulators either together or by attribute id. The
 * constructor and reset both go through init, which zeroes the id and creates a new info object.
 * Attribute ids and array indexes are both 0 and 1, and every accessor resolves them against the
 * shared static ATTRIBUTE_INFO_ARRAY.
 */
using System;


using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.authorization
{
    /// <remarks>
    /// Authorization Update object with event Id and auth update info object
    ///  --->  AuthorizationUpdate    => Sequence {
    ///        eventId              int4      optional
    ///        auth                 AuthorizationUpdateInfo
    /// }
    /// </remarks>
    internal class AuthorizationUpdate : EncodeableSequence, ICloneable
    {
        public AuthorizationUpdate()
        {
            init();
        }

        public Object Clone()
        {
            // Cloning is not offered; every call throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// The new modifier hides the base reset rather than overriding it, so this version runs
        /// only when called through an AuthorizationUpdate reference. It also replaces the info
        /// object, so a reference obtained earlier from authorizationUpdateInfo is no longer the
        /// one held.
        /// </summary>
        public new void reset()
        {
            init();
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The literal indexes 0 and 1 equal ATTRIBUTE_INDEX_EVENTID and
            // ATTRIBUTE_INDEX_AUTH_UPDATE_INFO. The event id is written back from the
            // manipulator's return value, while the result of the info call is discarded.
            d_eventId = manip.manipulateAttribute(d_eventId, ATTRIBUTE_INFO_ARRAY[0]);
            manip.manipulateAttribute(d_authUpdateInfo, ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_EVENTID:
                    {
                        d_eventId = manip.manipulateAttribute(d_eventId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTID]);
                        break;
                    }

                case ATTRIBUTE_ID_AUTH_UPDATE_INFO:
                    {
                        manip.manipulateAttribute(d_authUpdateInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTH_UPDATE_INFO]);
                        break;
                    }

                default:
                    // Unknown ids throw here and in AccessAttribute, whereas LookupAttributeInfo
                    // returns null for them.
                    throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_EVENTID:
                    {
                        visitor.visitAttribute(d_eventId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTID]);
                        break;
                    }

                case ATTRIBUTE_ID_AUTH_UPDATE_INFO:
                    {
                        visitor.visitAttribute(d_authUpdateInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTH_UPDATE_INFO]);
                        break;
                    }

                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_eventId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTID]);
            visitor.visitAttribute(d_authUpdateInfo, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTH_UPDATE_INFO]);
            return 0;
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_EVENTID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EVENTID];
                case ATTRIBUTE_ID_AUTH_UPDATE_INFO:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTH_UPDATE_INFO];
            }
            return null;
        }

        public int eventId()
        {
            return d_eventId;
        }

        public void setEventId(int eventId)
        {
            this.d_eventId = eventId;
        }

        public AuthorizationUpdateInfo authorizationUpdateInfo()
        {
            return d_authUpdateInfo;
        }

        // AttributeInfo[] constants.
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_INDEX_EVENTID = 0;
        public const int ATTRIBUTE_INDEX_AUTH_UPDATE_INFO = 1;
        public const int ATTRIBUTE_ID_EVENTID = 0;
        public const int ATTRIBUTE_ID_AUTH_UPDATE_INFO = 1;

        /// <summary>
        /// Entries must stay in index order because the array is read by ATTRIBUTE_INDEX_*
        /// positions. For example, slot 1 must hold the authUpdateInfo entry with id 1.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
		
			new AttributeInfo(ATTRIBUTE_ID_EVENTID, 1, "eventId", false),
            new AttributeInfo(ATTRIBUTE_ID_AUTH_UPDATE_INFO, 0, "authUpdateInfo")
		};

        /// CLASS_NAME
		public const string CLASS_NAME = "AuthorizationUpdate";

        private int d_eventId;
        private AuthorizationUpdateInfo d_authUpdateInfo;

        // PRIVATE METHODS
        private void init()
        {
            // Because the constructor and reset share this method, a reset object matches a newly
            // built one: id 0 and a fresh info object.
            this.d_eventId      = 0;
            this.d_authUpdateInfo = new AuthorizationUpdateInfo();
        }
    }
}
