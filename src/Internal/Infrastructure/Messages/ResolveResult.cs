/*
 * Carries five fields: a topic string, a ResultCode, a unique topic string, an ArrayList of
 * alternate topic strings and a list of Entitlement permissions. The codec reaches them through
 * AccessAttribute(s) with an AttributeVisitor and ManipulateAttribute(s) with an
 * AttributeManipulator. Both are keyed by the ATTRIBUTE_ID_ constants and described by the
 * ATTRIBUTE_INFO_ARRAY entry at the matching index. The two strings are written back from the
 * manipulator's return value, while the ResultCode and both lists are passed in and never
 * reassigned. Construction and Reset both go through init, which sets the same starting values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;


using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Schema;
using Array = System.Array;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    class ResolveResult : IEncodableSequence
    {
        #region constants
        /// <summary>
        /// Ids and indexes share the values 0 to 4, so each id picks the ATTRIBUTE_INFO_ARRAY entry
        /// at the same position.
        /// </summary>
        public const int NUM_ATTRIBUTES = 5;

        public const int ATTRIBUTE_ID_TOPIC_STRING = 0;
        public const int ATTRIBUTE_ID_RESPONSE_CODE = 1;
        public const int ATTRIBUTE_ID_UNIQUE_TOPIC_STRING = 2;
        public const int ATTRIBUTE_ID_ALTERNATE_TOPIC_STRINGS = 3;
        public const int ATTRIBUTE_ID_PERMISSIONS = 4;

        public const int ATTRIBUTE_INDEX_TOPIC_STRING = 0;
        public const int ATTRIBUTE_INDEX_RESPONSE_CODE = 1;
        public const int ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING = 2;
        public const int ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS = 3;
        public const int ATTRIBUTE_INDEX_PERMISSIONS = 4;

        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
        {
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_STRING, 4, "topicString"),
            new AttributeInfo(ATTRIBUTE_ID_RESPONSE_CODE, 0, "responseCode", false),
            new AttributeInfo(ATTRIBUTE_ID_UNIQUE_TOPIC_STRING, 4, "uniqueTopicString"),
            new AttributeInfo(ATTRIBUTE_ID_ALTERNATE_TOPIC_STRINGS, 4, "alternateTopicStrings", string.Empty, Datatype.STRING),
            new AttributeInfo(ATTRIBUTE_ID_PERMISSIONS, 0, "permissions", false, new Entitlement(), Datatype.SEQUENCE),
        };

        public const string CLASS_NAME = "ResolveResult";
        #endregion

        // default constructor
        public ResolveResult() { init(); }

        #region IResolveResult Members

        public string topicString()
        {
            return d_topicString;
        }

        /// <summary>
        /// Null until a manipulator or setUniqueTopicString assigns it.
        /// </summary>
        public string uniqueTopicString()
        {
            return d_uniqueTopicString;
        }

        /// <summary>
        /// Returns the live ArrayList, not a copy, so strings a caller adds to it are then visited
        /// by the codec.
        /// </summary>
        public ArrayList alternateTopicStrings()
        {
            return d_alternateTopicStrings;
        }

        /// <summary>
        /// Returns the stored ResultCode; init sets it to new ResultCode() rather than null.
        /// </summary>
        public ResultCode responseCode() 
        { 
            return d_responseCode;
        }

        public List<Entitlement> permissions()
        {
            return d_permissions;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // There is no default case: an unknown id visits nothing and still returns RC_SUCCESS,
            // whereas ResolveResponse throws for such an id.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_STRING:
                    visitor.visitAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
                    break;
                case ATTRIBUTE_ID_RESPONSE_CODE:
                    visitor.visitAttribute(d_responseCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESPONSE_CODE]);
                    break;
                case ATTRIBUTE_ID_UNIQUE_TOPIC_STRING:
                    visitor.visitAttribute(d_uniqueTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING]);
                    break;
                case ATTRIBUTE_ID_ALTERNATE_TOPIC_STRINGS:
                    visitor.visitAttribute(d_alternateTopicStrings, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS]);
                    break;
                case ATTRIBUTE_ID_PERMISSIONS:
                    visitor.visitAttribute(d_permissions, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
                    break;
            }
            return Codec.Encodable.Constants.RC_SUCCESS;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits all five fields in id order, 0 through 4.
            visitor.visitAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
            visitor.visitAttribute(d_responseCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESPONSE_CODE]);
            visitor.visitAttribute(d_uniqueTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING]);
            visitor.visitAttribute(d_alternateTopicStrings, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS]);
            visitor.visitAttribute(d_permissions, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
            return Codec.Encodable.Constants.RC_SUCCESS;
        }

        /// <summary>
        /// The setters store the given reference as is, without copying. Later changes the caller
        /// makes to a list therefore show through the accessors, ToString and the codec.
        /// </summary>
        public void setAlternateTopicStrings(ArrayList topicStrings)
        {
            d_alternateTopicStrings = topicStrings;
        }
        public void setTopicString(string str)
        {
            d_topicString = str;
        }
        public void setUniqueTopicString(string topicString)
        {
            d_uniqueTopicString = topicString;
        }
        public void setResponseCode(ResultCode code)
        {
            d_responseCode = code;
        }
        public void setPermission(List<Entitlement> permissions)
        {
            d_permissions = permissions;
        }

        /// <summary>
        /// Returns null for any id outside 0 to 4.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_STRING:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING];
                case ATTRIBUTE_ID_RESPONSE_CODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESPONSE_CODE];
                case ATTRIBUTE_ID_UNIQUE_TOPIC_STRING:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING];
                case ATTRIBUTE_ID_ALTERNATE_TOPIC_STRINGS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS];
                case ATTRIBUTE_ID_PERMISSIONS:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS];
                default:
                    return null;
            }
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            // As in AccessAttribute, an unknown id changes nothing and reports RC_SUCCESS.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_STRING:
                    // Strings are immutable, so the manipulator's return value is stored back. The
                    // other three cases keep their current object and discard the returned value.
                    d_topicString = manipulator.manipulateAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
                    break;
                case ATTRIBUTE_ID_RESPONSE_CODE:
                    manipulator.manipulateAttribute(d_responseCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESPONSE_CODE]);
                    break;
                case ATTRIBUTE_ID_UNIQUE_TOPIC_STRING:
                    d_uniqueTopicString = manipulator.manipulateAttribute(d_uniqueTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING]);
                    break;
                case ATTRIBUTE_ID_ALTERNATE_TOPIC_STRINGS:
                    manipulator.manipulateAttribute(d_alternateTopicStrings, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS]);
                    break;
                case ATTRIBUTE_ID_PERMISSIONS:
                    manipulator.manipulateAttribute(d_permissions, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
                    break;
            }
            return Codec.Encodable.Constants.RC_SUCCESS;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            // Handles the fields in the same 0-to-4 order as AccessAttributes.
            d_topicString = manipulator.manipulateAttribute(d_topicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_STRING]);
            manipulator.manipulateAttribute(d_responseCode, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESPONSE_CODE]);
            d_uniqueTopicString = manipulator.manipulateAttribute(d_uniqueTopicString, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UNIQUE_TOPIC_STRING]);
            manipulator.manipulateAttribute(d_alternateTopicStrings, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ALTERNATE_TOPIC_STRINGS]);
            manipulator.manipulateAttribute(d_permissions, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PERMISSIONS]);
            return Codec.Encodable.Constants.RC_SUCCESS;
        }
        public void Reset()
        {
            init();
        }

        /// <summary>
        /// d_uniqueTopicString starts as null while d_topicString starts as an empty string;
        /// ToString prints both as ''.
        /// </summary>
        private void init()
        {
            d_uniqueTopicString = null;
            d_topicString = "";
            d_responseCode = new ResultCode();
            // Creates fresh collections each time, so Reset detaches any list handed out earlier
            // rather than emptying it.
            d_alternateTopicStrings = new ArrayList();
            d_permissions = new List<Entitlement>();
        }
        #endregion

        public object CreateNewInstance()
        {
            return new ResolveResult();
        }

        /// <summary>
        /// Example: topic "a" with no unique topic, no alternates and no permissions gives
        /// "TopicString = 'a' ResultCode = '…' UniqueTopicString = '' AlternateTopicStrings = []
        /// Permissions = []", where the ResultCode part is that object's own ToString.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("TopicString = '" + topicString() + "' ");
            builder.Append(String.Format("{0} = '{1}' ", "ResultCode", d_responseCode));
            builder.Append("UniqueTopicString = '" + d_uniqueTopicString + "' ");

            builder.Append("AlternateTopicStrings = [");
            // ToArray turns the ArrayList into an object array, so each alternate string is joined
            // through its ToString.
            builder.Append(String.Join(", " , alternateTopicStrings().ToArray()));
            builder.Append("] ");
            builder.Append("Permissions = [");
            builder.Append(String.Join(", ", d_permissions));
            builder.Append("]");

            return builder.ToString();
        }
        // Data
        private string d_topicString;
        private ResultCode d_responseCode;
        private string d_uniqueTopicString;
        /// <summary>
        /// Holds strings, matching the Datatype.STRING element type declared for this attribute in
        /// ATTRIBUTE_INFO_ARRAY.
        /// </summary>
        private System.Collections.ArrayList d_alternateTopicStrings; //<string>
        private List<Entitlement> d_permissions;
    }
}
