/*
 * Carries the list of UnsubscriptionResult items returned for an unsubscription, as one codec
 * attribute with id 0 at index 0 of ATTRIBUTE_INFO_ARRAY. Visitors read the list through
 * AccessAttribute(s) for encoding. Manipulators fill it in place through ManipulateAttribute(s)
 * for decoding. The constructor and Reset go through init, which is public here and so can also be
 * called directly. ToString joins the items' own string forms.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class UnsubscriptionResponse : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;

        public const int ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT = 0;
        public const int ATTRIBUTE_ID_UNSUBSCRIPTION_RESULT = 0;

        public const string CLASS_NAME = "UnsubscriptionResponse";

        /// <summary>
        /// The blank UnsubscriptionResult gives the list's item type, and SEQUENCE is its datatype.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(UnsubscriptionResponse.ATTRIBUTE_ID_UNSUBSCRIPTION_RESULT,
                              0,
                              "unsubscriptionResult",
                              false,
                              new UnsubscriptionResult(),
                              Schema.Datatype.SEQUENCE)
        };

        /// <summary>
        /// Has no access modifier, so it is private by default.
        /// </summary>
        List<UnsubscriptionResult> d_unsubscriptionResult;

        /// <summary>
        /// Returns null for any id but 0, while the Access and Manipulate methods throw
        /// ArgumentException.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            if (id == ATTRIBUTE_ID_UNSUBSCRIPTION_RESULT)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT];
            }
            return null;
        }

        public UnsubscriptionResponse()
        {
            init();
        }

        public  object CreateNewInstance()
        {
            return new UnsubscriptionResponse();
        }

        public  void Reset()
        {
            init();
        }

        public int ManipulateAttribute(
                                        AttributeManipulator manip,
                                        int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_UNSUBSCRIPTION_RESULT)
            {
                // The return value is not used and the list is not cleared first, so the
                // manipulator must add decoded results to d_list in place.
                manip.manipulateAttribute(d_unsubscriptionResult,
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " +
                                            attributeId);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            {
                manip.manipulateAttribute(d_unsubscriptionResult,
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT]);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_UNSUBSCRIPTION_RESULT)
            {
                visitor.visitAttribute(
                    d_unsubscriptionResult,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " +
                                            attributeId);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Passes the concrete List, not the IList view returned by unsubscriptionResult(), so
            // the visitor sees the same object callers filled.
            visitor.visitAttribute(
                    d_unsubscriptionResult,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNSUBSCRIPTION_RESULT]);
            return EncodingConstants.ENCODING_SUCCESS;
        }

        /// <summary>
        /// Returns the live list typed as IList; it is the same object, not a copy.
        /// </summary>
        public IList<UnsubscriptionResult> unsubscriptionResult()
        {
            return d_unsubscriptionResult;
        }

        /// <summary>
        /// Assigns a new empty list, so any list returned earlier is detached from this response.
        /// </summary>
        public void init()
        {
            d_unsubscriptionResult = new List<UnsubscriptionResult>();
        }

        /// <summary>
        /// Output depends on each item's own ToString. With two items that print as A and B it is
        /// "UnsubscriptionResult = {  'A'  'B' } ", and with none it is "UnsubscriptionResult = { }
        /// ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("UnsubscriptionResult = { ");

            foreach (var unsubscriptionResult in d_unsubscriptionResult)
            {
                builder.Append(String.Format(" '{0}' ", unsubscriptionResult));
            }

            builder.Append("} ");

            return builder.ToString();
        }

    }
}
