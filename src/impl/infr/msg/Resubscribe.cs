using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;


namespace Talrotrolp.Bravelor.impl.infr.msg
{
    #region Resubscribe

    /// <summary>
    /// Represent Resubscribe Attribute 
    /// </summary>
    /// 
    internal class Resubscribe : EncodeableSequence, Encodeable, ICloneable
    {

        /// <summary>
        /// Number of attributes
        /// </summary>
        /// 
        public const int NUM_ATTRIBUTES = 1;

        /// <summary>
        /// List attribute ID 
        /// </summary>
        /// 
        public const int ATTRIBUTE_ID_LIST = 0;

        /// <summary>
        /// List of ResubscribeEntry
        /// </summary>
        /// 
        private List<ResubscribeEntry> d_list;

        /// <summary>
        /// Contains all the attributes of Resubscribe. 
        /// </summary>
        /// 
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
	    {
		   new AttributeInfo(ATTRIBUTE_INDEX_LIST,
				    ATTRIBUTE_ID_LIST,
				    "list",false,new ResubscribeEntry(),Schema.Datatype.SEQUENCE),
	    };

        /// <summary>
        /// Index to its attribute in Resubscribe.
        /// </summary>
        /// 
        public const int ATTRIBUTE_INDEX_LIST = 0;
        /// <summary>
        /// Resubscription request whose only field is a sequence of ResubscribeEntry. The array
        /// entry above refers to ATTRIBUTE_INDEX_LIST before its declaration; that works because it
        /// is a const.
        /// </summary>
        public const String CLASS_NAME = "Resubscribe";



        /// <summary>
        /// Resubscribe constructor
        /// </summary>
        /// 
        public Resubscribe()
        {
            init();
        }


        /// <summary>
        /// Sets the Resubscribe object to the default state
        /// </summary>
        /// 
        public virtual void reset()
        {
            init();
        }

        /// <summary>
        /// Initializes the d_list
        /// </summary>
        /// 
        private void init()
        {
            // A new list is made on every reset. Any list obtained earlier from list() stays
            // attached to the old contents and no longer belongs to this object.
            d_list = new List<ResubscribeEntry>();
        }

        /// <summary>
        /// Retrives d_list
        /// </summary>
        /// <returns>The d_list</returns>
        /// 
        public List<ResubscribeEntry> list()
        {
            // Returns the live list, not a copy. Callers fill the request by adding to it
            // directly.
            return this.d_list;
        }

        /// <summary>
        /// Clone the Resubscribe object not supported
        /// </summary>
        /// <exception cref="System.Exception">Always thrown</exception>
        /// 
        public virtual object Clone()
        {
            throw new Exception("Clone not supported");
        }

        /// <summary>
        /// Lookup Resubscribe's attribute according to id
        /// </summary>
        /// <param name="id">The attribute we just queried for</param>
        /// <returns>The AttributeInfo for the queried id, or null if there is none</returns>
        /// 
        public virtual AttributeInfo LookupAttributeInfo(int id)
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
        /// Access only one attribute via visitor according using the id. If id matches an ATTRIBUTE_ID Resubscribe, we can
        /// then visit that attribute 
        ///
        /// Note: For now, every single attribute object with String must overwrite AttributeVisitor
        /// with a different implementation of the visitAttribute since there is no
        /// way for use to know which String value we meant to visit if we only give it an
        /// id.
        /// </summary>
        /// <param name="visitor">The AttributeVisitor used to visit the attribute</param>
        /// <param name="attributeId"> The id we need to visit during our Attribute access </param>
        /// <returns>0</returns>
        /// <exception cref="System.ArgumentException">Thrown when we visit an invalid attributeId</exception>
        /// 
        public virtual int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_LIST:
                    // The list reference is passed without being reassigned. The visitor works on
                    // this very list instance.
                    visitor.visitAttribute<ResubscribeEntry>(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        /// <summary>
        /// Visit all the attribute info found in ATTRIBUTE_INFO_ARRAY.
        /// </summary>
        /// <param name="visitor">Visit all the attribute inside the ATTRIBUTE_INFO_ARRAY with the given visitor</param>
        /// <returns>0</returns>
        /// 
        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<ResubscribeEntry>(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }

        /// <summary>
        /// Custom manipulation of the Resubscribe object instance 
        ///
        /// Note: For now, every single attribute object with Strings must overwrite AttributeManipulator
        /// with a different implementation of the manipulateAttribute since there is no
        /// way for use to know which String value we meant to manipulate if we only give it an
        /// id.
        /// </summary>
        /// 
        /// <param name="manipulator">Visit the object using the provided AttributeManipulator</param>
        /// <param name="attributeId">Id we need to manipulate</param>
        /// <returns>0</returns>
        /// <exception cref="System.ArgumentException">Thrown when we try to access an invalid attributeId</exception>
        /// 
        public virtual int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_LIST:
                    // Unlike the scalar fields of ErrorInfo, nothing is stored back here. The
                    // manipulator has to fill the existing list in place, since replacing it would
                    // not reach this object.
                    manipulator.manipulateAttribute<ResubscribeEntry>(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Custom manipulation of all Resubscribe object 
        ///
        /// </summary>
        /// <param name="manipulator">Manipulate all the ATTRIBUTE_INFO_ARRAY with the provided AttributeManipulator </param>
        /// <returns>0 after visiting all the attributes in ATTRIBUTE_INFO_ARRAY</returns>
        /// 
        public virtual int ManipulateAttributes(
            AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute<ResubscribeEntry>(d_list,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0;
        }
    }
    #endregion
}
