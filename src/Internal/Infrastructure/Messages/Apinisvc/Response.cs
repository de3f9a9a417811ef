/*
 * Holds a response message as a tagged union of eight alternatives, one of them an error
 * alternative alongside the configuration replies. d_SelectionId records which alternative is
 * live, and every other field stays null. A Make method, called directly or through makeSelection,
 * resets the object and then creates the chosen alternative. Typed accessors return that instance
 * or null. accessSelection and manipulateSelection pass only the live alternative and its
 * SELECTION_INFO_ARRAY entry to a visitor or manipulator, and they throw while nothing is
 * selected.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc {
    internal sealed class Response 
    : IEncodableChoice {

    /// <summary>
    /// Number of alternatives; it matches the eight entries of SELECTION_INFO_ARRAY and the ids 0
    /// through 7.
    /// </summary>
    public const int NUM_SELECTIONS = 8;

    // Constants
    private const int SELECTION_ID_UNDEFINED = -1;
    /// <summary>
    /// Selection ids, with -1 above meaning nothing is selected. Id 5 is Error here, which pushes
    /// DesktopConfig and TestConfig to 6 and 7; the matching Request alternatives use 5 and 6, so
    /// ids must not be copied between the two types.
    /// </summary>
    private const int SELECTION_ID_AFNS = 0;
    private const int SELECTION_ID_RESERVED1 = 1;
    private const int SELECTION_ID_RESERVED2 = 2;
    private const int SELECTION_ID_RESERVED3 = 3;
    private const int SELECTION_ID_PLATFORMCONFIG = 4;
    private const int SELECTION_ID_ERROR = 5;
    private const int SELECTION_ID_DESKTOPCONFIG = 6;
    private const int SELECTION_ID_TESTCONFIG = 7;


    /// <summary>
    /// Positions in SELECTION_INFO_ARRAY; each index equals its selection id, so a new or moved
    /// alternative needs both constants and the array entry updated together.
    /// </summary>
    private const int SELECTION_INDEX_AFNS = 0;
    private const int SELECTION_INDEX_RESERVED1 = 1;
    private const int SELECTION_INDEX_RESERVED2 = 2;
    private const int SELECTION_INDEX_RESERVED3 = 3;
    private const int SELECTION_INDEX_PLATFORMCONFIG = 4;
    private const int SELECTION_INDEX_ERROR = 5;
    private const int SELECTION_INDEX_DESKTOPCONFIG = 6;
    private const int SELECTION_INDEX_TESTCONFIG = 7;

    // Instance Variables
    private AFNSResponse d_aFNS;
    /// <summary>
    /// The three reserved slots share the Reserved type; only d_SelectionId distinguishes them.
    /// </summary>
    private Reserved d_reserved1;
    private Reserved d_reserved2;
    private Reserved d_reserved3;
    private PlatformConfigResponse d_platformConfig;
    /// <summary>
    /// The error alternative is non-null only under tag 5, so callers check IsError or test Error()
    /// for null instead of inspecting the configuration alternatives.
    /// </summary>
    private ErrorResponse d_error;
    private DesktopConfigResponse d_desktopConfig;
    private TestConfigResponse d_testConfig;

    /// <summary>
    /// Tag of the live alternative, or -1 when there is none; the accessors, the visitor dispatch
    /// and the manipulator dispatch all switch on this value.
    /// </summary>
    private int d_SelectionId;

    /// <summary>
    /// Entry i carries index i, so the entry at position 5 describes Error and the entry at
    /// position 7 describes TestConfig.
    /// </summary>
    public readonly static AttributeInfo[] SELECTION_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(SELECTION_INDEX_AFNS, 0, "AFNS", false),
        new AttributeInfo(SELECTION_INDEX_RESERVED1, 0, "reserved1", false),
        new AttributeInfo(SELECTION_INDEX_RESERVED2, 0, "reserved2", false),
        new AttributeInfo(SELECTION_INDEX_RESERVED3, 0, "reserved3", false),
        new AttributeInfo(SELECTION_INDEX_PLATFORMCONFIG, 0, "PlatformConfig", false),
        new AttributeInfo(SELECTION_INDEX_ERROR, 0, "Error", false),
        new AttributeInfo(SELECTION_INDEX_DESKTOPCONFIG, 0, "DesktopConfig", false),
        new AttributeInfo(SELECTION_INDEX_TESTCONFIG, 0, "TestConfig", false)
    };

    // Constructor
    public Response() {
        // Starts undefined: the tag is -1 and all eight fields are null, so every accessor returns
        // null until a Make method runs.
        Init();
    }

    // IEncodable interface
    object IEncodable.CreateNewInstance() {
        // Returns a fresh Response with nothing selected; this instance's state is not copied.
        return new Response();
    }

    void IEncodable.Reset() {
        // Restores the constructed state; each Make method calls this first so that the previous
        // alternative is dropped.
        Init();
    }

    // IEncodableChoice interface
    AttributeInfo IEncodableChoice.lookupSelectionInfo(
                                                     int selectionId) {
        // Maps an id to its metadata; for example, 5 returns the Error entry. An id of -1, or any
        // id of 8 or more, reaches the default case and throws ArgumentOutOfRangeException.
        switch (selectionId) {
        case SELECTION_ID_AFNS : return SELECTION_INFO_ARRAY[SELECTION_INDEX_AFNS];
        case SELECTION_ID_RESERVED1 : return SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED1];
        case SELECTION_ID_RESERVED2 : return SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED2];
        case SELECTION_ID_RESERVED3 : return SELECTION_INFO_ARRAY[SELECTION_INDEX_RESERVED3];
        case SELECTION_ID_PLATFORMCONFIG : return SELECTION_INFO_ARRAY[SELECTION_INDEX_PLATFORMCONFIG];
        case SELECTION_ID_ERROR : return SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR];
        case SELECTION_ID_DESKTOPCONFIG : return SELECTION_INFO_ARRAY[SELECTION_INDEX_DESKTOPCONFIG];
        case SELECTION_ID_TESTCONFIG : return SELECTION_INFO_ARRAY[SELECTION_INDEX_TESTCONFIG];
        default:
            throw new System.ArgumentOutOfRangeException("Unknown selectionId:" + selectionId);
        }
    }

    /// <summary>
    /// Reports the live tag; -1 means no alternative has been chosen.
    /// </summary>
    int IEncodableChoice.selectionId() {
        return d_SelectionId;
    }

    /// <summary>
    /// Delegates to the matching Make method, which replaces whatever alternative was held, even
    /// one of the same kind. An unknown id throws before Reset, so the existing selection stays
    /// intact. On success the result is always 0.
    /// </summary>
    int IEncodableChoice.makeSelection(int selectionId) {
        switch (selectionId) {
        case SELECTION_ID_AFNS:
            MakeAFNS();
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
        case SELECTION_ID_PLATFORMCONFIG:
            MakePlatformConfig();
            break;
        case SELECTION_ID_ERROR:
            MakeError();
            break;
        case SELECTION_ID_DESKTOPCONFIG:
            MakeDesktopConfig();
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
    /// Returns the AFNS alternative only under tag 0, and null otherwise.
    /// </summary>
    public AFNSResponse AFNS() { 
        return SELECTION_ID_AFNS == d_SelectionId ? d_aFNS : null; 
    }

    /// <summary>
    /// Reset clears the old alternative before the tag moves to 0, which keeps at most one field
    /// non-null. Repeating the call swaps in a new instance; earlier references stay valid but are
    /// detached from this response.
    /// </summary>
    public AFNSResponse MakeAFNS() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_AFNS;
        this.d_aFNS = new AFNSResponse();
        return this.d_aFNS;
    }

    public bool IsAFNS() { 
        return SELECTION_ID_AFNS == d_SelectionId; 
    }

    /// <summary>
    /// Each reserved accessor checks its own id, so reserved3() is null while reserved1 or
    /// reserved2 is selected.
    /// </summary>
    public Reserved reserved1() { 
        return SELECTION_ID_RESERVED1 == d_SelectionId ? d_reserved1 : null; 
    }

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

    public PlatformConfigResponse PlatformConfig() { 
        return SELECTION_ID_PLATFORMCONFIG == d_SelectionId ? d_platformConfig : null; 
    }

    public PlatformConfigResponse MakePlatformConfig() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_PLATFORMCONFIG;
        this.d_platformConfig = new PlatformConfigResponse();
        return this.d_platformConfig;
    }

    public bool IsPlatformConfig() { 
        return SELECTION_ID_PLATFORMCONFIG == d_SelectionId; 
    }

    /// <summary>
    /// Returns the error alternative only under tag 5, and null for any other tag, including -1.
    /// </summary>
    public ErrorResponse Error() { 
        return SELECTION_ID_ERROR == d_SelectionId ? d_error : null; 
    }

    /// <summary>
    /// Same reset-then-assign order with tag 5; any configuration alternative that was live is
    /// discarded, so a response never holds both an error and a configuration reply.
    /// </summary>
    public ErrorResponse MakeError() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_ERROR;
        this.d_error = new ErrorResponse();
        return this.d_error;
    }

    public bool IsError() { 
        return SELECTION_ID_ERROR == d_SelectionId; 
    }

    public DesktopConfigResponse DesktopConfig() { 
        return SELECTION_ID_DESKTOPCONFIG == d_SelectionId ? d_desktopConfig : null; 
    }

    public DesktopConfigResponse MakeDesktopConfig() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_DESKTOPCONFIG;
        this.d_desktopConfig = new DesktopConfigResponse();
        return this.d_desktopConfig;
    }

    public bool IsDesktopConfig() { 
        return SELECTION_ID_DESKTOPCONFIG == d_SelectionId; 
    }

    public TestConfigResponse TestConfig() { 
        return SELECTION_ID_TESTCONFIG == d_SelectionId ? d_testConfig : null; 
    }

    /// <summary>
    /// Same reset-then-assign order with tag 7, the highest id this type accepts.
    /// </summary>
    public TestConfigResponse MakeTestConfig() {
        ((IEncodable)this).Reset();

        d_SelectionId = SELECTION_ID_TESTCONFIG;
        this.d_testConfig = new TestConfigResponse();
        return this.d_testConfig;
    }

    public bool IsTestConfig() { 
        return SELECTION_ID_TESTCONFIG == d_SelectionId; 
    }

    /// <summary>
    /// Passes the live field and its metadata to visitor.visitAttribute; for example, with tag 6
    /// the visitor receives d_desktopConfig and the DesktopConfig entry. The visitor's result is
    /// ignored and 0 is returned. With tag -1 the method throws InvalidOperationException.
    /// </summary>
    int IEncodableChoice.accessSelection(AttributeVisitor visitor) {
        switch (d_SelectionId) {
            case SELECTION_ID_AFNS:
                visitor.visitAttribute(d_aFNS, SELECTION_INFO_ARRAY[SELECTION_INDEX_AFNS]);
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
            case SELECTION_ID_PLATFORMCONFIG:
                visitor.visitAttribute(d_platformConfig, SELECTION_INFO_ARRAY[SELECTION_INDEX_PLATFORMCONFIG]);
                break;
            case SELECTION_ID_ERROR:
                visitor.visitAttribute(d_error, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR]);
                break;
            case SELECTION_ID_DESKTOPCONFIG:
                visitor.visitAttribute(d_desktopConfig, SELECTION_INFO_ARRAY[SELECTION_INDEX_DESKTOPCONFIG]);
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
    /// alter that object's contents. The field itself is not reassigned, so the tag and the held
    /// instance stay unchanged.
    /// </summary>
    int IEncodableChoice.manipulateSelection(AttributeManipulator manipulator) {
        switch (d_SelectionId) {
            case SELECTION_ID_AFNS:
                manipulator.manipulateAttribute(d_aFNS, SELECTION_INFO_ARRAY[SELECTION_INDEX_AFNS]);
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
            case SELECTION_ID_PLATFORMCONFIG:
                manipulator.manipulateAttribute(d_platformConfig, SELECTION_INFO_ARRAY[SELECTION_INDEX_PLATFORMCONFIG]);
                break;
            case SELECTION_ID_ERROR:
                manipulator.manipulateAttribute(d_error, SELECTION_INFO_ARRAY[SELECTION_INDEX_ERROR]);
                break;
            case SELECTION_ID_DESKTOPCONFIG:
                manipulator.manipulateAttribute(d_desktopConfig, SELECTION_INFO_ARRAY[SELECTION_INDEX_DESKTOPCONFIG]);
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
        /// Prints all eight fields whatever the tag. Unselected ones are null and interpolate as
        /// empty text; for example, after MakeError only the Error slot shows content.
        /// </summary>
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("Response = {");
            builder.Append($"AFNS: {d_aFNS}, ");
            builder.Append($"reserved1: {d_reserved1}, ");
            builder.Append($"reserved2: {d_reserved2}, ");
            builder.Append($"reserved3: {d_reserved3}, ");
            builder.Append($"PlatformConfig: {d_platformConfig}, ");
            builder.Append($"Error: {d_error}, ");
            builder.Append($"DesktopConfig: {d_desktopConfig}, ");
            builder.Append($"TestConfig: {d_testConfig}");
            builder.Append("}");
            return builder.ToString();
        }

/// <summary>
/// Sets the tag to -1 and nulls all eight alternatives; construction, Reset and every Make method
/// depend on this to uphold the single-live-alternative rule.
/// </summary>
private void Init() {
            d_SelectionId = SELECTION_ID_UNDEFINED;

            d_aFNS = null;
            d_reserved1 = null;
            d_reserved2 = null;
            d_reserved3 = null;
            d_platformConfig = null;
            d_error = null;
            d_desktopConfig = null;
            d_testConfig = null;

        }
}
}
