using System;
using System.Collections.Generic;


using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;


namespace Talrotrolp.Bravelor.impl.infr.msg
{
    #region ObjectIdResolveRequest
    /// <summary>
    /// Create an ObjectIdResolveRequest object that represent a request to resolve object id sent by your publisher service. 
    /// </summary>
    ///
    internal class ObjectIdResolveRequest : EncodeableSequence, Encodeable, ICloneable
    {
        /// <summary>
        /// The number of attributes contained inside an ObjectIdResolveRequest.
        /// </summary>
        /// 
        public const int NUM_ATTRIBUTES = 1;

        /// <summary>
        /// List's Attribute ID
        /// </summary>
        /// 
        public const int ATTRIBUTE_ID_LIST = 0;

        /// <summary>
        /// List of topics to resolve
        /// </summary>
        /// 
        private List<ObjectIdTopic> d_list;

        /// <summary>
        /// Contains all of ObjectIdResolveRequest's possible attribute which is just a list of topic.
        /// </summary>
        /// 
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
	    {
		   new AttributeInfo(ATTRIBUTE_INDEX_LIST,
				    ATTRIBUTE_ID_LIST,
				    "list",false,new ObjectIdTopic(),Schema.Datatype.SEQUENCE),
	    };

        /// <summary>
        /// List's attribute Index
        /// </summary>
        /// 
        public const int ATTRIBUTE_INDEX_LIST = 0;
        /// <summary>
        /// Object-id resolution request whose only field is a sequence of ObjectIdTopic.
        /// </summary>
        public const String CLASS_NAME = "ObjectIdResolveRequest";


        /// <summary>
        /// Create a ObjectIdResolveRequest with d_list  
        /// </summary>
        /// 
        public ObjectIdResolveRequest()
        {
            init();
        }

        /// <summary>
        /// Reset ObjectIdResolveRequest to the default state. 
        /// </summary>
        ///
        public void reset()
        {
            init();
        }

        /// <summary>
        /// Initialize the list of topic in the Object Id Resolve Request
        /// </summary>
        /// 
        private void init()
        {
            // reset swaps in a new empty list. Earlier references from list() keep the old
            // entries.
            this.d_list = new List<ObjectIdTopic>();
        }

        /// <summary>
        /// Retrieve the list of ObjectIdTopic
        /// </summary>
        /// <returns>The list of ObjectIdTopic d_list</returns>
        /// 
        public List<ObjectIdTopic> list()
        {
            // Live list returned. Topics to resolve are added straight to it.
            return d_list;
        }

        /// <summary>
        /// Clone ObjectIdResolveRequest not Supported
        /// </summary>
        /// <exception cref="Exception">Exception when clone is being used on this object</exception> 
        ///
        public object Clone()
        {
            throw new Exception("Not supported");
        }

        /// <summary>
        /// Fetch the correct AttributeInfo object given the right ID
        /// </summary>
        /// 
        /// <param name="id" > The attribute id of the AttributeInfo</param>
        /// <returns>AttributeInfo according to the correct id given</returns>
        /// 
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_LIST:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Ability to visit with provided visitor through specified attributeId
        /// </summary>
        /// <param name="visitor"> The visitor that will visit the current object with specified index of attribute </param>
        /// <param name="attributeId"> The id of the attribute to visit upon </param>
        /// <returns>Return 0 after visting the object</returns>
        /// <exception cref="ArgumentException">Exception when the attributeId is unknown</exception> 
        ///
        public int AccessAttribute(AttributeVisitor visitor,int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_LIST:
                    visitor.visitAttribute<ObjectIdTopic>(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        /// <summary>
        /// Ability to visit all attribute
        /// </summary>
        /// <param name="visitor"> Access the attribute with the provided visitor </param>
        /// <returns>Return 0 after visiting all attribute</returns>
        ///
        public int AccessAttributes(
            AttributeVisitor visitor)
        {
            visitor.visitAttribute<ObjectIdTopic>(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        /// <summary>
        /// Manipulation the attributes
        /// </summary>
        ///<param name="manipulator">The manipulator used to manipulated the attributes </param>
        ///<param name="attributeId">The id of the attribute to manipulate </param>
        /// <returns>0</returns>
        ///
        public int ManipulateAttribute(
            AttributeManipulator manipulator,
            int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_LIST:
                    // The manipulator adds decoded topics into this existing list; the reference
                    // is never reassigned.
                    manipulator.manipulateAttribute<ObjectIdTopic>(d_list,
                                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Allow Manipulation of all attributes
        /// </summary>
        /// <param name="manipulator">AttributeManipulator used to manipulate the object </param>
        /// <returns>0</returns>
        ///
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute<ObjectIdTopic>(d_list,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;

        }
    }
    #endregion
}
