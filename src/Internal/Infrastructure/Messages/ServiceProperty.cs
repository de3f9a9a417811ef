using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// ServiceProperty
    /// </summary>
    internal class ServiceProperty : IEncodableSequence
    {
        /// <summary>
        /// NUM_ATTRIBUTES
        /// </summary>
        public const int NUM_ATTRIBUTES = 2 ;

        /// <summary>
        /// ATTRIBUTE_INFO_ARRAY
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
            new AttributeInfo(
                ATTRIBUTE_INDEX_NAME
                ,4
                ,"Name"
            )
            ,new AttributeInfo(
                ATTRIBUTE_INDEX_VALUE
                ,4
                ,"Value"
            )
        };

        /// <summary>
        /// ATTRIBUTE_ID_NAME
        /// </summary>
        public const int ATTRIBUTE_ID_NAME = 0x0 ;

        /// <summary>
        /// ATTRIBUTE_INDEX_NAME
        /// </summary>
        public const int ATTRIBUTE_INDEX_NAME = 0x0 ;

        /// <summary>
        /// ATTRIBUTE_ID_VALUE
        /// </summary>
        public const int ATTRIBUTE_ID_VALUE = 0x1 ;

        /// <summary>
        /// ATTRIBUTE_INDEX_VALUE
        /// </summary>
        public const int ATTRIBUTE_INDEX_VALUE = 0x1 ;

        /// <summary>
        /// CLASS_NAME
        /// </summary>
        public const string CLASS_NAME = "ServiceProperty" ;

        /// <summary>
        /// d_name
        /// </summary>
        private string d_name ;

        /// <summary>
        /// d_value
        /// </summary>
        private string d_value ;

        
        /// <summary>
        /// Method ServiceProperty
        /// </summary>
        public ServiceProperty() 
        {
            // The constructor and Reset share init(), so a new property and a reset property both
            // hold empty strings rather than null.
            init();
        }
        
        /// <summary>
        /// Returns name
        /// </summary>
        /// <returns>Name of the ServiceProperty</returns>
        public string name ()
        {
            return d_name;
        }
        
        /// <summary>
        /// Sets name
        /// </summary>
        /// <param name="name">Name to set</param>
        public void setName (string name)
        {
            // Stores the reference as given; null is not rejected here.
            d_name = name;
        }
        
        /// <summary>
        /// Returns value
        /// </summary>
        /// <returns>Value of the ServiceProperty</returns>
        public string value ()
        {
            return d_value;
        }
        
        /// <summary>
        /// Sets value
        /// </summary>
        /// <param name="value">Value to set</param>
        public void setValue (string value)
        {
            d_value = value;
        }


        #region IEncodableSequence Members

        
        /// <summary>
        /// Method AccessAttribute
        /// </summary>
        /// <param name="visitor">visitor object of type AttributeVisitor</param>
        /// <param name="attributeId">Attribute id</param>
        /// <returns>0</returns>
        public int AccessAttribute (AttributeVisitor visitor, int attributeId)
        {
            // Ids other than 0 and 1 throw here, whereas LookupAttributeInfo returns null for
            // them.
            switch (attributeId) 
            {
                case ATTRIBUTE_ID_NAME:
                    visitor.visitAttribute(d_name, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME] );
                    break;
                case ATTRIBUTE_ID_VALUE:
                    visitor.visitAttribute(d_value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE] );
                    break;
                default:
                    throw new ArgumentException("Illegal id " + attributeId);
            }
            
            return 0;
        }

        
        /// <summary>
        /// Method AccessAttributes
        /// </summary>
        /// <param name="visitor">visitor object of type AttributeVisitor</param>
        /// <returns>0</returns>
        public int AccessAttributes (AttributeVisitor visitor)
        {
            // Visits the name before the value, which is also the index order.
            visitor.visitAttribute(d_name, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME] );
            visitor.visitAttribute(d_value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE] );
            
            return 0;
        }

        
        /// <summary>
        /// Method LookupAttributeInfo
        /// </summary>
        /// <param name="attributeId">attributeId</param>
        /// <returns>AttributeInfo object matching attributeId</returns>
        public AttributeInfo LookupAttributeInfo (int attributeId)
        {
            // Returns null for any id other than ATTRIBUTE_ID_NAME or ATTRIBUTE_ID_VALUE.
            switch (attributeId) {
                case ATTRIBUTE_ID_NAME:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME];
                case ATTRIBUTE_ID_VALUE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE];
                default:
                    return null;
            }
        }

        
        /// <summary>
        /// Method ManipulateAttribute
        /// </summary>
        /// <param name="manipulator">AttributeManipulator object</param>
        /// <param name="attributeId">attributeId</param>
        /// <returns>0</returns>
        public int ManipulateAttribute (AttributeManipulator manipulator, int attributeId)
        {
            // An unmatched id is ignored and the method still returns 0. Only the two known ids
            // replace a field.
            switch (attributeId) 
            {
                case ATTRIBUTE_ID_NAME:
                    d_name = manipulator.manipulateAttribute(d_name, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME] );
                    break;
                case ATTRIBUTE_ID_VALUE:
                    d_value = manipulator.manipulateAttribute(d_value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE] );
                    break;
            }
            
            return 0;
        }

        
        /// <summary>
        /// Method ManipulateAttributes
        /// </summary>
        /// <param name="manipulator">AttributeManipulator object</param>
        /// <returns>0</returns>
        public int ManipulateAttributes (AttributeManipulator manipulator)
        {
            // Each field is replaced by whatever the manipulator returns, so decoding overwrites
            // both strings.
            d_name = manipulator.manipulateAttribute(d_name, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME] );
            d_value = manipulator.manipulateAttribute(d_value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE] );
            
            return 0;
        }

        #endregion
        #region IEncodable Members

        
        /// <summary>
        /// Method Reset
        /// </summary>
        public void Reset ()
        {
            init();
        }

        #endregion
        #region Private methods

        
        /// <summary>
        /// Method init
        /// </summary>
        private void init ()
        {
            // Empty strings rather than null, so callers reading name() or value() after
            // construction or Reset get a non-null string.
            d_name = "";
            d_value = "" ;
        }
        
        #endregion

        #region IEncodableSequence Members

        /// <summary>
        /// Method CreateNewInstance
        /// </summary>
        /// <returns>New instance of ServiceProperty</returns>
        public object CreateNewInstance()
        {
            return new ServiceProperty();
        }

        #endregion
    }
}
