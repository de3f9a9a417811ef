/*
 * Holds one node record of six fields (a local IP text, an integer id, a name, an Area value, an
 * integer site id and a city) and exposes them to the codec as attribute IDs 0 to 5. Visitors read
 * the fields and manipulators write them back. Either method kind works on one field chosen by ID
 * through a switch, or on all six in array order. The Area field alone travels as its enum name
 * and is parsed back on write. Init sets the defaults that both the constructor and Reset rely on.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc {

/// <summary>
/// Both codec interfaces are implemented explicitly, so the attribute methods are reachable only
/// through an IEncodableSequence or IEncodable reference, not on an AFNNode variable.
/// </summary>
internal sealed class AFNNode : IEncodableSequence, IEncodable
{
    public AFNNode() {
        Init();
    }

    /// <summary>
    /// Yields a fresh default instance rather than a copy, so nothing set on this object carries
    /// over to the new one.
    /// </summary>
    Object IEncodable.CreateNewInstance() {
        return new AFNNode();
    }

    /// <summary>
    /// Reset reuses Init, so a recycled instance returns to the same state as a new one: empty
    /// strings, zero ids and Area.UNKNOWN.
    /// </summary>
    void IEncodable.Reset() {
        Init();
    }

    /// <summary>
    /// Matches the six entries of ATTRIBUTE_INFO_ARRAY and the six cases handled in each switch
    /// below; adding a field means updating all of them together.
    /// </summary>
    public const int NUM_ATTRIBUTES = 6;

    /// <summary>
    /// Each ID equals its index, so ID 3 (afnArea) reads ATTRIBUTE_INFO_ARRAY[3]; the INDEX
    /// constants must follow the array order even if an ID changes.
    /// </summary>
    const int ATTRIBUTE_ID_AFNLOCALIP = 0;
    const int ATTRIBUTE_INDEX_AFNLOCALIP = 0;
    const int ATTRIBUTE_ID_AFNID = 1;
    const int ATTRIBUTE_INDEX_AFNID = 1;
    const int ATTRIBUTE_ID_AFNNAME = 2;
    const int ATTRIBUTE_INDEX_AFNNAME = 2;
    const int ATTRIBUTE_ID_AFNAREA = 3;
    const int ATTRIBUTE_INDEX_AFNAREA = 3;
    const int ATTRIBUTE_ID_NODESITEID = 4;
    const int ATTRIBUTE_INDEX_NODESITEID = 4;
    const int ATTRIBUTE_ID_CITY = 5;
    const int ATTRIBUTE_INDEX_CITY = 5;

    /// <summary>
    /// Entries must stay in index order because every lookup below reads this array through the
    /// INDEX constants; the name strings are the same labels ToString prints.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(ATTRIBUTE_ID_AFNLOCALIP, 4, "afnLocalIP", false),
        new AttributeInfo(ATTRIBUTE_ID_AFNID, 1, "afnId", false),
        new AttributeInfo(ATTRIBUTE_ID_AFNNAME, 4, "afnName", false),
        new AttributeInfo(ATTRIBUTE_ID_AFNAREA, 0, "afnArea", false),
        new AttributeInfo(ATTRIBUTE_ID_NODESITEID, 1, "nodeSiteId", false),
        new AttributeInfo(ATTRIBUTE_ID_CITY, 4, "city", false)
    };

    /// <summary>
    /// Getters return the stored values and setters store what they are given with no check, so a
    /// setter can leave a string field null; ToString then prints nothing for that field, since
    /// string concatenation treats null as empty.
    /// </summary>
    public String afnLocalIP() { return d_afnLocalIP; }
    public void    SetAfnLocalIP(String afnLocalIP) { d_afnLocalIP = afnLocalIP; }

    public Int32   afnId() { return d_afnId; }
    public void    SetAfnId(Int32 afnId) { d_afnId = afnId; }

    public String  afnName() { return d_afnName; }
    public void    SetAfnName(String afnName) { d_afnName = afnName; }

    /// <summary>
    /// The field holds the enum itself; only the codec methods below turn it into text and back.
    /// </summary>
    public Area    afnArea() { return d_afnArea; }
    public void    SetAfnArea(Area afnArea) { d_afnArea = afnArea; }

    public Int32   nodeSiteId() { return d_nodeSiteId; }
    public void    SetNodeSiteId(Int32 nodeSiteId) { d_nodeSiteId = nodeSiteId; }

    public String  city() { return d_city; }
    public void    SetCity(String city) { d_city = city; }

    /// <summary>
    /// Returns the metadata for a single ID without touching field values; IDs outside 0 to 5 fall
    /// through the switch to the exception.
    /// </summary>
    AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_AFNLOCALIP:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNLOCALIP];
        case ATTRIBUTE_ID_AFNID:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNID];
        case ATTRIBUTE_ID_AFNNAME:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNNAME];
        case ATTRIBUTE_ID_AFNAREA:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNAREA];
        case ATTRIBUTE_ID_NODESITEID:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODESITEID];
        case ATTRIBUTE_ID_CITY:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CITY];
        }
        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
    }

    /// <summary>
    /// Hands one field's current value and its metadata to the visitor; an unknown ID throws
    /// ArgumentOutOfRangeException before the visitor is called, and success always returns 0.
    /// </summary>
    int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_AFNLOCALIP:
            visitor.visitAttribute(
                        this.d_afnLocalIP,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNLOCALIP]);
            break;
        case ATTRIBUTE_ID_AFNID:
            visitor.visitAttribute(
                        this.d_afnId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNID]);
            break;
        case ATTRIBUTE_ID_AFNNAME:
            visitor.visitAttribute(
                        this.d_afnName,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNNAME]);
            break;
        case ATTRIBUTE_ID_AFNAREA:
            // The visitor sees the Area as text, so Area.UNKNOWN arrives as "UNKNOWN", the enum
            // name rather than its numeric value.
            visitor.visitAttribute(
                        this.d_afnArea.ToString(),
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNAREA]);
            break;
        case ATTRIBUTE_ID_NODESITEID:
            visitor.visitAttribute(
                        this.d_nodeSiteId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODESITEID]);
            break;
        case ATTRIBUTE_ID_CITY:
            visitor.visitAttribute(
                        this.d_city,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CITY]);
            break;
        default:
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }
        return 0;
    }

    /// <summary>
    /// Visits all six fields in ID order 0 to 5 with the same per-field conversions as
    /// AccessAttribute, including the Area-to-name step.
    /// </summary>
    int IEncodableSequence.AccessAttributes(AttributeVisitor visitor) {
        visitor.visitAttribute(
                    this.d_afnLocalIP,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNLOCALIP]);
        visitor.visitAttribute(
                    this.d_afnId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNID]);
        visitor.visitAttribute(
                    this.d_afnName,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNNAME]);
        visitor.visitAttribute(
                    this.d_afnArea.ToString(),
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNAREA]);
        visitor.visitAttribute(
                    this.d_nodeSiteId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODESITEID]);
        visitor.visitAttribute(
                    this.d_city,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CITY]);
        return 0;
    }

    /// <summary>
    /// Each case passes the current value to the manipulator and stores the result it returns, cast
    /// back to the field's type; an unknown ID throws before any field changes.
    /// </summary>
    int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator,
                                   int                  attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_AFNLOCALIP:
            this.d_afnLocalIP =
                            (System.String)manipulator.manipulateAttribute(
                                this.d_afnLocalIP,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNLOCALIP]);
            break;
        case ATTRIBUTE_ID_AFNID:
            this.d_afnId =
                            (System.Int32)manipulator.manipulateAttribute(
                                this.d_afnId,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNID]);
            break;
        case ATTRIBUTE_ID_AFNNAME:
            this.d_afnName =
                            (System.String)manipulator.manipulateAttribute(
                                this.d_afnName,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNNAME]);
            break;
        case ATTRIBUTE_ID_AFNAREA:
            // The manipulator is given an empty string, not the current Area name, and the text it
            // returns is then parsed by name.
            string afnAreaAsString = string.Empty;
            afnAreaAsString = (System.String)manipulator.manipulateAttribute(
                                    afnAreaAsString,
                                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNAREA]);
            // Enum.Parse turns a returned name such as "UNKNOWN" into Area.UNKNOWN and also
            // accepts a numeric string; a name matching no member, or an empty result, throws
            // ArgumentException before the assignment, so d_afnArea keeps its old value.
            this.d_afnArea = (Area)Enum.Parse(typeof(Area), afnAreaAsString);
            break;
        case ATTRIBUTE_ID_NODESITEID:
            this.d_nodeSiteId =
                            (System.Int32)manipulator.manipulateAttribute(
                                this.d_nodeSiteId,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODESITEID]);
            break;
        case ATTRIBUTE_ID_CITY:
            this.d_city =
                            (System.String)manipulator.manipulateAttribute(
                                this.d_city,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CITY]);
            break;
        default:
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }
        return 0;
    }

    /// <summary>
    /// Writes all six fields in ID order; if the Area parse throws, afnLocalIP, afnId and afnName
    /// already hold their new values while nodeSiteId and city keep their old ones.
    /// </summary>
    int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator) {
        this.d_afnLocalIP =
                        (System.String)manipulator.manipulateAttribute(
                            this.d_afnLocalIP,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNLOCALIP]);
        this.d_afnId =
                        (System.Int32)manipulator.manipulateAttribute(
                            this.d_afnId,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNID]);
        this.d_afnName =
                        (System.String)manipulator.manipulateAttribute(
                            this.d_afnName,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNNAME]);
        // Same empty-string input and name parse as the single-field Area case above.
        string afnAreaAsString = string.Empty;
        afnAreaAsString = (System.String)manipulator.manipulateAttribute(
                                afnAreaAsString,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNAREA]);
        this.d_afnArea = (Area)Enum.Parse(typeof(Area), afnAreaAsString);
        this.d_nodeSiteId =
                        (System.Int32)manipulator.manipulateAttribute(
                            this.d_nodeSiteId,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODESITEID]);
        this.d_city =
                        (System.String)manipulator.manipulateAttribute(
                            this.d_city,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CITY]);
        return 0;
    }

    /// <summary>
    /// Builds a one-line dump in field order; a new instance prints AFNNode = {afnLocalIP: , afnId:
    /// 0, afnName: , afnArea: UNKNOWN, nodeSiteId: 0, city: }.
    /// </summary>
    public override String ToString() {
        StringBuilder builder = new StringBuilder();
        builder.Append("AFNNode = {");
        builder.Append("afnLocalIP: " + this.d_afnLocalIP + ", ");
        builder.Append(String.Format("afnId: {0}, ", this.d_afnId));
        builder.Append("afnName: " + this.d_afnName + ", ");
        builder.Append(String.Format("afnArea: {0}, ", this.d_afnArea));
        builder.Append(String.Format("nodeSiteId: {0}, ", this.d_nodeSiteId));
        builder.Append("city: " + this.d_city);
        builder.Append("}");
        return builder.ToString();
    }

    
    // PRIVATE METHODS

    private void Init() {
        // Strings start empty rather than null, and the Area starts as UNKNOWN, for both a new
        // instance and one passed through Reset.
        this.d_afnLocalIP = String.Empty;
        this.d_afnId = 0;
        this.d_afnName = String.Empty;
        this.d_afnArea = Area.UNKNOWN;
        this.d_nodeSiteId = 0;
        this.d_city = String.Empty;
    }

    // PRIVATE DATA MEMBERS
    private String d_afnLocalIP;
    private Int32 d_afnId;
    private String d_afnName;
    private Area d_afnArea;
    private Int32 d_nodeSiteId;
    private String d_city;
}

} 
