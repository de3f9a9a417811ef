namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages {
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

/// <summary>
/// Class ServiceCodeEntry
/// </summary>
internal class ServiceCodeEntry : IEncodableSequence
{
    /// <summary>
    /// Number of encodable attributes; it matches the length of ATTRIBUTE_INFO_ARRAY and the four
    /// ATTRIBUTE_ID values handled in the switches below.
    /// </summary>
    public const int NUM_ATTRIBUTES = 4;

    /// <summary>
    /// Entries are placed by ATTRIBUTE_INDEX, so the order here must match the index constants. The
    /// middle argument is passed through to AttributeInfo as given.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(
            ATTRIBUTE_INDEX_SERVICE_CODE_NAME,
            4,
            "ServiceCodeName"
        ),
        new AttributeInfo(
            ATTRIBUTE_INDEX_SERVICE_CODE,
            1,
            "ServiceCode"
        ),
        new AttributeInfo(
            ATTRIBUTE_INDEX_STATE,
            0,
            "State"
        ),
        new AttributeInfo(
            ATTRIBUTE_INDEX_SERVICE_CODE_END,
            1,
            "ServiceCodeEnd"
        )
    };

    /// <summary>
    /// These index constants are referenced by the static array initializer above. They are
    /// compile-time constants, so declaring them after the array is fine.
    /// </summary>
    public const int ATTRIBUTE_INDEX_SERVICE_CODE_NAME = 0;
    public const int ATTRIBUTE_INDEX_SERVICE_CODE = 1;
    public const int ATTRIBUTE_INDEX_STATE = 2;
    public const int ATTRIBUTE_INDEX_SERVICE_CODE_END = 3;

    /// <summary>
    /// Member variables
    /// </summary>
    private String d_serviceCodeName;
    private int d_serviceCode;
    private int d_state;
    /// <summary>
    /// Nullable so the codec can visit a missing end value. After init() it holds -1 rather than
    /// null, so a fresh or reset entry always carries a value.
    /// </summary>
    private Int32? d_serviceCodeEnd;

    /// <summary>
    /// Each attribute id equals its index, but the switches below keep the two mappings separate.
    /// Changing one set of constants does not change the other.
    /// </summary>
    public const int ATTRIBUTE_ID_SERVICE_CODE_NAME = 0;

    public const int ATTRIBUTE_ID_SERVICE_CODE = 1;

    public const int ATTRIBUTE_ID_STATE = 2;

    public const int ATTRIBUTE_ID_SERVICE_CODE_END = 3;

    public const String CLASS_NAME = "ServiceCodeEntry";

    /// <summary>
    /// Constructor of ServiceCodeEntry
    /// </summary>
    public ServiceCodeEntry() {
        // The constructor and Reset share init(), so a new entry and a reset entry start from the
        // same defaults.
        init();
    }

    /// <summary>
    /// Returns serviceCode
    /// </summary>
    /// <returns>Service Code</returns>
    public int serviceCode() {
        return d_serviceCode;
    }

    /// <summary>
    /// Sets service code
    /// </summary>
    /// <param name="value">serviceCode Value to set</param>
    public void setServiceCode(int value) {
        d_serviceCode = value;
    }

    /// <summary>
    /// Returns serviceCodeEnd
    /// </summary>
    /// <returns>Service Code End</returns>
    public Int32? serviceCodeEnd() {
        return d_serviceCodeEnd;
    }

    /// <summary>
    /// Sets Service Code End
    /// </summary>
    /// <param name="value">value to set</param>
    public void setServiceCodeEnd(int value) {
        // Only a non-null end can be set here. The field becomes null only through the manipulator
        // in ManipulateAttribute(s).
        d_serviceCodeEnd = new Int32?(value);
    }

    /// <summary>
    /// Returns the service code name
    /// </summary>
    /// <returns>Service code name</returns>
    public String serviceCodeName() {
        return d_serviceCodeName;
    }

    /// <summary>
    /// Sets serviceCodeName
    /// </summary>
    /// <param name="name">Name to set</param>
    public void setServiceCodeName(String name) {
        d_serviceCodeName = name;
    }

    /// <summary>
    /// Returns the state
    /// </summary>
    /// <returns>Return state</returns>
    public int state() {
        return d_state;
    }

    /// <summary>
    /// Sets the state
    /// </summary>
    /// <param name="value">Value to set</param>
    public void setState(int value) {
        d_state = value;
    }


    /// <summary>
    /// Method implements AccessAttribute inherited from IEncodableSequence
    /// </summary>
    /// <param name="visitor">visitor object</param>
    /// <param name="attributeId">attribute Id</param>
    /// <returns>0</returns>
    public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
        // Unknown ids throw here, while LookupAttributeInfo returns null for them and
        // ManipulateAttribute ignores them.
        switch (attributeId) {
            case ATTRIBUTE_ID_SERVICE_CODE_NAME:
                visitor.visitAttribute(d_serviceCodeName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE_NAME]);
                break;
            case ATTRIBUTE_ID_SERVICE_CODE_END:
                visitor.visitAttribute(d_serviceCodeEnd, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE_END]);
                break;
            case ATTRIBUTE_ID_SERVICE_CODE:
                visitor.visitAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                break;
            case ATTRIBUTE_ID_STATE:
                visitor.visitAttribute(d_state, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STATE]);
                break;
            default:
                throw new System.ArgumentException("Illegal attribute Id " + attributeId);
        }
        return 0;
    }

    /// <summary>
    /// Method implements AccessAttributes inherited from IEncodableSequence
    /// </summary>
    /// <param name="visitor">Visitor object</param>
    /// <returns>0</returns>
    public int AccessAttributes(AttributeVisitor visitor) {
        // Visits all four attributes in the order name, end, code, state. This is not the index
        // order, so a visitor that depends on order sees this sequence.
        visitor.visitAttribute(d_serviceCodeName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE_NAME]);
        visitor.visitAttribute(d_serviceCodeEnd, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE_END]);
        visitor.visitAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
        visitor.visitAttribute(d_state, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STATE]);
        return 0;
    }

    /// <summary>
    /// Method implements LookupAttributeInfo inherited from IEncodableSequence
    /// </summary>
    /// <param name="attributeId">Attribute id</param>
    /// <returns>Attribute info of attribute id</returns>
    public AttributeInfo LookupAttributeInfo(int attributeId) {
        // Returns null rather than throwing for an id outside 0 to 3.
        switch (attributeId) {
            case ATTRIBUTE_ID_SERVICE_CODE_NAME:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE_NAME];
            case ATTRIBUTE_ID_SERVICE_CODE_END:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE_END];
            case ATTRIBUTE_ID_SERVICE_CODE:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE];
            case ATTRIBUTE_ID_STATE:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STATE];
            default:
                return null;
        }
    }

    /// <summary>
    /// Method implements ManipulateAttribute inherited from IEncodableSequence
    /// </summary>
    /// <param name="manipulator">AttributeManipulator object</param>
    /// <param name="attributeId">attribute Id</param>
    /// <returns>0</returns>
    public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
        // An id with no case falls through silently and still returns 0.
        switch (attributeId) {
            case ATTRIBUTE_ID_SERVICE_CODE:
                d_serviceCode = manipulator.manipulateAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
                break;
            case ATTRIBUTE_ID_SERVICE_CODE_END:
                d_serviceCodeEnd = manipulator.manipulateAttribute(d_serviceCodeEnd, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE_END]);
                break;
            case ATTRIBUTE_ID_SERVICE_CODE_NAME:
                d_serviceCodeName = manipulator.manipulateAttribute(d_serviceCodeName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE_NAME]);
                break;
            case ATTRIBUTE_ID_STATE:
                d_state = manipulator.manipulateAttribute(d_state, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STATE]);
                break;
        }
        return 0;
    }

    /// <summary>
    /// Method implements ManipulateAttributes inherited from IEncodableSequence
    /// </summary>
    /// <param name="manipulator">AttributeManipulator object</param>
    /// <returns>0</returns>
    public int ManipulateAttributes(AttributeManipulator manipulator) {
        // The manipulator's return value replaces each field, so a manipulator that decodes can
        // change every field in place. The order here is code, end, name, state.
        d_serviceCode = manipulator.manipulateAttribute(d_serviceCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE]);
        d_serviceCodeEnd = manipulator.manipulateAttribute(d_serviceCodeEnd, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE_END]);
        d_serviceCodeName = manipulator.manipulateAttribute(d_serviceCodeName, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SERVICE_CODE_NAME]);
        d_state = manipulator.manipulateAttribute(d_state, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_STATE]);
        return 0;
    }

    /// <summary>
    /// Method implements Reset inherited from IEncodableSequence
    /// </summary>
    public void Reset() {
        init();
    }

    /// <summary>
    /// Initializes member variables
    /// </summary>
    private void init() {
        // Defaults are an empty name, code 0, state 0 and end -1.
        d_serviceCodeName = "";
        d_serviceCode = 0;
        d_state = 0;
        d_serviceCodeEnd = -1;
    }

    /// <summary>
    /// Method implements CreateNewInstance inherited from IEncodableSequence
    /// </summary>
    /// <returns>New instance of ServiceCodeEntry</returns>
    public object CreateNewInstance() {
        // Returns a fresh default instance; no field values are copied from this one.
        return new ServiceCodeEntry();
    }
}
}
