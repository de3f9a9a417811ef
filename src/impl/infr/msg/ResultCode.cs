/*
 * Holds a result record of seven attributes and exposes them to the codec by attribute id: a
 * Result enum, a text, a source id, an optional int code, a category, a list of
 * SubscriptionException and a subcategory. ATTRIBUTE_INFO_ARRAY has one AttributeInfo per
 * attribute, and every id constant has the same value as its index constant. The visitor and
 * manipulator methods therefore reach the matching entry through the index constants.
 * AccessAttributes reads the values out, ManipulateAttributes writes the returned values back into
 * the fields, and init restores defaults both for a new object and on reset.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg
{
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using System;
using System.Collections.Generic;

internal class ResultCode :
    Talrotrolp.Bravelor.impl.infr.codec.encodeable.EncodeableSequence,
        Talrotrolp.Bravelor.impl.infr.codec.encodeable.Encodeable,
        System.ICloneable
{
/** NUM_ATTRIBUTES
  * Number of attributes in object ResultCode.
  */
public const int NUM_ATTRIBUTES = 7;

/** ATTRIBUTE_INDEX_RESULT
  * the result code of the subscription
  */
public const int ATTRIBUTE_INDEX_RESULT =        0;

/** ATTRIBUTE_INDEX_RESULTTEXT
  * the text accompanying the subscription result
  */
public const int ATTRIBUTE_INDEX_RESULTTEXT =       1;

/** ATTRIBUTE_INDEX_SOURCEID
  * An identifier for the data (e.g. proxy address) that caused the
  * result code
  */
public const int ATTRIBUTE_INDEX_SOURCEID =        2;

/** ATTRIBUTE_INDEX_RESULTCODE
  * A code value for the subscription result; the exact value and
  * meaning of this will depend on the data source
  */
public const int ATTRIBUTE_INDEX_RESULTCODE =       3;

/** ATTRIBUTE_INDEX_CATEGORY
  * Category of the error that occurred
  */
public const int ATTRIBUTE_INDEX_CATEGORY =       4;

/** ATTRIBUTE_INDEX_EXCEPTIONS
  * In case of RESOLVED result/ field exceptions that occurred
  */
public const int ATTRIBUTE_INDEX_EXCEPTIONS =      5;

/** ATTRIBUTE_INDEX_SUBCATEGORY
  * subcategory of the error that occured.
  */
public const int ATTRIBUTE_INDEX_SUBCATEGORY =      6;

/** ATTRIBUTE_ID_RESULT
  * the result code of the subscription
  */
public const int ATTRIBUTE_ID_RESULT =       0;

/** ATTRIBUTE_ID_RESULTTEXT
  * the text accompanying the subscription result
  */
public const int ATTRIBUTE_ID_RESULTTEXT =      1;

/** ATTRIBUTE_ID_SOURCEID
  * An identifier for the data (e.g. proxy address) that caused the
  * result code
  */
public const int ATTRIBUTE_ID_SOURCEID =       2;

/** ATTRIBUTE_ID_RESULTCODE
  * A code value for the subscription result; the exact value and
  * meaning of this will depend on the data source
  */
public const int ATTRIBUTE_ID_RESULTCODE =      3;

/** ATTRIBUTE_ID_CATEGORY
  * Category of the error that occurred
  */
public const int ATTRIBUTE_ID_CATEGORY =      4;

/** ATTRIBUTE_ID_EXCEPTIONS
  * In case of RESOLVED result/ field exceptions that occurred
  */
public const int ATTRIBUTE_ID_EXCEPTIONS =     5;

/** ATTRIBUTE_ID_SUBCATEGORY
  * subcategory of the error that occured.
  */
public const int ATTRIBUTE_ID_SUBCATEGORY =     6;

/// <summary>
/// The entry order must match the ATTRIBUTE_INDEX constants, because every method looks entries up
/// by those constants. The array is static, so all instances share these entries.
/// </summary>
public static Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
{
      new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(
        ATTRIBUTE_ID_RESULT, 1, "result", false)
    , new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(
        ATTRIBUTE_ID_RESULTTEXT, 4, "resultText", false)
    , new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(
        ATTRIBUTE_ID_SOURCEID, 4, "sourceId", false)
    , new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(
        ATTRIBUTE_ID_RESULTCODE, 1, "resultCode", false)
    , new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(
        ATTRIBUTE_ID_CATEGORY, 4, "category", false)
    , new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(
        ATTRIBUTE_ID_EXCEPTIONS, 0,  "exceptions", false,
        new SubscriptionException(), Schema.Datatype.SEQUENCE)
    , new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(
        ATTRIBUTE_ID_SUBCATEGORY, 4, "subcategory", false)
};

public const string CLASS_NAME = "ResultCode";

public virtual Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo
    LookupAttributeInfo(int id)
{
    // An unknown id returns null here, while ManipulateAttribute and AccessAttribute throw
    // ArgumentException for one.
    switch (id)
    {
    case ATTRIBUTE_ID_RESULT:
        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT];
    case ATTRIBUTE_ID_RESULTTEXT:
        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTTEXT];
    case ATTRIBUTE_ID_SOURCEID:
        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID];
    case ATTRIBUTE_ID_RESULTCODE:
        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE];
    case ATTRIBUTE_ID_CATEGORY:
        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY];
    case ATTRIBUTE_ID_EXCEPTIONS:
        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EXCEPTIONS];
    case ATTRIBUTE_ID_SUBCATEGORY:
        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY];
    }
    return null;
}

    public ResultCode()
    {
        // Fields start at the init defaults: UNKNOWN_ERROR, empty text and source id, no result
        // code, null category and subcategory, and an empty exception list.
        init();
    }

    public virtual object Clone()
    {
        throw new Exception();
    }

    public void reset()
    {
            // Reset assigns a new empty exception list rather than clearing the old one, so a list
            // obtained earlier from exceptions() keeps its entries.
            init();
    }

    /// <summary>
    /// Works through the attributes in index order and replaces each scalar field with what the
    /// manipulator returns. The result travels as its int form and is turned back with
    /// Result.fromInt. The return value is always 0.
    /// </summary>
    public int ManipulateAttributes(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator manip)
    {
        d_result = (Result) Result.fromInt(
                manip.manipulateAttribute(
                        d_result.toInt(),
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT]));
        d_resultText = manip.manipulateAttribute(
                d_resultText,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTTEXT]);
        d_sourceId = manip.manipulateAttribute(
                d_sourceId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
        d_resultCode   = manip.manipulateAttribute(
                d_resultCode,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
        d_category = manip.manipulateAttribute(
                d_category,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
        // The return value is not assigned, so d_exceptions keeps referring to the same list
        // object after this call.
        manip.manipulateAttribute(d_exceptions,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EXCEPTIONS]);
        d_subcategory = manip.manipulateAttribute(
                d_subcategory,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);

        return 0;
    }

    public int ManipulateAttribute(
            Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator manip,
            int attributeId)
    {
        // Handles a single attribute the same way ManipulateAttributes does; any id outside 0 to 6
        // throws ArgumentException.
        switch (attributeId)
        {
        case ATTRIBUTE_ID_RESULT:
            // Like ManipulateAttributes, this passes the current result.
            d_result = (Result) Result.fromInt(
                manip.manipulateAttribute(
                    d_result.toInt(),
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT]));
            break;
        case ATTRIBUTE_ID_RESULTTEXT:
            d_resultText = manip.manipulateAttribute(
                    d_resultText,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTTEXT]);
            break;
        case ATTRIBUTE_ID_SOURCEID:
            d_sourceId = manip.manipulateAttribute(
                    d_sourceId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
            break;
        case ATTRIBUTE_ID_RESULTCODE:
            d_resultCode   = manip.manipulateAttribute(
                    d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
            break;
        case ATTRIBUTE_ID_CATEGORY:
            d_category = manip.manipulateAttribute(
                    d_category,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            break;
        case ATTRIBUTE_ID_EXCEPTIONS:
            // This looks the entry up by the id constant, which has the same value, 5, as the
            // index constant, so it reads the same entry.
            manip.manipulateAttribute(d_exceptions,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_ID_EXCEPTIONS]);
            break;
        case ATTRIBUTE_ID_SUBCATEGORY:
            d_subcategory = manip.manipulateAttribute(
                    d_subcategory,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
            break;
        default:
            throw new System.ArgumentException(
                    "Invalid attributeid: " + attributeId);
       }

        return 0;
    }

    public void setResult(Result result)
    {
        // The setters store what they are given without any checks, null included.
        d_result = result;
        }

    public void setResultText(string resultText)
    {
        d_resultText = resultText;
    }

    public void setSourceId(string sourceId)
    {
        d_sourceId = sourceId;
    }

    public void setResultCode(int resultCode)
    {
        // Once set, resultCode() stops returning null until reset or init runs again.
        d_resultCode = resultCode;
    }

    public void setCategory(string category)
    {
        d_category = category;
    }

    public void setExceptions(List<SubscriptionException> exceptions)
    {
        d_exceptions = exceptions;
    }

    public void setSubcategory(string subcategory)
    {
        d_subcategory = subcategory;
    }

    public virtual int AccessAttribute(
        Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor visitor,
        int attributeId)
    {
        // Passes the current value of one attribute to the visitor, the result as its int form.
        // Unknown ids throw ArgumentException, and the return value is always 0.
        switch (attributeId) {
        case ATTRIBUTE_ID_RESULT:
            visitor.visitAttribute(
                d_result.toInt(),
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT]);
            break;
        case ATTRIBUTE_ID_RESULTTEXT:
            visitor.visitAttribute(
                d_resultText,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTTEXT]);
            break;
        case ATTRIBUTE_ID_SOURCEID:
            visitor.visitAttribute(
                d_sourceId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
            break;
        case ATTRIBUTE_ID_RESULTCODE:
            visitor.visitAttribute(
                d_resultCode,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
            break;
        case ATTRIBUTE_ID_CATEGORY:
            visitor.visitAttribute(
                d_category,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            break;
        case ATTRIBUTE_ID_EXCEPTIONS:
            visitor.visitAttribute(d_exceptions,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EXCEPTIONS]);
            break;
        case ATTRIBUTE_ID_SUBCATEGORY:
            visitor.visitAttribute(
                d_subcategory,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
            break;
        default:
            throw new System.ArgumentException(
                    "Invalid attributeid: " + attributeId);
        }
        return 0;
    }

    public virtual int AccessAttributes(
        Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor visitor)
    {
        // Visits all seven attributes in index order, including null values such as an unset
        // category, subcategory or result code.
        visitor.visitAttribute(
                d_result.toInt(),
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULT]);
        visitor.visitAttribute(
                d_resultText,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTTEXT]);
        visitor.visitAttribute(
                d_sourceId,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
        visitor.visitAttribute(
                d_resultCode,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTCODE]);
        visitor.visitAttribute(
                d_category,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
        visitor.visitAttribute(d_exceptions,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_EXCEPTIONS]);
        visitor.visitAttribute(
                d_subcategory,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);

        return 0;
    }

    public Result result()
    {
        return d_result;
    }

    public string resultText()
    {
        return d_resultText;
    }

    public string sourceId()
    {
        return d_sourceId;
    }

    public int? resultCode()
    {
        // This is null until setResultCode or a manipulator assigns a value.
        return d_resultCode;
    }

    public string category()
    {
        return d_category;
    }

    public List<SubscriptionException> exceptions()
    {
        // Returns the live list, not a copy, so changes made by a caller alter this object.
        return d_exceptions;
    }

    public string subcategory()
    {
        return d_subcategory;
    }

    private void init()
    {
        // The constructor and reset both call this method, so these are the values every new or
        // reset object holds.
        d_result      = Result.UNKNOWN_ERROR;
        d_resultText  = "";
        d_sourceId    = "";
        d_resultCode  = new int?();
        d_category    = null;
        // Each call allocates a new list, so instances never share one.
        d_exceptions  = new List<SubscriptionException>();
        d_subcategory = null;
    }

    private Result d_result;
    private string d_resultText;
    private string d_sourceId;
    private int? d_resultCode;
    private string d_category;
    private List<SubscriptionException> d_exceptions;
    private string d_subcategory;
};
}
