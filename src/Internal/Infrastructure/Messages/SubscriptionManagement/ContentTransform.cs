/*
 * Wraps an optional nested AllowedFieldIds sequence as the one attribute of an encodable sequence.
 * The field starts null and stays null until a setter call or a single-attribute manipulation
 * provides one, so visitors reached through AccessAttribute or AccessAttributes can receive null.
 * The codec reaches the nested list by passing the AllowedFieldIds object to a manipulator or
 * visitor, which then works on that object's own attribute.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ContentTransform : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        private const int ATTRIBUTE_INDEX_ALLOWEDFIELDIDS = 0;

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(0,0,"allowedFieldIds",false)
        };

        private const int ATTRIBUTE_ID_ALLOWEDFIELDIDS = 0;

        public const string CLASS_NAME = "ContentTransform";

        /// <summary>
        /// Null by default and after Reset; it is set only by setAllowedFieldIds or
        /// ManipulateAttribute.
        /// </summary>
        AllowedFieldIds d_allowedFieldIds;

        // Create a sequence with the default initial value for each element.
        //
        public ContentTransform()
        {
            init();
        }

        // Define classes for creating copies and resetting.
        //
        public object CreateNewInstance()
        {
            return new ContentTransform();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_allowedFieldIds = null;
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_ALLOWEDFIELDIDS:
                    return ATTRIBUTE_INFO_ARRAY[0];
                default:
                    return null;
            }
        }


        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Passes the current value as it is, which may be null, without creating one first.
            manip.manipulateAttribute(
                d_allowedFieldIds, ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip,
                                       int attributeId)
        {
            if  (ATTRIBUTE_ID_ALLOWEDFIELDIDS
                == attributeId) {
                // initialize allowed field ids to default value
                d_allowedFieldIds = new AllowedFieldIds();
                // Any earlier value is dropped here, so an object stored through
                // setAllowedFieldIds does not survive this call; the manipulator works on the
                // fresh instance.
                manip.manipulateAttribute(d_allowedFieldIds,
                        ATTRIBUTE_INFO_ARRAY[0]);
            }
            else {
                throw new ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (ATTRIBUTE_ID_ALLOWEDFIELDIDS
                == attributeId) {
                visitor.visitAttribute(d_allowedFieldIds,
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
            // The visitor may get null here when nothing has been set or decoded.
            visitor.visitAttribute(d_allowedFieldIds,
                 ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }


        public void setAllowedFieldIds(AllowedFieldIds value)
        {
            // Stores the reference, so later changes to that AllowedFieldIds object are visible
            // here.
            d_allowedFieldIds = value;
        }

        public AllowedFieldIds allowedFieldIds()
        {
            return d_allowedFieldIds;
        }
    }
}
