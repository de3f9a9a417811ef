/*
 * Holds one multicast endpoint range: two strings and four integer port bounds. The codec reaches
 * them through the IEncodableSequence members. The static ATTRIBUTE_INFO_ARRAY is the metadata
 * table, and every lookup, manipulate and access method maps an attribute id to a slot in it
 * through the paired ID and INDEX constants. Here those pairs have the same values, 0 to 5. A
 * manipulator can write new values back into the fields, while a visitor only reads them. Reset
 * puts the object back into the state the constructor leaves it in, so one instance can be reused.
 */
using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement {
sealed class MulticastEndpointRange : IEncodableSequence {
	/// <summary>
	/// The order of these entries sets the order in which ManipulateAttributes and AccessAttributes
	/// hand fields to the codec. Each INDEX constant must name the slot that holds the entry with
	/// the matching ID. The ID constants are compile-time constants, so using them here before they
	/// are declared is legal.
	/// </summary>
	public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
	    new AttributeInfo(ATTRIBUTE_ID_IPADDRESS,   4, "ipAddress", false),
	    new AttributeInfo(ATTRIBUTE_ID_MASK,        4, "mask", false),
	    new AttributeInfo(ATTRIBUTE_ID_UDPPORTSTART, 
                                         1, "udpPortStart", false),
	    new AttributeInfo(ATTRIBUTE_ID_UDPPORTEND, 
                                         1, "udpPortEnd", false),
	    new AttributeInfo(ATTRIBUTE_ID_PGMPORTSTART, 
                                         1, "pgmPortStart", false),
	    new AttributeInfo(ATTRIBUTE_ID_PGMPORTEND, 
                                         1, "pgmPortEnd", false)
	};

	/// <summary>
	/// Must equal the length of ATTRIBUTE_INFO_ARRAY; nothing in the class checks that the two
	/// agree.
	/// </summary>
	public const int NUM_ATTRIBUTES = 6;
	/// <summary>
	/// Index constants address ATTRIBUTE_INFO_ARRAY. They are kept apart from the ID constants
	/// because an id and its slot need not be the same number, even though in this class they
	/// match.
	/// </summary>
	const int ATTRIBUTE_INDEX_IPADDRESS = 0;
	const int ATTRIBUTE_INDEX_MASK = 1;
	const int ATTRIBUTE_INDEX_UDPPORTSTART = 2;
	const int ATTRIBUTE_INDEX_UDPPORTEND = 3;
	const int ATTRIBUTE_INDEX_PGMPORTSTART = 4;
	const int ATTRIBUTE_INDEX_PGMPORTEND = 5;

	/// <summary>
	/// Attribute ids are the numbers callers pass to LookupAttributeInfo, ManipulateAttribute and
	/// AccessAttribute.
	/// </summary>
	const int ATTRIBUTE_ID_IPADDRESS = 0;
	const int ATTRIBUTE_ID_MASK = 1;
	const int ATTRIBUTE_ID_UDPPORTSTART = 2;
	const int ATTRIBUTE_ID_UDPPORTEND = 3;
	const int ATTRIBUTE_ID_PGMPORTSTART = 4;
	const int ATTRIBUTE_ID_PGMPORTEND = 5;

    public const string CLASS_NAME = "MulticastEndpointRange";
	
	public MulticastEndpointRange() {
		init();
	}

    /// <summary>
    /// Returns a new instance with default values rather than a copy of this one, so the current
    /// field values are not carried over.
    /// </summary>
    public object CreateNewInstance() {
		return new MulticastEndpointRange();
	}

	/// <summary>
	/// Reset and the constructor both run init, so a reset object cannot be told apart from a new
	/// one: both strings are empty and all four ports are 0.
	/// </summary>
	public void Reset() {
		init();
	}

	void init() {
        d_ipAddress = "";
        d_mask = "";
        d_udpPortStart = default(int);
        d_udpPortEnd = default(int);
        d_pgmPortStart = default(int);
        d_pgmPortEnd = default(int);
    }

    /// <summary>
    /// An unknown id returns null here, whereas ManipulateAttribute and AccessAttribute throw
    /// ArgumentException for the same id. Callers of this method must therefore test the result.
    /// </summary>
    public AttributeInfo LookupAttributeInfo(int id) {
        switch (id) {
            case ATTRIBUTE_ID_IPADDRESS: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS];
            } case ATTRIBUTE_ID_MASK: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MASK];
            } case ATTRIBUTE_ID_UDPPORTSTART: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTSTART];
            } case ATTRIBUTE_ID_UDPPORTEND: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTEND];
            } case ATTRIBUTE_ID_PGMPORTSTART: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTSTART];
            } case ATTRIBUTE_ID_PGMPORTEND: {
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTEND];
            } default:
                return null;
        }
    }

    /// <summary>
    /// Passes every field to the manipulator in table order and stores whatever it returns, so the
    /// manipulator can replace each value. The result is always 0.
    /// </summary>
    public int ManipulateAttributes(
            AttributeManipulator manip) {
        d_ipAddress = manip.manipulateAttribute(
                d_ipAddress, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS]);
        d_mask = manip.manipulateAttribute(
                d_mask, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MASK]);
        d_udpPortStart = manip.manipulateAttribute(
                d_udpPortStart, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTSTART]);
        d_udpPortEnd = manip.manipulateAttribute(
                d_udpPortEnd, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTEND]);
        d_pgmPortStart = manip.manipulateAttribute(
                d_pgmPortStart, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTSTART]);
        d_pgmPortEnd = manip.manipulateAttribute(
                d_pgmPortEnd, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTEND]);
        return 0;
    }

    /// <summary>
    /// Does what ManipulateAttributes does, but for the single field chosen by id. An id outside 0
    /// to 5 throws ArgumentException before any field is touched.
    /// </summary>
    public int ManipulateAttribute(
            AttributeManipulator manip, int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_IPADDRESS: {
                d_ipAddress = manip.manipulateAttribute(
                    d_ipAddress,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS]);
            } break;
            case ATTRIBUTE_ID_MASK: {
                d_mask = manip.manipulateAttribute(
                    d_mask,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MASK]);
            } break;
            case ATTRIBUTE_ID_UDPPORTSTART: {
                d_udpPortStart = manip.manipulateAttribute(
                    d_udpPortStart,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTSTART]);
            } break;
            case ATTRIBUTE_ID_UDPPORTEND: {
                d_udpPortEnd = manip.manipulateAttribute(
                    d_udpPortEnd,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTEND]);
            } break;
            case ATTRIBUTE_ID_PGMPORTSTART: {
                d_pgmPortStart = manip.manipulateAttribute(
                    d_pgmPortStart,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTSTART]);
            } break;
            case ATTRIBUTE_ID_PGMPORTEND: {
                d_pgmPortEnd = manip.manipulateAttribute(
                    d_pgmPortEnd,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTEND]);
            } break;
            default: {
                throw new ArgumentException(
                            "Invalid attributeid: " + attributeId);
            }
        }
        return 0;
    }

    /// <summary>
    /// Read-only counterpart of ManipulateAttribute: the visitor receives the field value and its
    /// metadata, and nothing is written back.
    /// </summary>
    public int AccessAttribute(
            AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_IPADDRESS: {
                visitor.visitAttribute(d_ipAddress,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS]);
            } break;
            case ATTRIBUTE_ID_MASK: {
                visitor.visitAttribute(d_mask,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MASK]);
            } break;
            case ATTRIBUTE_ID_UDPPORTSTART: {
                visitor.visitAttribute(d_udpPortStart,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTSTART]);
            } break;
            case ATTRIBUTE_ID_UDPPORTEND: {
                visitor.visitAttribute(d_udpPortEnd,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTEND]);
            } break;
            case ATTRIBUTE_ID_PGMPORTSTART: {
                visitor.visitAttribute(d_pgmPortStart,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTSTART]);
            } break;
            case ATTRIBUTE_ID_PGMPORTEND: {
                visitor.visitAttribute(d_pgmPortEnd,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTEND]);
            } break;
            default: {
                throw new ArgumentException(
                            "Invalid attributeid: " + attributeId);
            }
        }
        return 0;
    }

    /// <summary>
    /// Visits all six fields in the same table order that ManipulateAttributes uses, and always
    /// returns 0.
    /// </summary>
    public int AccessAttributes(
            AttributeVisitor visitor) {
        visitor.visitAttribute(d_ipAddress,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IPADDRESS]);
        visitor.visitAttribute(d_mask,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MASK]);
        visitor.visitAttribute(d_udpPortStart,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTSTART]);
        visitor.visitAttribute(d_udpPortEnd,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UDPPORTEND]);
        visitor.visitAttribute(d_pgmPortStart,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTSTART]);
        visitor.visitAttribute(d_pgmPortEnd,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PGMPORTEND]);
        return 0;
    }
    
    // ATTRIBUTE ACCESSORS
    public void setIpAddress(string value) {
		// The setters store values as given and do no parsing or range checks, so a null string,
		// or a start port above its end port, is kept as is.
		d_ipAddress = value;
	}

    public string ipAddress() {
		return d_ipAddress;
	}

    public void setMask(string value) {
		d_mask = value;
	}

    public string mask() {
		return d_mask;
	}

    public void setUdpPortStart(int value) {
		d_udpPortStart = value;
	}

    public int udpPortStart() {
		return d_udpPortStart;
	}

    public void setUdpPortEnd(int value) {
		d_udpPortEnd = value;
	}

    public int udpPortEnd() {
		return d_udpPortEnd;
	}

    public void setPgmPortStart(int value) {
		d_pgmPortStart = value;
	}

    public int pgmPortStart() {
		return d_pgmPortStart;
	}

    public void setPgmPortEnd(int value) {
		d_pgmPortEnd = value;
	}

    public int pgmPortEnd() {
		return d_pgmPortEnd;
	}

    // OBJECT OVERRIDE
    public override string ToString()
    {
        // Each field segment starts and ends with a space, so neighbouring segments are separated
        // by at least two spaces. After init the result is "[ IP address:   Mask:   UDP port
        // start: 0  UDP port end: 0  PGM port start: 0  PGM port end: 0 ]".
        StringBuilder buffer = new StringBuilder();
        buffer.Append("[");
        buffer.Append(" IP address: " + d_ipAddress + " ");
        buffer.Append(" Mask: " + d_mask + " ");
        buffer.Append(" UDP port start: " + d_udpPortStart + " ");
        buffer.Append(" UDP port end: " + d_udpPortEnd + " ");
        buffer.Append(" PGM port start: " + d_pgmPortStart + " ");
        buffer.Append(" PGM port end: " + d_pgmPortEnd + " ");
        buffer.Append("]");
        return buffer.ToString();
    }

    // DATA
    private string  d_ipAddress;
    /// <summary>
    /// After construction or Reset the strings are empty rather than null. They become null only if
    /// null is stored through a setter or returned by a manipulator.
    /// </summary>
    private string  d_mask;
    /// <summary>
    /// Port bounds are plain ints that start at 0, and no relation between a start and its end is
    /// enforced.
    /// </summary>
    private int     d_udpPortStart;
    private int     d_udpPortEnd;
    private int     d_pgmPortStart;
    private int     d_pgmPortEnd;
}

}
