/*
 * Describes one entry of an open request: an integer id, a string, a list of ResumeFrom sequences,
 * an optional DisableSubscriptionData object and two optional integers. The codec reaches all of
 * them through IEncodableSequence. Attribute ids and table indexes differ in this class: the ids
 * run 0, 1, 2, 3, 5, 6 while the indexes run 0 to 5, so every id-based method translates through
 * the constant pairs. An optional member is absent when its field is null, and ToString prints
 * only the members that are present.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement {

sealed class Open : IEncodableSequence {
	/// <summary>
	/// The resumeFromList entry also carries a ResumeFrom instance and the SEQUENCE datatype, which
	/// describe the list's elements to the codec. OpenRequest declares its list of Open entries the
	/// same way.
	/// </summary>
	public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
	    new AttributeInfo(ATTRIBUTE_ID_ID,              1, "id", false),
	    new AttributeInfo(ATTRIBUTE_ID_UTS,             0, "uts", false),
	    new AttributeInfo(ATTRIBUTE_ID_RESUMEFROMLIST,  0, "resumeFromList", false, new ResumeFrom(), Schema.Datatype.SEQUENCE),
	    new AttributeInfo(ATTRIBUTE_ID_DISABLED,        0, "disableSubscriptionData", false),
	    new AttributeInfo(ATTRIBUTE_ID_FAILOVERROUND,   1, "failoverRound", false),
	    new AttributeInfo(ATTRIBUTE_ID_FAILOVERCOUNT,   1, "failoverCount", false)
	};

	/// <summary>
	/// Counts table entries, not ids: the highest id is 6, so this value must not be used as an
	/// upper bound for ids.
	/// </summary>
	public const int NUM_ATTRIBUTES = 6;
	const int ATTRIBUTE_INDEX_ID = 0;
	const int ATTRIBUTE_INDEX_UTS = 1;
	const int ATTRIBUTE_INDEX_RESUMEFROMLIST = 2;
	const int ATTRIBUTE_INDEX_DISABLED = 3;
	const int ATTRIBUTE_INDEX_FAILOVERROUND = 4;
	const int ATTRIBUTE_INDEX_FAILOVERCOUNT = 5;

	const int ATTRIBUTE_ID_ID = 0;
	const int ATTRIBUTE_ID_UTS = 1;
	const int ATTRIBUTE_ID_RESUMEFROMLIST = 2;
	const int ATTRIBUTE_ID_DISABLED = 3;
	/// <summary>
	/// Id 4 is not assigned. failoverRound has id 5 but sits at index 4, and failoverCount has id 6
	/// at index 5. As a result, LookupAttributeInfo(4) returns null, and ManipulateAttribute or
	/// AccessAttribute with id 4 throws ArgumentException.
	/// </summary>
	const int ATTRIBUTE_ID_FAILOVERROUND = 5;
	const int ATTRIBUTE_ID_FAILOVERCOUNT = 6;

    public const string CLASS_NAME = "Open";
	
	public Open() {
		init();
	}

    public object CreateNewInstance() {
		return new Open();
	}

	public void Reset() {
		init();
	}

	void init() {
        d_id = default(int);
        d_uts = "";
        // Each init creates a new empty list, so Reset drops the old list instead of clearing it.
        // A list handed out earlier by resumeFromList keeps its contents.
        d_resumeFromList = new List<ResumeFrom>();
        // A null value in each of these three fields means that optional member is absent.
        d_disabled = null;
        d_failoverRound = null;
        d_failoverCount = null;
    }

    /// <summary>
    /// Lookup goes by id, so id 5 resolves to index 4 (failoverRound) and id 6 to index 5. Unknown
    /// ids, including 4, return null.
    /// </summary>
    public AttributeInfo LookupAttributeInfo(int id) {
        switch (id) {
            case ATTRIBUTE_ID_ID: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID];
            } case ATTRIBUTE_ID_UTS: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS];
            } case ATTRIBUTE_ID_RESUMEFROMLIST: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUMEFROMLIST];
            } case ATTRIBUTE_ID_DISABLED: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DISABLED];
            } case ATTRIBUTE_ID_FAILOVERROUND: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FAILOVERROUND];
            } case ATTRIBUTE_ID_FAILOVERCOUNT: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FAILOVERCOUNT];
            } default:
                return null;
        }
    }

    public int ManipulateAttributes(
            AttributeManipulator manip) {
        d_id = manip.manipulateAttribute(
                d_id, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
        d_uts = manip.manipulateAttribute(
                d_uts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
        // The list is passed without assigning a result back, so any change the manipulator makes
        // must be made to this list object itself.
        manip.manipulateAttribute<ResumeFrom>(
                d_resumeFromList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUMEFROMLIST]);
        // d_disabled is passed as it stands, with no result stored back. It is null until
        // makeDisableSubscriptionData or the per-id path below has created an object.
        manip.manipulateAttribute(
                d_disabled, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DISABLED]);
        // The nullable fields are reassigned from the manipulator's result, so the manipulator
        // decides their new value.
        d_failoverRound = manip.manipulateAttribute(
                d_failoverRound, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FAILOVERROUND]);
        d_failoverCount = manip.manipulateAttribute(
                d_failoverCount, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FAILOVERCOUNT]);
        return 0;
    }

    public int ManipulateAttribute(
            AttributeManipulator manip, int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_ID: {
                d_id = manip.manipulateAttribute(
                    d_id,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
            } break;
            case ATTRIBUTE_ID_UTS: {
                d_uts = manip.manipulateAttribute(
                    d_uts,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
            } break;
            case ATTRIBUTE_ID_RESUMEFROMLIST: {
                manip.manipulateAttribute<ResumeFrom>(
                    d_resumeFromList,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUMEFROMLIST]);
            } break;
            case ATTRIBUTE_ID_DISABLED: {
                // Choosing this id replaces d_disabled with a new DisableSubscriptionData before
                // handing it over, so after the call the member counts as present.
                d_disabled = new DisableSubscriptionData();
                manip.manipulateAttribute(
                    d_disabled,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DISABLED]);
            } break;
            case ATTRIBUTE_ID_FAILOVERROUND: {
                d_failoverRound = manip.manipulateAttribute(
                    d_failoverRound,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FAILOVERROUND]);
            } break;
            case ATTRIBUTE_ID_FAILOVERCOUNT: {
                d_failoverCount = manip.manipulateAttribute(
                    d_failoverCount,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FAILOVERCOUNT]);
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
            case ATTRIBUTE_ID_ID: {
                visitor.visitAttribute(d_id,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
            } break;
            case ATTRIBUTE_ID_UTS: {
                visitor.visitAttribute(d_uts,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
            } break;
            case ATTRIBUTE_ID_RESUMEFROMLIST: {
                visitor.visitAttribute<ResumeFrom>(d_resumeFromList,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUMEFROMLIST]);
            } break;
            case ATTRIBUTE_ID_DISABLED: {
                visitor.visitAttribute(d_disabled,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DISABLED]);
            } break;
            case ATTRIBUTE_ID_FAILOVERROUND: {
                visitor.visitAttribute(d_failoverRound,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FAILOVERROUND]);
            } break;
            case ATTRIBUTE_ID_FAILOVERCOUNT: {
                visitor.visitAttribute(d_failoverCount,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FAILOVERCOUNT]);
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
        visitor.visitAttribute(d_id,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
        visitor.visitAttribute(d_uts,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
        visitor.visitAttribute<ResumeFrom>(d_resumeFromList,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUMEFROMLIST]);
        visitor.visitAttribute(d_disabled,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DISABLED]);
        visitor.visitAttribute(d_failoverRound,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FAILOVERROUND]);
        visitor.visitAttribute(d_failoverCount,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_FAILOVERCOUNT]);
        return 0;
    }
    
    // ATTRIBUTE ACCESSORS
    public void setId(int value) {
		d_id = value;
	}

    public int id() {
		return d_id;
	}

    public void setUts(string value) {
		d_uts = value;
	}

    public string uts() {
		return d_uts;
	}

    public void setResumeFromList(List<ResumeFrom> value) {
		// Stores the caller's list by reference, so later changes made through either reference
		// are visible to both. ToString enumerates the list, so a stored null makes ToString
		// throw.
		d_resumeFromList = value;
	}

    public List<ResumeFrom> resumeFromList() {
		return d_resumeFromList;
	}

    public void makeDisableSubscriptionData() {
		// Presence is turned on by creating a new empty object rather than by passing a value.
		// Through this class's methods, only Reset turns it off again.
		d_disabled = new DisableSubscriptionData();
	}

    public DisableSubscriptionData disableSubscriptionData() {
		return d_disabled;
	}

    public void setFailoverRound(int value) {
		// The setter takes a plain int, so it cannot clear the value; Reset restores null. The
		// same holds for failoverCount.
		d_failoverRound = value;
	}

    public int? failoverRound() {
		return d_failoverRound;
	}

    public void setFailoverCount(int value) {
		d_failoverCount = value;
	}

    public int? failoverCount() {
		return d_failoverCount;
	}

    // OBJECT OVERRIDE
    public override string ToString()
    {
        // Optional members appear only when present. For example, id 3, uts "x", failoverRound 1
        // and an empty list give "Id = 3, Uts = x, FailoverRound = 1, ResumeFrom = {}".
        StringBuilder buffer = new StringBuilder();
        buffer.Append("Id = " + d_id + ", ");
        buffer.Append("Uts = " + d_uts + ", ");
        if (d_disabled != null) {
            buffer.Append("Disabled, ");
        }
        if (d_failoverRound.HasValue) {
            buffer.Append("FailoverRound = " + d_failoverRound + ", ");
        }
        if (d_failoverCount.HasValue) {
            buffer.Append("FailoverCount = " + d_failoverCount + ", ");
        }
        buffer.Append("ResumeFrom = {");
        foreach (ResumeFrom resumeFrom in d_resumeFromList) {
            buffer.Append("[" + resumeFrom + "]");
        }
        buffer.Append("}");
        
        return buffer.ToString();
    }

    // DATA
    private int     d_id;
    private string  d_uts;
    private List<ResumeFrom> d_resumeFromList;
    /// <summary>
    /// ToString only tests this field against null and never reads its contents.
    /// </summary>
    private DisableSubscriptionData d_disabled;
    private int? d_failoverRound;
    private int? d_failoverCount;
}

}
