/*
 * Describes to the encodable codec a message with a single attribute: a list of CreateTopicEntry
 * items. The codec finds the attribute by id through ATTRIBUTE_INFO_ARRAY. It reads the list
 * through an AttributeVisitor and fills it through an AttributeManipulator. CreateNewInstance
 * gives the codec an empty object to fill.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    using System;
    using System.Collections;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    
    #nullable enable
    internal class CreateTopic : IEncodableSequence
    {
        /// <summary>
        /// The constructor and Reset both replace this with a new empty list; a list obtained
        /// earlier from List() is not cleared.
        /// </summary>
        private ArrayList d_list;

        public CreateTopic()
        {
            this.init();
        }

        public void Reset()
        {
            this.init();
        }

        public ArrayList List()
        {
            return d_list;
        }

        /// <summary>
        /// The CreateTopicEntry instance passed here is the only place where the list's element
        /// type is stated.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_LIST,
                            ATTRIBUTE_INDEX_LIST,
                            "list",
                            false,
                            new CreateTopicEntry(),
                            Schema.Datatype.SEQUENCE)
        };

        public object CreateNewInstance()
        {
            return new CreateTopic();
        }

        public AttributeInfo? LookupAttributeInfo(int id)
        {
            if (id == ATTRIBUTE_ID_LIST)
            {
                return ATTRIBUTE_INFO_ARRAY[0];
            }

            return null;
        }

        /// <summary>
        /// Any id other than ATTRIBUTE_ID_LIST throws ArgumentException; on success the method
        /// returns 0.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_LIST)
            {
                visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[0]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: "
                                                  + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_list,
                       ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        /// <summary>
        /// The manipulator's return value is ignored, so only the changes it makes to d_list in
        /// place are kept.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator,
                                            int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_LIST)
            {
                manipulator.manipulateAttribute(d_list,
                                          ATTRIBUTE_INFO_ARRAY[0]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: "
                                                  + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_list,
                                      ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        private void init()
        {
            d_list = new ArrayList();
        }

        public const int NUM_ATTRIBUTES = 1;

        public const int ATTRIBUTE_ID_LIST = 0;

        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const string CLASS_NAME = "ActivateTopic";
    }
}
