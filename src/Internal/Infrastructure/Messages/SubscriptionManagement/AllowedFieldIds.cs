/*
 * Holds one encodable attribute, a list of 32-bit integer field ids, and exposes it to the codec
 * through the IEncodableSequence manipulator and visitor calls. The codec looks up the attribute's
 * metadata by id 0. When decoding it hands the list itself to a manipulator, and when encoding it
 * hands the list to a visitor. The codec and the accessors share that one list reference, so a
 * change made through either side is seen by the other.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using JetBrains.Annotations;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class AllowedFieldIds : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        private const int ATTRIBUTE_INDEX_PERMITTEDFIELDIDS = 0;

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(0,1,"permittedFieldIds",false,0,Datatype.INT32)
        };

        private const int ATTRIBUTE_ID_PERMITTEDFIELDIDS = 0;

        public const string CLASS_NAME = "AllowedFieldIds";

        /// <summary>
        /// Not null after construction or Reset, because init assigns a new empty list; only
        /// setPermittedFieldIds can store another reference, including null.
        /// </summary>
        List<int> d_permittedFieldIds;

        // Create a sequence with the default initial value for each element.
        //
        public AllowedFieldIds()
        {
            init();
        }

        // Define classes for creating copies and resetting.
        //
        public object CreateNewInstance()
        {
            // Returns a fresh empty instance; the current list contents are not carried over.
            return new AllowedFieldIds();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            // Replaces the list instead of clearing it, so a list returned earlier by
            // permittedFieldIds keeps its old elements.
            d_permittedFieldIds = new List<int>();
        }

        [CanBeNull]
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_PERMITTEDFIELDIDS:
                    return ATTRIBUTE_INFO_ARRAY[0];
                default:
                    return null;
            }
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The manipulator's return value is ignored and the field is not reassigned, so
            // decoded values are kept only if they are added to this same list object.
            manip.manipulateAttribute(
                d_permittedFieldIds, ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip,
                                       int attributeId)
        {
            if  (ATTRIBUTE_ID_PERMITTEDFIELDIDS
                == attributeId) {
                manip.manipulateAttribute(d_permittedFieldIds,
                        ATTRIBUTE_INFO_ARRAY[0]);
            }
            else {
                // Id 0 is the only accepted id; LookupAttributeInfo answers null for the ids
                // rejected here.
                throw new ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (ATTRIBUTE_ID_PERMITTEDFIELDIDS
                == attributeId) {
                visitor.visitAttribute(d_permittedFieldIds,
                        ATTRIBUTE_INFO_ARRAY[0]);
            }
            else {
                throw new ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_permittedFieldIds,
                 ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        public void setPermittedFieldIds(List<int> value)
        {
            d_permittedFieldIds = value;
        }

        public List<int> permittedFieldIds()
        {
            return d_permittedFieldIds;
        }
    }
}
