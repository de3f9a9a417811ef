/*
 * Holds a name and value string pair that the encodeable framework reads through a visitor and
 * writes through a manipulator, addressing each attribute by id. Both attributes start as empty
 * strings and return to them on reset.
 */
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;


namespace Talrotrolp.Bravelor.impl.infr.msg
{
internal class ServiceProperty : EncodeableSequence, System.ICloneable
{
    public const int NUM_ATTRIBUTES = 2;

    /// <summary>
    /// An instance field, so each object carries its own array; entries are picked by the
    /// ATTRIBUTE_INDEX constants, which equal the matching ids.
    /// </summary>
    public AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
        {
        new AttributeInfo( 0, 4, "Name"),
        new AttributeInfo( 1, 4, "Value")
        };

    public const int ATTRIBUTE_INDEX_NAME = 0;

    public const int ATTRIBUTE_INDEX_VALUE = 1;

    public const int ATTRIBUTE_ID_NAME = 0;

    public const int ATTRIBUTE_ID_VALUE = 1;

    public const string CLASS_NAME = "ServiceProperty";

    public ServiceProperty()
    {
        init();
    }

    public string name()
    {
        return d_name;
    }

    public void setName(string name)
    {
        d_name = name;
    }

    public string value()
    {
        return d_value;
    }

    public void setValue(string value)
    {
        d_value = value;
    }

    /// <summary>
    /// Passes one attribute with its AttributeInfo to the visitor; an unknown id throws
    /// ArgumentException, and any handled id returns 0.
    /// </summary>
    public int AccessAttribute(AttributeVisitor visitor, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_NAME:
            visitor.visitAttribute(d_name, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
            break;
        case ATTRIBUTE_ID_VALUE:
            visitor.visitAttribute(d_value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
            break;
        default: throw new System.ArgumentException("Illegal id " + attributeId);
        }
        return 0;
    }

    public int AccessAttributes(AttributeVisitor visitor)
    {
        visitor.visitAttribute(d_name, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
        visitor.visitAttribute(d_value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
        return 0;
    }

    /// <summary>
    /// Unknown ids return null here rather than throwing.
    /// </summary>
    public AttributeInfo LookupAttributeInfo(int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_NAME: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME];
        case ATTRIBUTE_ID_VALUE: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE];
        }
        return null;
    }

    /// <summary>
    /// The manipulator's return value replaces the field; an unknown id is ignored and still
    /// returns 0.
    /// </summary>
    public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_NAME:
            {
                d_name = manipulator.manipulateAttribute(d_name, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
                break;
            }
        case ATTRIBUTE_ID_VALUE:
            {
                d_value = manipulator.manipulateAttribute(d_value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
                break;
            }
        }
        return 0;
    }

    /// <summary>
    /// Runs name before value, the same order in which AccessAttributes visits them.
    /// </summary>
    public int ManipulateAttributes(AttributeManipulator manipulator)
    {
        d_name = manipulator.manipulateAttribute(d_name, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NAME]);
        d_value = manipulator.manipulateAttribute(d_value, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
        return 0;
    }

    /// <summary>
    /// Restores both fields to empty strings, as construction does.
    /// </summary>
    public void reset()
    {
        init();
    }

    private void init()
    {
        d_name = "";
        d_value = "";
    }


    ///////////////////////////////////////
    // Object level methods
    ///////////////////////////////////////

    public object Clone()
    {
        throw new System.Exception("The method or operation is not implemented.");
    }

    string d_name;
    string d_value;


 }
}
