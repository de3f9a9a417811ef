/*
 * Carries a typed list of DeleteTopicEntry elements as the single attribute of a sequence for the
 * encodable codec. ATTRIBUTE_INFO_ARRAY marks the attribute as a SEQUENCE and supplies a
 * DeleteTopicEntry instance with it. The visitor and manipulator methods pass the live list cast
 * to IList<DeleteTopicEntry>. The constructor and Reset share init, which installs a new empty
 * list.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class DeleteTopic : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;
        public const string CLASS_NAME = "DeleteTopic";


        /// <summary>
        /// The DeleteTopicEntry instance is created once during type initialization and is shared
        /// by all DeleteTopic objects.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            {
                new AttributeInfo(
                    ATTRIBUTE_ID_LIST,
                    0,
                    "list",
                    false,
                    new DeleteTopicEntry(),
                    Schema.Datatype.SEQUENCE)
            };

        private List<DeleteTopicEntry> d_list;

        public DeleteTopic() { 
            init();
        }

        public virtual void Reset()
        {
            init();
        }

        /// <summary>
        /// Allocates a new list rather than clearing, so lists handed out earlier by List() keep
        /// their elements but are no longer part of this message.
        /// </summary>
        private void init() {
            d_list = new List<DeleteTopicEntry>();
        }
        
        /// <summary>
        /// Returns the stored list itself; changes made through it are what the codec later sees.
        /// </summary>
        public List<DeleteTopicEntry> List() {
            return d_list;
        }

        public Object CreateNewInstance()
        {
            return new DeleteTopic();
        }

        /// <summary>
        /// Only id 0 resolves; any other id returns null instead of throwing.
        /// </summary>
        public virtual AttributeInfo LookupAttributeInfo(int id) {
            switch(id) {
            case ATTRIBUTE_ID_LIST:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
            default:
                return null;
            }
        }
        
        /// <summary>
        /// The cast makes the argument's static type IList&lt;DeleteTopicEntry&gt;, and C# overload
        /// resolution on visitAttribute is based on that type rather than on
        /// List&lt;DeleteTopicEntry&gt;.
        /// </summary>
        public virtual int AccessAttribute(AttributeVisitor visitor,
                                           int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_LIST:
                visitor.visitAttribute(
                        (IList<DeleteTopicEntry>)d_list,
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
                    (IList<DeleteTopicEntry>)d_list,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        /// <summary>
        /// The manipulator's return value is not stored, so d_list is never replaced and decoded
        /// elements must land in this same list. Any id other than 0 throws ArgumentException.
        /// </summary>
        public virtual int ManipulateAttribute(AttributeManipulator manipulator,
                                               int attributeId)
        {
            switch (attributeId) {
            case ATTRIBUTE_ID_LIST:
                manipulator.manipulateAttribute(
                        (IList<DeleteTopicEntry>)d_list,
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
        /// Equivalent to ManipulateAttribute with id 0, and always returns 0.
        /// </summary>
        public virtual int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(
                    (IList<DeleteTopicEntry>)d_list,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }
    }
}
