/*
 * Carries a list of TopicEventEntry items, each holding one topic string, and exposes that single
 * list to the codec through the IEncodableSequence hooks. The only attribute has id 0, which is
 * also its index in ATTRIBUTE_INFO_ARRAY. Encoders read the list through AccessAttribute(s), and
 * decoders fill it through ManipulateAttribute(s). The constructor and Reset both go through init,
 * which leaves an empty list.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class TopicAvailableEvent : IEncodableSequence
    {
        /// <summary>
        /// Describes the list by a blank TopicEventEntry as its item type and the SEQUENCE
        /// datatype.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(TopicAvailableEvent.ATTRIBUTE_ID_LIST, 0, "list", false, new TopicEventEntry(), Schema.Datatype.SEQUENCE)
        };

        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_LIST = 0;

        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const string CLASS_NAME = "TopicAvailableEvent";

        private IList<TopicEventEntry> d_list;

        public TopicAvailableEvent()
        {
            init();
        }

        /// <summary>
        /// Replaces the list with a new empty one instead of clearing it. A list obtained earlier
        /// from list() keeps its items but is no longer part of this event.
        /// </summary>
        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_list = new List<TopicEventEntry>();
        }

        /// <summary>
        /// Returns the live list, not a copy. With no setter, items are added through this
        /// reference.
        /// </summary>
        public IList<TopicEventEntry> list()
        {
            return d_list;
        }

        public object CreateNewInstance()
        {
            return new TopicAvailableEvent();
        }

        /// <summary>
        /// Any id other than 0 gives null, whereas the Access and Manipulate methods throw
        /// ArgumentException.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            if (id == ATTRIBUTE_ID_LIST)
            {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
            }
            return null;
        }

        public int AccessAttribute(
            AttributeVisitor visitor,
            int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_LIST)
            {
                {
                    visitor.visitAttribute(
                        d_list,
                        ATTRIBUTE_INFO_ARRAY[TopicAvailableEvent.ATTRIBUTE_INDEX_LIST]);
                }
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            {
                visitor.visitAttribute(
                    d_list,
                    ATTRIBUTE_INFO_ARRAY[TopicAvailableEvent.ATTRIBUTE_INDEX_LIST]);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int ManipulateAttribute(
            AttributeManipulator manipulator,
            int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_LIST)
            {
                {
                    // The manipulator's return value is ignored, so it must work on d_list in
                    // place. The list is not cleared first, so items already present stay.
                    manipulator.manipulateAttribute(
                        d_list,
                        ATTRIBUTE_INFO_ARRAY[TopicAvailableEvent.ATTRIBUTE_INDEX_LIST]);
                }
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            {
                manipulator.manipulateAttribute(
                    d_list,
                    ATTRIBUTE_INFO_ARRAY[TopicAvailableEvent.ATTRIBUTE_INDEX_LIST]);
            }
            return EncodingConstants.ENCODING_SUCCESS;
        }
    }
}
