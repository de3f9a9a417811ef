/*
 * Carries only an authorization id string as a one-attribute sequence for the codec, with 0 as the
 * only accepted attribute id. The visitor reads the current string, and the manipulator's return
 * value replaces it. Init runs from both the constructor and Reset and sets the id to an empty
 * string.
 */
#pragma warning disable CS1591
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

using System.Text;

using System.Linq;



namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth {
    internal sealed class DeauthorizeResponse : IEncodableSequence {
        /// <summary>
        /// Never null after construction or Reset, though the setter and the manipulator may still
        /// store null.
        /// </summary>
        public string authorizationId { get; set; }
        private const int ATTRIBUTE_ID_AUTHORIZATIONID = 0;

        public const int NUM_ATTRIBUTES = 1;

        private const int ATTRIBUTE_INDEX_AUTHORIZATIONID = 0;

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("DeauthorizeResponse = {");
            // An empty id gives "DeauthorizeResponse = {authorizationId: }", and a null one prints
            // the same way.
            builder.Append("authorizationId: "+authorizationId);
            builder.Append("}");
            return builder.ToString();
        }

        //----------------
        // Class DeauthorizeResponse
        //----------------

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_AUTHORIZATIONID,
                             4,
                             "authorizationId",
                             false)
        };

        public DeauthorizeResponse() {
            Init();
        }

        private void Init()
        {
            // Starts as an empty string rather than null.
            authorizationId = String.Empty;
        }

        // IEncodable overrides
        object IEncodable.CreateNewInstance()
        {
            // Returns a new instance with an empty id, not a copy of this one.
            return new DeauthorizeResponse();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        // IEncodableSequence overrides
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // Only id 0 maps to an entry; any other id throws ArgumentOutOfRangeException.
            switch (attributeId)
            {
            case ATTRIBUTE_ID_AUTHORIZATIONID:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID];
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
                // Passes the current id to the visitor without changing it; the method returns 0.
                visitor.visitAttribute(authorizationId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
                break;
            default:
                throw new System.ArgumentOutOfRangeException("Unknown attributeId:"
                        + attributeId.ToString());
            }
            return 0;
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            // Visits the single field; the result is the same as AccessAttribute with id 0.
            visitor.visitAttribute(authorizationId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator,
                int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_AUTHORIZATIONID:
                // The manipulator gets the current id and its return value replaces it.
                authorizationId = manipulator.manipulateAttribute(authorizationId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
                break;
            default:
                throw new System.ArgumentOutOfRangeException("Unknown attributeId:"
                        + attributeId.ToString());
            }
            return 0;
        }

        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Same as the id 0 case of ManipulateAttribute, and always returns 0.
            authorizationId = manipulator.manipulateAttribute(authorizationId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AUTHORIZATIONID]);
            return 0;
        }
        //----------------
        // End Class DeauthorizeResponse
        //----------------
    }
}
#pragma warning restore CS1591
