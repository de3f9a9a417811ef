/*
 * Represents a message with no fields: the attribute table is empty, NUM_ATTRIBUTES is 0 and Init
 * does nothing. Every per-id member throws ArgumentOutOfRangeException for any id, while the
 * whole-sequence members return 0 without calling the visitor or manipulator.
 */
#pragma warning disable CS1591
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

using System.Text;

using System.Linq;



namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth {
    internal sealed class DeauthorizeRequest : IEncodableSequence {

        public const int NUM_ATTRIBUTES = 0;

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("DeauthorizeRequest = {");
            // Output is always "DeauthorizeRequest = {}".
            builder.Append("}");
            return builder.ToString();
        }

        //----------------
        // Class DeauthorizeRequest
        //----------------

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
        };

        public DeauthorizeRequest() {
            Init();
        }

        private void Init()
        {
        }

        // IEncodable overrides
        object IEncodable.CreateNewInstance()
        {
            // Instances hold no state, so a new one is equivalent to any other.
            return new DeauthorizeRequest();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        // IEncodableSequence overrides
        AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId)
        {
            // No id is valid, so every lookup throws, including id 0.
            throw new System.ArgumentOutOfRangeException("Unknown attributeId:"
                    + attributeId.ToString());
        }

        int IEncodableSequence.AccessAttribute(AttributeVisitor visitor,
                int attributeId)
        {
            throw new System.ArgumentOutOfRangeException("Unknown attributeId:"
                    + attributeId.ToString());
        }

        int IEncodableSequence.AccessAttributes(AttributeVisitor visitor)
        {
            // There is nothing to visit, so the visitor is never called.
            return 0;
        }

        int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator,
                int attributeId)
        {
            throw new System.ArgumentOutOfRangeException("Unknown attributeId:"
                    + attributeId.ToString());
        }

        int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator)
        {
            // There is nothing to write, so the manipulator is never called and the instance stays
            // unchanged.
            return 0;
        }
        //----------------
        // End Class DeauthorizeRequest
        //----------------
    }
}
#pragma warning restore CS1591
