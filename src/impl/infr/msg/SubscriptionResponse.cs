/*
 * An encodable sequence with one attribute, subscriptionResult, which is a list of
 * SubscriptionResult entries. The static attribute table describes that attribute for the codec.
 * The Manipulate and Access methods hand the list, together with its description, to a manipulator
 * or visitor, either by attribute id or for all attributes. The constructor and reset both call
 * init, which replaces the list.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg
{
    using System;
    using System.Collections.Generic;
    using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

    internal sealed class SubscriptionResponse : EncodeableSequence, ICloneable
    {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_INDEX_SUBSCRIPTIONRESULT = 0;
        public const int ATTRIBUTE_ID_SUBSCRIPTIONRESULT = 0;

        public const string CLASS_NAME = "SubscriptionResult";

        /// <summary>
        /// A single entry describing the list attribute; its index and id are both 0, so the same
        /// number selects it in every switch below.
        /// </summary>
        public static AttributeInfo[]    ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo (
                ATTRIBUTE_ID_SUBSCRIPTIONRESULT, 
                ATTRIBUTE_INDEX_SUBSCRIPTIONRESULT,
                "subscriptionResult",
                false, 
                new SubscriptionResult(), 
                Schema.Datatype.SEQUENCE ),
        };

        private List<SubscriptionResult> d_subscriptionResult;

        /// <summary>
        /// Looks up by index; any index other than 0 returns null, whereas ManipulateAttribute and
        /// AccessAttribute throw for an unknown id.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {            
            switch(id) {
            case ATTRIBUTE_INDEX_SUBSCRIPTIONRESULT:
                return SubscriptionResponse.ATTRIBUTE_INFO_ARRAY[
                    ATTRIBUTE_INDEX_SUBSCRIPTIONRESULT ];
            }

            return null;
        }

        // CREATORS
        public SubscriptionResponse() {init();}

        // Add a CLONE method so pedantic compilers don't complain
        public Object Clone()
        {
            throw new Exception();
        }

        public void reset() 
        {
            init();
        }
      

        // EncodeableSequence OVERRIDE
        public int ManipulateAttribute(AttributeManipulator manip,
                                         int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_SUBSCRIPTIONRESULT:
                // The manipulator receives the list object itself, so anything it adds goes
                // straight into this response.
                manip.manipulateAttribute(
                    this.d_subscriptionResult,
                    SubscriptionResponse.ATTRIBUTE_INFO_ARRAY[
                        SubscriptionResponse.ATTRIBUTE_INDEX_SUBSCRIPTIONRESULT ]);
                break;
            default:
                throw new ArgumentException("Invalid attributeid: " + 
                                                  attributeId);
            }
            // The result is always 0, in both the by-id and the all-attributes forms.
            return 0;
        }
        
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute(this.d_subscriptionResult,
                        SubscriptionResponse.ATTRIBUTE_INFO_ARRAY[
                            SubscriptionResponse.ATTRIBUTE_INDEX_SUBSCRIPTIONRESULT ]);
            return 0;
        }

        // EncodeableSequence ACCESSE   
        public int AccessAttribute(AttributeVisitor visitor,
                                     int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_SUBSCRIPTIONRESULT:
                visitor.visitAttribute(
                    this.d_subscriptionResult,
                    SubscriptionResponse.ATTRIBUTE_INFO_ARRAY
                        [SubscriptionResponse.ATTRIBUTE_INDEX_SUBSCRIPTIONRESULT]);
                break;
            default:
                throw new ArgumentException("Invalid attributeid: " + 
                                                  attributeId);
            }
            return 0;
        }
        
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Does the same as AccessAttribute(visitor, 0), since there is only one attribute.
            visitor.visitAttribute(
                this.d_subscriptionResult,
                SubscriptionResponse.ATTRIBUTE_INFO_ARRAY[
                    SubscriptionResponse.ATTRIBUTE_INDEX_SUBSCRIPTIONRESULT ]);
            return 0;
        }
                
        // ACCESSORS

        public List<SubscriptionResult> subscriptionResult() {
            // Returns the live list. reset replaces it rather than clearing it, so a list fetched
            // earlier keeps its entries after reset.
            return this.d_subscriptionResult;
        }


        public void init()
        {
            d_subscriptionResult = new List<SubscriptionResult>();
        }
    }
}
