using System;


using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;


namespace Talrotrolp.Bravelor.impl.infr.msg
{
    #region RegisterServiceResponse
    /// <summary>
    /// Create an RegisterServiceResponse object that represent a response to register Service. 
    /// </summary>
    ///
    internal class RegisterServiceResponse : EncodeableSequence, Encodeable, ICloneable
    {
        /// <summary>
        /// The number of attributes contained inside an RegisterServiceResponse.
        /// </summary>
        /// 
        public const int NUM_ATTRIBUTES = 1;

        /// <summary>
        /// Attribute ID for ResultCode
        /// </summary>
        /// 
        public const int ATTRIBUTE_ID_RESULT_CODE = 0;

        /// <summary>
        /// ResultCode reference
        /// </summary>
        /// 
        internal ResultCode d_resultCode;

        /// <summary>
        /// Contains all of RegisterServiceResponse's possible attribute which is just ResultCode
        /// </summary>
        /// 
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
	    {
		   new AttributeInfo(ATTRIBUTE_INDEX_RESULT_CODE,
				    ATTRIBUTE_ID_RESULT_CODE,
				    "ResultCode"),
	    };

        /// <summary>
        /// ResultCode's Attribute Index
        /// </summary>
        /// 
        public const int ATTRIBUTE_INDEX_RESULT_CODE = 0;
        /// <summary>
        /// Service-registration reply whose only field is a ResultCode object.
        /// </summary>
        public const String CLASS_NAME = "RegisterServiceResponse";


        /// <summary>
        /// Create an RegisterServiceResponse with a default resultCode
        /// </summary>
        /// 
        public RegisterServiceResponse()
        {
            init();
        }

        /// <summary>
        /// Reset the RegisterServiceResonse to the default state. 
        /// </summary>
        ///
        public void reset()
        {
            init();
        }

        /// <summary>
        /// Initialize the RegisterServiceResponse object with one resultcode
        /// </summary>
        /// 
        private void init()
        {
            // init always creates a ResultCode, so a new or reset reply never holds null until
            // setResultCode is given one.
            this.d_resultCode = new ResultCode();
        }


        /// <summary>
        /// Retrieve the resultCode
        /// </summary>
        /// <returns>The resultCode</returns>
        public ResultCode resultCode()
        {
            return d_resultCode;
        }

        /// <summary>
        /// Setter for resultCode
        /// </summary>
        /// <param name="resultCode" > New value of resultCode</param>
        /// <returns>No Return</returns>
        ///
        public void setResultCode(ResultCode resultCode)
        {
            // Stores the reference as given, with no copy and no null check. The visitor and
            // manipulator then receive whatever was set.
            this.d_resultCode = resultCode;
        }

        /// <summary>
        /// Clone RegisterServiceResponse not Supported
        /// </summary>
        /// <exception cref="Exception">Always thrown</exception> 
        ///
        public object Clone()
        {
           throw new Exception("Clone not supported");
        }

        /// <summary>
        /// Fetch the AttributeInfo for the given id
        /// </summary>
        /// <param name="id">The attribute id</param>
        /// <returns>The AttributeInfo, or null if the id is unknown</returns>
        ///
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE];
                default:
                    return null;
            }
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    // The ResultCode object itself is passed to the visitor.
                    visitor.visitAttribute(d_resultCode,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]
                                          );
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int AccessAttributes(
            AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return 0;
        }

        public int ManipulateAttribute(
            AttributeManipulator manipulator,
            int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESULT_CODE:
                    // The result is not assigned back. Decoding relies on the manipulator filling
                    // the existing ResultCode, so replacing d_resultCode between calls changes
                    // which object gets filled.
                    manipulator.manipulateAttribute(d_resultCode,
                                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_resultCode,
                                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT_CODE]);
            return 0;

        }
    }
    #endregion
}
