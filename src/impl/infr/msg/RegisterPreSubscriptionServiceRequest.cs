/*
 * A codec message with a single int attribute, serviceCode, which the encode framework reads and
 * writes through attribute-id-based visitor and manipulator calls. ATTRIBUTE_INFO_ARRAY holds the
 * attribute metadata, addressed by the ATTRIBUTE_INDEX constant, and both the id and the index are
 * 0. reset and the constructor share init, which sets serviceCode back to 0.
 */
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using System;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    /// <remarks>
    /// This class is a C# version of the C++ generated class,
    /// C++ class name = RegisterPreSubscriptionServiceRequest
    /// And the TypeDefinition is:
    ///     attribute serviceCode    Int
    /// </remarks>
    class RegisterPreSubscriptionServiceRequest : EncodeableSequence, ICloneable
    {
        public const int NUM_ATTRIBUTES = 1;
        
        public const int ATTRIBUTE_ID_SERVICE_CODE = 0;
        
        public const int ATTRIBUTE_INDEX_SERVICE_CODE = 0;
        public const string CLASS_NAME = "RegisterPreSubscriptionServiceRequest";
        
    	private int d_serviceCode;
        


    	/// <summary>
    	/// The sole metadata entry; the id-based methods below map id 0 to index 0 to reach it.
    	/// </summary>
    	public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
    	    new AttributeInfo(ATTRIBUTE_ID_SERVICE_CODE, 1, "serviceCode"),
    	};


    	public RegisterPreSubscriptionServiceRequest() 
    	{
    	    init();    
    	}

    	public void reset() 
    	{
          	init();    
    	}

    	private void init() 
    	{
            d_serviceCode = 0;
    	}


    	public int serviceCode() 
    	{
    	    return d_serviceCode;
    	}

    	public void setServiceCode(int serviceCode) 
    	{
    	    d_serviceCode = serviceCode;
    	}

    	public object Clone()
    	{
    	    throw new System.Exception();
    	}

        /// <summary>
        /// An unknown id returns null here, whereas AccessAttribute and ManipulateAttribute throw
        /// ArgumentException for the same input.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
    	{
    	    switch (id) {
    	      case ATTRIBUTE_ID_SERVICE_CODE:
    	        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE];
    	    }
          return null;
    	}

        public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
    	    switch (attributeId) {
    	    case ATTRIBUTE_ID_SERVICE_CODE:
                visitor.visitAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                break;

            default:
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
    	}

        public int AccessAttributes(AttributeVisitor visitor) {
            visitor.visitAttribute(d_serviceCode,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);

            return 0;
    	}

        /// <summary>
        /// The manipulator receives the current value and returns the one to store; for example,
        /// returning 5 sets serviceCode to 5.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manipulator,
                                    int attributeId){
    	    switch (attributeId) { 
    	    case ATTRIBUTE_ID_SERVICE_CODE:
                d_serviceCode = manipulator.manipulateAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                break;

            default:
                throw new ArgumentException ("Invalid attributeid: " + attributeId);
            }

            return 0;
    	}

        /// <summary>
        /// Same effect as ManipulateAttribute with id 0, since the type has only one attribute;
        /// declared virtual so a subclass may override it.
        /// </summary>
        public virtual int ManipulateAttributes(AttributeManipulator manipulator)
    	{
            d_serviceCode = manipulator.manipulateAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            return 0;
    	}

    }
}
