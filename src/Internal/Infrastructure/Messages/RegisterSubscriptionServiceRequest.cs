/*
 * Carries five values, a service name, an unsigned service code, a group, a priority and a nested
 * SubServiceCodeRegistrationEntry, each with an id from 0 to 4 that is also its position in the
 * static descriptor array. The codec reads them through AttributeVisitor in id order and refills
 * them through AttributeManipulator. The four simple fields take the manipulator's returned
 * values; the nested entry is replaced by a new object that the manipulator fills. init, shared by
 * the constructor and Reset, sets the strings to empty, the numbers to 0 and the nested entry to
 * null.
 */
using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    
    class RegisterSubscriptionServiceRequest : IEncodableSequence
    {
        
        public const int NUM_ATTRIBUTES = 5;
        public const int ATTRIBUTE_ID_SERVICE_NAME = 0;
        public const int ATTRIBUTE_ID_SERVICE_CODE = 1;
        public const int ATTRIBUTE_ID_GROUP = 2;
        public const int ATTRIBUTE_ID_PRIORITY = 3;
        public const int ATTRIBUTE_ID_SUBSERVICECODES = 4;
        public const int ATTRIBUTE_INDEX_SERVICE_NAME = 0;
        public const int ATTRIBUTE_INDEX_SERVICE_CODE = 1;
        public const int ATTRIBUTE_INDEX_GROUP = 2;
        public const int ATTRIBUTE_INDEX_PRIORITY = 3;
        public const int ATTRIBUTE_INDEX_SUBSERVICECODES = 4;
        public const String CLASS_NAME = "RegisterSubscriptionServiceRequest";
        /// <summary>
        /// Array positions must stay in step with the ATTRIBUTE_INDEX constants because every
        /// method indexes through them. The last entry, for the nested entry, uses the longer
        /// constructor form.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]{
            
            new AttributeInfo(ATTRIBUTE_ID_SERVICE_NAME, 4, "serviceName"),
            new AttributeInfo(ATTRIBUTE_ID_SERVICE_CODE, 1, "ServiceCode"),
            new AttributeInfo(ATTRIBUTE_ID_GROUP, 4, "group"),
            new AttributeInfo(ATTRIBUTE_ID_PRIORITY, 1, "priority"),
            new AttributeInfo(ATTRIBUTE_ID_SUBSERVICECODES, 0, "subServiceCodes", false, null, null),
            
            };

        private string  d_serviceName;
	    private string  d_group;
	    private uint  d_serviceCode;
	    private int  d_priority;
	    /// <summary>
	    /// Null after init, and stays null until setSubServiceCodes or a manipulator call supplies
	    /// an object, so subServiceCodes() and the visitor methods can hand out null.
	    /// </summary>
	    private SubServiceCodeRegistrationEntry  d_subServiceCodes;

	    public RegisterSubscriptionServiceRequest ()
	    {
		    init();
	    }

	    public void Reset() 
	    {
		    init();
	    }

	    private void init() 
	    {
            d_serviceName = new StringBuilder().ToString();
            d_group = new StringBuilder().ToString();
            d_serviceCode = default(uint);
            d_priority = default(int);
            // Unlike the strings, the nested entry is not given an empty object here.
            d_subServiceCodes = null;
	    }

        public string serviceName()
        {
	    	return d_serviceName;
	    }

        public uint serviceCode()
        {
            return d_serviceCode;
        }

        public string group() 
	    {
		    return d_group;
	    }

	    public int priority() 
	    {
		    return d_priority;
	    }

	    public SubServiceCodeRegistrationEntry subServiceCodes() 
	    {
		    return d_subServiceCodes;
	    }

        public void setServiceName(string serviceName)
        {
            d_serviceName = serviceName;
        }

        public void setServiceCode(uint serviceCode)
        {
            d_serviceCode = serviceCode;
        }

        public void setGroup(string group)
        {
            d_group = group;
        }

	    public void setPriority(int priority) 
	    {
		    d_priority = priority;
	    }

	    /// <summary>
	    /// Stores the reference as given; a later ManipulateAttribute for id 4, or
	    /// ManipulateAttributes, replaces it with a new object.
	    /// </summary>
	    public void setSubServiceCodes(SubServiceCodeRegistrationEntry ssc) 
	    {
		    d_subServiceCodes = ssc;
	    }

        public object CreateNewInstance()
        {
            return new RegisterSubscriptionServiceRequest();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Ids 0 to 4 each map to their own descriptor, and anything else returns null.
            switch (id)
            {
                case ATTRIBUTE_ID_SERVICE_NAME:
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME];
                }
                case ATTRIBUTE_ID_SERVICE_CODE:
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE];
                }
                case ATTRIBUTE_ID_GROUP:
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP];
                }
                case ATTRIBUTE_ID_PRIORITY:
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY];
                }
                case ATTRIBUTE_ID_SUBSERVICECODES:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSERVICECODES];
                    }
            }
            return null;
        }
	    
	    
	    public int AccessAttribute( AttributeVisitor visitor, int attributeId) 
	    {
		    switch(attributeId) 
		    {
		    case ATTRIBUTE_ID_SERVICE_NAME:
			    visitor.visitAttribute(  d_serviceName,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME] );
			    break;
		    case ATTRIBUTE_ID_SERVICE_CODE:
			    visitor.visitAttribute(  d_serviceCode,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE] );
			    break;
		    case ATTRIBUTE_ID_GROUP:
			    visitor.visitAttribute(  d_group,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP] );
			    break;
		    case ATTRIBUTE_ID_PRIORITY:
			    visitor.visitAttribute(  d_priority,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY] );
			    break;
		    case ATTRIBUTE_ID_SUBSERVICECODES:
			    // Passes d_subServiceCodes even when it is null, for example right after
			    // construction or Reset.
			    visitor.visitAttribute(  d_subServiceCodes,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSERVICECODES] );
			    break;
		    default:
			    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
		    }
		    return 0;
	    }

	    public int AccessAttributes(AttributeVisitor visitor) 
	    {
		    visitor.visitAttribute(  d_serviceName,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME] );
            visitor.visitAttribute(d_serviceCode,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
            visitor.visitAttribute(d_group, 
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP]);
		    visitor.visitAttribute( d_priority,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY] );
		    visitor.visitAttribute(  d_subServiceCodes,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSERVICECODES] );
		    return 0;
	    }
	    
	    public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) 
	    {
		    switch(attributeId) 
		    {
		    case ATTRIBUTE_ID_SERVICE_NAME:
			    d_serviceName = manipulator.manipulateAttribute(d_serviceName,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME] );
			    break;
            case ATTRIBUTE_ID_SERVICE_CODE:
                // The manipulator takes an int, so the uint is cast in and back. In C#'s default
                // unchecked context this round-trips; for example, 3000000000 becomes -1294967296
                // going in and 3000000000 again coming out.
                d_serviceCode = (uint)manipulator.manipulateAttribute((int)d_serviceCode,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                break;
            case ATTRIBUTE_ID_GROUP:
			    d_group = manipulator.manipulateAttribute(d_group,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP] );
			    break;
		    case ATTRIBUTE_ID_PRIORITY:
			    d_priority = manipulator.manipulateAttribute(d_priority,
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY] );
			    break;
		    case ATTRIBUTE_ID_SUBSERVICECODES:
                // A new entry replaces the current one before the call, and nothing is assigned
                // from the call, so the manipulator must fill this object in place. Any entry set
                // earlier through setSubServiceCodes is dropped.
                d_subServiceCodes = new SubServiceCodeRegistrationEntry();
                manipulator.manipulateAttribute(d_subServiceCodes, 
					    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSERVICECODES] );
			    break;
		    default:
			    // Ids outside 0 to 4 throw, while LookupAttributeInfo answers them with null.
			    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
		    }
		    return 0;
	    }

	    public int ManipulateAttributes(AttributeManipulator manipulator) 
	    {
		    // Fields are handled in id order 0 to 4, the same order in which AccessAttributes
		    // visits them.
		    d_serviceName = manipulator.manipulateAttribute( d_serviceName,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_NAME] );
		    // Uses the same int round-trip as ManipulateAttribute, so values above int.MaxValue
		    // reach the manipulator as negative numbers.
		    d_serviceCode = (uint)manipulator.manipulateAttribute( (int)d_serviceCode,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE] );
		    d_group = manipulator.manipulateAttribute( d_group,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_GROUP] );
		    d_priority = manipulator.manipulateAttribute( d_priority,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PRIORITY] );
		    // The replacement is unconditional, so once this returns the nested entry is non-null
		    // even if it was null before.
		    d_subServiceCodes = new SubServiceCodeRegistrationEntry();
		    manipulator.manipulateAttribute( d_subServiceCodes,
				    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSERVICECODES] );
		    return 0;
	    }
    }
}
