/*
 * Wraps a list of ResolutionResult entries as a single-attribute sequence; the codec visits it
 * when reading values out and manipulates it when filling values in. Construction and Reset each
 * install a new empty list, so references previously returned by resultList() are detached after a
 * reset rather than emptied. Only attribute id 0 exists: LookupAttributeInfo answers null for
 * other ids, while AccessAttribute and ManipulateAttribute throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResolutionResponse : IEncodableSequence
    {
        private void init()
        {

            // A new list per init is what makes Reset detach, rather than clear, the previous
            // contents.
            d_resultList = new List<ResolutionResult>();


        }

        public ResolutionResponse()
        {
            init();
        }

        #region IEncodable members

        public object CreateNewInstance()
        {
            return new ResolutionResponse();
        }

        public void Reset()
        {
            init();
        }
        #endregion


        #region attribute members

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {

                case ATTRIBUTE_ID_RESULTLIST:
                    return ResolutionResponse.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST];
                default:
                    return null;
            }
        }

        /// <summary>
        /// The manipulator's return value is discarded, so d_resultList keeps pointing at the same
        /// list; anything the manipulator adds must go into that instance to be kept.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute(d_resultList, SubscriptionManagement.ResolutionResponse.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
            return 0;
        }

        /// <summary>
        /// Id-addressed form of ManipulateAttributes. For example, attributeId 0 manipulates the
        /// list and returns 0, and attributeId 1 throws.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {

                case ATTRIBUTE_ID_RESULTLIST:
                    manip.manipulateAttribute(d_resultList, SubscriptionManagement.ResolutionResponse.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {

                case ATTRIBUTE_ID_RESULTLIST:
                    visitor.visitAttribute(d_resultList, SubscriptionManagement.ResolutionResponse.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits the list whether it is empty or not; an empty list is still passed to the
        /// visitor.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resultList, SubscriptionManagement.ResolutionResponse.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
            return 0;
        }
        #endregion


        #region accessors

        /// <summary>
        /// Keeps the given reference as is: no copy and no null check, so a null list reaches the
        /// visitor and the manipulator unchanged.
        /// </summary>
        public void setResultList(List<ResolutionResult> value)
        {
            d_resultList = value;
        }

        public List<ResolutionResult> resultList()
        {
            return d_resultList;
        }
        #endregion

        #region constants
        public const int NUM_ATTRIBUTES = 1;

        private const int ATTRIBUTE_INDEX_RESULTLIST = 0;

        private const int ATTRIBUTE_ID_RESULTLIST = 0;
        #endregion

        #region data member


        private List<ResolutionResult> d_resultList;
        #endregion

        #region static members

        public const String CLASS_NAME = "ResolutionResponse";
        /// <summary>
        /// The entry supplies a ResolutionResult instance and Datatype.SEQUENCE alongside the name,
        /// matching the element type of d_resultList.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_RESULTLIST, 0, "resultList", false
                         , new ResolutionResult(), Datatype.SEQUENCE)
        };

        #endregion
    }
}
