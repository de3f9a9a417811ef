/*
 * Holds one authorization update message of five fields and exposes them to the codec through the
 * IEncodableSequence members. Each field has an attribute id equal to its index in
 * ATTRIBUTE_INFO_ARRAY, and every single-attribute member switches on that id, rejecting any other
 * value with ArgumentOutOfRangeException. The visitor path reads the fields out. The manipulator
 * path writes them back from the manipulator's results. Init sets the defaults, and both the
 * constructor and Reset run it, so a reset instance matches a fresh one.
 */
#pragma warning disable CS1591
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

using System.Text;

using System.Linq;



namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth {
    internal sealed class AuthorizationUpdate : IEncodableSequence {
        public string authorizationId { get; set; }
        public string identityId { get; set; }
        /// <summary>
        /// Goes to the codec as its int value and is rebuilt by casting the int the manipulator
        /// returns, so the enum's numeric values decide what is encoded.
        /// </summary>
        public AuthorizationStatus status { get; set; }
        public string reason { get; set; }
        /// <summary>
        /// Null by default; both manipulator paths replace it with a new Privileges instance before
        /// handing it over.
        /// </summary>
        public Privileges privileges { get; set; }
        /// <summary>
        /// Attribute ids run from 0 to 4, and each equals the matching ATTRIBUTE_INDEX constant, so
        /// an id also locates its field's entry in ATTRIBUTE_INFO_ARRAY.
        /// </summary>
        private const int ATTRIBUTE_ID_AUTHORIZATIONID = 0;
        private const int ATTRIBUTE_ID_IDENTITYID = 1;
        private const int ATTRIBUTE_ID_STATUS = 2;
        private const int ATTRIBUTE_ID_REASON = 3;
        private const int ATTRIBUTE_ID_PRIVILEGES = 4;

        /// <summary>
        /// Equals the five entries of ATTRIBUTE_INFO_ARRAY and the five cases in each switch below;
        /// adding a field means updating all three together.
        /// </summary>
        public const int NUM_ATTRIBUTES = 5;

        private const int ATTRIBUTE_INDEX_AUTHORIZATIONID = 0;
        private const int ATTRIBUTE_INDEX_IDENTITYID = 1;
        private const int ATTRIBUTE_INDEX_STATUS = 2;
        private const int ATTRIBUTE_INDEX_REASON = 3;
        private const int ATTRIBUTE_INDEX_PRIVILEGES = 4;

        public override String ToString()
        {
            // A null reason or privileges prints as nothing, because concatenating or
            // interpolating null yields an empty string; a fresh instance gives
            // "AuthorizationUpdate = {authorizationId: , identityId: , status: SUCCESS, reason: ,
            // privileges: }".
            StringBuilder builder = new StringBuilder();
            builder.Append("AuthorizationUpdate = {");
            builder.Append("authorizationId: "+authorizationId
                + ", ");
            builder.Append("identityId: "+identityId
                + ", ");
            builder.Append($"status: {status}, ");
            builder.Append("reason: "+reason
                + ", ");
            builder.Append($"privileges: {privileges}");
            builder.Append("}");
            return builder.ToString();
        }

        //----------------
        // Class AuthorizationUpdate
        //----------------

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_AUTHORIZATIONID,
                             4,
                             "authorizationId",
                             false),
            new AttributeInfo(ATTRIBUTE_ID_IDENTITYID,
                             4,
                             "identityId",
                             false),
            new AttributeInfo(ATTRIBUTE_ID_STATUS,
                             0,
                             "status",
                             false),
            new AttributeInfo(ATTRIBUTE_ID_REASON,
                             4,
                             "reason",
                             false),
            new AttributeInfo(ATTRIBUTE_ID_PRIVILEGES,
                             0,
                             "privileges",
                             false)
        };

        public AuthorizationUpdate() {
            Init();
        }

        private void Init()
        {
            // The ids start as empty strings while reason and privileges start null, so readers of
            // a default instance must handle null for those two only.
            authorizationId = String.Empty;
            identityId = String.Empty;
            status = AuthorizationStatus.SUCCESS;
            reason = null;
            privileges = null;
        }

        // IEncodable overrides
        object IEncodable.CreateNewInstance()
        {
            // Returns a new default instance, not a copy of this one's field values.
            return new AuthorizationUpdate();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        // IEncodableSequence overrides
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Maps an attribute id to its metadata entry; ids outside 0 to 4 throw.
            switch (attributeId)
            {
            case ATTRIBUTE_ID_AUTHORIZATIONID:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID];
            case ATTRIBUTE_ID_IDENTITYID:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IDENTITYID];
            case ATTRIBUTE_ID_STATUS:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STATUS];
            case ATTRIBUTE_ID_REASON:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON];
            case ATTRIBUTE_ID_PRIVILEGES:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIVILEGES];
            default:
                throw new System.ArgumentOutOfRangeException("Unknown attributeId:"
                        + attributeId.ToString());
            }
        }

        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor,
                int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_AUTHORIZATIONID:
                // Hands the visitor the field's current value with its AttributeInfo; nothing here
                // changes the instance, and the method returns 0 on every path that does not
                // throw.
                visitor.visitAttribute(authorizationId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
                break;
            case ATTRIBUTE_ID_IDENTITYID:
                visitor.visitAttribute(identityId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IDENTITYID]);
                break;
            case ATTRIBUTE_ID_STATUS:
                // The visitor gets the enum as an int, matching how the manipulator paths read it
                // back.
                visitor.visitAttribute((int)status,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STATUS]);
                break;
            case ATTRIBUTE_ID_REASON:
                visitor.visitAttribute(reason,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
                break;
            case ATTRIBUTE_ID_PRIVILEGES:
                // Passed as IEncodable and may be null, since Init leaves privileges unset.
                visitor.visitAttribute((IEncodable)privileges,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIVILEGES]);
                break;
            default:
                throw new System.ArgumentOutOfRangeException("Unknown attributeId:"
                        + attributeId.ToString());
            }
            return 0;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            // Visits all five fields in id order 0 to 4, the same order as ATTRIBUTE_INFO_ARRAY;
            // reordering these calls changes the order the visitor sees.
            visitor.visitAttribute(authorizationId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
            visitor.visitAttribute(identityId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IDENTITYID]);
            visitor.visitAttribute((int)status,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STATUS]);
            visitor.visitAttribute(reason,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
            visitor.visitAttribute((IEncodable)privileges,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIVILEGES]);
            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator,
                int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_AUTHORIZATIONID:
                // The manipulator gets the current string and its return value replaces the field.
                authorizationId = manipulator.manipulateAttribute(authorizationId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
                break;
            case ATTRIBUTE_ID_IDENTITYID:
                identityId = manipulator.manipulateAttribute(identityId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IDENTITYID]);
                break;
            case ATTRIBUTE_ID_STATUS:
                {
                    // The manipulator is given 0, not the current status, and its result is cast
                    // back; a C# enum cast accepts any int, so a value with no named member is
                    // stored without error.
                    int val = 0;
                    val = manipulator.manipulateAttribute(val,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STATUS]);
                    status = (AuthorizationStatus)val;
                    break;
                }
            case ATTRIBUTE_ID_REASON:
                reason = manipulator.manipulateAttribute(reason,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
                break;
            case ATTRIBUTE_ID_PRIVILEGES:
                // Any existing privileges object is dropped and a fresh one passed in; the call's
                // return value is ignored, so the new instance holds only what the manipulator
                // does to that object.
                privileges = new Privileges();
                manipulator.manipulateAttribute((IEncodable)privileges,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIVILEGES]);
                break;
            default:
                throw new System.ArgumentOutOfRangeException("Unknown attributeId:"
                        + attributeId.ToString());
            }
            return 0;
        }

        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Writes all five fields in the same id order as AccessAttributes; after it runs,
            // privileges always refers to a newly created instance.
            authorizationId = manipulator.manipulateAttribute(authorizationId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
            identityId = manipulator.manipulateAttribute(identityId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IDENTITYID]);
            {
                int val = 0;
                val = manipulator.manipulateAttribute(val,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STATUS]);
                status = (AuthorizationStatus)val;
            }
            reason = manipulator.manipulateAttribute(reason,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
            privileges = new Privileges();
                manipulator.manipulateAttribute((IEncodable)privileges,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIVILEGES]);
            return 0;
        }
        //----------------
        // End Class AuthorizationUpdate
        //----------------
    }
}
#pragma warning restore CS1591
