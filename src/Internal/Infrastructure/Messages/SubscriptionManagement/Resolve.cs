/*
 * Represents one resolve entry, an integer id and a topic string, as a two-attribute sequence for
 * the codec. Both fields are passed by value, so each manipulation call stores the manipulator's
 * returned value back into its field, while visiting only reads them. Fresh and reset instances
 * have id 0 and an empty topic. The per-id methods accept only 0 (id) and 1 (topic) and throw
 * ArgumentException for anything else, whereas LookupAttributeInfo answers null.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class Resolve : IEncodableSequence
    {
        /// <summary>
        /// Resetting to 0 and an empty string keeps a reused instance from carrying values over
        /// from its last use.
        /// </summary>
        private void init()
        {
            d_id = default(int);

            d_topic = "";

        }

        public Resolve()
        {
            init();
        }

        #region IEncodable members

        public object CreateNewInstance()
        {
            return new Resolve();
        }

        public void Reset()
        {
            init();
        }
        #endregion


        #region attribute members

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {

                case ATTRIBUTE_ID_ID:
                    return Resolve.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID];
                case ATTRIBUTE_ID_TOPIC:
                    return Resolve.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC];

                default:
                    return null;
            }
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Handles id, then topic, the same order as ATTRIBUTE_INFO_ARRAY. The returned values
            // replace the fields, so a manipulator that returns its input leaves them unchanged.
            d_id = manip.manipulateAttribute(d_id, SubscriptionManagement.Resolve.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
            d_topic = manip.manipulateAttribute(d_topic, SubscriptionManagement.Resolve.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
            return 0;
        }

        /// <summary>
        /// Example: attributeId 1 replaces d_topic with whatever the manipulator returns for it,
        /// and attributeId 2 throws.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {

                case ATTRIBUTE_ID_ID:
                    d_id = manip.manipulateAttribute(d_id, SubscriptionManagement.Resolve.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
                    break;
                case ATTRIBUTE_ID_TOPIC:
                    d_topic = manip.manipulateAttribute(d_topic, SubscriptionManagement.Resolve.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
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

                case ATTRIBUTE_ID_ID:
                    visitor.visitAttribute(d_id, SubscriptionManagement.Resolve.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
                    break;
                case ATTRIBUTE_ID_TOPIC:
                    visitor.visitAttribute(d_topic, SubscriptionManagement.Resolve.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
                    break;

                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Visits both fields unconditionally, including the default 0 and the empty topic.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_id, SubscriptionManagement.Resolve.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
            visitor.visitAttribute(d_topic, SubscriptionManagement.Resolve.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
            return 0;
        }
        #endregion


        #region accessors

        public void setId(int value)
        {
            d_id = value;
        }

        public int id()
        {
            return d_id;
        }

        /// <summary>
        /// There is no null check, so a null topic is stored and later handed to the visitor as is.
        /// </summary>
        public void setTopic(String value)
        {
            d_topic = value;
        }

        public String topic()
        {
            return d_topic;
        }
        #endregion

        #region constants
        public const int NUM_ATTRIBUTES = 2;

        /// <summary>
        /// Index and id constants are identical and must match the positions in
        /// ATTRIBUTE_INFO_ARRAY.
        /// </summary>
        private const int ATTRIBUTE_INDEX_ID = 0;
        private const int ATTRIBUTE_INDEX_TOPIC = 1;

        private const int ATTRIBUTE_ID_ID = 0;
        private const int ATTRIBUTE_ID_TOPIC = 1;
        #endregion

        #region data member


        private int d_id;
        private String d_topic;
        #endregion

        #region static members

        public const String CLASS_NAME = "Resolve";
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_ID, 1, "id", false),
            new AttributeInfo(ATTRIBUTE_ID_TOPIC, 4, "topic", false)
        };

        #endregion
    }
}
