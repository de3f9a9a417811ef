/*
 * Holds one attribute, "list", a sequence of ObjectIdTopic items that starts empty. The codec
 * reaches it through the IEncodableSequence methods, which pass that list and its single
 * AttributeInfo entry to a visitor or manipulator. Attribute id 0 is the only id these methods
 * accept.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;using System;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
	internal class ObjectIdResolveRequest : IEncodableSequence
	{
        private List<ObjectIdTopic> d_list;
        public const int NUM_ATTRIBUTES         = 1;
        public const int ATTRIBUTE_ID_LIST = 0;
        /// <summary>
        /// Has one entry, so both ATTRIBUTE_ID_LIST and ATTRIBUTE_INDEX_LIST (each 0) index it
        /// directly. The entry carries the name "list", an ObjectIdTopic instance and the SEQUENCE
        /// datatype.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]{
          new AttributeInfo(ATTRIBUTE_ID_LIST, 0,  "list", false, new ObjectIdTopic(), Schema.Datatype.SEQUENCE),
    };
        public const int ATTRIBUTE_INDEX_LIST = 0;
        public const string CLASS_NAME = "ObjectIdResolveRequest";

        public ObjectIdResolveRequest()
        {
            init();
        }

        /// <summary>
        /// Swaps in a new empty list rather than clearing the old one, so a list obtained earlier
        /// from list() keeps its items.
        /// </summary>
        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_list = new List<ObjectIdTopic>();
        }

        /// <summary>
        /// Returns the live list, so items added by the caller become part of this request.
        /// </summary>
        public List<ObjectIdTopic> list()
        {
            return d_list;
        }

        public object CreateNewInstance()
        {
            return new ObjectIdResolveRequest();
        }

        /// <summary>
        /// An unknown id yields null here, while AccessAttribute and ManipulateAttribute throw for
        /// the same id.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_LIST:
                    {
                        return ATTRIBUTE_INFO_ARRAY[0];
                    }
            }
            return null;
        }

        /// <summary>
        /// Returns 0 after the visit; any id other than 0 throws ArgumentException before the
        /// visitor is called.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_LIST)
            {
                visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[0]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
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
            if (attributeId == ATTRIBUTE_ID_LIST)
            {
                manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[0]);
            }
            else
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// With a single attribute, this does the same work as ManipulateAttribute with id 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }
	}
}
