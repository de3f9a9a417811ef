/*
 * Holds a registration reply with five attributes: status, status text, service identifier, error
 * category and error subcategory. It exposes them through visitor and manipulator callbacks. Each
 * attribute id equals its position in ATTRIBUTE_INFO_ARRAY, so every switch pairs a field with the
 * array entry at that index. The constructor and reset both go through init.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.decodable;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.codec.typedescriptor;
using Talrotrolp.Bravelor.impl.infr.codec.util;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor;

namespace Talrotrolp.Bravelor.impl.infr.msg {
internal class RegistrationResponse : EncodeableSequence, ICloneable {

    public RegistrationResponse(): base() {
        init();
    }

    public int status() { return d_status; }

    /// <summary>
    /// Null until something assigns it, since init clears it.
    /// </summary>
    public int? serviceIdentifier() { return d_serviceIdentifier; }

    public string statusText() { return d_statusText; }

    /// VISITATION METHODS ///////////////////////////////////////////////
    public  int AccessAttribute(AttributeVisitor visitor, int attributeId) {
        // Visits only the requested attribute; an unknown id visits nothing. The return value is
        // always 0.
        switch (attributeId) {
        case ATTRIBUTE_ID_STATUS:{
            visitor.visitAttribute(d_status, ATTRIBUTE_INFO_ARRAY[0]); }break;
        case ATTRIBUTE_ID_STATUS_TEXT:{
            visitor.visitAttribute(d_statusText, ATTRIBUTE_INFO_ARRAY[1]); }break;
        case ATTRIBUTE_ID_SERVICE_IDENTIFIER:{
            visitor.visitAttribute(d_serviceIdentifier, ATTRIBUTE_INFO_ARRAY[2]); }break;
        case ATTRIBUTE_ID_ERROR_CATEGORY:{
            visitor.visitAttribute(d_errorCategory, ATTRIBUTE_INFO_ARRAY[3]); }break;
        case ATTRIBUTE_ID_ERROR_SUBCATEGORY:{
            visitor.visitAttribute(d_errorSubcategory, ATTRIBUTE_INFO_ARRAY[4]); }break;
        }
        return 0;

    }

    /// <summary>
    /// Visits all five attributes in id order, 0 through 4.
    /// </summary>
    public  int AccessAttributes(AttributeVisitor visitor) {
        visitor.visitAttribute(d_status, ATTRIBUTE_INFO_ARRAY[0]);
        visitor.visitAttribute(d_statusText, ATTRIBUTE_INFO_ARRAY[1]);
        visitor.visitAttribute(d_serviceIdentifier, ATTRIBUTE_INFO_ARRAY[2]);
        visitor.visitAttribute(d_errorCategory, ATTRIBUTE_INFO_ARRAY[3]);
        visitor.visitAttribute(d_errorSubcategory, ATTRIBUTE_INFO_ARRAY[4]);
        return 0;
    }

    /// <summary>
    /// Returns null for any id outside 0 to 4.
    /// </summary>
    public  AttributeInfo LookupAttributeInfo(int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_STATUS: { return ATTRIBUTE_INFO_ARRAY[0]; }
        case ATTRIBUTE_ID_STATUS_TEXT: { return ATTRIBUTE_INFO_ARRAY[1]; }
        case ATTRIBUTE_ID_SERVICE_IDENTIFIER: { return ATTRIBUTE_INFO_ARRAY[2]; }
        case ATTRIBUTE_ID_ERROR_CATEGORY: { return ATTRIBUTE_INFO_ARRAY[3]; }
        case ATTRIBUTE_ID_ERROR_SUBCATEGORY: { return ATTRIBUTE_INFO_ARRAY[4]; }
        }
        return null;
    }

    /// MANIPULATION METHODS ////////////////////////////////////////////
    public  int ManipulateAttribute(AttributeManipulator manipulator,
                                    int attributeId) {
        // Assigns whatever the manipulator returns back into the matching field. An unknown id
        // leaves every field unchanged and still returns 0.
        switch (attributeId) {
        case ATTRIBUTE_ID_STATUS: {
            d_status = manipulator.manipulateAttribute(d_status, ATTRIBUTE_INFO_ARRAY[0]); }break;
        case ATTRIBUTE_ID_STATUS_TEXT: {
            d_statusText = manipulator.manipulateAttribute(d_statusText, ATTRIBUTE_INFO_ARRAY[1]); }break;
        case ATTRIBUTE_ID_SERVICE_IDENTIFIER: {
            d_serviceIdentifier = manipulator.manipulateAttribute(d_serviceIdentifier, ATTRIBUTE_INFO_ARRAY[2]); }break;
        case ATTRIBUTE_ID_ERROR_CATEGORY: {
            d_errorCategory = manipulator.manipulateAttribute(d_errorCategory, ATTRIBUTE_INFO_ARRAY[3]); }break;
        case ATTRIBUTE_ID_ERROR_SUBCATEGORY: {
            d_errorSubcategory = manipulator.manipulateAttribute(d_errorSubcategory, ATTRIBUTE_INFO_ARRAY[4]); }break;
        }
        return 0;
    }

    /// <summary>
    /// Runs the manipulator over all five fields in the same order as AccessAttributes, assigning
    /// each result back.
    /// </summary>
    public  int ManipulateAttributes(AttributeManipulator manipulator) {
        d_status = manipulator.manipulateAttribute(d_status, ATTRIBUTE_INFO_ARRAY[0]);
        d_statusText = manipulator.manipulateAttribute(d_statusText, ATTRIBUTE_INFO_ARRAY[1]);
        d_serviceIdentifier = manipulator.manipulateAttribute(d_serviceIdentifier, ATTRIBUTE_INFO_ARRAY[2]);
        d_errorCategory = manipulator.manipulateAttribute(d_errorCategory, ATTRIBUTE_INFO_ARRAY[3]);
        d_errorSubcategory = manipulator.manipulateAttribute(d_errorSubcategory, ATTRIBUTE_INFO_ARRAY[4]);
        return 0;
    }

    /// RESETTING METHODS ////////////////////////////////////////////////
    /// Initializes all data members
    public  void reset() {
        init();
    }

    /// <summary>
    /// Status starts at -1; every other field, including the nullable service identifier, starts at
    /// null.
    /// </summary>
    private void init() {
        d_serviceIdentifier = null;
        d_status = -1;
        d_statusText = null;
        d_errorCategory = null;
        d_errorSubcategory = null;
    }

    public object Clone() {
        throw new Exception("The method or operation is not implemented.");
    }

    /// ATTRIBUTE INFORMATION ////////////////////////////////////////////
    /// Attribute records
    internal static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(ATTRIBUTE_ID_STATUS,
                          1, "Status", false),
        new AttributeInfo(ATTRIBUTE_ID_STATUS_TEXT,
                          4, "StatusText", false),
        new AttributeInfo(ATTRIBUTE_ID_SERVICE_IDENTIFIER,
                          1, "ServiceIdentifier"),
        new AttributeInfo(ATTRIBUTE_ID_ERROR_CATEGORY,
                          4, "ErrorCategory", false),
        new AttributeInfo(ATTRIBUTE_ID_ERROR_SUBCATEGORY,
                          4, "ErrorSubcategory", false),
    };

    /// <summary>
    /// NUM_ATTRIBUTES matches the array length. The index and id constants coincide, 0 to 4, which
    /// the switches rely on when mapping ids to array slots.
    /// </summary>
    public const int NUM_ATTRIBUTES = 5;
    public const int ATTRIBUTE_INDEX_STATUS = 0;
    public const int ATTRIBUTE_INDEX_STATUS_TEXT = 1;
    public const int ATTRIBUTE_INDEX_SERVICE_IDENTIFIER = 2;
    public const int ATTRIBUTE_INDEX_ERROR_CATEGORY = 3;
    public const int ATTRIBUTE_INDEX_ERROR_SUBCATEGORY = 4;
    public const int ATTRIBUTE_ID_STATUS = 0;
    public const int ATTRIBUTE_ID_STATUS_TEXT = 1;
    public const int ATTRIBUTE_ID_SERVICE_IDENTIFIER = 2;
    public const int ATTRIBUTE_ID_ERROR_CATEGORY = 3;
    public const int ATTRIBUTE_ID_ERROR_SUBCATEGORY = 4;

    /// PRIVATE DATA /////////////////////////////////////////////////////
    private int? d_serviceIdentifier;
    private int d_status;
    private string d_statusText;
    private string d_errorCategory;
    private string d_errorSubcategory;

    public const string CLASS_NAME = "RegistrationResponse";
}
}
