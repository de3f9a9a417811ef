/*
 * Holds one ResultCode as a single-attribute encodable sequence, exposed to codec visitors and
 * manipulators as attribute id 0, which also indexes the single-entry descriptor array.
 * Constructor and Reset share init, which always installs a new ResultCode, and all accessor and
 * attribute methods work on that one field.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;


namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class RegisterSubscriptionServiceResponse : IEncodableSequence
    {

        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_RESULT_CODE = 0;
        public const int ATTRIBUTE_INDEX_RESULT_CODE = 0;
        public const String CLASS_NAME = "RegisterSubscriptionServiceResponse";

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] { 
            new AttributeInfo( ATTRIBUTE_ID_RESULT_CODE, 0,
			"ResultCode", false, null, null) 
	    };

        /// <summary>
        /// Set to a new object by every init; setResultCode can replace it with any reference,
        /// including null.
        /// </summary>
        private ResultCode d_resultCode;
        
        public RegisterSubscriptionServiceResponse ()
	    {
		    init();
	    }

        public void Reset()
        {
            init();
        }

	    private void init() 
	    {
             d_resultCode = new ResultCode();
        }

        public ResultCode resultCode()
        {
            return d_resultCode;
        }
        public void setResultCode(ResultCode resultCode)
        {
            d_resultCode = resultCode;
        }

        public object CreateNewInstance()
        {
            return new RegisterSubscriptionServiceResponse();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // A switch with one case: id 0 gives the descriptor, and anything else falls through
            // to null.
            switch (id)
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
                }
            }
            return null;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch(attributeId) 
		    {
		    case ATTRIBUTE_ID_RESULT_CODE:
			    visitor.visitAttribute( d_resultCode,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE] );
			    break;
		    default:
			    // Unknown ids throw here, unlike the null from LookupAttributeInfo, so an id that
			    // is valid there is the only kind that is safe to pass here.
			    throw new ArgumentException("Invalid attributeid: " + attributeId);
		    }
		    return 0;
	    }

	    public int AccessAttributes(AttributeVisitor visitor) 
	    {
		    visitor.visitAttribute( d_resultCode,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE] );
		    return 0;
	    }

	    public int ManipulateAttribute( AttributeManipulator manipulator, int attributeId) 
	    {
		    switch(attributeId) 
		    {
		    case ATTRIBUTE_ID_RESULT_CODE:
			    // The result is not assigned back, so the manipulator has to change the existing
			    // ResultCode object.
			    manipulator.manipulateAttribute( d_resultCode,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE] );
			    break;
		    default:
			    throw new ArgumentException("Invalid attributeid: " + attributeId);
		    }
		    return 0;
	    }

	    public int ManipulateAttributes(AttributeManipulator manipulator) 
	    {
		     manipulator.manipulateAttribute( d_resultCode,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE] );
		    // The 0 result never varies, so a caller cannot learn anything from it.
		    return 0;
	    }
    }
}
