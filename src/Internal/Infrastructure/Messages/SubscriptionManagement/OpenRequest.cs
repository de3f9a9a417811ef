/*
 * The top-level open request: a list of Open entries plus an optional OpenRequestConnectivity
 * object, exposed to the codec through IEncodableSequence. Its attribute ids equal the table
 * indexes, 0 and 1. Manipulators and visitors always work on the list in place. When connectivity
 * is manipulated by id, a new connectivity object is created first. Reset restores an empty list
 * and a null connectivity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement {

sealed class OpenRequest : IEncodableSequence {
	/// <summary>
	/// Building this table constructs one Open, whose constructor runs its init. That instance,
	/// together with the SEQUENCE datatype, describes the elements of openList.
	/// </summary>
	public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
	    new AttributeInfo(ATTRIBUTE_ID_OPENLIST,    0,    "openList", false, new Open(), Schema.Datatype.SEQUENCE),
	    new AttributeInfo(ATTRIBUTE_ID_CONNECTIVITY,0,    "connectivity", false)
	};

	public const int NUM_ATTRIBUTES = 2;
	const int ATTRIBUTE_INDEX_OPENLIST = 0;
	const int ATTRIBUTE_INDEX_CONNECTIVITY = 1;

	const int ATTRIBUTE_ID_OPENLIST = 0;
	const int ATTRIBUTE_ID_CONNECTIVITY = 1;

    public const string CLASS_NAME = "OpenRequest";
	
	public OpenRequest() {
		init();
	}

    public object CreateNewInstance() {
		return new OpenRequest();
	}

	public void Reset() {
		init();
	}

	void init() {
        d_openList = new List<Open>();
        d_connectivity = null;
    }

    public AttributeInfo LookupAttributeInfo(int id) {
        switch (id) {
            case ATTRIBUTE_ID_OPENLIST: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENLIST];
            } case ATTRIBUTE_ID_CONNECTIVITY: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY];
            } default:
                return null;
        }
    }

    public int ManipulateAttributes(
            AttributeManipulator manip) {
        // The list is handed over without storing a result back, so the manipulator must fill or
        // change this list object itself. Connectivity is likewise passed as it stands, which is
        // null after init.
        manip.manipulateAttribute<Open>(
                d_openList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENLIST]);
        manip.manipulateAttribute(
                d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);
        return 0;
    }

    public int ManipulateAttribute(
            AttributeManipulator manip, int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_OPENLIST: {
                manip.manipulateAttribute<Open>(
                    d_openList,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENLIST]);
            } break;
            case ATTRIBUTE_ID_CONNECTIVITY: {
                // Choosing connectivity by id discards any existing object and passes a new empty
                // one, so the manipulator fills a new value instead of updating the old one.
                d_connectivity = new OpenRequestConnectivity();
                manip.manipulateAttribute(
                    d_connectivity,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);
            } break;
            default: {
                throw new ArgumentException(
                            "Invalid attributeid: " + attributeId);
            }
        }
        return 0;
    }

    public int AccessAttribute(
            AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_OPENLIST: {
                visitor.visitAttribute<Open>(d_openList,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENLIST]);
            } break;
            case ATTRIBUTE_ID_CONNECTIVITY: {
                visitor.visitAttribute(d_connectivity,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);
            } break;
            default: {
                throw new ArgumentException(
                            "Invalid attributeid: " + attributeId);
            }
        }
        return 0;
    }

    public int AccessAttributes(
            AttributeVisitor visitor) {
        visitor.visitAttribute<Open>(d_openList,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENLIST]);
        visitor.visitAttribute(d_connectivity,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);
        return 0;
    }
    
    // ATTRIBUTE ACCESSORS
    public void setOpenList(List<Open> value) {
		// Stores the caller's list by reference. ToString enumerates it, so a null list makes
		// ToString throw.
		d_openList = value;
	}

    public List<Open> openList() {
		return d_openList;
	}

    public void setConnectivity(OpenRequestConnectivity value) {
		d_connectivity = value;
	}

    public OpenRequestConnectivity connectivity() {
		return d_connectivity;
	}

    // OBJECT OVERRIDE
    public override string ToString()
    {
        // A null connectivity is concatenated as an empty string, so a new request prints "{
        // OpenList = {} Connectivity = [  ]}".
        StringBuilder buffer = new StringBuilder();
        buffer.Append("{");
        
        buffer.Append(" OpenList = {");
        foreach (Open open in d_openList) {
            buffer.Append("[" + open + "]");
        }
        
        buffer.Append("} ");
        buffer.Append("Connectivity = [ " + d_connectivity + " ]");
        buffer.Append("}");
        return buffer.ToString();
    }

    // DATA
    private List<Open>  d_openList;
    private OpenRequestConnectivity  d_connectivity;
}
}
