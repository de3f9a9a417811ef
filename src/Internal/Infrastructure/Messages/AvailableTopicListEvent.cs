/*
 * Carries a list of TopicEventEntry items as the only attribute of an encodable sequence, and
 * hands it to codec visitors and manipulators under id 0. The field is typed as IList, but init
 * always creates a List. Reset swaps in a new empty list, so callers still holding the instance
 * from list() keep its contents.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class AvailableTopicListEvent :
        IEncodableSequence
    {
        /// <summary>
        /// The descriptor carries a TopicEventEntry instance. Id 0 and index 0 both point at this
        /// single entry.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = { new AttributeInfo(0, 0, "list", false, new TopicEventEntry(), Schema.Datatype.SEQUENCE) };

        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const string CLASS_NAME = "AvailableTopicListEvent";

        private IList<TopicEventEntry> d_list;

        public AvailableTopicListEvent() {
            init();
        }

        public void Reset() {
            init();
        }

        private void init() {
            d_list = new List<TopicEventEntry>();
        }

        /// <summary>
        /// Returns the live list, so entries added through it are seen by later AccessAttributes
        /// calls.
        /// </summary>
        public IList<TopicEventEntry> list() {
            return d_list;
        }

        public object CreateNewInstance()
        {
            return new AvailableTopicListEvent();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_LIST:
                    return ATTRIBUTE_INFO_ARRAY[0];
                default:
                    // Unknown ids give null here, but make AccessAttribute and ManipulateAttribute
                    // throw ArgumentException.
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
                    // Nothing is assigned back to d_list, so a manipulator can only alter the list
                    // in place.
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
