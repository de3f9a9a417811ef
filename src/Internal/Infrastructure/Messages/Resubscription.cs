/*
 * Pairs a topic string with a subscription handle (a long) as a two-attribute encodable sequence.
 * Callers fill it with the two setters, or the codec fills it through ManipulateAttribute(s),
 * which store each returned value back. AccessAttribute(s) hand both fields to a visitor in id
 * order. Unlike ResolveResult and Resubscribe, every method here returns the literal 0 rather than
 * Codec.Encodable.Constants.RC_SUCCESS.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Interface for resubscription request on
    /// topic (topicstring, handle) pair. When provider receives this
    /// message, it should resubscribe as soon as possible.
    /// </summary>
    sealed class Resubscription : IEncodableSequence
    {
        #region Constants
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_INDEX_TOPIC_string = 0;
        public const int ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE = 1;
        public const int ATTRIBUTE_ID_TOPIC_string = 0;
        public const int ATTRIBUTE_ID_SUBSCRIPTION_HANDLE = 1;
        /// <summary>
        /// Index and id constants share the values 0 and 1, and entries must be listed in index
        /// order. The topic attribute's schema name is spelled "topicstring", with a lowercase s.
        /// </summary>
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
        { 
            new AttributeInfo(ATTRIBUTE_ID_TOPIC_string,
                      4,
                      "topicstring",
                      false), 
            new AttributeInfo(ATTRIBUTE_ID_SUBSCRIPTION_HANDLE,
                      1,
                      "subscriptionHandle",
                      false) 
        };
        public const string CLASS_NAME = "Resubscription";
        #endregion


        #region AttributeInfo
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_TOPIC_string:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_string];
                case ATTRIBUTE_ID_SUBSCRIPTION_HANDLE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE];
                default:
                    // Returns null for any id other than 0 or 1; the access and manipulate methods
                    // throw ArgumentException instead.
                    return null;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Class constructor to create an empty sequence. The created sequence
        /// will have its attributes set to the corresponding null values
        /// </summary>
        public Resubscription()
        {
            init();
        }
        #endregion

        #region CreaeteNewInstance
        /// <summary>
        /// Returns a newly created object of this user created type with all
        /// its attributes set to null values
        /// 
        /// Return this user created type instances
        /// </summary>
        public object CreateNewInstance()
        {
            return new Resubscription();
        }
        #endregion

        #region Reset method
        public void Reset()
        {
            init();
        }
        #endregion
        #region ManipulateAttributes
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Topic string first, then handle, matching AccessAttributes.
            d_topicstring = manip.manipulateAttribute(d_topicstring, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_string]);
            d_subscriptionHandle = manip.manipulateAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]);
            return 0;
        }
        #endregion

        #region ManipulateAttribute
        /// <summary>
        /// For either id the field is replaced by what the manipulator returns, since neither a
        /// string nor a long can be changed in place.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_string:
                    d_topicstring = manip.manipulateAttribute(d_topicstring, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_string]);
                    break;
                case ATTRIBUTE_ID_SUBSCRIPTION_HANDLE:
                    d_subscriptionHandle = manip.manipulateAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }
        #endregion

        #region setString
        /// <summary>
        /// Stores the reference as given; a null value is kept and later prints as '' in ToString.
        /// </summary>
        public void setTopicString(String value)
        {
            d_topicstring = value;
        }
        #endregion

        #region setSubscriptionHandle
        public void setSubscriptionHandle(long value)
        {
            d_subscriptionHandle = value;
        }
        #endregion

        #region AccessAttribute
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_TOPIC_string:
                    visitor.visitAttribute(d_topicstring, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_string]);
                    break;
                case ATTRIBUTE_ID_SUBSCRIPTION_HANDLE:
                    visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }
        #endregion

        #region AccessAttributes
        /// <summary>
        /// Visits both fields in id order, 0 then 1, and returns 0 whatever the visitor does.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_topicstring, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_string]);
            visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]);
            return 0;
        }
        #endregion

        #region Accessors
        /// <summary>
        /// Returns the value of this 'topicstring' attribute.
        /// </summary>
        public String TopicString()
        {
            return d_topicstring;
        }

        /// <summary>
        /// Returns the value of this 'subscriptionHandle' attribute.
        /// </summary>
        public long subscriptionHandle()
        {
            return d_subscriptionHandle;
        }
        #endregion
        /// <summary>
        /// The constructor and Reset share this, so both yield an empty topic string and handle 0.
        /// </summary>
        private void init()
        {
            d_topicstring = "";
            d_subscriptionHandle=0;
        }

        #region ToString
        /// <summary>
        /// Example: topic "a" with handle 5 gives "Resubscription = {Topic String: 'a' Subscription
        /// Handle: '5' } ", ending with a space. ResubscriptionRequest.ToString embeds this text
        /// for each list item.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("Resubscription = {");
            builder.Append("Topic String: '" + d_topicstring + "' ");
            builder.Append(string.Format("Subscription Handle: '{0}'" , d_subscriptionHandle));
            builder.Append(" } ");

            return builder.ToString();
        }
        #endregion

        #region Attributes
        /// <summary>
        /// An empty string after init; it becomes null only if set to null through setTopicString
        /// or a manipulator.
        /// </summary>
        String d_topicstring; // String
        long d_subscriptionHandle; // Integer
        #endregion
    }
}
