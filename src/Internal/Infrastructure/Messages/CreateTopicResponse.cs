/*
 * Describes to the encodable codec a response with a single attribute: a list of
 * CreateTopicResponseEntry items. It follows the same pattern as CreateTopic. The attribute is
 * found by id through ATTRIBUTE_INFO_ARRAY and handed to a visitor for reading or to a manipulator
 * for filling.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    using System;
    using System.Collections;
    using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
    
    #nullable enable
    internal class CreateTopicResponse : IEncodableSequence
    {
        /// <summary>
        /// Construction and Reset both replace this with a new empty list; a caller holding the old
        /// list from list() keeps its contents.
        /// </summary>
        private ArrayList d_list;

        public CreateTopicResponse()
        {
            this.init();
        }

        public void Reset()
        {
            this.init();
        }

        public ArrayList list()
        {
            return d_list;
        }

        /// <summary>
        /// The CreateTopicResponseEntry instance passed here is the only place where the list's
        /// element type is stated.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_LIST,
                            ATTRIBUTE_INDEX_LIST,
                            "list",
                            false,
                            new CreateTopicResponseEntry(),
                            Schema.Datatype.SEQUENCE)
        };

        public object CreateNewInstance()
        {
            return new CreateTopicResponse();
        }

        /// <summary>
        /// Returns null instead of throwing for any id other than ATTRIBUTE_ID_LIST.
        /// </summary>
        public AttributeInfo? LookupAttributeInfo(int id)
        {
            if (id == ATTRIBUTE_ID_LIST)
            {
                return ATTRIBUTE_INFO_ARRAY[0];
            }

            return null;
        }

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
        /// The manipulator's return value is discarded, so it must fill d_list in place; any other
        /// id throws ArgumentException.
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

        public const string CLASS_NAME = "CreateTopicResponse";
    }
}
