/*
 * Wraps a list of ResolveResult sequences as a one-attribute encodable sequence, so a codec can
 * read it through an AttributeVisitor and fill it through an AttributeManipulator. Both paths
 * receive the same list object held in d_resolveResult, which the single ATTRIBUTE_INFO_ARRAY
 * entry describes. The constructor and Reset share init, which swaps in a fresh empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ResolveResponse.CLASS_NAME", Justification="Maintaining compatibility with C++ client library.")]
    class ResolveResponse : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_INDEX_RESOLVE_RESULT = 0;
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]{
            new AttributeInfo(ATTRIBUTE_ID_RESOLVE_RESULT, 0, "resolveResult", false, new ResolveResult(), Datatype.SEQUENCE)  
        };
        
        /// <summary>
        /// This is a const, so the static array above can use it even though it is declared later.
        /// </summary>
        public const int ATTRIBUTE_ID_RESOLVE_RESULT = 0;
        public const string CLASS_NAME = "ResolveResponse";
        List<ResolveResult> d_resolveResult;

        public List<ResolveResult> resolveResult()
        {
            return d_resolveResult;
        }

        public ResolveResponse()
        {
            init();
        }

        /// <summary>
        /// Replaces the list rather than clearing it. A list obtained earlier from resolveResult()
        /// keeps its items and is no longer read or filled by the codec.
        /// </summary>
        private void init()
        {
            d_resolveResult = new List<ResolveResult>();
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // Only id 0 is valid here; any other id throws ArgumentException rather than returning
            // a failure code, while LookupAttributeInfo answers it with null.
            if(attributeId == ATTRIBUTE_ID_RESOLVE_RESULT)
            {
                visitor.visitAttribute(d_resolveResult, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_RESULT]);
            }
            else
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            return Codec.Encodable.Constants.RC_SUCCESS;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resolveResult, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_RESULT]);
            return Codec.Encodable.Constants.RC_SUCCESS;
        }

        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESOLVE_RESULT:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_RESULT];
                default:
                    break;

            }
            return null;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_RESOLVE_RESULT)
            {
                // The field is never reassigned here, so the manipulator's work has to land in
                // this same list object.
                manipulator.manipulateAttribute(d_resolveResult, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_RESULT]);
            }
            else
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            return Codec.Encodable.Constants.RC_SUCCESS;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_resolveResult, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_RESULT]);
            return Codec.Encodable.Constants.RC_SUCCESS;
        }

        public void Reset()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new ResolveResponse();
        }

        /// <summary>
        /// Each element is printed through its own ToString and separated by commas; an empty list
        /// gives "ResolveResult = [  ]", with two spaces between the brackets.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("ResolveResult = [ ");
            builder.Append(String.Join(", ", d_resolveResult));
            builder.Append(" ]");
            return builder.ToString();
        }
    }
}
