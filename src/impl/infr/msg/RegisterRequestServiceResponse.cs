/*
 * Holds a single attribute, a list of RegisterRequestServiceResponseEntry objects, and exposes it
 * to the codec's visitors and manipulators through a one-entry attribute table. Lookups and
 * single-attribute calls dispatch on the attribute id; both the id and the table index of the list
 * are 0.
 */
using System;
namespace Talrotrolp.Bravelor.impl.infr.msg
{
    using Talrotrolp.Bravelor.impl.infr.codec.encodeable;



    internal class RegisterRequestServiceResponse : EncodeableSequence, Encodeable, ICloneable
    {
        public const int NUM_ATTRIBUTES = 1;

        public const int ATTRIBUTE_ID_LIST = 0;

        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const string CLASS_NAME = "RegisterRequestServiceResponse";

        /// <summary>
        /// Created by init and replaced on reset; the codec and callers of list() all work on this
        /// same list object.
        /// </summary>
        private System.Collections.Generic.List<RegisterRequestServiceResponseEntry> d_list;

        /// <summary>
        /// A single entry describes the list as a SEQUENCE and passes a
        /// RegisterRequestServiceResponseEntry instance with it. Its position 0 must stay aligned
        /// with ATTRIBUTE_INDEX_LIST.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
            new AttributeInfo[]{
                new AttributeInfo(
                    ATTRIBUTE_ID_LIST, 
                    0, 
                    "list", 
                    false,    
                    new RegisterRequestServiceResponseEntry(),    
                    Schema.Datatype.SEQUENCE)
            };

        /// <summary>
        /// Create a new <code>RegisterRequestServiceResponse</code> with an empty
        /// list.
        /// </summary>
        public RegisterRequestServiceResponse()
        {
            init();
        }

        /// <summary>
        /// Reinitialize this object to have an empty list.
        /// </summary>
        public void reset()
        {
            // Installs a new empty list rather than clearing the old one. A reference taken from
            // list() before reset keeps the old entries and no longer reaches this object.
            init();
        }

        private void init()
        {
            d_list = new System.Collections.Generic.List<RegisterRequestServiceResponseEntry>();
        }

        /// <returns> the <code>list</code> field.
        /// </returns>
        public System.Collections.Generic.List<RegisterRequestServiceResponseEntry> list()
        {
            // Returns the live list, not a copy, so entries added through it are the ones visitors
            // and manipulators see.
            return d_list;
        }

        /// <summary> {@inheritDoc} 
        /// Clone is not supported by this type.
        /// </summary>
        public object Clone()
        {
            // Throws System.Exception rather than a more specific type, so a catch must target the
            // base type.
            throw new System.Exception("Clone not supported");
        }

        /// <summary> {@inheritDoc} 
        /// Returns <code>null</code> for invalid id.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Only id 0 is known; any other id gives null here, while the Access and Manipulate
            // methods throw.
            switch (id)
            {
                
                case ATTRIBUTE_ID_LIST: 
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
                
                default: 
                    return null;
                
            }
        }

        /// <summary> {@inheritDoc} 
        /// Throws <code>ArgumentException</code> for an invalid
        /// <code>attributeId</code>.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                
                case ATTRIBUTE_ID_LIST: 
                    visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;
                
                default: 
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                
            }

            return 0;
        }

        /// <summary> {@inheritDoc} 
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Has the same effect as AccessAttribute with id 0, since the list is the only
            // attribute.
            visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);

            return 0;
        }

        /// <summary> {@inheritDoc} 
        /// Throws <code>ArgumentException</code> for an invalid
        /// <code>attributeId</code>.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                
                case ATTRIBUTE_ID_LIST: 
                    // The manipulator's return value is not stored, so it can only change the list
                    // through the reference it receives; the field itself is never replaced here.
                    manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                    break;
                
                default: 
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                
            }

            return 0;
        }

        /// <summary> {@inheritDoc} 
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);

            return 0;
        }
    }
}
