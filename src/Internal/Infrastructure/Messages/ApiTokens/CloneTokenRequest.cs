/*
 * Holds a string called original and an integer copy count as a two-field encodable sequence. The
 * codec reads the fields through AccessAttribute(s) and writes them through
 * ManipulateAttribute(s). Both paths take metadata from the static table and handle the string
 * before the count. The setters and accessors give ordinary code direct access to the same two
 * fields.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.ApiTokens
{
    sealed internal class CloneTokenRequest : IEncodableSequence
    {
        string d_original;
        int d_numCopies;

        public const int NUM_ATTRIBUTES = 2;

        public const int ATTRIBUTE_INDEX_ORIGINAL = 0;
        public const int ATTRIBUTE_INDEX_NUM_COPIES = 1;

        public const int ATTRIBUTE_ID_ORIGINAL = 0;
        public const int ATTRIBUTE_ID_NUM_COPIES = 1;

        /// <summary>
        /// The count is described as INT32, matching the int overload of the visitor and
        /// manipulator that it is passed to.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
        {
            new AttributeInfo(ATTRIBUTE_ID_ORIGINAL, Schema.Datatype.STRING, "original", false),
            new AttributeInfo(ATTRIBUTE_ID_NUM_COPIES, Schema.Datatype.INT32, "numCopies", false),
        };

        public const string CLASS_NAME = "CloneTokenRequest";

        /// <summary>
        /// Unknown ids return null here, whereas the access and manipulate methods throw
        /// ArgumentException.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id) {
                case ATTRIBUTE_ID_ORIGINAL:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ORIGINAL];
                case ATTRIBUTE_ID_NUM_COPIES:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NUM_COPIES];
                default:
                    return null;
            }
        }

        public CloneTokenRequest() {
            init();
        }

        // IEncodable members
        public object CreateNewInstance()
        {
            return new CloneTokenRequest();
        }

        public void Reset()
        {
            init();
        }

        // IEncodableSequence members
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_original = manip.manipulateAttribute(d_original, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ORIGINAL]);
            d_numCopies = manip.manipulateAttribute(d_numCopies, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NUM_COPIES]);

            return 0;
        }

        /// <summary>
        /// Rewrites only the field with the given id and throws for any other id.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ORIGINAL:
                    d_original = manip.manipulateAttribute(d_original, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ORIGINAL]);
                    break;
                case ATTRIBUTE_ID_NUM_COPIES:
                    d_numCopies = manip.manipulateAttribute(d_numCopies, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NUM_COPIES]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        // MANIPULATORS
        public void setOriginal(string value)
        {
            d_original = value;
        }

        /// <summary>
        /// No range check is applied, so zero or a negative count is stored as given.
        /// </summary>
        public void setNumCopies(int value)
        {
            d_numCopies = value;
        }

        /// <summary>
        /// Visits one field by id without modifying it.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_ORIGINAL:
                    visitor.visitAttribute(d_original, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ORIGINAL]);
                    break;
                case ATTRIBUTE_ID_NUM_COPIES:
                    visitor.visitAttribute(d_numCopies, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NUM_COPIES]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        /// <summary>
        /// Visits both fields in table order.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_original, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ORIGINAL]);
            visitor.visitAttribute(d_numCopies, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NUM_COPIES]);

            return 0;
        }

        // ACCESSORS
        public string original()
        {
            return d_original;
        }

        public int numCopies()
        {
            return d_numCopies;
        }

        /// <summary>
        /// A new or reset request holds an empty string and a count of 0.
        /// </summary>
        private void init()
        {
            d_original = "";
            d_numCopies = 0;
        }
    }
}
