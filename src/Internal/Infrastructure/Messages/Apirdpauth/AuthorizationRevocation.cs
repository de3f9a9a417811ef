/*
 * Holds the three string fields of an authorization revocation and exposes them to the codec
 * through the IEncodableSequence visitor and manipulator hooks. Each field has a numeric attribute
 * id. LookupAttributeInfo, AccessAttribute and ManipulateAttribute switch on that id and pass the
 * value together with its ATTRIBUTE_INFO_ARRAY entry, which they find through the index constants.
 * AccessAttributes and ManipulateAttributes walk all three fields in the fixed order
 * authorizationId, identityId, reason. The constructor and Reset both go through Init, so a reused
 * instance returns to the same defaults as a new one.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth
{
    /// <summary>
    /// Revocation of authorization information
    /// </summary>
    [SuppressMessage("Design", "CC0061:AsyncMethodNameShouldEndWithAsync", Justification = "These classes are generated from a schema")]
    internal sealed class
    AuthorizationRevocation : IEncodableSequence
    {
        /// <summary>
        /// Matches the three entries in ATTRIBUTE_INFO_ARRAY and the three ids 0 to 2, so adding a
        /// field means changing all of them together.
        /// </summary>
        public const int NUM_ATTRIBUTES = 3;

        /// <summary>
        /// Entries are read by position through the ATTRIBUTE_INDEX constants, so the order here
        /// must stay authorizationId, identityId, reason; the first argument of each entry repeats
        /// the matching id.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(
                ATTRIBUTE_ID_AUTHORIZATIONID,
                4,
                "authorizationId",
                false),
            new AttributeInfo(
                ATTRIBUTE_ID_IDENTITYID,
                4,
                "identityId",
                false),
            new AttributeInfo(
                ATTRIBUTE_ID_REASON,
                4,
                "reason",
                false),
        };

        /// <summary>
        /// Starts from the Init defaults: two empty strings and a null reason.
        /// </summary>
        public AuthorizationRevocation()
        {
            Init();
        }

        object
        IEncodable.CreateNewInstance()
        {
            // Returns a fresh instance in its Init state; nothing is copied from this one.
            return new AuthorizationRevocation();
        }

        void
        IEncodable.Reset()
        {
            // Puts the fields back to the Init defaults so the same object can be filled again.
            Init();
        }

        public String authorizationId { set; get; }
        public String identityId { set; get; }
        public String reason { set; get; }


        /// <summary>
        /// String concatenation turns a null reason into nothing, so a fresh instance prints as
        /// AuthorizationRevocation = {authorizationId: , identityId: , reason: }.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("AuthorizationRevocation = {");
            sb.Append("authorizationId: " + authorizationId + ", ");
            sb.Append("identityId: " + identityId + ", ");
            sb.Append("reason: " + reason);
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// The two ids start as string.Empty but reason starts as null, so code reading a reset
        /// instance must expect null only for reason.
        /// </summary>
        private void Init()
        {
            authorizationId = string.Empty;
            identityId = string.Empty;
            reason = null;
        }

        AttributeInfo
        IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Any id other than 0, 1 or 2 falls through the switch to the exception below; for
            // example, id 3 throws with the message Unknown attributeId:3.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_AUTHORIZATIONID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID];
                case ATTRIBUTE_ID_IDENTITYID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IDENTITYID];
                case ATTRIBUTE_ID_REASON:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON];
            }
            throw new ArgumentOutOfRangeException(
                    "Unknown attributeId:" + attributeId.ToString());
        }

        private const int ATTRIBUTE_ID_AUTHORIZATIONID = 0;
        private const int ATTRIBUTE_ID_IDENTITYID = 1;
        private const int ATTRIBUTE_ID_REASON = 2;

        private const int ATTRIBUTE_INDEX_AUTHORIZATIONID = 0;
        private const int ATTRIBUTE_INDEX_IDENTITYID = 1;
        private const int ATTRIBUTE_INDEX_REASON = 2;

        int
        IEncodableSequence.AccessAttribute(AttributeVisitor visitor,
                                           int attributeId)
        {
            // Visits only the field named by attributeId, passing its current value, which for
            // reason may be null; a known id always returns 0.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_AUTHORIZATIONID:
                    visitor.visitAttribute(
                        authorizationId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
                    break;
                case ATTRIBUTE_ID_IDENTITYID:
                    visitor.visitAttribute(
                        identityId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IDENTITYID]);
                    break;
                case ATTRIBUTE_ID_REASON:
                    visitor.visitAttribute(
                        reason,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                                "Unknown attributeId:" + attributeId.ToString());
            }

            return 0;
        }

        int
        IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            // Makes the same three visits as AccessAttribute, in array order, with no id check, so
            // this path never throws for an unknown id.
            visitor.visitAttribute(
                authorizationId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
            visitor.visitAttribute(
                identityId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IDENTITYID]);
            visitor.visitAttribute(
                reason,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
            return 0;
        }

        int
        IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator,
                                               int attributeId)
        {
            // Each case writes the manipulator's return value back into the field, so whatever it
            // returns, null included, replaces the current value.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_AUTHORIZATIONID:
                    authorizationId = manipulator.manipulateAttribute(
                            authorizationId,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
                    break;
                case ATTRIBUTE_ID_IDENTITYID:
                    identityId = manipulator.manipulateAttribute(
                            identityId,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IDENTITYID]);
                    break;
                case ATTRIBUTE_ID_REASON:
                    reason = manipulator.manipulateAttribute(
                            reason,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                                "Unknown attributeId:" + attributeId.ToString());
            }

            return 0;
        }

        int
        IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Updates all three fields in order, each seeded with its current value; as in
            // ManipulateAttribute, the result always replaces the field.
            authorizationId = manipulator.manipulateAttribute(
                    authorizationId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
            identityId = manipulator.manipulateAttribute(
                    identityId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IDENTITYID]);
            reason = manipulator.manipulateAttribute(
                    reason,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
            return 0;
        }
    }
}
