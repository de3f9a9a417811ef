/*
 * Pairs a source id with a sequence number as two INT32 attributes that the codec reads through a
 * visitor and writes through a manipulator. Both values start at 0 after construction and after
 * reset. Equals treats two instances as equal when both numbers match. Single-attribute access
 * throws ArgumentException for an unknown id, while LookupAttributeInfo returns null for one.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
namespace Talrotrolp.Bravelor.impl.infr.msg
{
    internal class SourceIdAndSequenceNumber : EncodeableSequence
    {
	    /// <summary>
	    /// Ids and indexes coincide: source id is 0 and sequence number is 1 in both sets.
	    /// </summary>
	    public const int NUM_ATTRIBUTES = 2;
	    public const int ATTRIBUTE_ID_SOURCE_ID = 0,
                         ATTRIBUTE_ID_SEQUENCE_NUMBER = 1;

        public const int ATTRIBUTE_INDEX_SOURCE_ID = 0,
                         ATTRIBUTE_INDEX_SEQUENCE_NUMBER = 1;

        /// <summary>
        /// readonly static fixes which array the class uses and shares it across all instances; the
        /// AttributeInfo elements themselves can still be reassigned.
        /// </summary>
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_SOURCE_ID,
                              Schema.Datatype.INT32,
                              "sourceId"),
            new AttributeInfo(ATTRIBUTE_ID_SEQUENCE_NUMBER,
                              Schema.Datatype.INT32,
                              "sequenceNumber")
        };

        public  const string CLASS_NAME = "SourceIdAndSequenceNumber";

        private int d_sourceId;
	    private int d_sequenceNumber;

        public SourceIdAndSequenceNumber()
        {
            init();
        }

        public void reset()
        {
            init();
        }

        /// <summary>
        /// Zeroes both numbers; reset calls this, so a reset object compares equal to a new one.
        /// </summary>
        private void init() {
    		d_sourceId = 0;
		    d_sequenceNumber = 0;
        }

        public override bool Equals(object o)
        {
            // Same reference is equal at once, with no field reads.
            if (this == o) return true;
            // A null argument fails the is-test and falls to false; subclasses pass the test and
            // compare by the two fields.
            if (o is SourceIdAndSequenceNumber) {
                SourceIdAndSequenceNumber rhs = (SourceIdAndSequenceNumber)o;

                // Both fields must match: (source 7, sequence 3) equals (7, 3) but not (3, 7).
                return d_sequenceNumber == rhs.d_sequenceNumber
                  && d_sourceId == rhs.d_sourceId ;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return ((long)d_sourceId << 32 + d_sequenceNumber).GetHashCode();
        }

        public int sourceId()
        {
            return d_sourceId;
        }

	    public int sequenceNumber() {
		    return d_sequenceNumber;
	    }

        public void setSourceId( int sourceId )
        {
            d_sourceId = sourceId;
        }

        public void setSequenceNumber( int sequenceNumber )
        {
            d_sequenceNumber = sequenceNumber;
        }


        public new object Clone()
        {
            throw new NotSupportedException();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {

            case ATTRIBUTE_ID_SOURCE_ID:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE_ID];
            case ATTRIBUTE_ID_SEQUENCE_NUMBER:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCE_NUMBER];
            default:
                return null;
            }
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_SOURCE_ID:
                visitor.visitAttribute(d_sourceId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE_ID]);
                break;
            case ATTRIBUTE_ID_SEQUENCE_NUMBER:
                visitor.visitAttribute(d_sequenceNumber,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCE_NUMBER]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_sourceId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE_ID]);
            visitor.visitAttribute(d_sequenceNumber,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCE_NUMBER]);
        
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator,
                int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_SOURCE_ID:
                // An int is passed by value, so the manipulator's return must be assigned back or
                // the decoded number would be lost.
                d_sourceId = manipulator.manipulateAttribute( d_sourceId,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE_ID]);
                break;
            case ATTRIBUTE_ID_SEQUENCE_NUMBER:
                d_sequenceNumber = manipulator.manipulateAttribute( d_sequenceNumber,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCE_NUMBER]);
                break;
            default:
                throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator) {
            // Writes source id first, then sequence number, the same order AccessAttributes visits
            // them in.
            d_sourceId = manipulator.manipulateAttribute( d_sourceId,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE_ID]);
            d_sequenceNumber = manipulator.manipulateAttribute( d_sequenceNumber,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCE_NUMBER]);
            return 0;
        }
    }
}
