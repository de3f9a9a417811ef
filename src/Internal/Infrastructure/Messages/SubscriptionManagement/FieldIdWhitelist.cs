/*
 * Holds a list of permitted integer field ids and exposes it to the codec as an encodable sequence
 * with a single attribute. Codec visitors and manipulators reach the list by attribute id 0. That
 * id maps to the one entry of ATTRIBUTE_INFO_ARRAY, which describes the list as the INT32
 * attribute permittedFieldIds.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class FieldIdWhitelist : IEncodableSequence
    {
        private List<int> d_permittedFieldIds;

        public FieldIdWhitelist()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new FieldIdWhitelist();
        }

        /// <summary>
        /// Replaces the list with a new empty one instead of clearing it, so a list handed out
        /// earlier is left unchanged.
        /// </summary>
        public void Reset()
        {
            init();
        }

        private void init()
        {
            this.d_permittedFieldIds = new List<int>();
        }

        /// <summary>
        /// Unknown ids give null here, while ManipulateAttribute and AccessAttribute throw
        /// ArgumentException for them.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            if (ATTRIBUTE_ID_PERMITTEDFIELDIDS == id)
            {
                return ATTRIBUTE_INFO_ARRAY[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Always visits the single attribute and returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute(d_permittedFieldIds,
                                      ATTRIBUTE_INFO_ARRAY[0]);

            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            if (ATTRIBUTE_ID_PERMITTEDFIELDIDS == attributeId)
            {
                manip.manipulateAttribute(d_permittedFieldIds,
                                          ATTRIBUTE_INFO_ARRAY[0]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (ATTRIBUTE_ID_PERMITTEDFIELDIDS == attributeId)
            {
                visitor.visitAttribute(d_permittedFieldIds,
                                       ATTRIBUTE_INFO_ARRAY[0]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_permittedFieldIds,
                                   ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes the caller makes to it show through; a
        /// null value is stored as is.
        /// </summary>
        public void setPermittedFieldIds(List<int> value)
        {
            this.d_permittedFieldIds = value;
        }

        public List<int> permittedFieldIds()
        {
            return d_permittedFieldIds;
        }

        public const int NUM_ATTRIBUTES = 1;
        private const int ATTRIBUTE_INDEX_PERMITTEDFIELDIDS = 0;
        private const int ATTRIBUTE_ID_PERMITTEDFIELDIDS = 0;

        public const string CLASS_NAME = "FieldIdWhitelist";

        /// <summary>
        /// Index 0 must stay the permittedFieldIds entry, because every accessor above reads
        /// ATTRIBUTE_INFO_ARRAY[0] directly.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(ATTRIBUTE_ID_PERMITTEDFIELDIDS,
                              1,
                              "permittedFieldIds",
                              false,
                              0,
                              Schema.Datatype.INT32)
          };
    }
}
