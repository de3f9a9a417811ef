using System;
using System.Collections;
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;


namespace Talrotrolp.Bravelor.impl.infr.msg
{
    #region UnsubscriptionResponse
    /// <summary>
    ///  Create a UnsubscriptionResponse that will represents the result of Unsubscribing
    /// </summary>
    /// 
    internal class UnsubscriptionResponse : EncodeableSequence, Encodeable, ICloneable
    {
        /// <summary>
        /// Unsubscription reply whose only field is a sequence of UnsubscriptionResult. INDEX and
        /// ID are both 0 and must stay equal to the array position.
        /// </summary>
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT = 0;
        public const int ATTRIBUTE_ID_UNSUBSCRIPTION_RESULT = 0;

        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
		    new AttributeInfo[] {
			    new AttributeInfo(
						    ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT,
						    ATTRIBUTE_ID_UNSUBSCRIPTION_RESULT,
						    "unsubscriptionResult",
						    false,
						    new UnsubscriptionResult(),
						    Schema.Datatype.SEQUENCE),
		    };
        public const String CLASS_NAME = "UnsubscriptionResponse";
        private List<UnsubscriptionResult> d_unsubscriptionResult;

        /// <summary>
        /// Fetch the AttributeInfo for the given id
        /// </summary>
        /// <param name="id">The attribute id</param>
        /// <returns>The AttributeInfo, or null if the id is unknown</returns>
        ///
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_UNSUBSCRIPTION_RESULT:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Create an UnsubscriptionResponse with an empty result list
        /// </summary>
        ///
        public UnsubscriptionResponse()
        {
            // init runs here, so the result list is never null after construction.
            init();
        }

        /// <summary>
        /// Clone an Unsubscription Response, not supported
        /// </summary>
        /// <exception cref="NotSupportedException">Always thrown</exception>
        /// 
        public object Clone()
        {
            // Always throws NotSupportedException, while the other messages here throw a plain
            // Exception.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reset an Unsubscription Response to its default state 
        /// </summary>
        ///
        public void reset()
        {
            init();
        }

        /// <summary>
        /// Manipualte attributes of unsubscription response
        /// </summary>
        /// <param name="manip">AttributeManipulator that manipulate attributes</param>
        /// <param name="attributeId">The id of the attribute we are to determine when manipulating </param>
        /// <returns>0 after the manipulation </returns>
        /// <exception cref="ArgumentException" >Exception when the attributeId given is unknown</exception> 
        ///
        public int ManipulateAttribute(
            AttributeManipulator manip,
            int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_UNSUBSCRIPTION_RESULT:
                    // Decoded results are appended to the existing list in place.
                    manip.manipulateAttribute<UnsubscriptionResult>(d_unsubscriptionResult,
                                                 ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int ManipulateAttributes(
            AttributeManipulator manip)
        {
            manip.manipulateAttribute<UnsubscriptionResult>(
                d_unsubscriptionResult,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT]);

            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_UNSUBSCRIPTION_RESULT:
                    visitor.visitAttribute<UnsubscriptionResult>(d_unsubscriptionResult,
                                              ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<UnsubscriptionResult>(d_unsubscriptionResult,
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT]);

            return 0;
        }

        /// <summary>
        /// Exposes the live list as IList, so callers can still add to or remove from it.
        /// </summary>
        public IList<UnsubscriptionResult> unsubscriptionResult()
        {
            return d_unsubscriptionResult;
        }

        /// <summary>
        /// Public, unlike the other init methods here, so an outside call also discards current
        /// results.
        /// </summary>
        public void init()
        {
            d_unsubscriptionResult = new List<UnsubscriptionResult>();
        }
    }
    #endregion
}
