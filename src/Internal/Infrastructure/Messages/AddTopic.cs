/*
 * Wraps a typed list of AddTopicEntry items as the only attribute of an encodable sequence, and
 * exposes it to codec visitors and manipulators under id 0. The constructor and Reset create the
 * list through init, and list() returns that same instance. Callers therefore populate it directly
 * before encoding and read it after decoding.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class AddTopic :
        IEncodableSequence
    {
        /// <summary>
        /// The descriptor carries an AddTopicEntry instance. Id 0 serves as both ATTRIBUTE_ID_LIST
        /// and ATTRIBUTE_INDEX_LIST.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = { new AttributeInfo(0, 0, "list", false, new AddTopicEntry(), Schema.Datatype.SEQUENCE) };

        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const string CLASS_NAME = "AddTopic";

        private List<AddTopicEntry> d_list;

        public AddTopic() {
            init();
        }

        public void Reset() {
            init();
        }

        /// <summary>
        /// A new list replaces the old one, so a list fetched through list() before Reset keeps its
        /// items.
        /// </summary>
        private void init() {
            d_list = new List<AddTopicEntry>();
        }

        public List<AddTopicEntry> list() {
            return d_list;
        }

        public object CreateNewInstance()
        {
            return new AddTopic();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_LIST:
                    return ATTRIBUTE_INFO_ARRAY[0];
                default:
                    // Returns null for unknown ids, whereas the access and manipulate methods
                    // throw.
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
                    // Nothing is assigned back to d_list, so the manipulator can only change the
                    // list in place.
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
