/*
 * Holds one key and value pair of strings, exposed to the codec as attribute IDs 0 and 1. Reads
 * hand each string to a visitor, and writes store whatever string the manipulator returns. Both
 * work either on one field chosen by ID through a switch or on both fields in key-then-value
 * order. Init keeps both strings non-null at construction and on Reset.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth {

internal sealed class UserClaim : IEncodableSequence, IEncodable
{
    public UserClaim() {
        Init();
    }

    /// <summary>
    /// Returns a new empty claim, independent of this one's key and value.
    /// </summary>
    Object IEncodable.CreateNewInstance() {
        return new UserClaim();
    }

    /// <summary>
    /// Reset sets both strings back to empty, so a reused claim carries no text from before.
    /// </summary>
    void IEncodable.Reset() {
        Init();
    }

    public const int NUM_ATTRIBUTES = 2;

    const int ATTRIBUTE_ID_KEY = 0;
    const int ATTRIBUTE_INDEX_KEY = 0;
    const int ATTRIBUTE_ID_VALUE = 1;
    const int ATTRIBUTE_INDEX_VALUE = 1;

    /// <summary>
    /// Index 0 is key and index 1 is value; every switch below depends on that order.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(ATTRIBUTE_ID_KEY, 4, "key", false),
        new AttributeInfo(ATTRIBUTE_ID_VALUE, 4, "value", false)
    };

    /// <summary>
    /// The setters accept null; ToString then prints an empty value, because string concatenation
    /// treats null as empty.
    /// </summary>
    public String  key {get; set;}
    public String  value {get; set;}

    AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_KEY:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY];
        case ATTRIBUTE_ID_VALUE:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE];
        }
        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
    }

    /// <summary>
    /// An unknown ID throws ArgumentOutOfRangeException; otherwise exactly one string is visited
    /// and 0 is returned.
    /// </summary>
    int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_KEY:
            visitor.visitAttribute(
                        this.key,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
            break;
        case ATTRIBUTE_ID_VALUE:
            visitor.visitAttribute(
                        this.value,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
            break;
        default:
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }
        return 0;
    }

    int IEncodableSequence.AccessAttributes(AttributeVisitor visitor) {
        visitor.visitAttribute(
                    this.key,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
        visitor.visitAttribute(
                    this.value,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
        return 0;
    }

    /// <summary>
    /// Stores the manipulator's result, cast to String, into the chosen property; an unknown ID
    /// throws before either property changes.
    /// </summary>
    int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator,
                                   int                  attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_KEY:
            this.key =
                            (System.String)manipulator.manipulateAttribute(
                                this.key,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
            break;
        case ATTRIBUTE_ID_VALUE:
            this.value =
                            (System.String)manipulator.manipulateAttribute(
                                this.value,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
            break;
        default:
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }
        return 0;
    }

    /// <summary>
    /// Writes key before value, so if the value step throws, the new key is already in place.
    /// </summary>
    int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator) {
        this.key =
                        (System.String)manipulator.manipulateAttribute(
                            this.key,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_KEY]);
        this.value =
                        (System.String)manipulator.manipulateAttribute(
                            this.value,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_VALUE]);
        return 0;
    }

    /// <summary>
    /// A claim with key role and value admin prints UserClaim = {key: role, value: admin}.
    /// </summary>
    public override String ToString() {
        StringBuilder builder = new StringBuilder();
        builder.Append("UserClaim = {");
        builder.Append("key: " + this.key + ", ");
        builder.Append("value: " + this.value);
        builder.Append("}");
        return builder.ToString();
    }

    
    // PRIVATE METHODS

    private void Init() {
        // Both strings start empty rather than null, for the constructor and for Reset alike.
        this.key = String.Empty;
        this.value = String.Empty;
    }
}

} 
