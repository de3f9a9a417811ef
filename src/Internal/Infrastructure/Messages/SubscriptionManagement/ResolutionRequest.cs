/*
 * Wraps a list of Resolve entries as a single-attribute sequence; the codec reads it through the
 * visitor methods and fills it through the manipulator methods. The list is created empty on
 * construction and replaced by a new empty list on Reset, so a reference taken earlier from
 * resolveList() no longer belongs to this object after a reset. Attribute id 0 is the only one:
 * lookups for other ids return null, while the per-attribute access and manipulate calls throw
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResolutionRequest : IEncodableSequence
    {
        private void init()
        {


            // Starts from a new list instead of clearing the old one, which leaves any list handed
            // out earlier unchanged.
            d_resolveList = new List<Resolve>();

        }


        public ResolutionRequest()
        {
            init();
        }

        #region IEncodable members

        public object CreateNewInstance()
        {
            return new ResolutionRequest();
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

                case ATTRIBUTE_ID_RESOLVELIST:
                    return ResolutionRequest.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVELIST];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Passes the list itself to the manipulator and ignores the return value, so the field
        /// keeps the same reference and only changes made inside that list are kept.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute(d_resolveList, SubscriptionManagement.ResolutionRequest.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVELIST]);
            return 0;
        }

        /// <summary>
        /// Does the same as ManipulateAttributes but is addressed by id. Any id other than 0 throws
        /// instead of returning an error code.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {

                case ATTRIBUTE_ID_RESOLVELIST:
                    manip.manipulateAttribute(d_resolveList, SubscriptionManagement.ResolutionRequest.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVELIST]);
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

                case ATTRIBUTE_ID_RESOLVELIST:
                    visitor.visitAttribute(d_resolveList, SubscriptionManagement.ResolutionRequest.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVELIST]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resolveList, SubscriptionManagement.ResolutionRequest.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVELIST]);
            return 0;
        }
        #endregion


        #region accessors

        /// <summary>
        /// Stores the caller's list by reference, with no copy and no null check, so the caller's
        /// later changes show through here.
        /// </summary>
        public void setResolveList(List<Resolve> value)
        {
            d_resolveList = value;
        }

        public List<Resolve> resolveList()
        {
            return d_resolveList;
        }
        #endregion

        #region constants
        public const int NUM_ATTRIBUTES = 1;

        private const int ATTRIBUTE_INDEX_RESOLVELIST = 0;

        private const int ATTRIBUTE_ID_RESOLVELIST = 0;
        #endregion

        #region data member


        private List<Resolve> d_resolveList;
        #endregion

        #region static members

        public const String CLASS_NAME = "ResolutionRequest";
        /// <summary>
        /// Besides the id and name, the entry is paired with a Resolve instance and
        /// Datatype.SEQUENCE, matching the element type of d_resolveList.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_RESOLVELIST, 0, "resolveList", false
                         , new Resolve(), Datatype.SEQUENCE)
        };

        #endregion
    }
}
