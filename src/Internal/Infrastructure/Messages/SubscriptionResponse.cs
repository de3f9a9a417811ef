/*
 * Holds a subscription response as a single repeated attribute, a list of SubscriptionResult
 * entries, for the encodable codec. The codec addresses it by id 0 only. The visitor and
 * manipulator methods pass the list itself, so decoded results are added to the held list, and any
 * other id throws ArgumentException. Construction and Reset both start from a new empty list.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal sealed class SubscriptionResponse : IEncodableSequence
    {
        // PRIVATE DATA
        private List<SubscriptionResult> d_subscriptionResult;

        // PUBLIC CONSTANTS
        public const int        NUM_ATTRIBUTES                       =     1;
        public const int        ATTRIBUTE_INDEX_SUBSCRIPTIONRESULT   =     0;
        public const int        ATTRIBUTE_ID_SUBSCRIPTIONRESULT      =     0;
        public const string     CLASS_NAME                           =     "SubscriptionResult";
        /// <summary>
        /// A single entry at index 0, ending with a value of the element type and its datatype for
        /// the list.
        /// </summary>
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
                new AttributeInfo(
                    ATTRIBUTE_ID_SUBSCRIPTIONRESULT,
                    Schema.Datatype.SEQUENCE,
                    "subscriptionResult",
                    false,
                    new SubscriptionResult(),
                    Schema.Datatype.SEQUENCE)
        };

        // PUBLIC METHODS

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Only id 0 is known; any other id gives null rather than an exception.
            if (id == ATTRIBUTE_ID_SUBSCRIPTIONRESULT) {

                return ATTRIBUTE_INFO_ARRAY[0];
            }
            return null;
        }

        public SubscriptionResponse()
        {
            init();
        }

        public Object CreateNewInstance()
        {
            return new SubscriptionResponse();
        }

        public void Reset()
        {
            init();
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_SUBSCRIPTIONRESULT) {
                manip.manipulateAttribute(d_subscriptionResult, ATTRIBUTE_INFO_ARRAY[0]);
            }
            else {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute(d_subscriptionResult, ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_SUBSCRIPTIONRESULT) {
                visitor.visitAttribute(d_subscriptionResult, ATTRIBUTE_INFO_ARRAY[0]);
            }
            else {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_subscriptionResult, ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        /// <summary>
        /// Returns the live list; the codec and callers share it until Reset or init replaces it.
        /// </summary>
        public List<SubscriptionResult> subscriptionResult()
        {
            return d_subscriptionResult;
        }

        /// <summary>
        /// This is public, so calling it directly has the same effect as Reset: a new empty list,
        /// with earlier references detached.
        /// </summary>
        public void init()
        {
            d_subscriptionResult = new List<SubscriptionResult>();
        }
        /// <summary>
        /// Quotes each result's own text. Example: two results whose text is r1 and r2 give
        /// SubscriptionResult = {  'r1'  'r2' } followed by a trailing space.
        /// </summary>
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SubscriptionResult = { ");
            foreach(SubscriptionResult msg in d_subscriptionResult) {
                stringBuilder.Append(String.Format(" '{0}' ", msg));
            }
            stringBuilder.Append("} ");
            return stringBuilder.ToString( );
        }
    }
}
