/*
 * Carries an integer id and a topic string with the same two-attribute layout and codec hooks as
 * Resolve, plus a ToString that formats both values. Fresh and reset instances hold 0 and an empty
 * topic. Manipulation writes the manipulator's returned values back into the fields, in the order
 * id then topic. Per-id calls accept 0 and 1 and throw ArgumentException for other ids;
 * LookupAttributeInfo returns null for them instead.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResolveAndRoute : IEncodableSequence
    {
        /// <summary>
        /// Shared by the constructor and Reset, so a reused instance starts from the same defaults
        /// as a new one.
        /// </summary>
        private void init()
        {
            d_id = default(int);

            d_topic = "";

        }

        public ResolveAndRoute()
        {
            init();
        }

        #region IEncodable members

        public object CreateNewInstance()
        {
            return new ResolveAndRoute();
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
                    return ResolveAndRoute.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID];
                case ATTRIBUTE_ID_TOPIC:
                    return ResolveAndRoute.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC];

                default:
                    return null;
            }
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Both fields take the manipulator's return value, id first, then topic, matching the
            // array order.
            d_id = manip.manipulateAttribute(d_id, SubscriptionManagement.ResolveAndRoute.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
            d_topic = manip.manipulateAttribute(d_topic, SubscriptionManagement.ResolveAndRoute.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
            return 0;
        }

        /// <summary>
        /// Example: attributeId 0 updates d_id from the manipulator's result, and attributeId 5
        /// throws ArgumentException.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {

                case ATTRIBUTE_ID_ID:
                    d_id = manip.manipulateAttribute(d_id, SubscriptionManagement.ResolveAndRoute.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
                    break;
                case ATTRIBUTE_ID_TOPIC:
                    d_topic = manip.manipulateAttribute(d_topic, SubscriptionManagement.ResolveAndRoute.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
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
                    visitor.visitAttribute(d_id, SubscriptionManagement.ResolveAndRoute.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
                    break;
                case ATTRIBUTE_ID_TOPIC:
                    visitor.visitAttribute(d_topic, SubscriptionManagement.ResolveAndRoute.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
                    break;

                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// Passes both values to the visitor in array order, whatever they hold.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_id, SubscriptionManagement.ResolveAndRoute.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
            visitor.visitAttribute(d_topic, SubscriptionManagement.ResolveAndRoute.ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC]);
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
        /// Stores the value without a null check. A null topic would be visited as null and printed
        /// as empty by ToString.
        /// </summary>
        public void setTopic(String value)
        {
            d_topic = value;
        }

        public String topic()
        {
            return d_topic;
        }

        /// <summary>
        /// Example: id 3 and topic "a/b" give "Id = '3', Topic = 'a/b' ", including the trailing
        /// space. string.Format renders a null topic as an empty string between the quotes.
        /// </summary>
        public override String ToString()
        {
            return string.Format("Id = '{0}', Topic = '{1}' ", d_id, d_topic);
        }
        #endregion

        #region constants
        public const int NUM_ATTRIBUTES = 2;

        /// <summary>
        /// Index and id constants coincide and follow ATTRIBUTE_INFO_ARRAY order: id at 0, topic at
        /// 1.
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

        public const String CLASS_NAME = "ResolveAndRoute";
        /// <summary>
        /// Entries mirror those of Resolve: id at index 0 and topic at index 1.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_ID, 1, "id", false),
            new AttributeInfo(ATTRIBUTE_ID_TOPIC, 4, "topic", false)
        };

        #endregion
    }
}
