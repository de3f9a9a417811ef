/*
 * Wraps a list of ResubscriptionResult entries as an encodable sequence with one attribute, id 0.
 * ManipulateAttribute(s) hands the list to an AttributeManipulator, and AccessAttribute(s) hands
 * it to an AttributeVisitor, each with the single entry of ATTRIBUTE_INFO_ARRAY. The list
 * reference is passed over and never reassigned, so a codec pass works on the list that init
 * created. Reset replaces that list with a new empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal sealed class ResubscriptionResponse: IEncodableSequence
    {
        /// <summary>
        /// The single entry pairs id 0 with a fresh ResubscriptionResult and
        /// Schema.Datatype.SEQUENCE. Every manipulate and visit call below passes
        /// ATTRIBUTE_INFO_ARRAY[0] alongside the list.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            {
                new AttributeInfo(
                        ATTRIBUTE_ID_RESUBSCRIPTIONRESULT,
                        0,
                        "resubscriptionResult",
                        false,
                        new ResubscriptionResult(),
                        Schema.Datatype.SEQUENCE)
            };

        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_INDEX_RESUBSCRIPTIONRESULT = 0;
        public const int ATTRIBUTE_ID_RESUBSCRIPTIONRESULT = 0;
        public const string CLASS_NAME = "ResubscriptionResult";

        private List<ResubscriptionResult> d_resubscriptionResult;

        /// <summary>
        /// Unknown ids yield null here, whereas ManipulateAttribute and AccessAttribute throw
        /// ArgumentException for them.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_RESUBSCRIPTIONRESULT: return ATTRIBUTE_INFO_ARRAY[0];
                default: return null;
            }
        }

        public ResubscriptionResponse() {
             init();
        }

        /// <summary>
        /// Returns a new empty response, not a copy of this one.
        /// </summary>
        public object CreateNewInstance() {
            return new ResubscriptionResponse();
        }

        public void Reset() {
            init();
        }

        public int ManipulateAttribute(
                AttributeManipulator manip,
                int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_RESUBSCRIPTIONRESULT:
            {
                // The return value is discarded. Any decoded entries must end up in the existing
                // d_resubscriptionResult list.
                manip.manipulateAttribute(
                        d_resubscriptionResult,
                        ATTRIBUTE_INFO_ARRAY[0]);
                break;
            }
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " + attributeId);
            }
            // Returns 0 on every path that does not throw.
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // There is only one attribute, so this does the same work as
            // ManipulateAttribute(manip, 0) but has no id check to fail.
            manip.manipulateAttribute(
                    d_resubscriptionResult,
                    ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        public int AccessAttribute(
                AttributeVisitor visitor,
                int attributeId) {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_RESUBSCRIPTIONRESULT :
            {
                visitor.visitAttribute(
                        d_resubscriptionResult,
                        ATTRIBUTE_INFO_ARRAY[0]);
                break;
            }
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor) {
            // Visits the same list reference that the manipulator fills, so a visit after decoding
            // sees the decoded entries.
            visitor.visitAttribute(d_resubscriptionResult,
                    ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        /// <summary>
        /// Gets the value of the ResubscriptionResult attribute.
        /// </summary>
        /// <returns>Value of ResubscriptionResult attribute</returns>
        public List<ResubscriptionResult> resubscriptionResult() {
            // Returns the live list, not a copy, so entries a caller adds are seen by later
            // visits.
            return d_resubscriptionResult;
        }

        /// <summary>
        /// Called by the constructor and by Reset. A list handed out earlier by
        /// resubscriptionResult() is detached rather than cleared.
        /// </summary>
        public void init() {
            d_resubscriptionResult = new List<ResubscriptionResult>();
       }

        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("ResubscriptionResult = {");
            // AppendLine puts a line break after each entry but not after the opening brace. An
            // empty list prints "ResubscriptionResult = {}".
            foreach (ResubscriptionResult resubscriptionResult in d_resubscriptionResult)
            {
                builder.AppendLine(resubscriptionResult.ToString());
            }

            builder.Append("}");
            return builder.ToString();
        }
    }
}
