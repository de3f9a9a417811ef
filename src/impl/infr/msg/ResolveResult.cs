/*
 * Holds the outcome of a topic resolution for the codec: the requested and unique topic strings, a
 * ResultCode, alternate topic strings and a list of Entitlement permissions. The object starts
 * with empty strings, a new ResultCode and empty collections, and reset restores that state.
 * Setters and getters store and return references directly without copying. The codec reads the
 * five fields through a visitor and fills them through a manipulator, in id order 0 to 4. String
 * fields are reassigned from the manipulator's result, while the object-typed fields are passed
 * without keeping any return value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.codec;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    /// <summary>
    /// Five attributes, ids 0 to 4, each paired with the same-numbered index in
    /// ATTRIBUTE_INFO_ARRAY.
    /// </summary>
    internal class ResolveResult : Talrotrolp.Bravelor.impl.infr.codec.encodeable.EncodeableSequence
    {
        public ResolveResult()
        {
            init();
        }

        public string topicString()
        {
            return d_topicString;
        }

        public string uniqueTopicString()
        {
            return d_uniqueTopicString;
        }

        /// <summary>
        /// Returns the live ArrayList, so changes the caller makes show up in the next encode.
        /// </summary>
        public ArrayList alternateTopicStrings()
        {
            return d_alternateTopicStrings;
        }

        public ResultCode responseCode()
        {
            return d_responseCode;
        }

        /// <summary>
        /// Returns the live list; a later setPermission replaces it, after which this reference no
        /// longer belongs to the object.
        /// </summary>
        public List<Entitlement> permissions()
        {
            return d_permissions;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // There is no default case: an unknown id visits nothing and still returns 0, whereas
            // the single-list messages throw ArgumentException.
            switch (attributeId)
            {
            case ATTRIBUTE_ID_TOPIC_STRING:
                visitor.visitAttribute(d_topicString,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
                break;
                case ATTRIBUTE_ID_RESPONSE_CODE:
		        visitor.visitAttribute(d_responseCode,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESPONSE_CODE]);
                break;
                case ATTRIBUTE_ID_UNIQUE_TOPIC_STRING:
                        visitor.visitAttribute(d_uniqueTopicString, 
                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING]);
                break;
                case ATTRIBUTE_ID_ALTERNATE_TOPIC_STRINGS:
                        visitor.visitAttribute(d_alternateTopicStrings, 
                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS]);
                        break;
                case ATTRIBUTE_ID_PERMISSIONS:
                        visitor.visitAttribute(d_permissions,
                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
                break;
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits in id order 0 to 4: topicString, responseCode, uniqueTopicString,
            // alternateTopicStrings, permissions.
            visitor.visitAttribute(d_topicString,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
	        visitor.visitAttribute(d_responseCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESPONSE_CODE]);
            visitor.visitAttribute(d_uniqueTopicString,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING]);
            visitor.visitAttribute(d_alternateTopicStrings, 
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS]);
            visitor.visitAttribute(d_permissions,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
            return 0;
        }

	    /// <summary>
	    /// Stores the caller's list by reference, so later edits to that ArrayList change this
	    /// result too.
	    /// </summary>
	    public void setAlternateTopicStrings( ArrayList topicStrings )
        {
            d_alternateTopicStrings = topicStrings;
        }

        public void setTopicString(String str)
        {
            d_topicString = str;
        }

        public void setUniqueTopicString(String topicString)
        {
            d_uniqueTopicString = topicString;
        }

        public void setResponseCode(ResultCode code)
        {
            d_responseCode = code;
        }
    
        /// <summary>
        /// Replaces d_permissions with the caller's list by reference; passing null leaves the
        /// field null.
        /// </summary>
        public void setPermission( List<Entitlement> permissions )
        {
            d_permissions = permissions;
        }

        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            // Unknown ids fall through the switch to the null return below.
            switch (attributeId)
            {
    		case ATTRIBUTE_ID_TOPIC_STRING:
	    		return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING];
		    case ATTRIBUTE_ID_RESPONSE_CODE:
    			return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESPONSE_CODE];
		    case ATTRIBUTE_ID_UNIQUE_TOPIC_STRING:
    			return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING];
	    	case ATTRIBUTE_ID_ALTERNATE_TOPIC_STRINGS:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS];
	    	case ATTRIBUTE_ID_PERMISSIONS:
		    	return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS];
		    }

	    	return null;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator,
                int attributeId)
        {
            switch (attributeId)
            {
    		case ATTRIBUTE_ID_TOPIC_STRING:
	    		// Strings cannot be changed in place, so the manipulator's returned string is
	    		// written back; for example a decoded topic replaces the initial "".
	    		d_topicString = manipulator.manipulateAttribute(d_topicString,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
		    	break;
    		case ATTRIBUTE_ID_RESPONSE_CODE:
                // The return is not kept for this field or the two collections below, so any
                // decoded content must be written into the passed objects themselves.
                manipulator.manipulateAttribute(d_responseCode,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESPONSE_CODE]);
	    		break;
    		case ATTRIBUTE_ID_UNIQUE_TOPIC_STRING:
	    		d_uniqueTopicString = manipulator.manipulateAttribute(d_uniqueTopicString,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING]);
		    	break;
    		case ATTRIBUTE_ID_ALTERNATE_TOPIC_STRINGS:
                manipulator.manipulateAttribute(d_alternateTopicStrings, 
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS]);
	    		break;
    		case ATTRIBUTE_ID_PERMISSIONS:
                manipulator.manipulateAttribute(d_permissions,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
	    		break;
		    }

	    	return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
    		// Fills the fields in the same id order that AccessAttributes uses to visit them.
    		d_topicString = manipulator.manipulateAttribute(d_topicString,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
            manipulator.manipulateAttribute(d_responseCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESPONSE_CODE]);
    		d_uniqueTopicString = manipulator.manipulateAttribute(d_uniqueTopicString,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING]);
            manipulator.manipulateAttribute(d_alternateTopicStrings, 
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS]);
            manipulator.manipulateAttribute(d_permissions,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
    		return 0;
        }

        public void reset()
        {
            init();
        }

        private void init()
        {
            // Strings start as "" rather than null, so a visitor or getter on a new or reset
            // object sees empty strings.
            d_uniqueTopicString = "";
            d_topicString = "";
            // New ResultCode and collections are allocated, so references handed out before a
            // reset keep the old objects.
            d_responseCode = new ResultCode();
            d_alternateTopicStrings = new ArrayList();
            d_permissions = new List<Entitlement>();
        }

        public new object Clone()
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public const int NUM_ATTRIBUTES = 5;
        public const int ATTRIBUTE_ID_TOPIC_STRING = 0,
            ATTRIBUTE_ID_RESPONSE_CODE = 1,
            ATTRIBUTE_ID_UNIQUE_TOPIC_STRING = 2,
            ATTRIBUTE_ID_ALTERNATE_TOPIC_STRINGS = 3,
            ATTRIBUTE_ID_PERMISSIONS = 4;

        public const int ATTRIBUTE_INDEX_TOPIC_STRING = 0,
            ATTRIBUTE_INDEX_RESPONSE_CODE = 1,
            ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING = 2,
            ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS = 3,
            ATTRIBUTE_INDEX_PERMISSIONS = 4;

        public const string CLASS_NAME = "ResolveResult";

        /// <summary>
        /// An instance field, so each ResolveResult builds its own array and its own Entitlement.
        /// </summary>
        public AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_STRING, 
                               Schema.Datatype.STRING,
                               "topicString"),
            new AttributeInfo( ATTRIBUTE_ID_RESPONSE_CODE, 
                                Schema.Datatype.SEQUENCE,
                                "responseCode",
                                (bool)(false) ),
            new AttributeInfo(ATTRIBUTE_ID_UNIQUE_TOPIC_STRING, 
                               Schema.Datatype.STRING,
                               "uniqueTopicString"),
            new AttributeInfo( ATTRIBUTE_ID_ALTERNATE_TOPIC_STRINGS,
                                Schema.Datatype.STRING,
                                "alternateTopicStrings",
                                (object)(string.Empty),
                                (Schema.Datatype)(Schema.Datatype.STRING)),
            new AttributeInfo( ATTRIBUTE_ID_PERMISSIONS, 
                                Schema.Datatype.SEQUENCE, 
                                "permissions", 
                                (bool)(false), 
                                (object)(new Entitlement()), 
                                (Schema.Datatype)(Schema.Datatype.SEQUENCE))
        };

        /// <summary>
        /// Each field is set by init and can be replaced through its setter.
        /// </summary>
        private ArrayList d_alternateTopicStrings;
        private List<Entitlement> d_permissions;
        private string d_topicString;
        private string d_uniqueTopicString;
        private ResultCode d_responseCode;
    }

}
