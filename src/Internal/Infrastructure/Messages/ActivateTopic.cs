/*
 * Holds an untyped ArrayList of entries as the only attribute of an encodable sequence, and gives
 * that list to codec visitors and manipulators under attribute id 0. The constructor and Reset
 * both call init, which creates a new empty list. List() returns that same live instance, so
 * callers fill it before encoding and read it after decoding. Manipulator calls do not assign
 * anything back to the field, so they only take effect by changing the list in place.
 */
using System.Collections;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class ActivateTopic :
        IEncodableSequence
    {
        /// <summary>
        /// This is the single attribute descriptor. Its id and index are both 0, matching
        /// ATTRIBUTE_ID_LIST and ATTRIBUTE_INDEX_LIST, and every method below reads element 0
        /// directly.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = { new AttributeInfo(0, 0, "list", false, new ActivateTopicEntry(), Schema.Datatype.SEQUENCE) };

        /// <summary>
        /// Equals the length of ATTRIBUTE_INFO_ARRAY, which is one.
        /// </summary>
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const string CLASS_NAME = "ActivateTopic";

        /// <summary>
        /// ArrayList stores elements as object, so nothing here limits what callers or manipulators
        /// add.
        /// </summary>
        private ArrayList d_list;

        public ActivateTopic() {
            init();
        }

        public void Reset() {
            init();
        }

        /// <summary>
        /// Assigns a fresh list instead of clearing the old one, so a list returned by List()
        /// before Reset keeps its elements.
        /// </summary>
        private void init() {
            d_list = new ArrayList();
        }

        public ArrayList List() {
            return d_list;
        }

        public object CreateNewInstance()
        {
            return new ActivateTopic();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Unknown ids return null here, while AccessAttribute and ManipulateAttribute throw
            // ArgumentException for them.
            switch (id)
            {
                case ATTRIBUTE_ID_LIST:
                    return ATTRIBUTE_INFO_ARRAY[0];
                default:
                    return null;
            }
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_LIST:
                    visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[0]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_LIST:
                    // Nothing is assigned back to d_list, so only in-place changes made by the
                    // manipulator are kept.
                    manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[0]);
                    break;
                default:
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }
    }
}
