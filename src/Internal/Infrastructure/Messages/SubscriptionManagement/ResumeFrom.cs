/*
 * Holds a position to resume from as two ints, a source id and a sequence number, exposed to the
 * codec by attribute id. Because both fields are value types, manipulators hand back the new value
 * and each manipulate call stores it, while visitors only read. Construction and Reset set both
 * fields to 0.
 */
using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResumeFrom : IEncodableSequence
    {
        private int d_sourceId;
        private int d_sequenceNumber;

        /// <summary>
        /// Entries follow the ATTRIBUTE_INDEX order and each id equals its index, so id 1 selects
        /// sequenceNumber.
        /// </summary>
        public new readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[]
        {
         new AttributeInfo(ATTRIBUTE_ID_SOURCEID,1,"sourceId",false),
         new AttributeInfo(ATTRIBUTE_ID_SEQUENCENUMBER,1,"sequenceNumber",false),
        };
        public const int NUM_ATTRIBUTES = 2;
        private const int ATTRIBUTE_INDEX_SOURCEID = 0;
        private const int ATTRIBUTE_INDEX_SEQUENCENUMBER = 1;
        private const int ATTRIBUTE_ID_SOURCEID = 0;
        private const int ATTRIBUTE_ID_SEQUENCENUMBER = 1;

        public const string CLASS_NAME = "ResumeFrom";

        public ResumeFrom()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new ResumeFrom();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_sourceId = 0;
            d_sequenceNumber = 0;
        }

        /// <summary>
        /// Unknown ids give null here, while ManipulateAttribute and AccessAttribute throw
        /// ArgumentException for them.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_SOURCEID:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID];
                case ATTRIBUTE_ID_SEQUENCENUMBER:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCENUMBER];
            }

            return null;
        }

        /// <summary>
        /// The int is passed by value, so the decoded number is kept only by assigning the returned
        /// value; the source id is processed first, then the sequence number, and the method
        /// returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_sourceId = manip.manipulateAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
            d_sequenceNumber = manip.manipulateAttribute(d_sequenceNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCENUMBER]);

            return 0;
        }

        /// <summary>
        /// Same write-back as ManipulateAttributes, for one field chosen by id; any id other than 0
        /// or 1 throws ArgumentException.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SOURCEID:
                    d_sourceId = manip.manipulateAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
                    break;
                case ATTRIBUTE_ID_SEQUENCENUMBER:
                    d_sequenceNumber = manip.manipulateAttribute(d_sequenceNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCENUMBER]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SOURCEID:
                    visitor.visitAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
                    break;
                case ATTRIBUTE_ID_SEQUENCENUMBER:
                    visitor.visitAttribute(d_sequenceNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCENUMBER]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        /// <summary>
        /// Read-only pass in the same order as ManipulateAttributes; returns 0.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_sourceId, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCEID]);
            visitor.visitAttribute(d_sequenceNumber, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SEQUENCENUMBER]);

            return 0;
        }

        public void setSourceId(int value)
        {
            d_sourceId = value;
        }

        public int sourceId()
        {
            return d_sourceId;
        }

        public void setSequenceNumber(int value)
        {
            d_sequenceNumber = value;
        }
        public int sequenceNumber()
        {
            return d_sequenceNumber;
        }

        /// <summary>
        /// Produces, for example, Source Id = 3 Sequence Number = 42, with no quotes around the
        /// numbers.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(string.Format("Source Id = {0} ", d_sourceId));
            stringBuilder.Append(string.Format("Sequence Number = {0}", d_sequenceNumber));
            return stringBuilder.ToString();
        }
    }
}
