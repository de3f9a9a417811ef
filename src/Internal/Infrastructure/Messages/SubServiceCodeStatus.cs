using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Wraps one repeated list of SubServiceCodeStatusEntry. CLASS_NAME is "Subscribe", not this
    /// type's own name, so anything keyed on CLASS_NAME sees that value.
    /// </summary>
    class SubServiceCodeStatus : IEncodableSequence
    {
        /// <summary>
        /// Encodable attribute name.
        /// </summary>
        private List<SubServiceCodeStatusEntry> d_list;

        // Constant signifying the number of attributes thus class has in its schema.
        public const int NUM_ATTRIBUTES = 1;

        /// <summary>
        /// Attribute index "list".
        /// </summary>
        public const int ATTRIBUTE_INDEX_LIST = 0;

        /// <summary>
        /// Attribute ids
        /// </summary>
        public const int ATTRIBUTE_ID_LIST = 0;

        // Attribute Info for the attributes.
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
          new AttributeInfo( ATTRIBUTE_ID_LIST,
                             0,
                             "list",
                             false,
                             new SubServiceCodeStatusEntry(),
                             Schema.Datatype.SEQUENCE),
        };

        /// <summary>
        /// Constant signifying the name of this class. Value is ("Subscribe").
        /// </summary>
        public const String CLASS_NAME = "Subscribe";

        /// <summary>
        /// Constructor.
        /// </summary>
        public SubServiceCodeStatus()
        {
            init();
        }

        /// <summary>
        /// Reset all attributes to their null value.
        /// </summary>
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// The list starts empty and has no setter, so it is non-null unless Reset is raced.
        /// </summary>
        private void init()
        {
            d_list = new List<SubServiceCodeStatusEntry>();
        }

        /// <summary>
        /// Returns the live list; callers and the decoder add entries to it directly.
        /// </summary>
        public List<SubServiceCodeStatusEntry> list()
        {
            return d_list;
        }

        public Object CreateNewInstance()
        {
            return new SubServiceCodeStatus();
        }

        /// <summary>
        /// Lookup the AttributeInfo object for the attribute whose identifier is 'id'.
        /// </summary>
        /// <param name="id">The attribute Identifier</param>
        /// <returns>The AttributeInfo object</returns>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Returns null for an unknown id.
            switch (id)
            {
                case ATTRIBUTE_ID_LIST: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
            }
            return null;
        }

        /// Allow a visitor to access the attribute with the specified
        /// 'attributeId'. 
        /// Return 0 if the specified 'attributeId' is valid, and throw
        /// an ArgumentException otherwise.
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_LIST:
                {
                    visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                }
                break;
                default:
                    throw new ArgumentException("Invalid attributeid: "
                        + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        // MANIPULATORS

        /// <summary>
        /// Allow a manipulator to manipulate the attribute with the specified
        /// 'attributeId'.
        /// Return 0 if the specified 'attributeId' is valid, and throw an
        /// ArgumentException otherwise. As a side-effect (on success), set the state
        /// of the attribute to that returned by the manipulator.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_LIST:
                {
                    // The list is filled in place and not cleared, so repeated decodes into one
                    // instance add to it unless Reset is called.
                    manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                }
                break;
            default:
                throw new ArgumentException("Invalid attributeid: "
                              + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Allow a manipulator to manipulate the attributes in this object.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }
    }
}
