/*
 * Carries one list attribute for the encodable codec, with its elements kept in an untyped
 * ArrayList. ATTRIBUTE_INFO_ARRAY describes that attribute as a SEQUENCE and supplies a
 * DeactivateTopicEntry instance with it. The visitor and manipulator methods pass the live list
 * itself. The constructor and Reset share init, which swaps in a new empty list.
 */
using System;
using System.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class DeactivateTopic : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;
        public const string CLASS_NAME = "DeactivateTopic";


        /// <summary>
        /// The DeactivateTopicEntry here is built once when the type is initialized, and that
        /// single instance is shared by every DeactivateTopic.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            {
                new AttributeInfo(
                    ATTRIBUTE_ID_LIST,
                    0,
                    "list",
                    false,
                    new DeactivateTopicEntry(),
                    Schema.Datatype.SEQUENCE)
            };

        /// <summary>
        /// ArrayList stores plain objects, so element types are not enforced at compile time,
        /// unlike the typed lists in the other message classes.
        /// </summary>
        private ArrayList d_list;

        public DeactivateTopic() { 
            init();
        }

        public virtual void Reset()
        {
            init();
        }

        /// <summary>
        /// Reset allocates a new list instead of clearing the old one. A reference kept from list()
        /// still holds the old elements and stops tracking this object.
        /// </summary>
        private void init() {
            d_list = new ArrayList();
        }
        
        /// <summary>
        /// Returns the stored list itself, so callers add or remove elements directly on the data
        /// that gets encoded.
        /// </summary>
        public ArrayList list() {
            return d_list;
        }

        public Object CreateNewInstance()
        {
            return new DeactivateTopic();
        }

        /// <summary>
        /// Only id 0 is known here; every other id gives null instead of an exception.
        /// </summary>
        public virtual AttributeInfo LookupAttributeInfo(int id) {
            switch(id) {
            case ATTRIBUTE_ID_LIST:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
            default:
                return null;
            }
        }
        
        public virtual int AccessAttribute(AttributeVisitor visitor,
                                           int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_LIST:
                visitor.visitAttribute(
                        d_list,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                break;
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(
                    d_list,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        /// <summary>
        /// The manipulator's return value is ignored, so d_list is never replaced and any decoded
        /// elements must be put into this same ArrayList object. Any id other than 0 throws
        /// ArgumentException.
        /// </summary>
        public virtual int ManipulateAttribute(AttributeManipulator manipulator,
                                               int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_LIST:
                manipulator.manipulateAttribute(
                        d_list,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                break;
            default:
                throw new ArgumentException(
                        "Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Same as the single-attribute form with id 0, and the list reference again stays
        /// unchanged.
        /// </summary>
        public virtual int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(
                    d_list,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }
    }
}
