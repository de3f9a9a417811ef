namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages {
using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

/// <summary>
/// Class SourceIdAndSequenceNumber
/// </summary>
internal class SourceIdAndSequenceNumber : IEncodableSequence
{
    /// <summary>
    /// A pair of source id and sequence number. Equals compares both fields, so two separate
    /// instances with the same pair are equal.
    /// </summary>
    private int d_sourceId;
    private int d_sequenceNumber;

    public const int NUM_ATTRIBUTES = 2;

    public const int ATTRIBUTE_ID_SOURCE_ID = 0;

    public const int ATTRIBUTE_ID_SEQUENCE_NUMBER = 1;
    
    /// <summary>
    /// The array order must follow the ATTRIBUTE_INDEX constants declared below it. Those are
    /// compile-time constants, so using them before their declaration is valid.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(ATTRIBUTE_INDEX_SOURCE_ID, 1, "sourceId"),
        new AttributeInfo(ATTRIBUTE_INDEX_SEQUENCE_NUMBER, 1, "sequenceNumber")
    };
    public const int ATTRIBUTE_INDEX_SOURCE_ID = 0;
    public const int ATTRIBUTE_INDEX_SEQUENCE_NUMBER = 1;
    public const string CLASS_NAME = "SourceIdAndSequenceNumber";

    /// <summary>
    /// Constructor of SourceIdAndSequenceNumber
    /// </summary>
    public SourceIdAndSequenceNumber() {
        init();
    }

    /// <summary>
    /// Method implements Reset inherited from IEncodable
    /// </summary>
    public void Reset() {
        // Reset and the constructor both zero the pair through init().
        init();
    }

    /// <summary>
    /// Initializes member variables
    /// </summary>
    private void init() {
        d_sourceId = 0;
        d_sequenceNumber = 0;
    }

    /// <summary>
    /// Method implements Equals inherited from Object
    /// </summary>
    /// <param name="o">Object for comparison</param>
    /// <returns>true if the object is equal to this</returns>
    public override bool Equals(Object o) {
        // Reference equality short-circuits before the type test. A null or other type yields
        // false.
        if (this == o) {
            return true;
        }
        if (o is SourceIdAndSequenceNumber)
        {
            SourceIdAndSequenceNumber other = (SourceIdAndSequenceNumber)o;
            // Both fields must match. Because Equals is based on these mutable fields, changing
            // them while the object is a dictionary key breaks lookups.
            return (d_sequenceNumber == other.d_sequenceNumber) && (d_sourceId == other.d_sourceId);
        }
        return false;
    }

    /// <summary>
    /// Method implements GetHashCode inherited from Object
    /// </summary>
    /// <returns>Hashcode value</returns>
    public override int GetHashCode() {
        // The hash is built only from d_sourceId and d_sequenceNumber, the same fields Equals
        // compares, so equal pairs hash alike.
        return ((long)d_sourceId << 32 + d_sequenceNumber).GetHashCode();
    }

    /// <summary>
    /// Returns sourceId
    /// </summary>
    /// <returns>The source Id</returns>
    public int sourceId() {
        return d_sourceId;
    }

    /// <summary>
    /// Returns sequenceNumber
    /// </summary>
    /// <returns>The value of the sequence number</returns>
    public int sequenceNumber() {
        return d_sequenceNumber;
    }

    /// <summary>
    /// Sets sourceId
    /// </summary>
    /// <param name="sourceId">source Id</param>
    public void setSourceId(int sourceId) {
        d_sourceId = sourceId;
    }

    /// <summary>
    /// Sets sequence number
    /// </summary>
    /// <param name="sequenceNumber">sequence number</param>
    public void setSequenceNumber(int sequenceNumber) {
        d_sequenceNumber = sequenceNumber;
    }

    /// <summary>
    /// Method implements CreateNewInstance inherited from IEncodableSequence
    /// </summary>
    /// <returns>New instance of SourceIdAndSequenceNumber</returns>
    public object CreateNewInstance() {
        return new SourceIdAndSequenceNumber();
    }

    /// <summary>
    /// Method implements LookupAttributeInfo inherited from IEncodableSequence
    /// </summary>
    /// <param name="id">id of the attribute</param>
    /// <returns>Attribute info of attribute id</returns>
    public AttributeInfo LookupAttributeInfo(int id) {
        // Returns null for an unknown id, while the access and manipulate methods throw for one.
        switch (id) {
            case ATTRIBUTE_ID_SOURCE_ID:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE_ID];
            case ATTRIBUTE_ID_SEQUENCE_NUMBER:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCE_NUMBER];
            default:
                return null;
        }
    }

    /// <summary>
    /// Method implements AccessAttribute inherited from IEncodableSequence
    /// </summary>
    /// <param name="visitor">visitor object</param>
    /// <param name="attributeId">attribute Id</param>
    /// <returns>0</returns>
    public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
            case ATTRIBUTE_ID_SOURCE_ID:
                visitor.visitAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE_ID]);
                break;
            case ATTRIBUTE_ID_SEQUENCE_NUMBER:
                visitor.visitAttribute(d_sequenceNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCE_NUMBER]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " + 
                        attributeId);
        }
        return 0;
    }

    /// <summary>
    /// Method implements AccessAttributes inherited from IEncodableSequence
    /// </summary>
    /// <param name="visitor">Visitor object</param>
    /// <returns>0</returns>
    public int AccessAttributes(AttributeVisitor visitor) {
        // Visits the source id before the sequence number, in index order.
        visitor.visitAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE_ID]);
        visitor.visitAttribute(d_sequenceNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCE_NUMBER]);
        return 0;
    }

    /// <summary>
    /// Method implements ManipulateAttribute inherited from IEncodableSequence
    /// </summary>
    /// <param name="manipulator">AttributeManipulator object</param>
    /// <param name="attributeId">attribute Id</param>
    /// <returns>0</returns>
    public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
        // Unlike ServiceCodeEntry and ServiceProperty, an unknown id throws here instead of being
        // ignored.
        switch (attributeId) {
            case ATTRIBUTE_ID_SOURCE_ID:
                d_sourceId = manipulator.manipulateAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE_ID]);
                break;
            case ATTRIBUTE_ID_SEQUENCE_NUMBER:
                d_sequenceNumber = manipulator.manipulateAttribute(d_sequenceNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCE_NUMBER]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
        }
        return 0;
    }

    /// <summary>
    /// Method implements ManipulateAttributes inherited from IEncodableSequence
    /// </summary>
    /// <param name="manipulator">AttributeManipulator object</param>
    /// <returns>0</returns>
    public int ManipulateAttributes(AttributeManipulator manipulator) {
        // Both fields are overwritten by the manipulator's results, source id first.
        d_sourceId = manipulator.manipulateAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE_ID]);
        d_sequenceNumber = manipulator.manipulateAttribute(d_sequenceNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCE_NUMBER]);
        return 0;
    }
}
}
