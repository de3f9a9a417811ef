/*
 * Holds a request message as a tagged union of seven alternatives. d_SelectionId records which
 * alternative is live, and every other alternative field stays null. A caller or codec chooses an
 * alternative through makeSelection or a Make method; each of these resets the whole object before
 * creating a fresh instance of the chosen type. Typed accessors then return that instance, or null
 * when a different alternative is selected. accessSelection and manipulateSelection pass only the
 * live alternative and its SELECTION_INFO_ARRAY entry to a visitor or manipulator, and they throw
 * while nothing is selected.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc {
    internal sealed class Request 
    : IEncodableChoice {

    /// <summary>
    /// Number of alternatives; it matches the seven entries of SELECTION_INFO_ARRAY and the
    /// non-negative selection ids 0 through 6.
    /// </summary>
    public const int NUM_SELECTIONS = 7;

    // Constants
    private const int SELECTION_ID_UNDEFINED = -1;
    /// <summary>
    /// Selection ids used by makeSelection, lookupSelectionInfo and d_SelectionId; -1 above marks
    /// the state after construction or Reset, before any alternative is chosen.
    /// </summary>
    private const int SELECTION_ID_GETAFNS = 0;
    private const int SELECTION_ID_RESERVED1 = 1;
    private const int SELECTION_ID_RESERVED2 = 2;
    private const int SELECTION_ID_RESERVED3 = 3;
    private const int SELECTION_ID_GETPLATFORMCONFIG = 4;
    private const int SELECTION_ID_GETDESKTOPCONFIG = 5;
    private const int SELECTION_ID_TESTCONFIG = 6;


    /// <summary>
    /// Positions in SELECTION_INFO_ARRAY; each index equals its selection id, so adding or
    /// reordering an alternative means keeping the ids, the indexes and the array in step.
    /// </summary>
    private const int SELECTION_INDEX_GETAFNS = 0;
    private const int SELECTION_INDEX_RESERVED1 = 1;
    private const int SELECTION_INDEX_RESERVED2 = 2;
    private const int SELECTION_INDEX_RESERVED3 = 3;
    private const int SELECTION_INDEX_GETPLATFORMCONFIG = 4;
    private const int SELECTION_INDEX_GETDESKTOPCONFIG = 5;
    private const int SELECTION_INDEX_TESTCONFIG = 6;

    // Instance Variables
    private GetAFNSRequest d_getAFNS;
    /// <summary>
    /// The three reserved slots share the Reserved type, so only d_SelectionId tells which of them
    /// is live.
    /// </summary>
    private Reserved d_reserved1;
    private Reserved d_reserved2;
    private Reserved d_reserved3;
    private GetPlatformConfigRequest d_getPlatformConfig;
    private GetDesktopConfigRequest d_getDesktopConfig;
    private TestConfigRequest d_testConfig;

    /// <summary>
    /// Tag of the live alternative, or -1 when none is live; every accessor compares against it,
    /// and Init and the Make methods keep the rule that only the tagged field may be non-null.
    /// </summary>
    private int d_SelectionId;

    /// <summary>
    /// Metadata handed to visitors and manipulators, ordered so that the entry at position i
    /// carries index i.
    /// </summary>
    public readonly static AttributeInfo[] SELECTION_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(SELECTION_INDEX_GETAFNS, 0, "GetAFNS", false),
        new AttributeInfo(SELECTION_INDEX_RESERVED1, 0, "reserved1", false),
        new AttributeInfo(SELECTION_INDEX_RESERVED2, 0, "reserved2", false),
        new AttributeInfo(SELECTION_INDEX_RESERVED3, 0, "reserved3", false),
        new AttributeInfo(SELECTION_INDEX_GETPLATFORMCONFIG, 0, "GetPlatformConfig", false),
        new AttributeInfo(SELECTION_INDEX_GETDESKTOPCONFIG, 0, "GetDesktopConfig", false),
        new AttributeInfo(SELECTION_INDEX_TESTCONFIG, 0, "TestConfig", false)
    };

    // Constructor
    public Request() {
        // Starts undefined: the tag is -1 and all alternatives are null, so accessors return null
        // and accessSelection throws until something is selected.
        Init();
    }

    // IEncodable interface
    object IEncodable.CreateNewInstance() {
        // Returns a new, empty Request with nothing selected; this instance's state is not carried
        // over.
        return new Request();
    }

    void IEncodable.Reset() {
        // Returns the object to the same state as construction; every Make method calls this
        // before it assigns anything.
        Init();
    }

    // IEncodableChoice interface
    AttributeInfo IEncodableChoice.lookupSelectionInfo(
                                                     int selectionId) {
        // Maps a selection id to its metadata; for example, 4 returns the GetPlatformConfig entry
        // at position 4. An id of -1, or any id above 6, reaches the default case and throws
        // ArgumentOutOfRangeException.
        switch (selectionId) {
        case SELECTION_ID_GETAFNS : return SELECTION_INFO_ARRAY[SELECTION_INDEX_GETAFNS];
        case SELECTION_ID_RESERVED1 : return SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED1];
        case SELECTION_ID_RESERVED2 : return SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED2];
        case SELECTION_ID_RESERVED3 : return SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED3];
        case SELECTION_ID_GETPLATFORMCONFIG : return SELECTION_INFO_ARRAY[SELECTION_INDEX_GETPLATFORMCONFIG];
        case SELECTION_ID_GETDESKTOPCONFIG : return SELECTION_INFO_ARRAY[SELECTION_INDEX_GETDESKTOPCONFIG];
        case SELECTION_ID_TESTCONFIG : return SELECTION_INFO_ARRAY[SELECTION_INDEX_TESTCONFIG];
        default:
            throw new System.ArgumentOutOfRangeException("Unknown selectionId:" + selectionId);
        }
    }

    /// <summary>
    /// Reports the live tag; -1 means no alternative has been chosen yet.
    /// </summary>
    int IEncodableChoice.selectionId() {
        return d_SelectionId;
    }

    /// <summary>
    /// Switches to the given alternative by calling its Make method, which drops any alternative
    /// already held, even one of the same kind. An unknown id throws before Reset runs, so the
    /// current selection survives a bad id. On success the result is always 0, and the new instance
    /// is reached through its typed accessor.
    /// </summary>
    int IEncodableChoice.makeSelection(int selectionId) {
        switch (selectionId) {
        case SELECTION_ID_GETAFNS:
            MakeGetAFNS();
            break;
        case SELECTION_ID_RESERVED1:
            MakeReserved1();
            break;
        case SELECTION_ID_RESERVED2:
            MakeReserved2();
            break;
        case SELECTION_ID_RESERVED3:
            MakeReserved3();
            break;
        case SELECTION_ID_GETPLATFORMCONFIG:
            MakeGetPlatformConfig();
            break;
        case SELECTION_ID_GETDESKTOPCONFIG:
            MakeGetDesktopConfig();
            break;
        case SELECTION_ID_TESTCONFIG:
            MakeTestConfig();
            break;
        default:
            throw new System.ArgumentOutOfRangeException("Unknown selectionId:" + selectionId);
        }
        return 0;
    }

    /// <summary>
    /// Returns the GetAFNS alternative only while tag 0 is selected; otherwise it returns null,
    /// even when another alternative is live.
    /// </summary>
    public GetAFNSRequest GetAFNS() { 
        return SELECTION_ID_GETAFNS == d_SelectionId ? d_getAFNS : null; 
    }

    /// <summary>
    /// Reset runs first so that the previous alternative's field is cleared before the tag moves,
    /// which leaves at most one non-null alternative. A second call replaces the first instance;
    /// references taken earlier still work but are no longer part of this request.
    /// </summary>
    public GetAFNSRequest MakeGetAFNS() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_GETAFNS;
        this.d_getAFNS = new GetAFNSRequest();
        return this.d_getAFNS;
    }

    public bool IsGetAFNS() { 
        return SELECTION_ID_GETAFNS == d_SelectionId; 
    }

    /// <summary>
    /// Each reserved accessor answers only for its own id, so reserved2() returns null while
    /// reserved1 is selected, even though both slots hold Reserved.
    /// </summary>
    public Reserved reserved1() { 
        return SELECTION_ID_RESERVED1 == d_SelectionId ? d_reserved1 : null; 
    }

    /// <summary>
    /// Same reset-then-assign order as MakeGetAFNS, with tag 1.
    /// </summary>
    public Reserved MakeReserved1() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_RESERVED1;
        this.d_reserved1 = new Reserved();
        return this.d_reserved1;
    }

    public bool IsReserved1() { 
        return SELECTION_ID_RESERVED1 == d_SelectionId; 
    }

    public Reserved reserved2() { 
        return SELECTION_ID_RESERVED2 == d_SelectionId ? d_reserved2 : null; 
    }

    public Reserved MakeReserved2() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_RESERVED2;
        this.d_reserved2 = new Reserved();
        return this.d_reserved2;
    }

    public bool IsReserved2() { 
        return SELECTION_ID_RESERVED2 == d_SelectionId; 
    }

    public Reserved reserved3() { 
        return SELECTION_ID_RESERVED3 == d_SelectionId ? d_reserved3 : null; 
    }

    public Reserved MakeReserved3() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_RESERVED3;
        this.d_reserved3 = new Reserved();
        return this.d_reserved3;
    }

    public bool IsReserved3() { 
        return SELECTION_ID_RESERVED3 == d_SelectionId; 
    }

    public GetPlatformConfigRequest GetPlatformConfig() { 
        return SELECTION_ID_GETPLATFORMCONFIG == d_SelectionId ? d_getPlatformConfig : null; 
    }

    /// <summary>
    /// Same reset-then-assign order with tag 4; any alternative that was live before is discarded.
    /// </summary>
    public GetPlatformConfigRequest MakeGetPlatformConfig() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_GETPLATFORMCONFIG;
        this.d_getPlatformConfig = new GetPlatformConfigRequest();
        return this.d_getPlatformConfig;
    }

    public bool IsGetPlatformConfig() { 
        return SELECTION_ID_GETPLATFORMCONFIG == d_SelectionId; 
    }

    public GetDesktopConfigRequest GetDesktopConfig() { 
        return SELECTION_ID_GETDESKTOPCONFIG == d_SelectionId ? d_getDesktopConfig : null; 
    }

    public GetDesktopConfigRequest MakeGetDesktopConfig() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_GETDESKTOPCONFIG;
        this.d_getDesktopConfig = new GetDesktopConfigRequest();
        return this.d_getDesktopConfig;
    }

    public bool IsGetDesktopConfig() { 
        return SELECTION_ID_GETDESKTOPCONFIG == d_SelectionId; 
    }

    public TestConfigRequest TestConfig() { 
        return SELECTION_ID_TESTCONFIG == d_SelectionId ? d_testConfig : null; 
    }

    /// <summary>
    /// Same reset-then-assign order with tag 6, the highest id this type accepts.
    /// </summary>
    public TestConfigRequest MakeTestConfig() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_TESTCONFIG;
        this.d_testConfig = new TestConfigRequest();
        return this.d_testConfig;
    }

    public bool IsTestConfig() { 
        return SELECTION_ID_TESTCONFIG == d_SelectionId; 
    }

    /// <summary>
    /// Passes the live field and its metadata to visitor.visitAttribute; for example, with tag 5
    /// the visitor receives d_getDesktopConfig and the GetDesktopConfig entry. The visitor's return
    /// value is ignored and 0 is returned. With tag -1 the method throws InvalidOperationException,
    /// so an alternative must be selected before it is visited.
    /// </summary>
    int IEncodableChoice.accessSelection(AttributeVisitor visitor) {
        switch (d_SelectionId) {
            case SELECTION_ID_GETAFNS:
                visitor.visitAttribute(d_getAFNS, SELECTION_INFO_ARRAY[SELECTION_INDEX_GETAFNS]);
                break;
            case SELECTION_ID_RESERVED1:
                visitor.visitAttribute(d_reserved1, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED1]);
                break;
            case SELECTION_ID_RESERVED2:
                visitor.visitAttribute(d_reserved2, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED2]);
                break;
            case SELECTION_ID_RESERVED3:
                visitor.visitAttribute(d_reserved3, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED3]);
                break;
            case SELECTION_ID_GETPLATFORMCONFIG:
                visitor.visitAttribute(d_getPlatformConfig, SELECTION_INFO_ARRAY[SELECTION_INDEX_GETPLATFORMCONFIG]);
                break;
            case SELECTION_ID_GETDESKTOPCONFIG:
                visitor.visitAttribute(d_getDesktopConfig, SELECTION_INFO_ARRAY[SELECTION_INDEX_GETDESKTOPCONFIG]);
                break;
            case SELECTION_ID_TESTCONFIG:
                visitor.visitAttribute(d_testConfig, SELECTION_INFO_ARRAY[SELECTION_INDEX_TESTCONFIG]);
                break;
            default:
                throw new System.InvalidOperationException("This object has an Undefined selection ID.");
        }
        return 0;
    }

    /// <summary>
    /// Same dispatch as accessSelection, but the live field goes to the manipulator, which can
    /// change that object's contents. The field itself is not reassigned here, so the tag and the
    /// held instance stay as they were.
    /// </summary>
    int IEncodableChoice.manipulateSelection(AttributeManipulator manipulator) {
        switch (d_SelectionId) {
            case SELECTION_ID_GETAFNS:
                manipulator.manipulateAttribute(d_getAFNS, SELECTION_INFO_ARRAY[SELECTION_INDEX_GETAFNS]);
                break;
            case SELECTION_ID_RESERVED1:
                manipulator.manipulateAttribute(d_reserved1, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED1]);
                break;
            case SELECTION_ID_RESERVED2:
                manipulator.manipulateAttribute(d_reserved2, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED2]);
                break;
            case SELECTION_ID_RESERVED3:
                manipulator.manipulateAttribute(d_reserved3, SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED3]);
                break;
            case SELECTION_ID_GETPLATFORMCONFIG:
                manipulator.manipulateAttribute(d_getPlatformConfig, SELECTION_INFO_ARRAY[SELECTION_INDEX_GETPLATFORMCONFIG]);
                break;
            case SELECTION_ID_GETDESKTOPCONFIG:
                manipulator.manipulateAttribute(d_getDesktopConfig, SELECTION_INFO_ARRAY[SELECTION_INDEX_GETDESKTOPCONFIG]);
                break;
            case SELECTION_ID_TESTCONFIG:
                manipulator.manipulateAttribute(d_testConfig, SELECTION_INFO_ARRAY[SELECTION_INDEX_TESTCONFIG]);
                break;
            default:
                throw new System.InvalidOperationException("This object has an Undefined selection ID.");
        }
        return 0;
    }

        /// <summary>
        /// Lists all seven fields whatever the tag. Unselected fields are null and interpolate as
        /// empty text, so with nothing selected the output reads "Request = {GetAFNS: , reserved1:
        /// , ...}".
        /// </summary>
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("Request = {");
            builder.Append($"GetAFNS: {d_getAFNS}, ");
            builder.Append($"reserved1: {d_reserved1}, ");
            builder.Append($"reserved2: {d_reserved2}, ");
            builder.Append($"reserved3: {d_reserved3}, ");
            builder.Append($"GetPlatformConfig: {d_getPlatformConfig}, ");
            builder.Append($"GetDesktopConfig: {d_getDesktopConfig}, ");
            builder.Append($"TestConfig: {d_testConfig}");
            builder.Append("}");
            return builder.ToString();
        }

/// <summary>
/// Clears the tag to -1 and nulls every alternative; construction, Reset and through it each Make
/// method rely on this to keep at most one alternative non-null.
/// </summary>
private void Init() {
            d_SelectionId = SELECTION_ID_UNDEFINED;

            d_getAFNS = null;
            d_reserved1 = null;
            d_reserved2 = null;
            d_reserved3 = null;
            d_getPlatformConfig = null;
            d_getDesktopConfig = null;
            d_testConfig = null;

        }
}
}
