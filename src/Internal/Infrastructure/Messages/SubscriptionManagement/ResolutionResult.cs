/*
 * Pairs an integer resolveId with a ResolutionResultChoice and exposes both as a two-attribute
 * sequence to the codec. Bulk visiting and manipulation walk resolveId first and choice second,
 * the same order as ATTRIBUTE_INFO_ARRAY. The id is an int, so the manipulator's return value is
 * written back into it, while the choice is passed as an object and kept by reference. A fresh or
 * reset instance has id 0 and a new choice with no selection.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResolutionResult : IEncodableSequence
    {
        private void init()
        {
            d_resolveId = default(int);

            // Reset installs a new choice object, so a choice obtained earlier through choice() is
            // detached rather than cleared.
            d_choice = new ResolutionResultChoice();
        }

        public ResolutionResult()
        {
            init();
        }

        #region IEncodable members

        public object CreateNewInstance()
        {
            return new ResolutionResult();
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

                case ATTRIBUTE_ID_RESOLVEID:
                    return ResolutionResult.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEID];
                case ATTRIBUTE_ID_CHOICE:
                    return ResolutionResult.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE];
                default:
                    return null;
            }
        }

        /// <summary>
        /// An int is passed by value, so the manipulator's return value replaces d_resolveId. The
        /// choice is passed as a reference and is not reassigned.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_resolveId = manip.manipulateAttribute(d_resolveId, SubscriptionManagement.ResolutionResult.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEID]);
            manip.manipulateAttribute(d_choice, SubscriptionManagement.ResolutionResult.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
            return 0;
        }

        /// <summary>
        /// Ids 0 and 1 select resolveId and choice. Any other id throws ArgumentException, unlike
        /// LookupAttributeInfo, which returns null.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {

                case ATTRIBUTE_ID_RESOLVEID:
                    d_resolveId = manip.manipulateAttribute(d_resolveId, SubscriptionManagement.ResolutionResult.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEID]);
                    break;
                case ATTRIBUTE_ID_CHOICE:
                    manip.manipulateAttribute(d_choice, SubscriptionManagement.ResolutionResult.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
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

                case ATTRIBUTE_ID_RESOLVEID:
                    visitor.visitAttribute(d_resolveId, SubscriptionManagement.ResolutionResult.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEID]);
                    break;
                case ATTRIBUTE_ID_CHOICE:
                    visitor.visitAttribute(d_choice, SubscriptionManagement.ResolutionResult.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits both attributes unconditionally, so a choice that has no selection is still
        /// passed to the visitor.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resolveId, SubscriptionManagement.ResolutionResult.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEID]);
            visitor.visitAttribute(d_choice, SubscriptionManagement.ResolutionResult.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CHOICE]);
            return 0;
        }
        #endregion


        #region accessors

        public void setResolveId(int value)
        {
            d_resolveId = value;
        }

        public int resolveId()
        {
            return d_resolveId;
        }

        /// <summary>
        /// Accepts any reference, including null, which then reaches the visitor and the
        /// manipulator unchanged.
        /// </summary>
        public void setChoice(ResolutionResultChoice value)
        {
            d_choice = value;
        }

        public ResolutionResultChoice choice()
        {
            return d_choice;
        }
        #endregion

        #region constants
        public const int NUM_ATTRIBUTES = 2;

        /// <summary>
        /// Index and id constants coincide (0 and 1) and follow the order of ATTRIBUTE_INFO_ARRAY.
        /// Adding an attribute means extending both sets and the array together.
        /// </summary>
        private const int ATTRIBUTE_INDEX_RESOLVEID = 0;
        private const int ATTRIBUTE_INDEX_CHOICE = 1;

        private const int ATTRIBUTE_ID_RESOLVEID = 0;
        private const int ATTRIBUTE_ID_CHOICE = 1;
        #endregion

        #region data member


        private int d_resolveId;
        private ResolutionResultChoice d_choice;
        #endregion

        #region static members

        public const String CLASS_NAME = "ResolutionResult";
        /// <summary>
        /// Entries are in index order: resolveId at 0 and choice at 1.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_RESOLVEID, 1, "resolveId", false
                         ),
            new AttributeInfo(ATTRIBUTE_ID_CHOICE, 65536, "choice", false
                        )
        };

        #endregion
    }
}
