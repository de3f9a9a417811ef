/*
 * Holds the reply to an authorization request: an authorization id, a status, a reason and
 * privileges, exposed to the codec as a four-attribute sequence. Attribute ids 0 to 3 equal their
 * indexes in ATTRIBUTE_INFO_ARRAY, and every per-id member rejects any other id with
 * ArgumentOutOfRangeException. The visitor path reads the fields. The manipulator path assigns
 * them from the manipulator's results. Init sets the defaults and runs from both the constructor
 * and Reset.
 */
#pragma warning disable CS1591
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

using System.Text;

using System.Linq;



namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth {
    internal sealed class AuthorizeResponse : IEncodableSequence {
        public string authorizationId { get; set; }
        /// <summary>
        /// Encoded as its int value and rebuilt by casting the manipulator's int result, so the
        /// enum's numeric values define the encoded form.
        /// </summary>
        public AuthorizationStatus status { get; set; }
        public string reason { get; set; }
        /// <summary>
        /// Null until set or until a manipulator pass replaces it with a new instance.
        /// </summary>
        public Privileges privileges { get; set; }
        private const int ATTRIBUTE_ID_AUTHORIZATIONID = 0;
        /// <summary>
        /// These ids differ from AuthorizationUpdate's for the same field names, for example status
        /// is 1 here but 2 there, so ids from one class must not be used with the other.
        /// </summary>
        private const int ATTRIBUTE_ID_STATUS = 1;
        private const int ATTRIBUTE_ID_REASON = 2;
        private const int ATTRIBUTE_ID_PRIVILEGES = 3;

        /// <summary>
        /// Equals the four ATTRIBUTE_INFO_ARRAY entries and the four cases in each switch; a new
        /// field needs all of them updated together.
        /// </summary>
        public const int NUM_ATTRIBUTES = 4;

        private const int ATTRIBUTE_INDEX_AUTHORIZATIONID = 0;
        private const int ATTRIBUTE_INDEX_STATUS = 1;
        private const int ATTRIBUTE_INDEX_REASON = 2;
        private const int ATTRIBUTE_INDEX_PRIVILEGES = 3;

        public override String ToString()
        {
            // A null reason or privileges prints as empty text, so a fresh instance gives
            // "AuthorizeResponse = {authorizationId: , status: SUCCESS, reason: , privileges: }".
            StringBuilder builder = new StringBuilder();
            builder.Append("AuthorizeResponse = {");
            builder.Append("authorizationId: "+authorizationId
                + ", ");
            builder.Append($"status: {status}, ");
            builder.Append("reason: "+reason
                + ", ");
            builder.Append($"privileges: {privileges}");
            builder.Append("}");
            return builder.ToString();
        }

        //----------------
        // Class AuthorizeResponse
        //----------------

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_AUTHORIZATIONID,
                             4,
                             "authorizationId",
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

        public AuthorizeResponse() {
            Init();
        }

        private void Init()
        {
            // Only authorizationId starts non-null; reason and privileges start null and must be
            // checked by readers.
            authorizationId = String.Empty;
            status = AuthorizationStatus.SUCCESS;
            reason = null;
            privileges = null;
        }

        // IEncodable overrides
        object IEncodable.CreateNewInstance()
        {
            // Returns a new default instance rather than a copy of this one.
            return new AuthorizeResponse();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        // IEncodableSequence overrides
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Maps ids 0 to 3 to their metadata entries; any other id throws.
            switch (attributeId)
            {
            case ATTRIBUTE_ID_AUTHORIZATIONID:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID];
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
                // Passes the current value and its AttributeInfo to the visitor without changing
                // the instance; the return value is always 0 unless the id is rejected.
                visitor.visitAttribute(authorizationId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
                break;
            case ATTRIBUTE_ID_STATUS:
                visitor.visitAttribute((int)status,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STATUS]);
                break;
            case ATTRIBUTE_ID_REASON:
                visitor.visitAttribute(reason,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
                break;
            case ATTRIBUTE_ID_PRIVILEGES:
                // Passed as IEncodable and may be null when privileges was never set.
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
            // Visits the four fields in id order, matching ATTRIBUTE_INFO_ARRAY; changing this
            // order changes what the visitor sees first.
            visitor.visitAttribute(authorizationId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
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
                // The manipulator's return value replaces the current string.
                authorizationId = manipulator.manipulateAttribute(authorizationId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
                break;
            case ATTRIBUTE_ID_STATUS:
                {
                    // The manipulator receives 0 rather than the current status, and its int
                    // result is cast to the enum, which accepts values that have no named member.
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
                // A fresh Privileges replaces any existing object, and the call's return value is
                // ignored, so the field keeps only what the manipulator does to that new object.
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
            // Writes the four fields in the same order as AccessAttributes; afterwards privileges
            // always points to a newly created instance.
            authorizationId = manipulator.manipulateAttribute(authorizationId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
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
        // End Class AuthorizeResponse
        //----------------
    }
}
#pragma warning restore CS1591
