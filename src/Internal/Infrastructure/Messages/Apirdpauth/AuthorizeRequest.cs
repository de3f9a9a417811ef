/*
 * Wraps a list of UserClaim items as a one-attribute sequence for the codec, with id 0 mapped to
 * the single ATTRIBUTE_INFO_ARRAY entry. That entry also carries a UserClaim instance and the
 * SEQUENCE datatype, unlike the plain string fields of the other messages. The visitor and the
 * manipulator both receive the list object itself, and Reset swaps in a new empty list.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

using System.Text;

using System.Linq;



namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth {
    internal sealed class AuthorizeRequest : IEncodableSequence {
        /// <summary>
        /// The setter accepts null; ToString copes with it, but the codec members pass the list on
        /// unchanged, null included.
        /// </summary>
        public List<UserClaim> claims { get; set; }
        private const int ATTRIBUTE_ID_CLAIMS = 0;

        public const int NUM_ATTRIBUTES = 1;

        private const int ATTRIBUTE_INDEX_CLAIMS = 0;


        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("AuthorizeRequest = {");
            // Each claim is rendered by its own ToString; both a null and an empty list give
            // "claims: []", so the output cannot tell them apart.
            string list_claims = claims != null ? string.Join(", ", this.claims)
                    : String.Empty;
            builder.Append($"claims: [{list_claims}]");
            builder.Append("}");
            return builder.ToString();
        }

        //----------------
        // Class AuthorizeRequest
        //----------------

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_CLAIMS,
                             0,
                             "claims",
                             false,
                             new UserClaim(),
                             Schema.Datatype.SEQUENCE)
        };

        public AuthorizeRequest() {
            Init();
        }

        private void Init()
        {
            // A new list is assigned rather than the old one cleared, so any outside reference to
            // the previous list keeps its items after Reset.
            claims = new List<UserClaim>();
        }

        // IEncodable overrides
        object IEncodable.CreateNewInstance()
        {
            return new AuthorizeRequest();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        // IEncodableSequence overrides
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Only id 0 is valid; every other id throws ArgumentOutOfRangeException.
            switch (attributeId)
            {
            case ATTRIBUTE_ID_CLAIMS:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CLAIMS];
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
            case ATTRIBUTE_ID_CLAIMS:
                // Uses the generic overload with UserClaim as the element type, passing the whole
                // list in one call.
                visitor.visitAttribute<UserClaim>(claims,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CLAIMS]);
                break;
            default:
                throw new System.ArgumentOutOfRangeException("Unknown attributeId:"
                        + attributeId.ToString());
            }
            return 0;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<UserClaim>(claims,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CLAIMS]);
            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator,
                int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_CLAIMS:
                // The list is passed as it is and the return value is discarded, so claims is
                // never reassigned here; results reach the message only through changes the
                // manipulator makes to this same list object.
                manipulator.manipulateAttribute<UserClaim>(claims,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CLAIMS]);
                break;
            default:
                throw new System.ArgumentOutOfRangeException("Unknown attributeId:"
                        + attributeId.ToString());
            }
            return 0;
        }

        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Same as the id 0 case above, and always returns 0.
            manipulator.manipulateAttribute<UserClaim>(claims,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CLAIMS]);
            return 0;
        }
        //----------------
        // End Class AuthorizeRequest
        //----------------
    }
}
#pragma warning restore CS1591
