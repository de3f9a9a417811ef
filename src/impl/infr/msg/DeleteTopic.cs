/*
 * Message type with a single attribute: a list of DeleteTopicEntry items, which the codec reaches
 * through an attribute id lookup and visitor or manipulator hooks. The attribute's id and its
 * array index are both 0, so id 0 maps to ATTRIBUTE_INFO_ARRAY[0]. For any other id,
 * LookupAttributeInfo returns null, while AccessAttribute and ManipulateAttribute throw
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Schema = Talrotrolp.Bravelor.impl.infr.codec.schema;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class DeleteTopic : EncodeableSequence, Encodeable, ICloneable
    {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;
        public const String CLASS_NAME = "DeleteTopic";
        /// <summary>
        /// init runs here so that List() never returns null on a new instance.
        /// </summary>
        public DeleteTopic() { init(); }

        /// <summary>
        /// Replaces the list with a new empty one; references taken earlier from List() keep
        /// pointing at the old list.
        /// </summary>
        public virtual void
        reset() { init(); }

        private void
        init()
        {
            d_list = new List<DeleteTopicEntry>();
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it are what the visitors and
        /// manipulators see.
        /// </summary>
        public List<DeleteTopicEntry> List()
        {
            return d_list;
        }

        public object
        Clone()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// A single static entry shared by every instance and returned by reference from
        /// LookupAttributeInfo.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] { new AttributeInfo(0, 0, "list", false, new DeleteTopicEntry(), Talrotrolp.Bravelor.impl.infr.codec.schema.Schema.Datatype.SEQUENCE) };

        public virtual AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_LIST: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
                default:
                    return null;
            }
        }

        public virtual int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_LIST: visitor.visitAttribute<DeleteTopicEntry>(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]); break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits the single attribute without any id check and always returns 0.
        /// </summary>
        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<DeleteTopicEntry>(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        public virtual int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_LIST: manipulator.manipulateAttribute<DeleteTopicEntry>(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]); break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public virtual int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute<DeleteTopicEntry>(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        private List<DeleteTopicEntry> d_list;
    }

}
